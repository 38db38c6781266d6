/*
 * Scene-set plan data: ordered building types, name, index and the UI line showing it.
 */
using UnityEngine;

namespace Brinetor
{
    public class CityPlan : MonoBehaviour
    {
        public Building.Type[] planOrder;

        public string planName;
        public int planIndex;

        public CityPlanLine planLine;        
    }    
}

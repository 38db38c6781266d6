/*
 * Component linking a scene object to a UnitObject and action type.
 */
using UnityEngine;
namespace Brinetor
{
    public class UnitObjectAction : MonoBehaviour
    {
        public UnitObject unitObject;
        public Action.Type type;
    }
}

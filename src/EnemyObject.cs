/*
 * Scene component for an enemy, giant, hive or mother marker. It stores its grid point, selector
 * type and render flags, and carries the pool reference IPoolable requires so it can take part in
 * pooling and selection.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Brinetor  {
public class EnemyObject : MonoBehaviour, IPoolable, ISelectable
{
        public Point point;

    
        public Select.SelectorType selectorType ;


        /// <summary>
        /// render as gianat
        /// </summary>
        public bool isGiant;/// <summary>
        /// render as hive
        /// </summary>
        public bool isHive;
        public bool isMother;
 
        public ObjectPool objectPool { get; set; }
 

        public void OnRequest()
        {
            
        }

        public void OnReturn()
        {
        }


        public void OnSelect()
        {
           
        }
        public void OnDeSelect()
        {
           
        }


    }

}

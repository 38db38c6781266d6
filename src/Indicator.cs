/*
 * A pooled marker holding its renderer, its grow and shrink animators, and the area point it
 * covers. Returning it to the pool clears that point.
 */
using UnityEngine;

namespace Brinetor
{
	public class Indicator : MonoBehaviour, IPoolable
	{
		public ObjectPool objectPool { get; set; }

        public void OnRequest()
        {
        }

        public void OnReturn()
        {
            this.areaPoint = null;
        }

        public MeshRenderer meshRenderer;

		public Grow grow;

		public Shrink shrink;

		public AreaPoint areaPoint;
	}
}

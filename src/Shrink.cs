/*
 * Once ShrinkInit runs, shrinks shrinkObject from its current x scale at shrinkSpeed per second.
 * When the size drops below zero, it returns the owning indicator to its pool and disables itself.
 */
using UnityEngine;

namespace Brinetor
{
	public class Shrink : MonoBehaviour
	{
		private void Update()
		{
			this.size -= Time.deltaTime * this.shrinkSpeed;
			if (this.size < 0f)
			{
				this.indicator.objectPool.Return(this.indicator.gameObject);
				base.enabled = false;
				return;
			}
			this.shrinkObject.localScale = new Vector3(this.size, this.size, this.size);
		}

		public void ShrinkInit()
		{
			this.size = this.shrinkObject.localScale.x;
			base.enabled = true;
		}

		public Transform shrinkObject;

		public float shrinkSpeed;

		private float size;

		public Indicator indicator;
	}
}

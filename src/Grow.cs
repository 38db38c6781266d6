/*
 * Scales growObject uniformly toward targetSize at growSpeed units per second, then snaps to the
 * target and disables itself. GrowFromZero and GrowTo re-enable it with a new start size or
 * target.
 */
using UnityEngine;

namespace Brinetor
{
	public class Grow : MonoBehaviour
	{
		private void Update()
		{
			float num = Time.deltaTime * this.growSpeed;
			// Snapping once the gap is within one frame's step keeps size from overshooting and
			// oscillating around the target.
			if (Mathf.Abs(this.size - this.targetSize) < num)
			{
				this.growObject.localScale = new Vector3(this.targetSize, this.targetSize, this.targetSize);
				base.enabled = false;
				return;
			}
			if (this.size < this.targetSize)
			{
				this.size += num;
			}
			else
			{
				this.size -= num;
			}
			this.growObject.localScale = new Vector3(this.size, this.size, this.size);
		}

		public void GrowFromZero()
		{
			this.growObject.localScale = Vector3.zero;
			base.enabled = true;
			this.size = 0f;
		}

		public void GrowTo(float size)
		{
			this.targetSize = size;
			base.enabled = true;
		}

		public Transform growObject;

		public float growSpeed;

		public float targetSize;

		private float size;
	}
}

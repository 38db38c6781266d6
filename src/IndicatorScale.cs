/*
 * Scales the object by one plus its distance to the orbital camera times scaleFactor. For example,
 * 500 units away gives a scale of 6.
 */
using UnityEngine;

namespace Brinetor
{
	public class IndicatorScale : MonoBehaviour
	{
		private void Update()
		{
			float num = 1f + Vector3.Distance(Orbital.instance.orbitalCamera.orbitCamera.transform.position, base.transform.position) * this.scaleFactor;
			base.transform.localScale = new Vector3(num, num, num);
		}

		public float scaleFactor = 0.01f;
	}
}

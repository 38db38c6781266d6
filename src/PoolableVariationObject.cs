using System;
using UnityEngine;

namespace Brinetor
{
	/// <summary>
	/// This is a class to specify some object variation to give prefabs. As long as you attach an instance of this class to your prefab
	/// you'll get some object varation (so that they prefabs are not completely identical to avoid getting a boring result from 
	/// the effect of procedural object placement)
	/// </summary>
	public class PoolableVariationObject : MonoBehaviour, IPoolable
	{
		public float positionVariation; // variation between -1*positionVariation+position & position
		public float rotationVariation; // from 0 degrees inclusive & rotationVariation
		public float scaleMinVariation;
		public float scaleMaxVariation; // determines the range between scaleMin & scaleMax
		public bool scaleOnlyHeight;

		public ObjectPool objectPool { get; set; }

		public void OnRequest()
		{
			// Translate adds to the current position, so the offset builds on whatever localPos
			// Request set.
			if (positionVariation > 0)
				transform.Translate(new Vector3((UnityEngine.Random.value - 0.5f) * positionVariation, 0, (UnityEngine.Random.value - 0.5f) * positionVariation));
			// Every request tilts by -90 on X; OnReturn resets the rotation so the tilt does not
			// accumulate.
			if (rotationVariation > 0)
				transform.Rotate(-90, UnityEngine.Random.value * rotationVariation, 0);
			else
				transform.Rotate(-90, 0, 0);
			// Scale is randomised only when scaleMinVariation is above zero; scaleOnlyHeight
			// stretches the Z axis alone.
			if (scaleMinVariation > 0)
			{
				float scaleAmount = UnityEngine.Random.Range(scaleMinVariation, scaleMaxVariation);
				if (scaleOnlyHeight == true)
					transform.localScale = new Vector3(1, 1, scaleAmount);
				else
					transform.localScale = new Vector3(scaleAmount, scaleAmount, scaleAmount);
			}
		}

		public void OnReturn()
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}
	}
}

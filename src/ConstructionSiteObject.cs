/*
 * Pooled construction-site visual: each request turns the fence to a random yaw, and progress goes
 * to the material property BuildingManager.constrMatPropertyID, reset to zero when the object
 * returns to the pool.
 */
using UnityEngine;

namespace Brinetor
{
	public class ConstructionSiteObject : MonoBehaviour, IPoolable
	{
		public Material mat;
		public MeshFilter meshFilter;
		public MeshRenderer meshRenderer;
		public Transform fence;

		public ObjectPool objectPool { get; set; }

		public void OnRequest()
		{
			fence.Rotate(0, Random.Range(0.0f, 360.0f), 0.0f);
		}

		public void OnReturn()
		{
			SetProgress(0.0f);
		}
		public void SetProgress(float progress)
		{
			meshRenderer.material.SetFloat(BuildingManager.constrMatPropertyID, progress);
		}
	}
}

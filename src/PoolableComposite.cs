/*
 * Assembles an object from pooled parts. On Start, if composites and members match in length, each
 * null slot in members is requested from the pool at the same index in composites. A part that
 * carries a PoolableVariationObject is given random horizontal jitter. Returning the object resets
 * its own local transform.
 */
using UnityEngine;

namespace Brinetor
{
	public class PoolableComposite : MonoBehaviour, IPoolable
	{
		public ObjectPool[] composites;
		public GameObject[] members;

		public ObjectPool objectPool { get; set; }

		void Start()
		{
			if (composites.Length != members.Length)
			{
				Debug.LogError("Composites != members!");
				return;
			}

			for (int i = 0; i < composites.Length; i++)
			{
				if (members[i] == null)
				{
					members[i] = composites[i].Request(transform);
					PoolableVariationObject pVO = members[i].GetComponent<PoolableVariationObject>();
					if (pVO != null)
					{
						members[i].transform.localPosition = new Vector3((Random.value - 0.5f) * pVO.positionVariation, 0, (Random.value - 0.5f) * pVO.positionVariation);
					} else
					{
						members[i].transform.localPosition = Vector3.zero;
					}
				}
			}
		}

		public void OnRequest()
		{

		}

		public void OnReturn()
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}
	}
}

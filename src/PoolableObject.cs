/*
 * Pool member that only records its pool; request and return do nothing.
 */
using UnityEngine;

namespace Brinetor
{
	public class PoolableObject : MonoBehaviour, IPoolable
	{
		public ObjectPool objectPool { get; set; }

		public void OnRequest()
		{

		}

		public void OnReturn()
		{

		}
	}
}

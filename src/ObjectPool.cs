using UnityEngine;

namespace Brinetor
{
	/// <summary>
	/// Inactive children of this transform are the available objects, and Request always takes the
	/// first child.
	/// </summary>
	public class ObjectPool : MonoBehaviour
	{
		public GameObject[] prefabs; // sometimes we have arrays of prefabs that we want to choose ranodmly!
		// @MEMORY adding and subtracting the batch size doesn't seem to help performance

		static int batchSize = 10;

		/// <summary>
		/// get an GameObject from the pool if its available, otherwise create another one to give back.
		/// </summary>
		/// <param name="parentTo">Transform to parent the object to after removing the object from the pool</param>
		/// <returns></returns>
		public GameObject Request(Transform parentTo)
		{
			return Request(parentTo, Vector3.zero);
		}

		/// <summary>
		/// Request an object with the specified posiiton vector
		/// </summary>
		/// <param name="parentTo"></param>
		/// <param name="localPos"></param>
		/// <returns></returns>
		public GameObject Request(Transform parentTo, Vector3 localPos)
		{
			// An empty pool grows by batchSize (10) objects at once instead of by one.
			if (transform.childCount == 0)
				AddBatch();
			GameObject g = transform.GetChild(0).gameObject;
			g.transform.SetParent(parentTo);
			g.transform.localPosition = localPos;
			g.SetActive(true);
			// Every prefab must carry an IPoolable component, or this call and Return both fail.
			g.GetComponent<IPoolable>().OnRequest();

			return g;
		}
		/// <summary>
		/// return an object to the pool
		/// </summary>
		/// <param name="returnedObject"></param>
		public void Return(GameObject returnedObject)
		{
			// Return reparents the object to the pool, which is how the object becomes available
			// again.
			returnedObject.GetComponent<IPoolable>().OnReturn();
			returnedObject.SetActive(false);
			returnedObject.transform.SetParent(transform);
		}

		/// <summary>
		/// Return all child objects to the pool
		/// </summary>
		/// <param name="fromTransform">Just replace with myTransform.gameobject or whatever to get all my children</param>
		public void ReturnAll(Transform fromTransform)
		{
			// reverse order lets me just remove the last elements when the
			// array isn't big enough
			for (int i = fromTransform.childCount - 1; i >= 0; i--)
				Return(fromTransform.GetChild(i).gameObject);
		}

		/// <summary>
		/// create an array of empty GameObjects in this pool
		/// the initial call will also spawn the initial pool size
		/// </summary>
		void AddBatch()
		{
			for (int i = 0; i < batchSize; i++)
			{
				// Each new object takes a random prefab from the array, so the array must not be
				// empty.
				GameObject newObj = Instantiate(prefabs[Random.Range(0, prefabs.Length)], transform);
				newObj.GetComponent<IPoolable>().objectPool = this;
				newObj.SetActive(false);
			}
		}
	}
}

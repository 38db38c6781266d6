/*
 * A pooled equipment instance tagged with its material type. Its scale resets to one each time the
 * pool requests or returns it.
 */
using System;
using UnityEngine;

namespace Brinetor
{
	public class EquipmentObject : MonoBehaviour, IPoolable
	{
		public ObjectPool objectPool { get; set; }

        public void OnRequest()
        {
            base.transform.localScale = Vector3.one;
        }

        public void OnReturn()
        {
            base.transform.localScale = Vector3.one;
        }

        public Mats.Type type;
	}
}

/*
 * Stores one equipment kind's combat and carry stats, its pool, and the local position and
 * rotation used when equipped or stowed.
 */
using System;
using UnityEngine;

namespace Brinetor
{
	public class EquipmentBlueprint : MonoBehaviour
	{
		public ObjectPool pool;

		public Mats.Type type;

		public float meleeDamage;

		public float rangedDamage;

		public int rangedRange;

		public float defense;

		public int carryCapacity;

		public Vector3 equipedPos;

		public Quaternion equipedRot;

		public Vector3 stowedPos;

		public Quaternion stowedRot;
	}
}

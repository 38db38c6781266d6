/*
 * Maps equipment material types to blueprint entries by fixed array index, and maps ranged weapons
 * to the ammo type they use. Start publishes the component through the static instance.
 */
using UnityEngine;

namespace Brinetor
{
	public class EquipmentManager : MonoBehaviour
	{
		private void Start()
		{
			EquipmentManager.instance = this;
		}

		/// <summary>
		/// Each supported type has a fixed slot in blueprints, so the array must be ordered
		/// backpack, woodenBat, bow, veteranArmor, rifle, eliteArmor, granadeLauncher, warhammer,
		/// shockBaton. Any other type logs an error and returns null.
		/// </summary>
		public EquipmentBlueprint GetBlueprint(Mats.Type type)
		{
			if (type == Mats.Type.backpack)
			{
				return this.blueprints[0];
			}
			if (type == Mats.Type.woodenBat)
			{
				return this.blueprints[1];
			}
			if (type == Mats.Type.bow)
			{
				return this.blueprints[2];
			}
			if (type == Mats.Type.veteranArmor)
			{
				return this.blueprints[3];
			}
			if (type == Mats.Type.rifle)
			{
				return this.blueprints[4];
			}
			if (type == Mats.Type.eliteArmor)
			{
				return this.blueprints[5];
			}
			if (type == Mats.Type.granadeLauncher)
			{
				return this.blueprints[6];
			}
			if (type == Mats.Type.warhammer)
			{
				return this.blueprints[7];
			}
			if (type == Mats.Type.shockBaton)
			{
				return this.blueprints[8];
			}
			Debug.LogError("not implemented");
			return null;
		}

		/// <summary>
		/// Bow uses quiver, rifle uses ammoBox and granadeLauncher uses explosives. Every other
		/// type returns none.
		/// </summary>
		public static Mats.Type WeaponAmmo(Mats.Type weapon)
		{
			if (weapon == Mats.Type.bow)
			{
				return Mats.Type.quiver;
			}
			if (weapon == Mats.Type.rifle)
			{
				return Mats.Type.ammoBox;
			}
			if (weapon != Mats.Type.granadeLauncher)
			{
				return Mats.Type.none;
			}
			return Mats.Type.explosives;
		}

		public static EquipmentManager instance;

		public EquipmentBlueprint[] blueprints;
	}
}

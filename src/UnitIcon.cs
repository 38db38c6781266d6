/*
 * Fills a unit icon in the user interface, either from one live Unit (Fill) or from a unit type,
 * equipment list and count that stand for a group of selected units (PreFillMulti, then FillMulti
 * to update the count). Both paths write the header, description, capacity, speed, defense and
 * damage lines into the info panel, toggle the weapon, backpack, equipment and ready-supply icons,
 * and end in ShowVehicle for driver and passenger details. Fill reads values from the unit itself,
 * while PreFillMulti derives them from the type's blueprint and the given equipment. The unit and
 * multiType fields record which mode the icon is in; OnFocus reads them to decide on the info
 * panel, and ClickMulti uses multiType and equip to select matching units.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
	/// <summary>
	/// Between fills the icon keeps only the unit and multiType fields, which both fill methods
	/// overwrite, and equip, which only PreFillMulti writes.
	/// </summary>
	public class UnitIcon : MonoBehaviour
	{
		public TextMeshProUGUI headerText;
		public TextMeshProUGUI descText;
		public GameObject infoPanel;
		public Image icon;
		public RectTransform rectTransform;
		public GameObject shadow;

		public GameObject backpack;

		public Image meleeWeapon;
		public Image rangedWeapon;

		public GameObject equipmentGroup;
		/// <summary>
		/// Matched by index to EquipmentManager.instance.blueprints: icon i stands for the
		/// equipment type of blueprint i, so this array must not be longer than that blueprint
		/// list.
		/// </summary>
		public Image[] equipmentIcons;

		public TextMeshProUGUI healthText;
		public TextMeshProUGUI capacityText;
		public TextMeshProUGUI speedText;

		public TextMeshProUGUI armorText;
		public TextMeshProUGUI meleeDamageText;
		public TextMeshProUGUI rangedDamageText;

		public TextMeshProUGUI driverText;
		public GameObject driverGroup;
		/// <summary>
		/// Slot positions are cast to Unit.Type in ShowVehicle, so slot i stands for the unit type
		/// with value i; null slots are skipped.
		/// </summary>
		public GameObject[] driverItems;
		public GameObject passengerGroup;
		public TextMeshProUGUI passengerText;
		public TextMeshProUGUI passengerCapacityText;
		public GameObject[] passengerItems;

		public TextMeshProUGUI amountText;
		/// <summary>
		/// Equipment set of the group, written by PreFillMulti; ClickMulti selects units whose
		/// equipment count equals its count and that hold every entry.
		/// </summary>
		public List<Mats.Type> equip;

		/// <summary>
		/// Unit type of the group; Unit.Type.none means the icon shows a single unit or an empty
		/// slot, and OnFocus then relies on the unit field alone.
		/// </summary>
		public Unit.Type multiType;

		public Image matIcon;


		public GameObject readySuppliesObj;
		/// <summary>
		/// Slots for the blueprint's ready supplies in order; slots past the blueprint's count are
		/// hidden, and entries past the slot count are not shown.
		/// </summary>
		public Image[] readySupplies;

		/// <summary>
		/// Tint for equipment the unit or group holds; the child marker of each equipment icon is
		/// shown exactly when the icon's color equals this value.
		/// </summary>
		public Color colorOn;
		public Color colorOff;

		/// <summary>
		/// Unit shown by the last Fill call; PreFillMulti resets it to null, which is what lets
		/// ClickMulti act.
		/// </summary>
		Unit unit = null;
		/// <summary>
		/// Shows one unit, or the empty-slot picture when unit is null. It first clears the group
		/// mode so OnFocus and ClickMulti treat the icon as a single-unit icon. Values come from
		/// the unit's live methods (Health, MeleeDamage, RangedDamage, mats.capacity), so the call
		/// must be repeated for the icon to reflect later changes.
		/// </summary>
		public void Fill (Unit unit)
		{
			this.unit = unit;

			multiType = Unit.Type.none;
			amountText.gameObject.SetActive (false);

			// For null, only the sprite, size and overlays change; header, description and stat
			// texts keep what was written before, and OnFocus keeps the info panel hidden because
			// unit and multiType are both empty.
			if (unit == null) {
				// null
				icon.sprite = UnitManager.instance.noWorkerIcon;
				rectTransform.sizeDelta = new Vector2 (32, 64);

				backpack.SetActive (false);
				meleeWeapon.gameObject.SetActive (false);
				rangedWeapon.gameObject.SetActive (false);
				equipmentGroup.SetActive (false);
				matIcon.gameObject.SetActive (false);

				return;
			}

			UnitBlueprint blueprint = unit.GetBlueprint ();

			// UnitHeader is shared with PreFillMulti; UnitDescription is called only from here
			// within this class.
			headerText.text = UnitHeader(unit.type, unit.EquipmentToArray());
			descText.text = UnitDescription(unit.type, unit.EquipmentToArray());
			icon.sprite = blueprint.Icon (unit);
			rectTransform.sizeDelta = new Vector2 (blueprint.iconWidth, 64);

			// Current health and maximum hitpoints are both floored, e.g. 37.9 of 50.0 shows as
			// "37/50".
			healthText.text = Localize.Translate ("Health: {0}/{1}", Mathf.FloorToInt (unit.Health ()), Mathf.FloorToInt (blueprint.hitpoints));
			capacityText.text = Localize.Translate ("Carry capacity: {0}", unit.mats.capacity);
			speedText.text = Localize.Translate ("Speed: {0}", blueprint.speed.ToString ());

			// Armor
			int basicArmor = Mathf.FloorToInt (blueprint.basicArmor);
			// Building armor comes from the workplace only when the unit stands on the workplace's
			// point and that workplace has armor above zero; otherwise it comes from any building
			// BuildingManager reports at the unit's point, which may have zero armor and is then
			// left out of the breakdown.
			int buildingArmor = 0;
			string buildingArmorText = "";
			if (unit.GetWorkplace () != null && unit.GetWorkplace ().GetBlueprint ().armor > 0 && unit.point == unit.GetWorkplace ().point) {
				buildingArmor = Mathf.FloorToInt (unit.GetWorkplace ().GetBlueprint ().armor);
				buildingArmorText = (unit.GetWorkplace ().GetBlueprint ().TranslatedNameSingular() + " " + buildingArmor.ToString ());
			} else {
				Building building = BuildingManager.instance.GetBuilding (unit.point, true);
				if (building != null) {
					buildingArmor = Mathf.FloorToInt (building.GetBlueprint ().armor);
					buildingArmorText = (building.GetBlueprint ().TranslatedNameSingular() + " " + buildingArmor.ToString ());
				}
			}

			int vehicleArmor = 0;
			string vehicleArmorText = "";
			// Vehicle armor counts only for seated crew of a vehicle whose armor is above zero,
			// floored to an int.
			if(unit.IsSeatedCrew()  && unit.inVehicle.Armor () > 0)
			{
                vehicleArmor = Mathf.FloorToInt(unit.inVehicle.Armor());
                vehicleArmorText = (unit.inVehicle.GetBlueprint().TranslatedNameSingular() + " " + vehicleArmor.ToString());
            }

			int veteranArmor = 0;
			string veteranArmorText = "";
			if (unit.HasEquipment (Mats.Type.veteranArmor)) {
				veteranArmor = Mathf.FloorToInt (EquipmentManager.instance.GetBlueprint (Mats.Type.veteranArmor).defense);
				veteranArmorText = MatManager.instance.blueprints [(int)Mats.Type.veteranArmor].TranslatedNameSingular () + " " + veteranArmor.ToString ();
			}
			// Checked after veteran armor, so a unit holding both shows the elite value and name
			// in place of the veteran ones.
			if (unit.HasEquipment (Mats.Type.eliteArmor)) {
				veteranArmor = Mathf.FloorToInt (EquipmentManager.instance.GetBlueprint (Mats.Type.eliteArmor).defense);
				veteranArmorText = MatManager.instance.blueprints [(int)Mats.Type.eliteArmor].TranslatedNameSingular () + " " + veteranArmor.ToString ();
			}

			int equipmentArmor = 0;
			string equipmentArmorText = "";
			// Melee weapons overwrite one another in the order bat, warhammer, shock baton, so
			// only the last one held counts toward defense; a weapon whose defense floors to zero
			// is left out of the text.
			if (unit.HasEquipment (Mats.Type.woodenBat)) {
				equipmentArmor = Mathf.FloorToInt (EquipmentManager.instance.GetBlueprint (Mats.Type.woodenBat).defense);
				equipmentArmorText = MatManager.instance.blueprints [(int)Mats.Type.woodenBat].TranslatedNameSingular () + " " + equipmentArmor.ToString ();
			}
			if (unit.HasEquipment (Mats.Type.warhammer)) {
				equipmentArmor = Mathf.FloorToInt (EquipmentManager.instance.GetBlueprint (Mats.Type.warhammer).defense);
				equipmentArmorText = MatManager.instance.blueprints [(int)Mats.Type.warhammer].TranslatedNameSingular () + " " + equipmentArmor.ToString ();
			}
			if (unit.HasEquipment (Mats.Type.shockBaton)) {
				equipmentArmor = Mathf.FloorToInt (EquipmentManager.instance.GetBlueprint (Mats.Type.shockBaton).defense);
				equipmentArmorText = MatManager.instance.blueprints [(int)Mats.Type.shockBaton].TranslatedNameSingular () + " " + equipmentArmor.ToString ();
			}

			StringBuilder armorStringBuilder = new StringBuilder ();
			// The total is the sum of all five floored parts, while each part after the basic one
			// is appended only when above zero. Example: basic 2, building 3 and nothing else give
			// "Defense: 5 (basic 2 + <building name> 3)". The opening parenthesis sits inside the
			// translated string and the closing one is appended below.
			armorStringBuilder.Append (Localize.Translate ("Defense: {0} (basic {1}", (basicArmor + buildingArmor + veteranArmor + vehicleArmor + equipmentArmor).ToString (), basicArmor.ToString ()));
			if (veteranArmor > 0) {
				armorStringBuilder.Append (" + " + veteranArmorText);
			}
            if (buildingArmor > 0) {
				armorStringBuilder.Append (" + " + buildingArmorText);
			}
            if (vehicleArmor > 0) {
				armorStringBuilder.Append (" + " + vehicleArmorText);
			}
            if (equipmentArmor > 0) {
				armorStringBuilder.Append (" + " + equipmentArmorText);
			}
			armorStringBuilder.Append (")");
			armorText.text = armorStringBuilder.ToString ();

			// Melee damage
			if (unit.HasEquipment (Mats.Type.shockBaton)) {
				// Weapon order here is shock baton, warhammer, wooden bat, so the same weapon wins
				// as in the defense checks when a unit holds several. The total is
				// unit.MeleeDamage floored, while the listed parts are the blueprint's basic
				// damage and the weapon's melee damage as stored.
				meleeDamageText.text = Localize.Translate ("Melee damage: {0} DPS (basic {1} + {2} {3})", Mathf.FloorToInt (unit.MeleeDamage ()), unit.GetBlueprint ().basicDamage, MatManager.instance.blueprints [(int)Mats.Type.shockBaton].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.shockBaton).meleeDamage);
			} else if (unit.HasEquipment (Mats.Type.warhammer)) {
				meleeDamageText.text = Localize.Translate ("Melee damage: {0} DPS (basic {1} + {2} {3})", Mathf.FloorToInt (unit.MeleeDamage ()), unit.GetBlueprint ().basicDamage, MatManager.instance.blueprints [(int)Mats.Type.warhammer].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.warhammer).meleeDamage);
			} else if (unit.HasEquipment (Mats.Type.woodenBat)) {
                meleeDamageText.text = Localize.Translate ("Melee damage: {0} DPS (basic {1} + {2} {3})", Mathf.FloorToInt (unit.MeleeDamage ()), unit.GetBlueprint ().basicDamage, MatManager.instance.blueprints [(int)Mats.Type.woodenBat].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.woodenBat).meleeDamage);
			} else {
                meleeDamageText.text = Localize.Translate("Melee damage: {0} DPS", Mathf.FloorToInt(unit.MeleeDamage()));
            }

			// Ranged damage
			if (unit.HasEquipment (Mats.Type.granadeLauncher)) {
				// Grenade launcher takes priority over rifle, rifle over bow; RangedDamage is
				// passed without flooring. ShowVehicle, called next, may replace this text for
				// vehicles with armed passengers, so it has to run after this block.
				rangedDamageText.text = Localize.Translate ("Ranged damage: {0} DPS (basic {1} + {2} {3})", unit.RangedDamage(), unit.GetBlueprint ().basicDamage, MatManager.instance.blueprints [(int)Mats.Type.granadeLauncher].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.granadeLauncher).rangedDamage);
			} else if (unit.HasEquipment (Mats.Type.rifle)) {
				rangedDamageText.text = Localize.Translate ("Ranged damage: {0} DPS (basic {1} + {2} {3})", unit.RangedDamage(), unit.GetBlueprint ().basicDamage, MatManager.instance.blueprints [(int)Mats.Type.rifle].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.rifle).rangedDamage);
			} else if (unit.HasEquipment (Mats.Type.bow)) {
                rangedDamageText.text = Localize.Translate ("Ranged damage: {0} DPS (basic {1} + {2} {3})", unit.RangedDamage(), unit.GetBlueprint ().basicDamage, MatManager.instance.blueprints [(int)Mats.Type.bow].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.bow).rangedDamage);
			} else {
                rangedDamageText.text = Localize.Translate("Ranged damage: {0} DPS", unit.RangedDamage());
			}

			// vehicles
			ShowVehicle (blueprint, unit);



			// Overlay sprites for the weapons are read from the material blueprint list indexed by
			// the weapon's Mats.Type value.
			backpack.SetActive (unit.HasEquipment (Mats.Type.backpack));

			Mats.Type melee = unit.MeleeWeapon ();
			if (melee == Mats.Type.none) {
				meleeWeapon.gameObject.SetActive (false);
			} else {
				meleeWeapon.gameObject.SetActive (true);
				meleeWeapon.sprite = MatManager.instance.blueprints [(int)melee].icon;
			}
			Mats.Type ranged = unit.RangedWeapon ();
			// Vehicles never show a ranged weapon overlay, even when RangedWeapon reports one.
			if (blueprint.isVehicle == true) {
				ranged = Mats.Type.none;
			}
			if (ranged == Mats.Type.none) {
				rangedWeapon.gameObject.SetActive (false);
			} else {
				rangedWeapon.gameObject.SetActive (true);
				rangedWeapon.sprite = MatManager.instance.blueprints [(int)ranged].icon;
			}

            // Non-persons hide the whole equipment row. For persons, each icon is visible only if
            // the blueprint can equip that type, and tinted on or off by whether the unit holds
            // it.
            if (!unit.GetBlueprint().isPerson) {
				equipmentGroup.SetActive (false);
			} else {
				equipmentGroup.SetActive (true);
				for (int i = 0; i < equipmentIcons.Length; i++) {
					Mats.Type equipType = EquipmentManager.instance.blueprints [i].type;
					equipmentIcons [i].gameObject.SetActive (unit.GetBlueprint ().equipable.Contains (equipType));
					if (unit.HasEquipment (equipType)) {
						equipmentIcons [i].color = colorOn;
					} else {
						equipmentIcons [i].color = colorOff;
					}
					equipmentIcons [i].transform.GetChild (0).gameObject.SetActive (equipmentIcons [i].color == colorOn);
				}
			}

			// Only an index above zero shows a material icon; zero or below hides it.
			int indexOfFirstMat = unit.mats.IndexOfFirstMatInStorage ();
			if (indexOfFirstMat > 0) {
				matIcon.sprite = MatManager.instance.blueprints [indexOfFirstMat].icon;
				matIcon.gameObject.SetActive (true);
			} else {
				matIcon.gameObject.SetActive (false);
			}

			// When the blueprint lists more supplies than there are slots, a message is printed
			// and only the first readySupplies.Length entries appear; with 2 entries and 4 slots,
			// slots 0 and 1 are shown and 2 and 3 hidden.
			if (blueprint.readySupplies.Count == 0) {
				readySuppliesObj.SetActive (false);
			} else {
				readySuppliesObj.SetActive (true);
				if (blueprint.readySupplies.Count > readySupplies.Length) {
					print ("ready supplies mismatch");
				}
				for (int i = 0; i < readySupplies.Length; i++) {
					if (i >= blueprint.readySupplies.Count) {
						readySupplies [i].gameObject.SetActive (false);
					} else {
						readySupplies [i].gameObject.SetActive (true);
						readySupplies [i].sprite = MatManager.instance.blueprints [(int)blueprint.readySupplies [i]].icon;
					}
				}
			}

		}
		/// <summary>
		/// Prepares the icon for a group of units sharing one type and equipment set, without a
		/// Unit object. Stats are derived from the type's blueprint and the equipment list rather
		/// than from live units, health is hidden, and amount is shown as a count. FillMulti and
		/// ClickMulti depend on the equip and multiType values set here, so this call has to come
		/// first.
		/// </summary>
		public void PreFillMulti (Unit.Type type, Mats.Type[] equipment, int amount)
		{
			// Clearing unit and setting multiType puts the icon in group mode; equip becomes a new
			// list built from the array's elements.
			unit = null;

			// prepare for unit
			equip = new List<Mats.Type> (equipment);
			multiType = type;
			amountText.gameObject.SetActive (true);
			amountText.text = amount.ToString ();

			UnitBlueprint blueprint = UnitManager.instance.blueprints [(int)type];
			headerText.text = UnitHeader (type, equipment);
			descText.text = Localize.Translate (blueprint.description);


			// Elite armor takes priority over veteran armor for the picture, in line with Heavy
			// over Light in UnitHeader.
			if (equipment.Contains (Mats.Type.eliteArmor)) {
				icon.sprite = blueprint.Icon (Mats.Type.eliteArmor);
			} else if (equipment.Contains (Mats.Type.veteranArmor)) {
				icon.sprite = blueprint.Icon (Mats.Type.veteranArmor);
			} else {
				icon.sprite = blueprint.Icon (Mats.Type.none);
			}
			rectTransform.sizeDelta = new Vector2 (blueprint.iconWidth, 64);

			healthText.gameObject.SetActive (false);
			// A backpack replaces the basic capacity with the backpack blueprint's carryCapacity
			// rather than adding to it.
			int capacity = blueprint.basicCapacity;
			if (equipment.Contains (Mats.Type.backpack)) {
				capacity = EquipmentManager.instance.GetBlueprint (Mats.Type.backpack).carryCapacity;
			}
			capacityText.text = Localize.Translate ("Carry capacity: {0}", capacity);
			speedText.text = Localize.Translate ("Speed: {0}", blueprint.speed);

			int equipmentArmor = 0;
			string equipmentArmorText = "";
			// Armor uses else-if, so elite wins over veteran; weapons below overwrite in the order
			// bat, warhammer, shock baton, as in Fill.
			if (equipment.Contains (Mats.Type.eliteArmor)) {
				equipmentArmor = Mathf.FloorToInt (EquipmentManager.instance.GetBlueprint (Mats.Type.eliteArmor).defense);
				equipmentArmorText = MatManager.instance.blueprints [(int)Mats.Type.eliteArmor].TranslatedNameSingular () + " " + equipmentArmor.ToString ();
			} else if (equipment.Contains (Mats.Type.veteranArmor)) {
				equipmentArmor = Mathf.FloorToInt (EquipmentManager.instance.GetBlueprint (Mats.Type.veteranArmor).defense);
				equipmentArmorText = MatManager.instance.blueprints [(int)Mats.Type.veteranArmor].TranslatedNameSingular () + " " + equipmentArmor.ToString ();
			}
			int bonusArmor = 0;
			string bonusArmorText = "";
			if (equipment.Contains (Mats.Type.woodenBat)) {
				bonusArmor = Mathf.FloorToInt (EquipmentManager.instance.GetBlueprint (Mats.Type.woodenBat).defense);
				bonusArmorText = MatManager.instance.blueprints [(int)Mats.Type.woodenBat].TranslatedNameSingular () + " " + bonusArmor.ToString ();
			}
			if (equipment.Contains (Mats.Type.warhammer)) {
				bonusArmor = Mathf.FloorToInt (EquipmentManager.instance.GetBlueprint (Mats.Type.warhammer).defense);
				bonusArmorText = MatManager.instance.blueprints [(int)Mats.Type.warhammer].TranslatedNameSingular () + " " + bonusArmor.ToString ();
			}
			if (equipment.Contains (Mats.Type.shockBaton)) {
				bonusArmor = Mathf.FloorToInt (EquipmentManager.instance.GetBlueprint (Mats.Type.shockBaton).defense);
				bonusArmorText = MatManager.instance.blueprints [(int)Mats.Type.shockBaton].TranslatedNameSingular () + " " + bonusArmor.ToString ();
			}


			StringBuilder armorStringBuilder = new StringBuilder ();
			// There is no building or vehicle term because no unit position exists;
			// blueprint.basicArmor enters the sum and the text without flooring.
			armorStringBuilder.Append (Localize.Translate ("Defense: {0} (basic {1}", (blueprint.basicArmor + equipmentArmor + bonusArmor).ToString (), blueprint.basicArmor.ToString ()));
			if (equipmentArmor > 0) {
				armorStringBuilder.Append (" + " + equipmentArmorText);
			}
            if (bonusArmor > 0) {
				armorStringBuilder.Append (" + " + bonusArmorText);
			}
			armorStringBuilder.Append (")");
			armorText.text = armorStringBuilder.ToString ();


			// The melee total is the blueprint's basic damage plus the weapon's melee damage, e.g.
			// basic 5 and weapon 10 show 15; the chosen weapon is kept in melee for the overlay
			// below.
			Mats.Type melee = Mats.Type.none;
			if (equipment.Contains (Mats.Type.shockBaton)) {
				meleeDamageText.text = Localize.Translate ("Melee damage: {0} DPS (basic {1} + {2} {3})", blueprint.basicDamage + EquipmentManager.instance.GetBlueprint (Mats.Type.shockBaton).meleeDamage, blueprint.basicDamage, MatManager.instance.blueprints [(int)Mats.Type.shockBaton].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.shockBaton).meleeDamage);
				melee = Mats.Type.shockBaton;
			} else if (equipment.Contains (Mats.Type.warhammer)) {
				meleeDamageText.text = Localize.Translate ("Melee damage: {0} DPS (basic {1} + {2} {3})", blueprint.basicDamage + EquipmentManager.instance.GetBlueprint (Mats.Type.warhammer).meleeDamage, blueprint.basicDamage, MatManager.instance.blueprints [(int)Mats.Type.warhammer].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.warhammer).meleeDamage);
				melee = Mats.Type.warhammer;
			} else if (equipment.Contains (Mats.Type.woodenBat)) {
                meleeDamageText.text = Localize.Translate ("Melee damage: {0} DPS (basic {1} + {2} {3})", blueprint.basicDamage + EquipmentManager.instance.GetBlueprint (Mats.Type.woodenBat).meleeDamage, blueprint.basicDamage, MatManager.instance.blueprints [(int)Mats.Type.woodenBat].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.woodenBat).meleeDamage);
                melee = Mats.Type.woodenBat;
			} else {
				// Without a melee weapon, vehicles show zero melee damage and other types their
				// floored basic damage.
				int meleeDamage = Mathf.FloorToInt (blueprint.basicDamage);
				if (blueprint.isVehicle) {
					meleeDamage = 0;
				}
				meleeDamageText.text = Localize.Translate ("Melee damage: {0} DPS", meleeDamage);
			}


			Mats.Type ranged = Mats.Type.none;
			if (equipment.Contains (Mats.Type.granadeLauncher)) {
				rangedDamageText.text = Localize.Translate ("Ranged damage: {0} DPS (basic {1} + {2} {3})", blueprint.basicDamage + EquipmentManager.instance.GetBlueprint (Mats.Type.granadeLauncher).rangedDamage, blueprint.basicDamage, MatManager.instance.blueprints [(int)Mats.Type.granadeLauncher].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.granadeLauncher).rangedDamage);
				ranged = Mats.Type.granadeLauncher;
			} else if (equipment.Contains (Mats.Type.rifle)) {
				rangedDamageText.text = Localize.Translate ("Ranged damage: {0} DPS (basic {1} + {2} {3})", blueprint.basicDamage + EquipmentManager.instance.GetBlueprint (Mats.Type.rifle).rangedDamage, blueprint.basicDamage, MatManager.instance.blueprints [(int)Mats.Type.rifle].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.rifle).rangedDamage);
				ranged = Mats.Type.rifle;
			} else if (equipment.Contains (Mats.Type.bow)) {
                rangedDamageText.text = Localize.Translate ("Ranged damage: {0} DPS (basic {1} + {2} {3})", blueprint.basicDamage + EquipmentManager.instance.GetBlueprint (Mats.Type.bow).rangedDamage, blueprint.basicDamage, MatManager.instance.blueprints [(int)Mats.Type.bow].TranslatedNameSingular (), EquipmentManager.instance.GetBlueprint (Mats.Type.bow).rangedDamage);
				ranged = Mats.Type.bow;
			} else {
                // Without a ranged weapon the group line shows zero ranged damage.
                rangedDamageText.text = Localize.Translate ("Ranged damage: {0} DPS", 0);
			}

			backpack.SetActive (equipment.Contains (Mats.Type.backpack));

			if (melee == Mats.Type.none) {
				meleeWeapon.gameObject.SetActive (false);
			} else {
				meleeWeapon.gameObject.SetActive (true);
				meleeWeapon.sprite = MatManager.instance.blueprints [(int)melee].icon;
			}
			if (blueprint.isVehicle) {
				ranged = Mats.Type.none;
			}
			if (ranged == Mats.Type.none) {
				rangedWeapon.gameObject.SetActive (false);
			} else {
				rangedWeapon.gameObject.SetActive (true);
				rangedWeapon.sprite = MatManager.instance.blueprints [(int)ranged].icon;
			}

			if (!blueprint.isPerson) {
				equipmentGroup.SetActive (false);
			} else {
				equipmentGroup.SetActive (true);
				for (int i = 0; i < equipmentIcons.Length; i++) {
					Mats.Type equipType = EquipmentManager.instance.blueprints [i].type;
					equipmentIcons [i].gameObject.SetActive (blueprint.equipable.Contains (equipType));
					if (equipment.Contains (equipType)) {
						equipmentIcons [i].color = colorOn;
					} else {
						equipmentIcons [i].color = colorOff;
					}
					equipmentIcons [i].transform.GetChild (0).gameObject.SetActive (equipmentIcons [i].color == colorOn);
				}
			}

			// Passing null skips the passenger damage sum in ShowVehicle, which needs a live
			// vehicle's crew.
			ShowVehicle (blueprint, null);

			// ready supplies

			if (blueprint.readySupplies.Count == 0) {
				readySuppliesObj.SetActive (false);
			} else {
				readySuppliesObj.SetActive (true);
				if (blueprint.readySupplies.Count > readySupplies.Length) {
					print ("ready supplies mismatch");
				}
				for (int i = 0; i < readySupplies.Length; i++) {
					if (i >= blueprint.readySupplies.Count) {
						readySupplies [i].gameObject.SetActive (false);
					} else {
						readySupplies [i].gameObject.SetActive (true);
						readySupplies [i].sprite = MatManager.instance.blueprints [(int)blueprint.readySupplies [i]].icon;
					}
				}
			}

		}
		/// <summary>
		/// Updates the count of an icon already prepared by PreFillMulti. Zero hides the whole
		/// icon, which fires OnDisable and so OnDeFocus; any other value shows the icon and writes
		/// the number.
		/// </summary>
		public void FillMulti (int amount)
		{
			if (amount == 0) {
				gameObject.SetActive (false);
				return;
			} else {
				gameObject.SetActive (true);
			}
			amountText.text = amount.ToString ();
		}
		/// <summary>
		/// The shadow always appears, but the info panel only when the icon holds a unit or a group
		/// type, so an empty slot from Fill(null) shows the shadow alone.
		/// </summary>
		public void OnFocus ()
		{
            if (unit == null && multiType == Unit.Type.none) {
                infoPanel.SetActive(false);
            } else {
				infoPanel.SetActive (true);
			}
			shadow.SetActive (true);
		}
		public void OnDeFocus ()
		{
			infoPanel.SetActive (false);
			shadow.SetActive (false);
		}
		/// <summary>
		/// Acts only in group mode. Collects the selected units whose type equals multiType, whose
		/// equipment count equals equip.Count and that hold every type in equip. Example: equip
		/// {rifle, backpack} matches a unit with exactly a rifle and a backpack, but not one that
		/// also wears armor, since its count is 3.
		/// </summary>
		public void ClickMulti ()
		{
			if(unit != null)
			{
				return;
			}
            List<Unit> units = new List<Unit>();

			for (int i = 0; i < Select.instance.selectedUnits.Count; i++) {
                Unit select = Select.instance.selectedUnits[i];
				if (multiType != select.type) {
					continue;
				}
				if (equip.Count != select.EquipmentCount ()) {
					continue;
				}
				int hit = 0;
				foreach (Mats.Type type in equip)
				{
					if (select.HasEquipment (type)) {
						hit++;
					}
				}
				if (hit == equip.Count) {
					units.Add(select);
				}
			}
			// With either Shift key held, the matching units are removed from the selection;
			// otherwise the selection is cleared and replaced by them. Each changed unit gets
			// UpdateSelector, and the unit menu is redrawn at the end.
			if (Input.GetKey (KeyCode.LeftShift) || Input.GetKey (KeyCode.RightShift)) {
				foreach (Unit select in units) {
					Select.instance.RemoveUnitFromSelection(select);
					Ground.instance.unitSpawner.UpdateSelector(select);
				}
			} else {
				Select.instance.ClearUnitSelection();
				foreach (Unit select in units) {
					Select.instance.AddUnitToSelection(select, false);
                    Ground.instance.unitSpawner.UpdateSelector(select);
                }
			}
			Select.instance.unitMenu.ShowInfo ();
		}
		/// <summary>
		/// Hides the panel and shadow whenever the icon is disabled, e.g. when FillMulti receives
		/// zero.
		/// </summary>
		private void OnDisable() {
			OnDeFocus ();
		}

		/// <summary>
		/// Vehicles get their capitalized name alone. For others a melee weapon sets the role to
		/// grunt, and a ranged weapon then overrides it, grenadier before marksman before archer.
		/// Armor adds a Heavy or Light prefix and switches to the uncapitalized name. Example:
		/// elite armor, warhammer and rifle give "Heavy &lt;name&gt; marksman".
		/// </summary>
		public static string UnitHeader(Unit.Type type, Mats.Type[] equipment)
		{
			string name = UnitManager.instance.blueprints [(int)type].TranslatedNameSingularCapital();
			if (UnitManager.instance.blueprints [(int)type].isVehicle == true) {
				return name;
			}

			string role = "";
			if (equipment.Contains (Mats.Type.woodenBat) || equipment.Contains (Mats.Type.warhammer) || equipment.Contains (Mats.Type.shockBaton)) {
				role = Localize.Translate ("grunt");
			}

			if (equipment.Contains (Mats.Type.granadeLauncher)) {
				role = Localize.Translate ("grenadier");
			} else if (equipment.Contains (Mats.Type.rifle)) {
				role = Localize.Translate ("marksman");
			} else if (equipment.Contains (Mats.Type.bow)) {
				role = Localize.Translate ("archer");
			}

			string armor = "";
			if (equipment.Contains (Mats.Type.eliteArmor)) {
				armor = Localize.Translate ("Heavy");
			} else if (equipment.Contains (Mats.Type.veteranArmor)) {
				armor = Localize.Translate ("Light");
			}

			if (armor != "") {
				return armor + " " + UnitManager.instance.blueprints [(int)type].TranslatedNameSingular () + " " + role;
			}
			return name + " " + role;
		}
        /// <summary>
        /// After a blank line, appends one sentence for the first weapon found in the order shock
        /// baton, warhammer, wooden bat, grenade launcher, rifle, bow, so melee wins here while
        /// UnitHeader lets ranged win; with no weapon the blueprint description comes back alone.
        /// </summary>
        public static string UnitDescription(Unit.Type type, Mats.Type[] equipment) {
            string descr = Localize.Translate(UnitManager.instance.blueprints[(int)type].description);

            if (equipment.Contains(Mats.Type.shockBaton)) {
				descr = descr + "\n\n" + Localize.Translate("Melee unit equiped with a shock baton.");
            } else if (equipment.Contains(Mats.Type.warhammer)) {
				descr = descr + "\n\n" + Localize.Translate("Melee unit equiped with a warhammer.");
            } else if (equipment.Contains(Mats.Type.woodenBat)) {
				descr = descr + "\n\n" + Localize.Translate("Melee unit equiped with a wooden bat.");
            } else if (equipment.Contains(Mats.Type.granadeLauncher)) {
				descr = descr + "\n\n" + Localize.Translate ("Ranged unit equiped with a grenade launcher. Grenades are reloaded from a box of explosives.");
            } else if (equipment.Contains(Mats.Type.rifle)) {
				descr = descr + "\n\n" + Localize.Translate ("Ranged unit equiped with a rifle. Rifle is reloaded from an ammo box.");
            } else if (equipment.Contains(Mats.Type.bow)) {
				descr = descr + "\n\n" + Localize.Translate ("A ranged unit equipped with a bow. Arrows are drawn from a quiver.");
            }

            return descr;
        }

        /// <summary>
        /// Hides the driver and passenger sections for non-vehicles. For vehicles it lists allowed
        /// driver types and, when crewCount is above 1, allowed passenger types and a capacity of
        /// crewCount minus one, e.g. crewCount 4 shows 3.
        /// </summary>
        void ShowVehicle (UnitBlueprint blueprint, Unit soloUnit)
		{
			if (blueprint.isVehicle == false) {
				driverGroup.SetActive (false);
				passengerGroup.SetActive (false);
				passengerCapacityText.gameObject.SetActive (false);
				return;
			}
			driverGroup.SetActive (true);
			driverText.text = Localize.Translate (blueprint.driversName);
			for (int i = 0; i < driverItems.Length; i++) {
				if (driverItems [i] != null) {
					driverItems [i].SetActive (blueprint.driverTypes.Contains ((Unit.Type)i));
				}
			}

			if (blueprint.crewCount == 1) {
				passengerGroup.SetActive (false);
				passengerCapacityText.gameObject.SetActive (false);
			} else {
				passengerGroup.SetActive (true);
				passengerCapacityText.gameObject.SetActive (true);
				for (int i = 0; i < passengerItems.Length; i++) {
					if (passengerItems [i] != null) {
						passengerItems [i].SetActive (blueprint.passangerTypes.Contains ((Unit.Type)i));
					}
				}

				passengerCapacityText.text = Localize.Translate ("Passenger capacity: {0}", blueprint.crewCount - 1);

				// For a live vehicle, crew members from index 1 onward have their ranged damage
				// floored and summed, leaving out crew[0]; a positive sum replaces the ranged line
				// written by Fill. Example: passengers at 4.7 and 3.2 give 4 + 3 = 7.
				if (soloUnit != null && soloUnit.crew!=null ) {
					int rangedDamage = 0;
					if (soloUnit.crew.Count > 1) {
						for (int k = 1; k < soloUnit.crew.Count; k++) {
							rangedDamage += Mathf.FloorToInt (soloUnit.crew [k].RangedDamage (true));
						}
					}
					if (rangedDamage > 0) {
						rangedDamageText.text = Localize.Translate ("Ranged damage: {0} DPS (passangers)", rangedDamage);
					}
				}
			}
		}
	}
}

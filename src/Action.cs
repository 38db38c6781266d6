/*
 * Holds the base class for unit actions, the action-type enum and two static lookups over that
 * enum. Subclasses override Advance, which a caller drives with a step time, and call Complete,
 * which hands the action back to its unit through CompleteAction. BeforeSave and AfterLoad are
 * hooks where subclasses turn object references into saved points and back again. Unit and
 * playingSound are non-serialized, so at this level only type survives a save.
 */
using System;
using UnityEngine;

namespace Brinetor{
[Serializable]
public class Action
{
	
	public Type type;
	/// <summary>
	/// Excluded from serialization, so this reference does not survive a save and has to be
	/// assigned again after loading.
	/// </summary>
	[NonSerialized]
	public Unit unit = null;
	[NonSerialized]
	public bool playingSound = false;

	/// <summary>
	/// Returns true for actions during which the unit should not be healed, and false for work,
	/// fighting, firing a cannon and none. Deploy, transfer, foundBuilding and boardSpaceShuttle
	/// are not listed, so they reach default, which logs and returns true.
	/// </summary>
	public static bool DontHealMe (Action.Type whileInAction) {
		switch (whileInAction) {
		case Type.moveTo:
		case Type.liberate:
		case Type.construct:
		case Type.deliverMats:
		case Type._available:
		case Type.equip:
		case Type.die:
		case Type.supplyHouse:
		case Type.collectRag:
		case Type.supplyAmmo:
		case Type.heal:
		case Type.inHospital:
		case Type.gatherResource:
		case Type.drive:
		case Type.pickupVehicle:
		case Type.follow:
		case Type.gatherResourceFree:
		case Type.getRepairs:
		case Type.waterField:
		case Type.harvestField:
		case Type.getHealing:
			return true;
		case Type.work:
		case Type.fightMelee:
		case Type.fightRanged:
		case Type.none:
		case Type.fightGiant:
		case Type.fireCannon:
			return false;
		default:
			Debug.Log ("todo " + whileInAction.ToString ());
			return true;
		}
	}
	/// <summary>
	/// Only construct, work, waterField and harvestField return true. Every other listed case
	/// breaks to the final return false, and only boardSpaceShuttle reaches the logging default.
	/// </summary>
	public static bool StopUnderAttack (Action.Type whileInAction) {
		switch (whileInAction) {
		case Type.construct:
			return true;
		case Type.work:
			return true;
		case Type.waterField:
			return true;
		case Type.harvestField:
			return true;
		case Type.moveTo:
			break;
		case Type.liberate:
			break;
		case Type.deliverMats:
			break;
		case Type._available:
			break;
		case Type.equip:
			break;
		case Type.fightMelee:
			break;
		case Type.die:
			break;
		case Type.supplyHouse:
			break;
		case Type.collectRag:
			break;
		case Type.fightRanged:
			break;
		case Type.supplyAmmo:
			break;
		case Type.heal:
			break;
		case Type.inHospital:
			break;
		case Type.gatherResource:
			break;
		case Type.drive:
			break;
		case Type.none:
			break;
		case Type.pickupVehicle:
			break;
		case Type.deploy:
			break;
		case Type.fightGiant:
			break;
		case Type.follow:
			break;
		case Type.gatherResourceFree:
			break;
		case Type.getRepairs:
			break;
		case Type.transfer:
			break;
		case Type.getHealing:
			break;
		case Type.fireCannon:
			break;
		case Type.foundBuilding:
			break;
		default:
			Debug.Log ("todo " + whileInAction.ToString ());
			break;
		}
		return false;
	}

	public virtual void Advance (float stepTime)
	{
	}
	public virtual bool IsStillValid ()
	{ //needed because units with actions might get killed
		return true;
	}
	/// <summary>
	/// With no unit attached this does nothing, so an unbound action completes without notifying
	/// anyone.
	/// </summary>
	public virtual void Complete() {
		
		if (unit != null) {
			unit.CompleteAction (this);
		}
	}

	public virtual void BeforeSave() {
	}
	public virtual void AfterLoad() {
	}
	public virtual string InfoText ()
	{
		return "";
	}

	/// <summary>
	/// Values are positional (moveTo is 0), so inserting an entry in the middle renumbers every
	/// later one.
	/// </summary>
	public enum Type
	{
		moveTo,
		liberate,
		construct,
		deliverMats,
		work,
		_available,
		equip,
		fightMelee,
		die,
		supplyHouse,
		collectRag,
		fightRanged,
		supplyAmmo,
		heal,
		inHospital,
		gatherResource,
		drive,
		none,
		pickupVehicle,
		deploy,
		fightGiant,
		follow,
		gatherResourceFree,
		getRepairs,
		waterField,
		harvestField,
		transfer,
		getHealing,
		fireCannon,
		foundBuilding,
		boardSpaceShuttle
	}


}}

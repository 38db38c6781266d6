/*
 * Moves a unit next to an open launch pad and, if the pad has room for it, adds the unit to the
 * pad's passengers and puts it on the pad's point. The action ends when the building stops being
 * open, or when the unit is beside the pad but the pad lacks room.
 */
using System;
using UnityEngine;

namespace Brinetor
{
[Serializable]
public class ActionBoardSpaceShuttle : ActionBuilding
{
	public ActionBoardSpaceShuttle (Unit unit, Building building)
	{
		type = Type.boardSpaceShuttle;
		
		this.unit = unit;
		this.building = building;
		
		buildingPoint = building.point;
		
		waitingOnRamp = false;
	}
	
	/// <summary>
	/// Each step stops if the pad is no longer open, and inserts a low-priority move next to the
	/// pad when the unit is not adjacent. Boarding is attempted only while waitingOnRamp is false,
	/// so a unit already added is not counted again.
	/// </summary>
	public override void Advance (float stepTime)
	{
		base.Advance(stepTime);
		if (building.status != Building.Status.open) {
			Complete();
			return;
		}
		if (!Point.NextTo(unit.point, building.point)) {
			unit.InsertMoveNextTo(unit.point, building.point, ActionMoveTo.MovePriority.low, 0.5f, this);
			return;
		}
		if (!waitingOnRamp) {
			LaunchPadBuilding lpb = building as LaunchPadBuilding;
			// If occupied space plus this unit's space exceeds passangerCapacity, the unit is not
			// added and the check below completes the action.
			if (lpb.OcupiedSpace() + lpb.SpaceOfUnit(unit) <= LaunchPadBuilding.passangerCapacity) {
				lpb.passengers.Add(unit);
				unit.point = building.point;
				waitingOnRamp = true;
			}
		}
		if (!waitingOnRamp) {
			Complete();
		}
	}

	public override string InfoText () {
		return Localize.Translate ("entering space shuttle");
	}
	
	/// <summary>
	/// Serialized flag that records the unit has already been added to the pad's passengers.
	/// </summary>
	public bool waitingOnRamp;

	public override void AfterLoad () {
		base.AfterLoad ();
	}

	public override void BeforeSave () {
		base.BeforeSave ();
	}

	public override bool IsStillValid() {
		if (building == null || building.status != Building.Status.open) {
			return false;
		}
		return base.IsStillValid (); //for removed units
	}
}
}

/*
 * Has a worker operate a cannon building: it reloads from the building's storage, picks targets
 * near the building and fires at them. Damage and rounds per shot come from the building's
 * blueprint. The worker is first sent to construct an unfinished cannon or to walk onto the
 * building. When loaded rounds and stored ammunition fall short, or no target is found,
 * LookForAmmo may queue a fetch from another building and a delivery back, and this action
 * completes.
 */
using UnityEngine;

namespace Brinetor
{
	[System.Serializable]
	public class ActionFireCannon : ActionBuilding
	{
		/// <summary>
		/// Unlike the other fight actions, aim is reset to zero after a shot, so the overshoot is
		/// not carried over.
		/// </summary>
		float aim = 0.0f;
		/// <summary>
		/// Starting at 0 makes the first ready step search at once; after a search it counts down
		/// from 10, so a new search comes on every eleventh ready step.
		/// </summary>
		int timeToReaim = 0;
		[System.NonSerialized] public Point target;
		// Constructors:
		public ActionFireCannon (Unit unit, Building building)
		{
			type = Type.fireCannon;
			this.unit = unit;
			this.building = building;
			this.buildingPoint = building.point;
		}
		
		// Methods:
		public override void Advance(float stepTime) 
		{
			base.Advance(stepTime);
			
			playingSound = false;
			
			// Without a workplace the unit has no cannon to run.
			if (unit.GetWorkplace() == null) {Complete (); return;}
			if (building.status == Building.Status.construction) {
				unit.actions.Insert(0, new ActionConstruct (unit, building));
				return;	
			}
			
			// There is no return here: the move is queued ahead, but this step still reloads and
			// may fire.
			if (unit.point != building.point) {
				unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, this);
			}
			StorageBuilding cannon = building as StorageBuilding;
			BuildingBlueprint bbp = cannon.GetBlueprint();
			
			// Reloading happens only when fewer rounds than one shot remain, and sets the count to
			// one stored item's ammo value instead of adding to it.
			if (cannon.ammo < bbp.roundsPerShot 
				&& cannon.storage.NumOfMats(bbp.usingAmmo, MatContainer.MatAmountParam.stored) > 0)					
			{
				cannon.storage.RemoveMats(bbp.usingAmmo, 1);
				cannon.ammo = MatManager.instance.blueprints[(int)bbp.usingAmmo].ammo;
			} 
			
			// Still short after reloading, so the worker tries to arrange a supply run and then
			// stops.
			if (cannon.ammo < bbp.roundsPerShot) {
				LookForAmmo(cannon);
				Complete();
				return;
			}
			
			aim += stepTime;
			if (aim >= 1) {
				timeToReaim --;
				Giant g = null;
				if (timeToReaim < 0) {
				Point p;
				if (EnemyManager.instance.NearestEnemy(building.point, bbp.rangedRange, out p, out g))
				{
					if (g == null)target = p;
					else target = g.point;	
				}
				
				if (target == null)
				{
					LookForAmmo(cannon);
					Complete();
					return;
				}
				timeToReaim = 10;
				}
				// Attack:
				if (target == null){
					LookForAmmo(cannon);
					return;
				}
				cannon.ammo -= bbp.roundsPerShot;
				aim = 0f;
				
				float damage = bbp.rangedDamage;
				if (bbp.usingAmmo == Mats.Type.quiver) SimManager.instance.sim.simData.arrowsShot += bbp.roundsPerShot;
				else if (bbp.usingAmmo == Mats.Type.ammoBox) SimManager.instance.sim.simData.bulletsShot += bbp.roundsPerShot;
				else if (bbp.usingAmmo == Mats.Type.explosives) SimManager.instance.sim.simData.granadesShot += bbp.roundsPerShot;
				SimManager.instance.sim.horde.InflictDamage(target, damage);
				SimManager.instance.sim.areas.GetAreaFromWorldPoint(building.point).DrawBlood();
				
				// Once the target point has neither enemies nor a live giant, the target is
				// cleared and the countdown zeroed, so the next ready step searches again.
				if (!SimManager.instance.sim.horde.EnemyPresent(target) && (SimManager.instance.sim.horde.giants.GetGiant(target) == null 
				                                                            || SimManager.instance.sim.horde.giants.GetGiant(target).Health() == 0))
					{target = null; timeToReaim = 0; return;}
			}
			
		}
		
		/// <summary>
		/// Needs free room in both the cannon's storage and the unit's container. On finding a
		/// source it completes this action and appends a pickup and a delivery, both sized to the
		/// unit's free capacity, then returns true; otherwise it returns false.
		/// </summary>
		bool LookForAmmo(StorageBuilding cannon) {
			BuildingBlueprint bbp = cannon.GetBlueprint();
			int unitStorage = unit.mats.TotalFreeCapacity();
			if (cannon.storage.TotalFreeCapacity() > 0 && unitStorage > 0) {
				if (SimManager.instance.sim.areas.LookForResourceInBuildings(buildingPoint, ActionConstruct.lookForMatRange, bbp.usingAmmo, building.type, out StorageBuilding source)) {
					Complete();
					unit.actions.Add(new ActionDeliverMats(unit, source, ActionDeliverMats.DeliverDirection.fromBuilding, bbp.usingAmmo, unitStorage));
					unit.actions.Add(new ActionDeliverMats(unit, building, ActionDeliverMats.DeliverDirection.toBuilding, bbp.usingAmmo, unitStorage));
					return true;
				}
			}
			return false;
		}
		
		public override string InfoText() {
			return Localize.Translate("firing {0}, ammunition: {1}", BuildingManager.instance.blueprints[(int)building.type].TranslatedNameSingular(), (building as StorageBuilding).ammo.ToString());
		}
		
		public override void AfterLoad() {
			base.AfterLoad();
		}
		
		public override void BeforeSave() {
			base.BeforeSave();
		}
	}
}

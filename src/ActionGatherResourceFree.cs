/*
 * Gathers a resource for a unit with no building attached, searching from the unit's own position
 * within MatManager.resourceSearchDistance. It walks to the nearest resource cell and chops for
 * the shared ActionGatherResource.choppingTime per unit of material. The cell's remaining count
 * goes down with each chop until the cell turns arid. The action stops after amount units, or
 * earlier when the cell runs out, the inventory fills, or no reachable resource is found.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionGatherResourceFree : Action
	{
		private float chopping;
		
		/// <summary>
		/// Not saved; AfterLoad clears it so the nearest resource is searched again after loading.
		/// </summary>
		[NonSerialized]
		private Point gatherPoint;

		public Mats.Type matType;
		/// <summary>
		/// Units still to gather; the constructors without an explicit amount default it to the
		/// unit's carrying capacity.
		/// </summary>
		public int amount;
		
		public ActionGatherResourceFree(Unit unit, Mats.Type matType)
		{
			this.type     = Action.Type.gatherResourceFree;
			this.unit     = unit;
			this.matType  = matType;
			this.chopping = 0;
			this.amount   = unit.mats.capacity;
		}
		
		/// <summary>
		/// Supplying a gatherPoint skips the first nearest-resource search.
		/// </summary>
		public ActionGatherResourceFree(Unit unit, Mats.Type matType, Point gatherPoint)
		{
			this.type        = Action.Type.gatherResourceFree;
			this.unit        = unit;
			this.matType     = matType;
			this.chopping    = 0;
			this.gatherPoint = gatherPoint;
			this.amount      = unit.mats.capacity;
		}
		
		public ActionGatherResourceFree(Unit unit, Mats.Type matType, Point gatherPoint, int amount)
		{
			this.type        = Action.Type.gatherResourceFree;
			this.unit        = unit;
			this.matType     = matType;
			this.chopping    = 0;
			this.gatherPoint = gatherPoint;
			this.amount      = amount;
		}
	
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			playingSound = false;
			
			if(gatherPoint == null)
			{
				gatherPoint = SimManager.instance.sim.areas.FindNearestResource(unit.point, matType, MatManager.resourceSearchDistance);
			}
			
			if(gatherPoint == null)
			{
				Complete();
				return;
			}
			
			// Cells a ground unit can enter are gathered by standing on them; blocked cells are
			// gathered from nearby.
			if(UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, gatherPoint) == true)
			{
				if(unit.point != gatherPoint)
				{
					unit.InsertMoveTo(gatherPoint, ActionMoveTo.MovePriority.low, 0.4f, this);
					return;
				}
			}
			else
			{
				if(Point.Distance(unit.point, gatherPoint) > 1.75f) // 1.75 = diagonal, to allow to mine out of tree without moving
				{
					// Asks for a ground-accessible cell near the resource, searched relative to
					// the unit's position; with none, the resource is unreachable and the action
					// ends.
					Point destination = Point.NearestAccesible(gatherPoint, unit.point, UnitBlueprint.MovementType.ground);
					if(destination == null)
					{
						Complete();
						return;
					}
					unit.InsertMoveTo(destination, ActionMoveTo.MovePriority.low, this);
					return;
				}
			}
			
			chopping += stepTime;
			if(chopping < ActionGatherResource.choppingTime)
			{
				unit.worldX = gatherPoint.x + 0.5f;
				unit.worldZ = gatherPoint.y + 0.5f;
				playingSound = true;
			}
			else
			{
				chopping = 0;
				int    diffID;
				Biome biome = Grid.instance.GetBiome(gatherPoint, out diffID);
				
				if(diffID == 0)
				{
					Complete();
					return;
				}
				if(biome == null)
				{
					Complete();
					return;
				}
				if(biome.resource != matType)
				{
					Complete();
					return;
				}
				
				// Unlike the building version, a full inventory ends the action here rather than
				// triggering a delivery.
				if(unit.mats.TotalFreeCapacity() == 0)
				{
					Complete();
					return;
				}
				unit.mats.AddMats(biome.resource, 1);
				
				Diffs.Diff(gatherPoint, biome.type, diffID - 1);
				
				// The last unit of a cell (count 1) turns it arid, refreshes its surroundings and
				// clears gatherPoint.
				if(diffID < 2)
				{
					Diffs.Diff(gatherPoint, Biome.BiomeType.arid, 0);
					Ground.instance.environs.DiffChanged(gatherPoint);
					gatherPoint = null;

					Complete();
				}
				
				// Ends once the requested amount has been taken. For example, amount 3 gives three
				// chops.
				amount--;
				
				if(amount < 1)
				{
					Complete();
					return;
				}
			}
		}
			
		public override String InfoText()
		{
			return Localize.Translate("gather {0}", MatManager.instance.blueprints[(int)matType].TranslatedNamePlural());
		}
		
		public override void AfterLoad()
		{
			base.AfterLoad();
			gatherPoint = null;
		}
	}
}

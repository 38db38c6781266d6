/*
 * Runs the work cycle of a unit employed at a gathering building. Each Advance first makes sure
 * the building is built and its storage still has room for its resource. It then finds the nearest
 * resource cell within the blueprint's service reach and walks there, and chops for choppingTime
 * per unit of material. Each chop takes one from the cell's remaining count. When the unit's
 * inventory is full it queues a delivery back to the building. The chop timer and the cached
 * gather cell carry over between Advance calls.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionGatherResource : ActionBuilding
	{
		/// <summary>
		/// Shared with ActionGatherResourceFree, which reads the same chop duration.
		/// </summary>
		[NonSerialized]
		public  static float choppingTime = 1.0f;

		private float chopping;
		
		/// <summary>
		/// Not saved; AfterLoad clears it so a fresh search runs after loading.
		/// </summary>
		[NonSerialized]
		private Point gatherPoint;
	
		public ActionGatherResource(Unit unit, Building building)
		{
			this.type     = Action.Type.gatherResource;
			this.unit     = unit;
			this.building = building;
			this.buildingPoint = building.point;
			this.chopping = 0;
		}
	
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			playingSound = false;
			
			if(unit.GetWorkplace() == null)
			{
				Complete();
				return;
			}
			
			if(building.status == Building.Status.construction)
			{
				// Inserted at index 0 so construction runs before this action; this action stays
				// queued and resumes afterwards.
				unit.actions.Insert(0, new ActionConstruct(unit, building));
				return;
			}
			
			StorageBuilding storageBuilding = building as StorageBuilding;
			
			// Finishes as soon as the building's storage has no free room left for its gather
			// resource.
			if(storageBuilding.storage.NumOfMats(building.GetBlueprint().gatherResource, MatContainer.MatAmountParam.freeStorage) == 0)
			{
				Complete();
				return;
			}
			
			// choose where to work
			if(unit.mats.TotalFreeCapacity() > 0)
			{
				if(gatherPoint == null)
				{
					gatherPoint = SimManager.instance.sim.areas.FindNearestResource(building.point, building.GetBlueprint().gatherResource, building.GetBlueprint().serviceReach);
				}
				
				if(gatherPoint == null)
				{
					Complete();
					return;
				}
				
				// Passable cells must be stood on; impassable ones such as trees are worked from
				// within 1.5, which still includes a diagonal neighbour at about 1.41.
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
					if(Point.Distance(unit.point, gatherPoint) > 1.5f)
					{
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

				// The timer builds up across steps; with choppingTime 1.0 and steps of 0.25, steps
				// one to three only animate and the fourth yields material.
				chopping += stepTime;
				if(chopping < choppingTime)
				{
					unit.worldX = gatherPoint.x + 0.5f;
					unit.worldZ = gatherPoint.y + 0.5f;
					playingSound = true;
				}
				else
				{
					chopping = 0;
					int    diffID;
					// diffID serves as the cell's remaining count; 0 means nothing is left to
					// take.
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
					if(biome.resource != building.GetBlueprint().gatherResource)
					{
						Complete();
						return;
					}
					
					// Does not complete here; the next Advance finds no free capacity and takes
					// the delivery branch instead.
					if(unit.mats.TotalFreeCapacity() == 0)
					{	
						return;
					}
					unit.mats.AddMats(biome.resource, 1);
					
					Diffs.Diff(gatherPoint, biome.type, diffID - 1);
					
					// For example, a cell at 3 goes to 2, then 1, and the chop at 1 writes 0 and
					// then arid, so the cell is cleared and the next Advance searches for a new
					// cell.
					if(diffID < 2)
					{
						Diffs.Diff(gatherPoint, Biome.BiomeType.arid, 0);
						Ground.instance.environs.DiffChanged(gatherPoint);
						gatherPoint = null;
					}
				}
			}
			else // go back to deliver resource
			{
				if(storageBuilding.storage.NumOfMats(building.GetBlueprint().gatherResource, MatContainer.MatAmountParam.freeStorage) == 0)
				{
					unit.EmptyStorageBuilding(storageBuilding);
				}
				else
				{
					// Inserted at the front so delivery of a full load (the unit's capacity) runs
					// next, after which gathering resumes.
					unit.actions.Insert(0, new ActionDeliverMats(unit, storageBuilding, ActionDeliverMats.DeliverDirection.toBuilding, building.GetBlueprint().gatherResource, unit.mats.capacity));
					return;
				}
			}
		}
			
		public override String InfoText()
		{
			return Localize.Translate("gather {0} in {1}", MatManager.instance.blueprints[(int)building.GetBlueprint().gatherResource].TranslatedNamePlural(), BuildingManager.instance.blueprints[(int)building.type].TranslatedNameSingular());
		}
				
		public override void AfterLoad()
		{
			base.AfterLoad();
			gatherPoint = null;
		}
	}
}

/*
 * Walks a unit onto a target cell and founds a building there in a single step, then completes. If
 * the cell is a tree and the building's blueprint does not keep trees standing, the tree is first
 * turned into arid ground. Founding a farm also lays fields on every grass cell of the 3x3 block
 * around it.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionFoundBuilding : Action
	{
		public Point         point;
		public Building.Type buildingType;
	
		public ActionFoundBuilding(Unit unit, Point point, Building.Type buildingType)
		{
			this.type          = Action.Type.foundBuilding;
			this.unit          = unit;
			this.point         = point;
			this.buildingType  = buildingType;
		}
	
		public override void Advance(float stepTime)
		{
			if(unit.point != point)
			{
				// Returns without doing more this step, so the position check runs again on each
				// later Advance until the unit stands on the point.
				unit.InsertMoveTo(point, ActionMoveTo.MovePriority.low, 0.4f, this);
				return;
			}

			Biome biome = Grid.instance.GetBiome(point);
			if(biome != null)
			{
				if(biome.type == Biome.BiomeType.tree)
				{
					if(!BuildingManager.instance.blueprints[(int)buildingType].leaveTreeStanding)
					{
						// Clears the tree by rewriting the cell as arid with value 0 before the
						// building is placed.
						Diffs.Diff(point, Biome.BiomeType.arid, 0);
					}
				}
			}
			
			BuildingManager.instance.AddBuilding(point, buildingType);
			if(buildingType == Building.Type.farm)
			{
				// Covers point.x-1 to point.x+1 and likewise in y; for a farm at (5,5) that is
				// cells 4..6 on each axis, nine cells including the farm's own.
				for(int x = point.x - 1; x < point.x + 2; x++)
				{
					for(int y = point.y - 1; y < point.y + 2; y++)
					{
						Point p = new Point(x, y);
						if(Grid.instance.GetBiome(p) != null && Grid.instance.GetBiome(p).type == Biome.BiomeType.grass)
						{
							BuildingManager.instance.AddBuilding(p, Building.Type.field);
						}
					}
				}
			}
			Complete();
			return;
		}
			
		public override String InfoText()
		{
			return Localize.Translate("found {0}", BuildingManager.instance.blueprints[(int)buildingType].TranslatedNameSingular());
		}
		
		public override void AfterLoad()
		{
			base.AfterLoad();
		}

		public override void BeforeSave()
		{
			base.BeforeSave();
		}
		
		/// <summary>
		/// The action is dropped if it has no point or if a building already occupies the point,
		/// for example one founded there first by another unit.
		/// </summary>
		public override bool IsStillValid()
		{
			if(point == null)
			{
				return false;
			}
			
			if(BuildingManager.instance.GetBuilding(point) != null)
			{
				return false;
			}
			
			return base.IsStillValid();
		}
		
		public override void Complete()
		{
			base.Complete();
		}
	}
}

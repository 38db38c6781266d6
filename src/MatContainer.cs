/*
 * Material storage kept as three parallel arrays indexed by material type: stored counts, per-type
 * limits and enabled flags, all under one total capacity. Limits act as reservations, and the
 * limit setters rebalance them so enabled limits add up to no more than capacity. TransferMats and
 * TransferableMats move or report only what fits both the taker's limit for that type and its free
 * total capacity. The constructors and load checks force index 0 empty, disabled and limited to 0.
 * After loading, AfterLoad and AfterLoadBuildingCheck bring saved arrays in line with the current
 * material count and the building's blueprint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Brinetor
{
	[Serializable]
	public class MatContainer 
	{
		/// <summary>
		/// Amount held per material type, read through NumOfMats.
		/// </summary>
		int[] stored;
		public int capacity;
		/// <summary>
		/// Per-type ceiling on the stored amount; only enabled types count toward TotalLimits.
		/// </summary>
		int[] limits;
		public bool[] enabled;

		public enum MatAmountParam {stored, limit, available, freeStorage}

		public MatContainer(int capacity)
		{
			int mats = MatManager.NumOfMatTypes();

			stored = new int[mats];
			limits = new int[mats];
			enabled = new bool[mats];
			this.capacity = capacity;

			// Even default share per type, rounded down: capacity 100 across 8 types gives 12
			// each, after which index 0 is reset to 0.
			int def = capacity / mats;
			for(int i = 0; i < mats; i++)
			{
				limits[i] = def;
				enabled[i] = true;
			}
			limits[0] = 0;
			enabled[0] = false;
			stored[0] = 0;
		}

		public MatContainer(BuildingBlueprint blueprint)
		{
			int num = MatManager.NumOfMatTypes();

			stored = new int[num];
			limits = new int[num];
			enabled = new bool[num];
			capacity = blueprint.storageCapacity;

			for(int i = 0; i < num; i++)
			{
				limits[i] = blueprint.storageDefaultValues[i].limit;
				enabled[i] = blueprint.storageDefaultValues[i].enabled;
			}
			limits[0] = 0;
			stored[0] = 0;
			enabled[0] = false;
		}

		public void AfterLoad()
		{
			int num = MatManager.NumOfMatTypes();
			// Resizes only when the material count changed. Existing entries keep their index, and
			// new types start with nothing stored, limit 0 and enabled.
			if(stored.Length != num)
			{
				int oldCount = stored.Length;
				var storedCopy = new int[oldCount];
				for(int i = 0; i < stored.Length; i++)
				{
					storedCopy[i] = stored[i];
				}
				stored = new int[num];
				for(int i = 0; i < oldCount && i < num; i++)
				{
					stored[i] = storedCopy[i];
				}
				for(int i = 0; i < limits.Length; i++)
				{
					storedCopy[i] = limits[i];
				}
				limits = new int[num];
				for(int i = 0; i < oldCount && i < num; i++)
				{
					limits[i] = storedCopy[i];
				}

				var enabledCopy = new bool[oldCount];
				for(int i = 0; i < enabled.Length; i++)
				{
					enabledCopy[i] = enabled[i];
				}
				enabled = new bool[num];
				for(int i = 0; i < num; i++)
				{
					enabled[i] = true;
				}
				for(int i = 0; i < oldCount && i < num; i++)
				{
					enabled[i] = enabledCopy[i];
				}
			}
			// Applied whether or not a resize happened.
			limits[0] = 0;
			enabled[0] = false;
			stored[0] = 0;
		}

		// Illegal things that could have been passed on save data
		public void AfterLoadBuildingCheck(Building building)
		{
			var blueprint = building.GetBlueprint();
			// Capacity always comes from the current blueprint, not the saved value.
			capacity = blueprint.storageCapacity;
			for(int i = 0; i < MatManager.NumOfMatTypes(); i++)
			{
				if(!blueprint.storageDefaultValues[i].allowed)
				{
					if(stored[i] > 0)
					{
						stored[i] = 0;
					}
					if(limits[i] > 0)
					{
						limits[i] = 0;
					}
					enabled[i] = false;
				}
			}
			limits[0] = 0;
			enabled[0] = false;
			stored[0] = 0;
		}

		// Query amounts
		public int NumOfMats(Mats.Type type, MatContainer.MatAmountParam param = MatContainer.MatAmountParam.stored)
		{
			return NumOfMats((int)type, param);
		}

		public int NumOfMats(int index, MatContainer.MatAmountParam param = MatContainer.MatAmountParam.stored)
		{
			switch(param)
			{
				case MatAmountParam.stored:
				{
					return stored[index];
				}
				case MatAmountParam.limit:
				{
					return limits[index];
				}
				case MatAmountParam.available:
				{
					// Disabled types report nothing available, even if they still hold stock.
					if(!enabled[index]) return 0;
					int avalaible = stored[index];
					if(avalaible < 0) return 0;
					return avalaible;
				}
				case MatAmountParam.freeStorage:
				{
					if(!enabled[index]) return 0;
					// Headroom under the limit, clamped to 0..limit: limit 20 with 25 stored gives
					// 0, and limit 20 with 5 stored gives 15.
					int free = limits[index] - stored[index];
					if(free < 0) return 0;
					if(free > limits[index]) return limits[index];
					return free;
				}
			}
			Debug.Log("not impl");
			return 0;
		}

		public int TotalNumOfMats()
		{
			int total = 0;
			foreach (var amount in stored)
			{
				total += amount;
			}

			return total;
		}

		public bool FullCapacity()
		{
			// Counts stock of every type, disabled ones included.
			return TotalNumOfMats() >= capacity;
		}

		public int FreeCapacity(List<Mats.Type> mats)
		{
			int total = 0;
			foreach(var type in mats)
			{
				total += NumOfMats((int)type, MatAmountParam.freeStorage);
			}

			return total;
		}

		public int TotalFreeCapacity()
		{
			return capacity - TotalNumOfMats();
		}

		public int ReservesFreeCapacity()
		{
			// Enabled limits minus all stored stock; TotalFreeCapacity instead measures against
			// capacity.
			return TotalLimits() - TotalNumOfMats();
		}

		// Limits
		public int GetLimit(Mats.Type forMat)
		{
			return limits[(int)forMat];
		}

		public void SetLimit(Mats.Type forMat, int value)
		{
			SetLimit((int)forMat, value);
		}

		public void ForceLimit(int forMat, int value)
		{
			// Writes directly, with no clamping, enabled check or rebalancing of other types.
			limits[forMat] = value;
		}

		public void SetLimit(int forMat, int value)
		{
			// First disables, and zeroes the limits of, types whose tech is locked, and types
			// outside the demo when a demo runs outside the intro.
			for(int a = 0; a < MatManager.NumOfMatTypes(); a++)
			{
				if(!Tech.TechUnlocked(MatManager.instance.blueprints[a].dependsOnTech))
				{
					enabled[a] = false;
				}
				if(GameManager.instance.isDemo && !MatManager.instance.blueprints[a].isInDemo && !SimManager.instance.sim.simData.isIntro)
				{
					enabled[a] = false;
				}
				if(!enabled[a])
				{
					limits[a] = 0;
				}
			}

			NumOfEnabledMats();

			// Clamped to 0..capacity before the other types are squeezed.
			limits[forMat] = Math.Clamp(value, 0, capacity);
			
			int fail = 0;
			// Each pass lowers every other enabled limit above 5 by one, giving up after
			// capacity*2 passes.
			while(TotalLimits() > capacity)
			{
				for(int i = 0; i < limits.Length; i++)
				{
					if(enabled[i] && i != forMat)
					{
						if(limits[i] > 5)
						{
							limits[i] --;
						}
					}
				}

				fail ++;
				if(fail > capacity * 2)
				{
					break;
				}
			}

			// Then the requested type itself gives way until the total is strictly below capacity.
			while (TotalLimits() >= capacity)
			{
				limits[forMat] --;
			}

			for(int i = 0; i < MatManager.NumOfMatTypes(); i++)
			{
				if(enabled[i])
				{
					// Afterwards, enabled types are raised to a floor of 5, which can raise the
					// total again.
					if(limits[i] < 5) limits[i] = 5;
				}
			}
		}

		public void SetLimitWithSteps(int forMat, int value)
		{
			for(int a = 0; a < MatManager.NumOfMatTypes(); a++)
			{
				if(!Tech.TechUnlocked(MatManager.instance.blueprints[a].dependsOnTech))
				{
					enabled[a] = false;
				}
				if(GameManager.instance.isDemo && !MatManager.instance.blueprints[a].isInDemo && !SimManager.instance.sim.simData.isIntro)
				{
					enabled[a] = false;
				}
				if(!enabled[a])
				{
					limits[a] = 0;
				}
			}

			var enabledNum = NumOfEnabledMats();
			// The step comes from capacity/40, rounded up to 1, 2, 5, 10, 20, 50 or 100, then
			// lowered as more types are enabled: capacity 400 gives 10, and with 7 enabled types
			// it drops to 5.
			var oneTicketVal = (float)capacity / 40f;
			int step = 1;
			if(oneTicketVal <= 1f)
			{
				step = 1;
			}
			else if(oneTicketVal <= 2)
			{
				step = 2;
			}
			else if(oneTicketVal <= 5)
			{
				step = 5;
			}
			else if(oneTicketVal <= 10)
			{
				step = 10;
			}
			else if(oneTicketVal <= 20)
			{
				step = 20;
			}
			else if(oneTicketVal <= 50)
			{
				step = 50;
			}
			else
			{
				step = 100;
			}
			if(enabledNum > 3 && step > 50) { step = 50; }
			if(enabledNum > 4 && step > 20) { step = 20; }
			if(enabledNum > 5 && step > 10) { step  = 10; }
			if(enabledNum > 6 && step > 5) { step = 5; }
			if(enabledNum > 7 && step > 2) {step = 2;}
			if(enabledNum > 8 && step > 1) { step = 1; }

			// Floor for the other types while squeezing: the even share capacity/enabledNum, but
			// no more than the step.
			var minLim = capacity / enabledNum;
			if(minLim > step)
			{
				minLim = step;
			}

			limits[forMat] = Math.Clamp(value, 0, capacity);
			
			int fail = 0;
			bool stepIgnored = false;
			// stepIgnored records that the other limits or the requested one had to give way.
			if(TotalLimits() > capacity) stepIgnored = true;
			while(TotalLimits() > capacity)
			{
				for(int i = 0; i < limits.Length; i++)
				{
					if(enabled[i] && i != forMat)
					{
						if(limits[i] > minLim)
						{
							limits[i] --;
						}
						stepIgnored = true;
					}
				}

				fail ++;
				if(fail > capacity * 2)
				{
					break;
				}
			}

			while (TotalLimits() >= capacity)
			{
				limits[forMat] --;
				stepIgnored = true;
			}

			for(int i = 0; i < MatManager.NumOfMatTypes(); i++)
			{
				if(enabled[i])
				{
					if(limits[i] > step)
					{
						// Limits above the step are rounded down to a multiple of it (47 with step
						// 10 becomes 40), then held at no less than the step and minLim; every
						// enabled limit keeps a floor of 5.
						limits[i] = Mathf.FloorToInt((float)limits[i] / (float)step) * step;

						if(limits[i] < step)
						{
							limits[i] = step;
						}
						if(limits[i] < minLim)
						{
							limits[i] = minLim;
						}
					}

					if(limits[i] < 5) limits[i] = 5;
				}
			}

			int afterStepTotalLimitVal = 0;
			for(int i = 0; i < MatManager.NumOfMatTypes(); i++)
			{
				if(enabled[i])
				{
					afterStepTotalLimitVal += limits[i];
				}
			}
			// If any squeezing happened, or rounding leaves less than one step per enabled type
			// unused, the requested type takes whatever capacity the others leave. E.g. capacity
			// 400, step 10, 4 enabled types totalling 390: 390 exceeds 360, so it gets 400 minus
			// the other three.
			if(stepIgnored || afterStepTotalLimitVal > capacity - step * enabledNum)
			{
				var tot = 0;
				for(int i = 0; i < MatManager.NumOfMatTypes(); i++)
				{
					if(enabled[i] && i != forMat)
					{
						tot += limits[i];
					}
				}
				limits[forMat] = capacity - tot;
			}
		}

		public void MaxAllLimits()
		{
			for(int i = 0; i < MatManager.NumOfMatTypes(); i++)
			{
				if(enabled[i])
				{
					// Each enabled type may then fill the whole capacity by itself, so the limits
					// can sum to more than capacity.
					limits[i] = capacity;
				}
				else 
				{
					limits[i] = 0;
				}
			}
		}

		int TotalLimits()
		{
			int tot = 0;
			// Sums enabled types only.
			for(int l = 0; l < MatManager.NumOfMatTypes(); l++)
			{
				if(enabled[l])
				{
					tot += limits[l];
				}
			}
			return tot;
		}


		// Transfer between
		public static int TransferMats(MatContainer giver, MatContainer taker, Mats.Type type, int amount)
		{
			// Receiver constraits - limits and capacity
			int freeTotalCapacity = taker.TotalFreeCapacity();
			if (freeTotalCapacity == 0) // No free capacity
			{
				return 0;
			}
			int givers = giver.NumOfMats((int)type, MatAmountParam.stored);
			if(givers == 0)	// Does not have any mats to give
			{
				return 0;
			}
			if(givers > amount)
			{
				givers = amount;
			}

			int MatTypeNum = (int)type;
			// Taker's headroom for this type, capped by its free total: limit 20 with 5 stored
			// gives 15, but with only 10 free overall it becomes 10.
			int freeLimited = taker.limits[MatTypeNum] - taker.NumOfMats(MatTypeNum, MatAmountParam.stored);
			if(freeTotalCapacity < freeLimited)
			{
				freeLimited = freeTotalCapacity;
			}
			if(freeLimited <= 0)
			{
				return 0;
			}
			// The result is the smallest of giver stock, requested amount, taker headroom and free
			// total. Giver stock is read as stored, so disabled types can still be given.
			if(freeLimited < givers)
			{
				givers = freeLimited;
			}
			
			// Transfer
			giver.stored[MatTypeNum] -= givers;
			taker.stored[MatTypeNum] += givers;

			return givers;
		}

		public static void TransferAllMats(MatContainer giver, MatContainer taker)
		{
			for(int i = 0; i < MatManager.NumOfMatTypes(); i++)
			{
				// Offers each type's full stock; whatever the taker can't fit stays with the
				// giver.
				TransferMats(giver, taker, (Mats.Type)i, giver.NumOfMats(i, MatAmountParam.stored));
			}
		}

		// Common functionality
		public int RemoveMats (Mats.Type type, int amount)
		{
			// Removes at most what is stored and returns the amount actually removed.
			if(stored[(int)type] >= amount)
			{
				stored[(int)type] -= amount;
				return amount;
			}
			
			int removed = stored[(int)type];
			stored[(int)type] = 0;
			return removed;
		}

		public void DestroyAllMats ()
		{
			for(int i = 0; i < stored.Length; i++)
			{
				stored[i] = 0;
			}
		}

		public void DestroyMatsOfType(Mats.Type type)
		{
			for(int i = 0; i < stored.Length; i++)
			{
				if(i == (int)type)
				{
					stored[i] = 0;
				}
			}
		}

		public void DestroyAllMatsExceptType(Mats.Type exceptType)
		{
			for(int i = 0; i < stored.Length; i++)
			{
				if(i != (int)exceptType)
				{
					stored[i] = 0;
				}
			}
		}

		public void DestroyAllMatsExceptType(Mats.Type[] exceptTypes)
		{
			for(int i = 0; i < stored.Length; i++)
			{
				if(!Enumerable.Contains(exceptTypes, (Mats.Type)i))
				{
					stored[i] = 0;
				}
			}
		}

		public int AddMats(Mats.Type type, int amount)
		{
			// Checks this type's count against the whole capacity, not the total across types.
			if(stored[(int)type] + amount <= capacity)
			{
				stored[(int)type] += amount;
				return amount;
			}

			// Returns the amount actually added, which is capacity minus the previous count when
			// capped.
			int notAdded = capacity - stored[(int)type];
			stored[(int)type] = capacity;
			return notAdded;
		}

		public bool ContainsMatForConstruction(Building ofBuilding)
		{
			var blueprint = BuildingManager.instance.blueprints[(int)ofBuilding.type];
			// Construction material index i is used as the material type index into stored.
			for(int i = 0; i < blueprint.ConstructionMaterials(ofBuilding.point).Length; i++)
			{
				if(ofBuilding.constructionSite.delivered[i] < blueprint.ConstructionMaterials(ofBuilding.point)[i])
				{
					if(stored[i] > 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		public int IndexOfFirstMatInStorage()
		{
			for(int i = 0; i < stored.Length; i++)
			{
				if(stored[i] > 0) return i;
			}

			// Returns -1 when nothing is stored; index 0 is included in the scan.
			return -1;
		}

		public int NumOfMatTypesCarrying()
		{
			int types = 0;
			foreach(int mat in stored)
			{
				if(mat > 0) types ++;
			}

			return types;
		}

		public void SetEnabled(Mats.Type type, bool value)
		{
			SetEnabled((int)type, value);
		}

		public void SetEnabled(int type, bool value)
		{
			// Disabling zeroes the limit. Enabling asks SetLimit for an even share that counts the
			// newly enabled type, which SetLimit then rebalances; e.g. capacity 200 with 4 enabled
			// gives 50.
			enabled[type] = value;
			if(!value)
			{
				limits[type] = 0;
			}
			else
			{
				var num = NumOfEnabledMats();
				SetLimit(type, capacity / num);
			}
		}

		public int NumOfEnabledMats()
		{
			var count = 0;
			for(int i2 = 0; i2 < MatManager.NumOfMatTypes(); i2++)
			{
				if(enabled[i2])
				{
					count++;
				}
			}
			return count;
		}

		public static int[] TransferableMats(MatContainer from, MatContainer to)
		{
			int size = MatManager.NumOfMatTypes();
			var mats = new int[size];
			for(int i = 0; i < size; i++)
			{
				// Per type, the smaller of what the source can offer (0 if disabled there) and the
				// target's headroom (0 if disabled there); nothing is moved.
				int available = from.NumOfMats(i, MatAmountParam.available);
				if(available == 0) continue;

				int free = to.NumOfMats(i, MatAmountParam.freeStorage);
				if(free == 0) continue;

				if(available > free) available = free;

				mats[i] = available;
			}

			return mats;
		}

		public static int TransferableMats(MatContainer from, MatContainer to, Mats.Type matType)
		{
			// Same rule as the array overload, for a single type.
			int available = from.NumOfMats(matType, MatAmountParam.available);
			if(available == 0) return 0;

			int free = to.NumOfMats(matType, MatAmountParam.freeStorage);
			if(free == 0) return 0;

			if(available > free) available = free;

			return available;
		}
	}
}

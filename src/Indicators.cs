/*
 * Keeps one pooled indicator per block of areas on the orbital view. ChangedX collects changed
 * area points, and Update snaps them to block corners. It then rebuilds a capped number of queued
 * blocks per frame: it creates, retextures or shrinks away each block's indicator. Block size
 * follows the orbital zoom level. After each rebuild pass, indicators that no longer sit on a
 * block corner are shrunk out, and the rest grow toward a zoom-scaled size. Clear returns every
 * indicator to the pool at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
	public class Indicators : MonoBehaviour
	{
		private void Update()
		{
			int processed = 0;
			int maxPerFrame;
			// An immediate change lifts the cap so the whole backlog drains this frame. Otherwise
			// at most ten blocks are rebuilt per frame, which spreads the cost.
			if (this.immediateChange)
			{
				maxPerFrame = 1000000;
			}
			else
			{
				maxPerFrame = 10;
			}
			this.immediateChange = false;
			// Blocks are blockSize by blockSize areas, keyed by their lower corner. For example,
			// zoom level 2 gives 3x3 blocks.
			int blockSize = Orbital.instance.orbitalCamera.zoomLevel + 1;
			foreach (AreaPoint areaPoint in this.changes)
			{
				AreaPoint item = this.Agregated(areaPoint, blockSize);
				// The queue is checked against the block corner, and each point is aggregated
				// again when dequeued, so any point in a block resolves to the same corner.
				if (!this.cleaned.Contains(item))
				{
					this.cleaned.Enqueue(areaPoint);
				}
			}
			this.changes.Clear();
			while (this.cleaned.Count > 0 && processed < maxPerFrame)
			{
				processed++;
				AreaPoint point = this.cleaned.Dequeue();
				point = this.Agregated(point, blockSize);
				// Gathers the block's areas from the corner: i steps along x and j along y.
				Area[] blockAreas = new Area[blockSize * blockSize];
				for (int i = 0; i < blockSize; i++)
				{
					for (int j = 0; j < blockSize; j++)
					{
						blockAreas[i * blockSize + j] = SimManager.instance.sim.areas.GetAreaByAreaPoint(new AreaPoint(point.x + i, point.y + j));
					}
				}
				// A block needs an indicator as soon as any one of its areas does not report
				// NoIndicator.
				bool noIndicator = true;
				foreach (Area area in blockAreas)
				{
					if (!area.NoIndicator())
					{
						noIndicator = false;
						break;
					}
				}
				Indicator indicator;
				// An existing indicator over an empty block starts shrinking and is dropped from
				// the map, and Shrink later returns it to the pool. A non-empty block gets
				// retextured. A missing indicator for a non-empty block is requested from the
				// pool, placed on the surface at the corner, turned toward the world origin,
				// textured and grown from zero.
				if (this.indicators.TryGetValue(point, out indicator))
				{
					if (noIndicator)
					{
						indicator.shrink.ShrinkInit();
						this.indicators.Remove(point);
					}
					else
					{
						this.Texturize(indicator, blockAreas);
					}
				}
				else if (!noIndicator)
				{
					indicator = this.poolUnits.Request(this.masterUnits).GetComponent<Indicator>();
					indicator.areaPoint = point;
					indicator.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(Area.AreaToPoint(point), 0);
					indicator.transform.LookAt(Vector3.zero, Vector3.up);
					this.Texturize(indicator, blockAreas);
					indicator.grow.GrowFromZero();
					this.indicators.Add(point, indicator);
				}
			}
			// After a zoom change, indicators whose stored point is not a corner of the current
			// grid are shrunk and dropped. For example, (3,4) with blockSize 2 aggregates to
			// (2,4). Removal waits for toRemove because the dictionary cannot change while it is
			// being enumerated.
			this.toRemove.Clear();
			// The target size scales with block size. For example, zoom level 1 gives 80.
			float targetSize = 40f * (Orbital.instance.orbitalCamera.zoomLevel + 1);
			foreach (KeyValuePair<AreaPoint, Indicator> keyValuePair in this.indicators)
			{
				AreaPoint corner = this.Agregated(keyValuePair.Value.areaPoint, blockSize);
				if (keyValuePair.Value.areaPoint != corner)
				{
					keyValuePair.Value.shrink.ShrinkInit();
					this.toRemove.Add(keyValuePair.Value.areaPoint);
				}
				else
				{
					keyValuePair.Value.grow.GrowTo(targetSize);
				}
			}
			foreach (AreaPoint key in this.toRemove)
			{
				this.indicators.Remove(key);
			}
		}

		private AreaPoint Agregated(AreaPoint point, int agregateLevel)
		{
			// Integer division snaps non-negative coordinates down to the block corner, so (7,5)
			// at level 3 gives (6,3). Negative coordinates round toward zero instead.
			return new AreaPoint(point.x / agregateLevel * agregateLevel, point.y / agregateLevel * agregateLevel);
		}

		/// <summary>
		/// Merges the block's areas into three flags and a unit total, picks one of eight material
		/// arrays from the flags, and indexes it with UnitTexture. The H0 arrays serve blocks with
		/// buildings and the H1 arrays blocks without. Every array needs at least four entries.
		/// </summary>
		public void Texturize(Indicator indicator, Area[] areas)
		{
			bool hasBuildings = false;
			bool hasSelectedUnit = false;
			bool hasEnemies = false;
			int units = 0;
			foreach (Area area in areas)
			{
				if (area.buildings != null && area.buildings.Count > 0)
				{
					hasBuildings = true;
				}
				if (area.HasSelectedUnit())
				{
					hasSelectedUnit = true;
				}
				if (area.enemies != null && area.enemies.Count > 0)
				{
					hasEnemies = true;
				}
				if (area.units != null)
				{
					units += area.units.Count;
				}
			}
			if (hasBuildings)
			{
				if (hasSelectedUnit)
				{
					if (hasEnemies)
					{
						indicator.meshRenderer.material = this.U03_H0_S1_E1[this.UnitTexture(units)];
						return;
					}
					indicator.meshRenderer.material = this.U03_H0_S1[this.UnitTexture(units)];
					return;
				}
				else
				{
					if (hasEnemies)
					{
						indicator.meshRenderer.material = this.U03_H0_S0_E1[this.UnitTexture(units)];
						return;
					}
					indicator.meshRenderer.material = this.U03_H0_S0[this.UnitTexture(units)];
				}
			}
			else if (hasSelectedUnit)
			{
				if (hasEnemies)
				{
					indicator.meshRenderer.material = this.U03_H1_S1_E1[this.UnitTexture(units)];
					return;
				}
				indicator.meshRenderer.material = this.U03_H1_S1[this.UnitTexture(units)];
				return;
			}
			else
			{
				if (hasEnemies)
				{
					indicator.meshRenderer.material = this.U03_H1_S0_E1[this.UnitTexture(units)];
					return;
				}
				indicator.meshRenderer.material = this.U03_H1_S0[this.UnitTexture(units)];
			}
		}

		/// <summary>
		/// With the default thresholds, 0 units maps to 0, 1 to 10 maps to 1, 11 to 100 maps to 2,
		/// and anything above maps to 3.
		/// </summary>
		private int UnitTexture(int units)
		{
			if (units == 0)
			{
				return 0;
			}
			if (units <= Indicators.unitCountLevel1)
			{
				return 1;
			}
			if (units <= Indicators.unitCountLevel2)
			{
				return 2;
			}
			return 3;
		}

		/// <summary>
		/// Returns each live indicator straight to its pool without shrinking, and drops pending
		/// changes. The cleaned queue and the immediate flag are left as they are.
		/// </summary>
		public void Clear()
		{
			foreach (Indicator indicator in this.indicators.Values)
			{
				indicator.objectPool.Return(indicator.gameObject);
			}
			this.indicators.Clear();
			this.changes.Clear();
		}

		/// <summary>
		/// Null points are logged and ignored. A duplicate point is not added again, but immediate
		/// still sets the flag, so the next Update drains everything.
		/// </summary>
		public void ChangedX(AreaPoint areaPoint, bool immediate = false)
		{
			if (areaPoint == null)
			{
				print("arae null");
				return;
			}
			if (immediate)
			{
				this.immediateChange = true;
			}
			if (this.changes.Contains(areaPoint))
			{
				return;
			}
			this.changes.Add(areaPoint);
		}

		public Material[] U03_H0_S0;

		public Material[] U03_H1_S0;

		public Material[] U03_H0_S1;

		public Material[] U03_H1_S1;

		public Material[] U03_H0_S0_E1;

		public Material[] U03_H1_S0_E1;

		public Material[] U03_H0_S1_E1;

		public Material[] U03_H1_S1_E1;

		/// <summary>
		/// Live indicators keyed by the block corner they cover.
		/// </summary>
		public Dictionary<AreaPoint, Indicator> indicators = new Dictionary<AreaPoint, Indicator>();

		/// <summary>
		/// Raw changed points from ChangedX, kept without duplicates until the next Update.
		/// </summary>
		private List<AreaPoint> changes = new List<AreaPoint>();

		private List<AreaPoint> toRemove = new List<AreaPoint>();

		/// <summary>
		/// Backlog of points still waiting for a rebuild. It carries over between frames while the
		/// per-frame cap holds work back.
		/// </summary>
		private Queue<AreaPoint> cleaned = new Queue<AreaPoint>();

		public ObjectPool poolUnits;

		public Transform masterUnits;

		private bool immediateChange;

		/// <summary>
		/// Static thresholds shared by every Indicators instance.
		/// </summary>
		public static int unitCountLevel1 = 10;

		public static int unitCountLevel2 = 100;
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
	/// <summary>
	/// Map markers grouped into blocks of areas whose side grows with orbital zoom, updated a few
	/// per frame.
	/// </summary>
	public class Indicators : MonoBehaviour
	{
		private void Update()
		{
			int num = 0;
			int num2;
			// An immediate change lifts the per-frame cap of 10 so the whole queue is processed at
			// once.
			if (this.immediateChange)
			{
				num2 = 1000000;
			}
			else
			{
				num2 = 10;
			}
			this.immediateChange = false;
			int num3 = Orbital.instance.orbitalCamera.zoomLevel + 1;
			// A change is queued unless its block's corner point is already in the queue.
			foreach (AreaPoint areaPoint in this.changes)
			{
				AreaPoint item = this.Agregated(areaPoint, num3);
				if (!this.cleaned.Contains(item))
				{
					this.cleaned.Enqueue(areaPoint);
				}
			}
			this.changes.Clear();
			while (this.cleaned.Count > 0 && num < num2)
			{
				num++;
				AreaPoint point = this.cleaned.Dequeue();
				point = this.Agregated(point, num3);
				// Gathers the block's areas; e.g. zoom 1 gives size 2 and four areas starting at
				// the block corner.
				Area[] array = new Area[num3 * num3];
				for (int i = 0; i < num3; i++)
				{
					for (int j = 0; j < num3; j++)
					{
						array[i * num3 + j] = SimManager.instance.sim.areas.GetAreaByAreaPoint(new AreaPoint(point.x + i, point.y + j));
					}
				}
				bool flag = true;
				foreach (Area area in array)
				{
					if (!area.NoIndicator())
					{
						flag = false;
						break;
					}
				}
				Indicator indicator;
				if (this.indicators.TryGetValue(point, out indicator))
				{
					// A block with only no-indicator areas shrinks its marker away; the dictionary
					// entry goes now and the pool return comes later.
					if (flag)
					{
						indicator.shrink.ShrinkInit();
						this.indicators.Remove(point);
					}
					else
					{
						this.Texturize(indicator, array);
					}
				}
				else if (!flag)
				{
					indicator = this.poolUnits.Request(this.masterUnits).GetComponent<Indicator>();
					indicator.areaPoint = point;
					indicator.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(Area.AreaToPoint(point), 0);
					indicator.transform.LookAt(Vector3.zero, Vector3.up);
					this.Texturize(indicator, array);
					indicator.grow.GrowFromZero();
					this.indicators.Add(point, indicator);
				}
			}
			this.toRemove.Clear();
			// Target size grows with zoom; e.g. zoom 2 gives 120.
			float num4 = 40f * (Orbital.instance.orbitalCamera.zoomLevel + 1);
			foreach (KeyValuePair<AreaPoint, Indicator> keyValuePair in this.indicators)
			{
				AreaPoint x = this.Agregated(keyValuePair.Value.areaPoint, num3);
				// Markers whose point is no longer a block corner after a zoom change are shrunk;
				// they are removed after the loop because the dictionary cannot change during
				// enumeration.
				if (keyValuePair.Value.areaPoint != x)
				{
					keyValuePair.Value.shrink.ShrinkInit();
					this.toRemove.Add(keyValuePair.Value.areaPoint);
				}
				else
				{
					keyValuePair.Value.grow.GrowTo(num4);
				}
			}
			foreach (AreaPoint key in this.toRemove)
			{
				this.indicators.Remove(key);
			}
		}

		/// <summary>
		/// Integer division rounds to the block corner; e.g. x 7 at level 3 gives 6.
		/// </summary>
		private AreaPoint Agregated(AreaPoint point, int agregateLevel)
		{
			return new AreaPoint(point.x / agregateLevel * agregateLevel, point.y / agregateLevel * agregateLevel);
		}

		public void Texturize(Indicator indicator, Area[] areas)
		{
			bool flag = false;
			bool flag2 = false;
			bool flag3 = false;
			int num = 0;
			foreach (Area area in areas)
			{
				if (area.buildings != null && area.buildings.Count > 0)
				{
					flag = true;
				}
				if (area.HasSelectedUnit())
				{
					flag2 = true;
				}
				if (area.enemies != null && area.enemies.Count > 0)
				{
					flag3 = true;
				}
				if (area.units != null)
				{
					num += area.units.Count;
				}
			}
			// Picks the material set by buildings, selected unit and enemy presence, then the
			// variant by unit count.
			if (flag)
			{
				if (flag2)
				{
					if (flag3)
					{
						indicator.meshRenderer.material = this.U03_H0_S1_E1[this.UnitTexture(num)];
						return;
					}
					indicator.meshRenderer.material = this.U03_H0_S1[this.UnitTexture(num)];
					return;
				}
				else
				{
					if (flag3)
					{
						indicator.meshRenderer.material = this.U03_H0_S0_E1[this.UnitTexture(num)];
						return;
					}
					indicator.meshRenderer.material = this.U03_H0_S0[this.UnitTexture(num)];
				}
			}
			else if (flag2)
			{
				if (flag3)
				{
					indicator.meshRenderer.material = this.U03_H1_S1_E1[this.UnitTexture(num)];
					return;
				}
				indicator.meshRenderer.material = this.U03_H1_S1[this.UnitTexture(num)];
				return;
			}
			else
			{
				if (flag3)
				{
					indicator.meshRenderer.material = this.U03_H1_S0_E1[this.UnitTexture(num)];
					return;
				}
				indicator.meshRenderer.material = this.U03_H1_S0[this.UnitTexture(num)];
			}
		}

		/// <summary>
		/// Index 0 for no units, 1 up to 10, 2 up to 100, else 3; each material array needs four
		/// entries.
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

		public void Clear()
		{
			foreach (Indicator indicator in this.indicators.Values)
			{
				indicator.objectPool.Return(indicator.gameObject);
			}
			this.indicators.Clear();
			this.changes.Clear();
		}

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
			// Duplicate points are kept out of the change list.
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

		public Dictionary<AreaPoint, Indicator> indicators = new Dictionary<AreaPoint, Indicator>();

		private List<AreaPoint> changes = new List<AreaPoint>();

		private List<AreaPoint> toRemove = new List<AreaPoint>();

		private Queue<AreaPoint> cleaned = new Queue<AreaPoint>();

		public ObjectPool poolUnits;

		public Transform masterUnits;

		private bool immediateChange;

		public static int unitCountLevel1 = 10;

		public static int unitCountLevel2 = 100;
	}
}

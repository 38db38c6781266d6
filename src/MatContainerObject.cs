/*
 * Shows material boxes on a storage building in the world. Refresh tracks which types have any
 * stock and calls Fill only when that set changes. Fill takes boxes from a shared pool for present
 * types, returns them for absent ones, and lays them out in columns.
 */
using UnityEngine;

namespace Brinetor
{
	public class MatContainerObject : MonoBehaviour 
	{
		public BuildingObject buildingObject;

		public static int maxRows = 5;
		/// <summary>
		/// Sized when the component is created, from the current material count.
		/// </summary>
		SpriteRenderer[] sprites = new SpriteRenderer[MatManager.NumOfMatTypes()];
		bool[] boxes = new bool[MatManager.NumOfMatTypes()];

		public void Refresh()
		{
			bool change = false;
			for(int i = 0; i < boxes.Length; i++)
			{
				bool value = ((StorageBuilding)buildingObject.building).storage.NumOfMats(i, MatContainer.MatAmountParam.stored) > 0;
				if(value != boxes[i])
				{
					change = true;
				}

				boxes[i] = value;
			}

			if(change) Fill();
		}

		public void Fill()
		{
			int numOfMatsShown = 0;

			for(int i = 0; i < MatManager.NumOfMatTypes(); i++)
			{
				if(((StorageBuilding)buildingObject.building).storage.NumOfMats(i, MatContainer.MatAmountParam.stored) > 0)
				{
					if(sprites[i] == null)
					{
						var instance = MatManager.instance.matBoxPool.Request(transform);
						// The pooled box's second child holds the icon; its parent, the box
						// itself, is what gets positioned and returned to the pool.
						sprites[i] = instance.transform.GetChild(1).GetComponent<SpriteRenderer>();
					}
					sprites[i].sprite = MatManager.instance.blueprints[i].icon;

					// Column-major grid of maxRows rows: the seventh box shown (count 6) sits at
					// column 1, row 1, offset 0.1 on each axis.
					int x = numOfMatsShown / maxRows;
					int y = numOfMatsShown % maxRows;

					sprites[i].transform.parent.localPosition = new Vector3(x * 0.1f, y * 0.1f, 0f);
					
					numOfMatsShown++;
				}	
				else
				{
					if(sprites[i] != null)
					{
						var go = sprites[i].transform.parent.gameObject;
						MatManager.instance.matBoxPool.Return(go);
					}
					sprites[i] = null;
				}
			}
		}
	}
}

/*
 * Drives the build-category bar. Click opens only the chosen category's panel, and only if at
 * least one of its items is active; it closes the others and leaves demolish mode. Each physics
 * step, the category icons and new-item stars are recomputed from tech unlocks and build counts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
	public class ConstructionCategories : MonoBehaviour
	{
		public SwitchActive[] categories;
		public GameObject[] newStars;
		public GameObject[] categoryIcons;

		public void Click(int category)
		{
			Construction.instance.StopDemolishing();
			foreach(SwitchActive sw in categories)
			{
				if (category == (int)sw.category)
				{
					bool makeInactive = true;
					for (int t = 0; t < sw.transform.childCount; t++)
					{
						if(sw.transform.GetChild(t).gameObject.activeSelf)
						{
							makeInactive = false;
							break;
						}
					}
					sw.gameObject.SetActive(!makeInactive);
				}
				else
				{
					sw.gameObject.SetActive(false);
				}
			}
		}

		private void FixedUpdate()
		{
			// Show new stars
			for (int t = 0; t < categories.Length; t++) // Go through  categoires
			{
				bool newCategory = false;
				bool newBuilding = false;
				// Starts at blueprint index 1. A category's icon shows once any tech-gated
				// building in it is unlocked, and its star shows once such a building has a build
				// count of zero or less. Buildings with no dependent tech never count.
				for (int f = 1; f < BuildingManager.instance.blueprints.Length; f++) // Go through buildings
				{
					BuildingBlueprint blueprint = BuildingManager.instance.blueprints[f];
					if ((int)blueprint.constructionCategory == t &&
						blueprint.dependentTech != Tech.TechType.none &&
						Tech.TechUnlocked(BuildingManager.instance.blueprints[f].dependentTech))
					{								
						newCategory = true;
						if (ListsMenu.instance.buildCounts[f] <= 0)
						{
							newBuilding = true;
							break;
						}
					}
				}
				categoryIcons[t].SetActive(newCategory);
				newStars[t].SetActive(newBuilding);
			}
		}
	}
}

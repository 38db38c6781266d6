/*
 * Holds the building info popup and the production material filter that Construction.Init fills.
 * The chosen filter material decides which production icons are visible. UpdateFilters runs every
 * physics step, so tech unlocks and build counts appear without a click. Show and Hide place and
 * toggle the info panel.
 */
using UnityEngine;

namespace Brinetor
{
	public class ConstructionMenu : MonoBehaviour
	{
		public static ConstructionMenu instance;
		public Mats.Type filterMat = Mats.Type.wood;

		public BuildingInfoPanel infoPanel;
		public ConstrFilterMatItem[] productionFilter;
		public ConstructItem[] productionBuildings;

		/// <summary>
		/// instance is set in Start, so Construction.Init, which writes the arrays here, has to run
		/// after it.
		/// </summary>
		private void Start()
		{
			instance = this;
		}

		public void SetFilterMat(Mats.Type filterMat)
		{
			this.filterMat = filterMat;
			// Starts at 1 because slot 0 of productionFilter is never filled.
			for (int i = 1; i < productionFilter.Length; i++)
			{
				productionFilter[i].ShowIcon(MatManager.instance.matOrder[i] == filterMat);
			}
			
			UpdateFilters();
		}

		private void FixedUpdate()
		{
			UpdateFilters();
		}

		public void UpdateFilters()
		{
			// Show filter matts if tech requirement is met and resume production star calculation
			for (int i = 0; i < productionFilter.Length; i++)
			{
				if (productionFilter[i] == null) { continue; }
				MatBlueprint blueprint = MatManager.instance.blueprints[(int)productionFilter[i].type];
				productionFilter[i].gameObject.SetActive(Tech.TechUnlocked(blueprint.dependsOnTech));

				if(GameManager.instance.isDemo && !blueprint.isInDemo) 
				{
					productionFilter[i].gameObject.SetActive(false); 
				};

				// Stars are cleared here, set in the building loop below and applied in the last
				// loop, so a material keeps its star if any unlocked building touching it is still
				// unbuilt.
				productionFilter[i].showStar = false;
			}

			//Show production buildings if tech requirement is met
			for (int j = 0; j < productionBuildings.Length; j++)
			{
				bool makeActive = false;
				if (productionBuildings[j] == null) { continue; }
				BuildingBlueprint blueprint = BuildingManager.instance.blueprints[(int)productionBuildings[j].buildingType];

				if (Tech.TechUnlocked(blueprint.dependentTech))
				{
					// A production building shows when it produces or consumes the selected
					// filterMat. It also stars every material it touches while its build count is
					// zero.
					for (int i = 1; i < productionFilter.Length; i++)
					{
						Mats.Type type = MatManager.instance.matOrder[i];

						if (blueprint.ProducesMat(productionFilter[i].type) || blueprint.ConsumesMat(productionFilter[i].type))
						{
							if (type == filterMat)
							{
								makeActive = true;
							}
							if (ListsMenu.instance.buildCounts[(int)blueprint.type] == 0)
							{
								productionFilter[i].showStar = true;
							}
						}
					}
				}

				// Demo builds hide buildings not flagged isInDemo, whatever the filter says.
				if (GameManager.instance.isDemo && !blueprint.isInDemo) { makeActive = false; };

				productionBuildings[j].gameObject.SetActive(makeActive);
			}

			// make activation of stars suspendible above in the loop
			for (int i = 0; i < productionFilter.Length; i++)
			{
				if (productionFilter[i] == null) { continue; }
				productionFilter[i].star.SetActive(productionFilter[i].showStar);
			}
		}

		public void Show(Building.Type type, Vector3 position)
		{ 
			infoPanel.gameObject.SetActive(true);
			infoPanel.Fill(type);
			infoPanel.transform.position = position;
		}

		public void Hide()
		{
			infoPanel.gameObject.SetActive(false);
		}
	}
}

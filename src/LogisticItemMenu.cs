/*
 * One row of a building's storage panel for a single material type. Init binds the type and icon.
 * Fill reads the building's stored amount, limit and capacity into the texts, the limit slider and
 * the fill bar, then sizes the row and returns its height. Once Fill has set a building, Update
 * animates the production gears and progress bar every frame. The slider, the route buttons and
 * the disable click write back to the building's storage or routes, then call Fill again where the
 * row's look depends on the change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace Brinetor
{
	public class LogisticItemMenu : MonoBehaviour 
	{
		public Image icon;
		public TextMeshProUGUI amountText;
		public TextMeshProUGUI[] amountShadowText;
		public MenuPopup popup;
		/// <summary>
		/// Set by Init; every lookup into material blueprints and storage arrays uses it as the
		/// index.
		/// </summary>
		Mats.Type matType;
		/// <summary>
		/// Cached by Fill; Update, SetRoute, SetLimit, DeleteAllRoutes and ClickDisable all act on
		/// the last building filled.
		/// </summary>
		StorageBuilding storageBuilding;
		public UnityEngine.UI.Slider limit;
		public TextMeshProUGUI limitText;
		public GameObject limitPopup;
		public RectTransform limitPanel;
		public RectTransform fill;
		public float fillMax;
		public float fillMaxDepot;

		public GameObject addButton;
		public GameObject deleteButton;

		string[] popupStrs;

		public Vector2 sizeBasic;
		public Vector2 sizeProduction;
		public RectTransform rectTransform;
		public GameObject production;
		public RecipeMenu recipeMenu;
		public RectTransform gear1;
		public RectTransform gear2;
		public GameObject barunder;
		public RectTransform bar;
		public MenuPopup addRoutePopup;
		public RectTransform slider;

		public void Init(Mats.Type type)
		{
			icon.sprite = MatManager.instance.blueprints[(int)type].icon;

			matType = type;
		}

		void Update()
		{
			// Runs before the storage check, so the hover popup still follows the mouse while no
			// building is set.
			limitPopup.SetActive(Utils.MouseIsInRect(limitPanel));

			if(storageBuilding == null)
			{
				print("no storage!");
				return;
			}
			if(storageBuilding.GetBlueprint().functionFactory)
			{
				// Index of the recipe that outputs this material, or -1 when the factory doesn't
				// make it.
				int forProduction = storageBuilding.GetBlueprint().ProducesMatIndex(matType);
				if(forProduction > -1)
				{
					FactoryBuilding factory = storageBuilding as FactoryBuilding;

					if(factory.production > 0f && factory.lastProductionIndex == forProduction)
					{
						gear1.Rotate(0f,0f,-Time.deltaTime * 100f);
						gear2.Rotate(0f,0f, Time.deltaTime * 200f);
						barunder.SetActive(true);
						bar.gameObject.SetActive(true);
						// Width is the elapsed fraction of the recipe's production time scaled to
						// 50, with a fixed height of 4; e.g. production 3 of a 6 second recipe
						// gives a width of 25.
						bar.sizeDelta = new Vector2(factory.production / factory.GetBlueprint().production[factory.lastProductionIndex].productionTime * 50f, 4f);
					}
					else
					{
						barunder.SetActive(false);
						bar.gameObject.SetActive(false);
					}
				}
			}
		}

		public float Fill(StorageBuilding storageBuilding)
		{
			this.storageBuilding = storageBuilding;

			int amount = storageBuilding.storage.NumOfMats(matType, MatContainer.MatAmountParam.stored);
			int max = storageBuilding.storage.NumOfMats(matType, MatContainer.MatAmountParam.limit);
			amountText.text = amount.ToString();
			foreach(var txt in amountShadowText)
			{
				txt.text = amountText.text;
			}
			limitText.text = max.ToString();
			// The slider works in percent of total capacity: a limit of 50 in a capacity of 200
			// puts it at 25. SetValueWithoutNotify keeps this refresh from firing SetLimit.
			limit.SetValueWithoutNotify((float)max / (float)storageBuilding.storage.capacity * 100f);

			if(storageBuilding.GetBlueprint().functionDepot)
			{
				// New routes are offered only once depot tech is unlocked, and only for materials
				// that aren't stored vehicles.
				addButton.SetActive(Tech.TechUnlocked(Tech.TechType.depot) && MatManager.instance.blueprints[(int)matType].isStoredVehicle == Unit.Type.none);
				deleteButton.SetActive(storageBuilding.NumOfConnectionsOf(matType) > 0);
				addRoutePopup.SetPopupText("Set new route");

				slider.sizeDelta = new Vector2(226f, 51f);
				// Depot rows use a narrower slider, so the fill bar scales to fillMaxDepot instead
				// of fillMax.
				float size = (float)amount / (float)storageBuilding.storage.capacity * fillMaxDepot;
				fill.sizeDelta = new Vector2(size, fill.sizeDelta.y);
			}
			else
			{
				addButton.SetActive(false);
				deleteButton.SetActive(false);
				slider.sizeDelta = new Vector2(310f, 51f);
				float size = (float)amount / (float)storageBuilding.storage.capacity * fillMax;
				fill.sizeDelta = new Vector2(size, fill.sizeDelta.y);
			}

			// The rows are shared by all buildings, so the popup is chosen for the building shown:
			// a resource collector's materials can't be disabled.
			if(storageBuilding is ResourceCollectorBuilding)
			{
				popupStrs = new string[]{MatManager.instance.blueprints[(int)matType].nameSingular, MatManager.instance.blueprints[(int)matType].madeFrom};	
			}
			else
			{
				popupStrs = new string[]{MatManager.instance.blueprints[(int)matType].nameSingular, MatManager.instance.blueprints[(int)matType].madeFrom, "Click to disable"};	
			}
			popup.SetPopupText(popupStrs);

			if (storageBuilding.GetBlueprint().functionFactory) 
			{
				int forProduction = storageBuilding.GetBlueprint().ProducesMatIndex(matType);
				if(forProduction > -1)
				{
					recipeMenu.FillCookbook(storageBuilding.GetBlueprint().production[forProduction]);
					if(!production.activeSelf)
					{
						production.SetActive(true);
					}
					// The taller size makes room for the recipe panel, and the returned height
					// reflects it.
					rectTransform.sizeDelta = sizeProduction;
				}
				else
				{
					production.SetActive(false);

					rectTransform.sizeDelta = sizeBasic;
				}
			}
			else
			{
				production.SetActive(false);
				rectTransform.sizeDelta = sizeBasic;
			}

			gameObject.SetActive(true);

			// LogisticsMenu sums these heights to size its scroll window.
			return rectTransform.sizeDelta.y;
		}

		public void SetRoute () 
		{
			var rp = RoutePlanner.instance;
			var plan = storageBuilding;
			List<Mats.Type> demandedTypes = new List<Mats.Type>();
			demandedTypes.Add(matType);
			rp.StartRoutePlanning(plan, demandedTypes);
		}

		public void DeleteAllRoutes () 
		{
			storageBuilding.DeleteAllRoutesOf(matType);

			// Refills the row so the delete button hides now that no connections remain.
			Fill(storageBuilding);
		}

		public void SetLimit () 
		{
			float val = limit.value;

			// Turns the slider percent back into a count, rounded down: 25 percent of 200 is 50.
			// The container's SetLimit then clamps it and rebalances the other limits.
			storageBuilding.storage.SetLimit(matType, Mathf.FloorToInt(val / 100f * storageBuilding.storage.capacity));
		}
		
		public void ClickDisable()
		{
			// Matches the popup built in Fill, which shows no disable hint for resource
			// collectors.
			if(storageBuilding is ResourceCollectorBuilding)
			{
				return;
			}
			storageBuilding.storage.SetEnabled(matType, false);
			Fill(storageBuilding);
		}
	}
}

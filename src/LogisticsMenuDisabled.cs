/*
 * A row for a material turned off in a building's storage, showing its icon and stored amount;
 * clicking it turns the material back on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace Brinetor
{
	public class LogisticsMenuDisabled : MonoBehaviour 
	{
		public Mats.Type type;
		public Image icon;
		public TextMeshProUGUI amountText;
		public MenuPopup popup;
		StorageBuilding storage;

		public void Init(Mats.Type type)
		{
			icon.sprite = MatManager.instance.blueprints[(int)type].icon;
			if((popup != null))
			{
				popup.originalText = MatManager.instance.blueprints[(int)type].nameSingular;
				popup.originalmoreLines = new string[] {MatManager.instance.blueprints[(int)type].madeFrom, "Click to enable"};
				popup.SetPopupText(new string[] {MatManager.instance.blueprints[(int)type].nameSingular, MatManager.instance.blueprints[(int)type].madeFrom, "Click to enable"});
			}

			this.type = type;
		}

		public void Fill(StorageBuilding storageBuilding)
		{
			int amount = storageBuilding.storage.NumOfMats(type, MatContainer.MatAmountParam.stored);
			amountText.text = amount.ToString();

			// Cached so ClickEnable acts on the last building filled.
			storage = storageBuilding;
		}

		public void ClickEnable()
		{
			// Enabling also gives the material a fresh limit through the container's SetEnabled;
			// the row itself doesn't refresh the panel.
			storage.storage.SetEnabled(type, true);
		}
	}
}

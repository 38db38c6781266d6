/*
 * A material entry whose Init sets the icon and tooltip. Its Fill overloads show a count, or a
 * count of max, and hide the entry when the material isn't in the tech tree outside the intro.
 * When the entry is clickable, Unload lets the selected unit drop that material.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace Brinetor
{
	public class MatItemMenu : MonoBehaviour 
	{
		public Mats.Type type;
		public Image icon;
		public TextMeshProUGUI amountText;
		public MenuPopup popup;
		public bool clickable;

		public void Init(Mats.Type type)
		{
			icon.sprite = MatManager.instance.blueprints[(int)type].icon;
			if((popup != null))
			{
				popup.originalText = MatManager.instance.blueprints[(int)type].nameSingular;
				if(clickable)
				{
					// Clickable entries add the unload hint as a second tooltip line.
					popup.SetPopupTextDontTranslate(new string[] {MatManager.instance.blueprints[(int)type].TranslatedNameSingular(), Localize.Translate("Click to unload")});
				}
				else
				{
					popup.SetPopupTextDontTranslate(MatManager.instance.blueprints[(int)type].TranslatedNameSingular());
				}
				
			}

			this.type = type;
		}

		public void Fill(int amount)
		{
			// Hidden when the amount is 0 or less.
			if((MatManager.instance.MatAllowedInTechTree(type) || SimManager.instance.sim.simData.isIntro) && amount > 0)
			{
				amountText.text = amount.ToString();
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		public void Fill(int amount, int ofMax)
		{
			// Here the max decides visibility, so a zero amount still shows as 0/max.
			if( (MatManager.instance.MatAllowedInTechTree(type) || SimManager.instance.sim.simData.isIntro) && ofMax > 0)
			{
				// Counts of two or more digits on both sides break onto two lines: 12 of 40 shows
				// 12 above /40, while 5 of 40 stays 5/40.
				if(amount > 9 && ofMax > 9)
				{
					amountText.text = amount.ToString() + "\n/" + ofMax.ToString();
				}
				else
				{
					amountText.text = amount.ToString() + "/" + ofMax.ToString();
				}
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		public void Unload()
		{
			if(!clickable) return;
			// Does nothing when more than one unit is selected; otherwise acts on the first
			// selection.
			if(Select.instance.selectedUnits.Count > 1) return;
			Unit unit = Select.instance.selectedUnits[0];

			// Nothing happens if the unit carries none of this material.
			if(unit.mats.NumOfMats(type, MatContainer.MatAmountParam.stored) == 0)
			{
				return;
			}
			
			unit.DisposeOfMats(type);
		}
	}
}

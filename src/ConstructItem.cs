/*
 * Build-menu button for one building type. Fill copies a blueprint's type and icon, and hides the
 * button while its dependent tech is locked. Clicking selects that type in Construction, and
 * hovering shows the info popup at the button position plus posOffset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
	public class ConstructItem : MonoBehaviour
	{
		public Building.Type buildingType;
		public Vector3 posOffset;
		public Image icon;
		public ButtonClick click;
		public GameObject newStar;

		public void Fill(BuildingBlueprint blueprint)
		{
			buildingType = blueprint.type;
			icon.sprite = blueprint.icon;

			gameObject.SetActive(true);
			if (blueprint.dependentTech != Tech.TechType.none && !Tech.TechUnlocked(blueprint.dependentTech))
			{
				gameObject.SetActive(false);
			}

			newStar.SetActive(ListsMenu.instance.buildCounts[(int)blueprint.type] == 0);
		}

		private void FixedUpdate()
		{
			// Checked again every physics step, so the star clears once the first building of this
			// type has been counted.
			newStar.SetActive(ListsMenu.instance.buildCounts[(int)buildingType] == 0);
		}

		public void Click()
		{
			Construction.instance.constructType = buildingType;
			click.Click();
		}

		public void ShowPopup()
		{
			ConstructionMenu.instance.Show(buildingType, transform.position + posOffset);
		}

		public void HidePopup()
		{
			ConstructionMenu.instance.Hide();
		}
	}
}

/*
 * Shows one city plan as a list row with its building order, and applies that plan to a selected
 * city hall on click.
 */
using UnityEngine;
using TMPro;

namespace Brinetor {
	public class CityPlanLine : MonoBehaviour{
		public TextMeshProUGUI header;
		public GameObject imgPrefab;
		public GameObject selectedImg;
		public int planIndex;
		public RectTransform popup;

		public void Fill(CityPlan plan){
			planIndex=plan.planIndex;
			header.text=Localize.Translate(plan.planName);
			name=plan.planName;
			int sumWorkerCap=0;
			for (int i=0;i<plan.planOrder.Length;i++){
				// Clones go under the template's parent. Each entry shows its 1-based position,
				// the running worker total in child 5, and children 1 to 4 lit up to its capacity,
				// so capacity 2 shows children 1 and 2.
				GameObject blg=Instantiate(imgPrefab,imgPrefab.transform.parent);
				BuildingBlueprint bp=BuildingManager.instance.blueprints[(int)plan.planOrder[i]];
				blg.GetComponent<UnityEngine.UI.Image>().sprite=bp.icon;
				blg.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text=(i+1).ToString()+". "+bp.TranslatedNameSingular();
				sumWorkerCap+=bp.workerCapacity;
				blg.transform.GetChild(5).GetComponent<TextMeshProUGUI>().text=sumWorkerCap.ToString();
				for (int j=1;j<5;j++){
					blg.transform.GetChild(j).gameObject.SetActive(j<=bp.workerCapacity);
				}
				blg.SetActive(true);
			}
			// Height is 20 per entry plus 10, so five buildings give 110.
			popup.sizeDelta=new Vector2(294,plan.planOrder.Length*20+10);
		}

		public void Click(){
			if(Select.instance.selectedBuilding==null){
				return;
			}
			// The click is ignored unless the selection is a city hall, which makes the cast below
			// valid.
			if(Select.instance.selectedBuilding.type!=Building.Type.cityHall){
				return;
			}
			((Select.instance.selectedBuilding as CityHallBuilding)).planIndex=planIndex;
			CityPlans.instance.SetIndex(planIndex);
		}
	}
}

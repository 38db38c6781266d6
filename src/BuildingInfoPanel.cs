/*
 * Fills a UI panel that describes one building type from its blueprint: title, description, hit
 * points, construction materials and time, production recipes, storage, armor, ranged damage and
 * worker slots. Material slots are built lazily on the first Fill for a real type. After that,
 * each Fill only toggles and refills the existing objects. Each optional section is hidden when
 * its blueprint value is zero or empty, and the rect is refreshed at the end so sizes follow the
 * new content.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Brinetor {
	public class BuildingInfoPanel : MonoBehaviour{
		public Building.Type type;
		public TextMeshProUGUI header;
		public TextMeshProUGUI description;
		public LayoutElement descrElement;
		public RectTransform descrRect;
		public GameObject matPrefab;
		public RectTransform rect;
		[Header("Construction")]
		MatItemMenu[] constrMats;
		public Transform constrMatMaster;
		public TextMeshProUGUI constrTime;
		public TextMeshProUGUI hitpoints;
		[Header("Production")]
		public GameObject productionHeader;
		public ProductionItem[] productionItems;
		[Header("Storage")]
		public GameObject storage;
		public TextMeshProUGUI storageCapacity;
		[Header("Defense")]
		public GameObject defense;
		public TextMeshProUGUI defenseValue;
		[Header("Attack")]
		public GameObject attack;
		public TextMeshProUGUI attackValue;
		[Header("Workers")]
		public GameObject workers;
		public GameObject workerTypes;
		public TextMeshProUGUI workerCount;
		public GameObject[] workerItems;

		private void Init(){
			// There is one slot per material index, so slot i matches
			// ConstructionMaterials(point)[i]. Slot 0 reuses the prefab's own component instead of
			// a clone.
			constrMats=new MatItemMenu[MatManager.NumOfMatTypes()];
			for (int i=1;i<constrMats.Length;i++){
				GameObject matObj=Instantiate(matPrefab,constrMatMaster);
				constrMats[i]=matObj.GetComponent<MatItemMenu>();
				constrMats[i].Init((Mats.Type)i);
			}
			constrMats[0]=matPrefab.GetComponent<MatItemMenu>();
		}

		public void Fill(Building.Type type,Point point = null){
			this.type=type;
			if(type==Building.Type.none){
				return;
			}
			// Lazy setup runs only after the none check, so a panel that has only been given none
			// has no slots yet.
			if(constrMats==null){
				Init();
			}
			BuildingBlueprint blueprint=BuildingManager.instance.blueprints[(int)type];
			header.text=blueprint.TranslatedNameSingularCapital();
			description.text=Localize.Translate(blueprint.description);
			description.RecalculateClipping();
			// Width is fixed at 380 and height follows the wrapped text. The height is copied into
			// the layout element so parent layouts size to it.
			descrRect.sizeDelta=new Vector2(380,description.preferredHeight);
			descrElement.preferredHeight=description.preferredHeight;
			hitpoints.text=Mathf.FloorToInt(blueprint.hitpoints).ToString();
			for (int i=0;i<constrMats.Length;i++){
				if(blueprint.ConstructionMaterials(point)[i]==0){
					constrMats[i].gameObject.SetActive(false);
				}else{
					constrMats[i].gameObject.SetActive(true);
					constrMats[i].Fill(blueprint.ConstructionMaterials(point)[i]);
				}
			}
			if(blueprint.dontLimitConstructTime){
				constrTime.text=Mathf.FloorToInt(blueprint.hitpoints).ToString()+" "+Localize.Translate("sec");
			}else{
				// Seconds are hit points divided by the construct multiplier, floored and clamped
				// to 0..maxConstructTime. For example, 250 hit points with a multiplier of 2 shows
				// 125 unless the cap is lower.
				constrTime.text=Mathf.Clamp(Mathf.FloorToInt(blueprint.hitpoints/BuildingManager.hitpointConstructMultipler),0,BuildingManager.maxConstructTime).ToString()+" "+Localize.Translate("sec");
			}
			productionHeader.SetActive(blueprint.production.Length!=0);
			// Slots past the recipe count are hidden, and recipes past the slot count get no slot.
			for (int i=0;i<productionItems.Length;i++){
				if(blueprint.production.Length<=i){
					productionItems[i].gameObject.SetActive(false);
				}else{
					productionItems[i].Fill(blueprint.production[i]);
					productionItems[i].gameObject.SetActive(true);
				}
			}
			if(blueprint.storageCapacity==0){
				storage.SetActive(false);
			}else{
				storage.SetActive(true);
				storageCapacity.text=blueprint.storageCapacity.ToString();
			}
			if(blueprint.armor==0){
				defense.SetActive(false);
			}else{
				defense.SetActive(true);
				defenseValue.text="+"+Mathf.FloorToInt(blueprint.armor);
			}
			if(blueprint.rangedDamage==0){
				attack.SetActive(false);
			}else{
				attack.SetActive(true);
				attackValue.text=Localize.Translate("{0} DPS",blueprint.rangedDamage);
			}
			if(blueprint.workerCapacity==0){
				workers.SetActive(false);
				workerTypes.SetActive(false);
			}else{
				workers.SetActive(true);
				workerTypes.SetActive(true);
				workerCount.text=blueprint.workerCapacity.ToString();
				// Slot i stands for Unit.Type i, and null slots are skipped.
				for (int i=0;i<workerItems.Length;i++){
					if(workerItems[i]!=null){
						workerItems[i].SetActive(blueprint.allowedWorkers.Contains((Unit.Type)i));
					}
				}
			}
			rect.ForceUpdateRectTransforms();
		}
	}
}

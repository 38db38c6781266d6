/*
 * Every tenth physics step, picks which control hints are visible from the current mode. Start
 * gathers all children of content into all. Each mode has a list naming the hints it shows, so a
 * refresh activates exactly the members of one list and deactivates the rest. Modes are checked in
 * priority order: hints off or menu view hide everything, then rally setting overrides the view.
 * After that, orbital view splits by unit selection, and ground view by route planning,
 * construction type, selected building range and selected unit count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor {
	//show related control hint
	public class ControlsHints : MonoBehaviour{
		public GameObject content;
		public List<GameObject> all;
		public List<GameObject> orbitals;
		public List<GameObject> orbitalsSelected;
		public List<GameObject> grounds;
		public List<GameObject> groundsSelected;
		public List<GameObject> groundsSelectedMultiple;
		public List<GameObject> buildingServisReach;
		public List<GameObject> firingRange;
		public List<GameObject> construction;
		public List<GameObject> constructionStores;
		public List<GameObject> constructionLines;
		public List<GameObject> constructionWoodResource;
		public List<GameObject> constructionMarketplace;
		public List<GameObject> routePlanner;
		public List<GameObject> routePlannerNoInvert;
		public List<GameObject> setRally;
		/// <summary>
		/// Counts FixedUpdate calls so the checks run once per 10 steps.
		/// </summary>
		int delay;

		private void Start(){
			for (int i=0;i<content.transform.childCount;i++){
				all.Add(content.transform.GetChild(i).gameObject);
			}
		}

		private void FixedUpdate(){
			delay+=1;
			if(delay<10){
				return;
			}
			delay=0;
			// Checked first, so the whole panel stays hidden regardless of other modes.
			if(!Settings.instance.gameSettings.showControlsHint||GameManager.instance.gameView==GameManager.GameView.menu){
				content.SetActive(false);
				return;
			}
			content.SetActive(true);
			if(RallyPoint.instance.rallyMode==RallyPoint.RallyMode.set){
				foreach(GameObject item in all){
					item.SetActive(setRally.Contains(item));
				}
				return;
			}
			if(GameManager.instance.gameView==GameManager.GameView.orbital){
				if(Select.instance.selectedUnits.Count==0){
					foreach(GameObject item in all){
						item.SetActive(orbitals.Contains(item));
					}
				}else{
					foreach(GameObject item in all){
						item.SetActive(orbitalsSelected.Contains(item));
					}
				}
			}
			if(GameManager.instance.gameView==GameManager.GameView.ground){
				// Ground checks stop at the first match, so an active route planner hides
				// construction hints even while a construction type is set.
				if(RoutePlanner.instance.enabled){
					if(RoutePlanner.instance.dirChangeInfo){
						foreach(GameObject item in all){
							item.SetActive(routePlanner.Contains(item));
						}
					}else{
						foreach(GameObject item in all){
							item.SetActive(routePlannerNoInvert.Contains(item));
						}
					}
				}else if(Construction.instance.constructType!=Building.Type.none){
					BuildingBlueprint bp=BuildingManager.instance.blueprints[(int)Construction.instance.constructType];
					// Blueprint traits are tested in this order, so a building that is both a
					// marketplace and a cannon shows the marketplace hints.
					if(bp.gatherResource==Mats.Type.wood){
						foreach(GameObject item in all){
							item.SetActive(constructionWoodResource.Contains(item));
						}
					}else if(bp.functionMarketplace){
						foreach(GameObject item in all){
							item.SetActive(constructionMarketplace.Contains(item));
						}
					}else if(bp.functionCannon){
						foreach(GameObject item in all){
							item.SetActive(firingRange.Contains(item));
						}
					}else if(bp.functionLogistics){
						foreach(GameObject item in all){
							item.SetActive(constructionStores.Contains(item));
						}
					}else if(bp.constructInLine){
						foreach(GameObject item in all){
							item.SetActive(constructionLines.Contains(item));
						}
					}else{
						foreach(GameObject item in all){
							item.SetActive(construction.Contains(item));
						}
					}
				}else if(Select.instance.selectedBuilding!=null&&Select.instance.selectedBuilding.GetBlueprint().serviceReach>0){
					foreach(GameObject item in all){
						item.SetActive(buildingServisReach.Contains(item));
					}
				}else if(Select.instance.selectedBuilding!=null&&Select.instance.selectedBuilding.GetBlueprint().rangedRange>0){
					foreach(GameObject item in all){
						item.SetActive(firingRange.Contains(item));
					}
				}else if(Select.instance.selectedUnits.Count==0){
					foreach(GameObject item in all){
						item.SetActive(grounds.Contains(item));
					}
				}else if(Select.instance.selectedUnits.Count==1){
					foreach(GameObject item in all){
						item.SetActive(groundsSelected.Contains(item));
					}
				}else{
					// Two or more units are selected here.
					foreach(GameObject item in all){
						item.SetActive(groundsSelectedMultiple.Contains(item));
					}
				}
			}
		}
	}
}

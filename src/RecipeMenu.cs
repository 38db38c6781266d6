/*
 * Shows a factory recipe as input and output material slots with a countdown. Fill follows the
 * recipe at the factory's last production index and re-initialises slot types only when that
 * recipe's hash changes, then refreshes amounts on each call. FillCookbook shows any recipe
 * statically with its full production time.
 */
using UnityEngine;
using TMPro;

namespace Brinetor{
	public class RecipeMenu : MonoBehaviour{
		public MatItemMenu[] leftMats;
		public MatItemMenu[] rightMats;
		public TextMeshProUGUI timerText;
		int lasthash=-1;

		public void Fill(FactoryBuilding factory){
			BuildingBlueprint.Cookbook cookbook=factory.GetBlueprint().production[factory.lastProductionIndex];
			int hash=cookbook.GetHashCode();
			// Comparing hashes avoids re-initialising slots on every call. All slots are hidden
			// before the new recipe's slots are set.
			bool change=lasthash!=hash;
			lasthash=hash;
			if(change){
				foreach(MatItemMenu matItem in leftMats){
					matItem.gameObject.SetActive(false);
				}
				foreach(MatItemMenu matItem in rightMats){
					matItem.gameObject.SetActive(false);
				}
				for (int i=0;i<cookbook.input.Length;i++){
					leftMats[i].Init(cookbook.input[i].matType);
				}
				for (int i=0;i<cookbook.output.Length;i++){
					rightMats[i].Init(cookbook.output[i].matType);
				}
			}
			for (int i=0;i<cookbook.input.Length;i++){
				// While not producing, a short input shows stock against need, such as 2 of 5;
				// otherwise the full amount is shown.
				if(factory.production<=0){
					int numIn=factory.storage.NumOfMats(cookbook.input[i].matType);
					if(numIn<cookbook.input[i].amount){
						leftMats[i].Fill(numIn,cookbook.input[i].amount);
					}else{
						leftMats[i].Fill(cookbook.input[i].amount);
					}
				}else{
					leftMats[i].Fill(cookbook.input[i].amount);
				}
			}
			for (int i=0;i<cookbook.output.Length;i++){
					rightMats[i].Fill(cookbook.output[i].amount);
			}
				// Remaining seconds are floored, so productionTime 12 with progress 4.5 shows 7s.
				int d=Mathf.FloorToInt(cookbook.productionTime-factory.production);
				timerText.text=d.ToString()+"s";
		}

		public void FillCookbook(BuildingBlueprint.Cookbook cookbook){
			for (int i=0;i<leftMats.Length;i++){
				if(i<cookbook.input.Length){
					leftMats[i].Init(cookbook.input[i].matType);
					leftMats[i].Fill(cookbook.input[i].amount);
				}else{
					leftMats[i].gameObject.SetActive(false);
				}

			}
			for (int i=0;i<rightMats.Length;i++){
				if(i<cookbook.output.Length){
					rightMats[i].Init(cookbook.output[i].matType);
					rightMats[i].Fill(cookbook.output[i].amount);
				}else{
					rightMats[i].gameObject.SetActive(false);
				}

			}
			timerText.text=Mathf.FloorToInt(cookbook.productionTime).ToString()+"s";
		}

	}

}

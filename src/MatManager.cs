/*
 * Keeps the material blueprints and the count of material types, and decides which materials a
 * storage building's UI lists. Awake fills the static count and list, so before it runs
 * NumOfMatTypes returns 0 and MatsOfAllTypes returns null. Both show checks test storage blueprint
 * permission, then the tech unlock, then the demo restriction, and finally the intro override.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Brinetor{
	
	public class MatManager : MonoBehaviour{
		public static MatManager instance;
		public MatBlueprint[] blueprints;
		public Mats.Type[] matOrder;
		public ObjectPool matBoxPool;
		private static int mattypes;
		private static List<Mats.Type> matsOfAllTypes;

		private void Awake(){
			instance=this;
			mattypes=System.Enum.GetValues(typeof(Mats.Type)).Length;
			matsOfAllTypes=new List<Mats.Type>();
			// Casting 0..n-1 relies on the enum values being consecutive from zero, which the
			// Mats.Type declaration gives.
			for(int i=0;i<mattypes;i++){
				matsOfAllTypes.Add((Mats.Type)i);
			}
			if(matOrder.Length!=mattypes){
				Debug.LogError("matOrder.Length!=mattypes");
			}
		}

		public static int NumOfMatTypes(){
			return mattypes;
		}

		public static List<Mats.Type> MatsOfAllTypes(){
			// The shared list itself is returned, so a change by one caller affects every other
			// caller.
			return matsOfAllTypes;
		}

		public bool MatAllowedInTechTree(Mats.Type matType){
			if(blueprints[(int)matType].dependsOnTech==Tech.TechType.none){
				return true;
			}
			if(Tech.TechUnlocked(blueprints[(int)matType].dependsOnTech)){
				return true;
			}
			return false;
		}

		public static bool ShowMat(Mats.Type matType,StorageBuilding storageBuilding){
			if(!storageBuilding.GetBlueprint().storageDefaultValues[(int)matType].allowed){
				return false;
			}
			if(!storageBuilding.storage.enabled[(int)matType]){
				return false;
			}
			bool showMat=instance.MatAllowedInTechTree(matType);
			if(GameManager.instance.isDemo){
				if(!instance.blueprints[(int)matType].isInDemo){
					showMat=false;
				}
			}
			// Intro overrides the tech and demo limits but not the storage checks above, which
			// have already returned.
			if(SimManager.instance.sim.simData.isIntro){
				showMat=true;
			}
			return showMat;
		}

		/// <summary>
		/// Same as ShowMat but without the per-building enabled check, so switched-off materials
		/// are still listed.
		/// </summary>
		public static bool ShowMatDisabledToo(Mats.Type matType,StorageBuilding storageBuilding){
			if(!storageBuilding.GetBlueprint().storageDefaultValues[(int)matType].allowed){
				return false;
			}
			bool showMat=instance.MatAllowedInTechTree(matType);
			if(GameManager.instance.isDemo){
				if(!instance.blueprints[(int)matType].isInDemo){
					showMat=false;
				}
			}
			if(SimManager.instance.sim.simData.isIntro){
				showMat=true;
			}
			return showMat;
		}

		public static int resourceSearchDistance=20;
	}
}

using Brinetor;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>The unit panel's parts that the prefab holds: what the selected unit panel reads.</summary>
    public static partial class Scene
    {
        static void BuildUnitPanel(SelectedUnitMenu unitMenu)
        {
            // The crew icons carry a popup over their picture.
            unitMenu.crewIconDriver = CrewIcon("CrewDriver", unitMenu.transform);
            unitMenu.crewIconPasengers = CrewIcon("CrewPassengers", unitMenu.transform);
            // The crew icons' panel, which the panel hides for a unit without crew.
            unitMenu.crewPanel = One<RectTransform>("CrewPanel", unitMenu.transform);
            // The mixed selection's icons: veterans' and elites' weapons, one per vehicle type.
            unitMenu.level1VetIconss = Many<RectTransform>(2, "VetIcon", unitMenu.transform);
            unitMenu.level1VetIconssRanged = Many<RectTransform>(2, "VetIconRanged", unitMenu.transform);
            unitMenu.level1ElitesIconss = Many<RectTransform>(3, "EliteIcon", unitMenu.transform);
            unitMenu.level1ElitesIconssRanged = Many<RectTransform>(3, "EliteIconRanged", unitMenu.transform);
            unitMenu.level1VehIconss = Many<RectTransform>(8, "VehicleIcon", unitMenu.transform);
            // The backpack: a line per material, a click on one unloads it (MatItemMenu.Unload).
            unitMenu.backpack = One<StorageMenu>("Backpack", unitMenu.transform);
            unitMenu.backpack.content = unitMenu.backpack.transform;
            GameObject mat = Prefab("BackpackMat", typeof(MatItemMenu));
            MatItemMenu item = mat.GetComponent<MatItemMenu>();
            item.clickable = true;
            item.icon = One<Image>("Icon", mat.transform);
            item.amountText = Text("Amount", mat.transform);
            unitMenu.backpack.matItemPrefab = mat;
        }

        /// <summary>
        /// Only a store's prefab shows the boxes of what it holds (MatContainerObject reads its
        /// building as a StorageBuilding); the wiring gave every building prefab one.
        /// </summary>
        static void OnlyStoresShowBoxes()
        {
            foreach (BuildingBlueprint bp in buildingManager.blueprints)
            {
                if (!bp.functionLogistics) bp.objectPool.prefabs[0].GetComponent<BuildingObject>().matContainerObject = null;
            }
        }

        /// <summary>The looks of a unit marker in the orbital view (SatView.SetMat picks one).</summary>
        static void SatUnitLooks()
        {
            SatView sat = wiring.Shared<SatView>();
            sat.housekeeperSelectedMat = new Material(); sat.housekeeperUnSelectedMat = new Material();
            sat.soldierSelectedMat = new Material(); sat.soldierUnSelectedMat = new Material();
            sat.vehicleSelectedMat = new Material(); sat.vehicleUnSelectedMat = new Material();
            sat.nukeMat = new Material();
        }

        static UnitIcon CrewIcon(string name, Transform parent)
        {
            UnitIcon icon = One<UnitIcon>(name, parent);
            icon.icon = One<Image>("Icon", icon.transform);
            icon.icon.gameObject.AddComponent<MenuPopup>();
            // A slot for each ready supply a person carries (quiver, bandage).
            icon.readySupplies = Many<Image>(2, "Supply", icon.transform);
            return icon;
        }
    }
}

using Brinetor;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The building panel's parts that the prefab holds: worker slots, status panels, the
    /// building's info, its recipe, the materials of a site, and the rows of the storage panel.
    /// </summary>
    public static partial class Scene
    {
        public static SelectedBuildingMenu buildingMenu;

        static void BuildBuildingPanel(SelectedBuildingMenu menu)
        {
            buildingMenu = menu;
            Transform t = menu.transform;
            // As many worker slots as the largest building holds.
            menu.workers = new UnitIcon[8];
            for (int i = 0; i < menu.workers.Length; i++)
            {
                menu.workers[i] = One<UnitIcon>("Worker" + i, t);
                menu.workers[i].icon = One<Image>("Icon", menu.workers[i].transform);
                menu.workers[i].icon.gameObject.AddComponent<MenuPopup>();
            }
            menu.redCrosses = Gos(8, "RedCross", t);
            menu.workerPopup = new[] { "Worker", "Click to select" };
            menu.noWorkerPopup = new[] { "No worker" };
            menu.blockedWorkerPopup = new[] { "Blocked slot" };
            // One panel per building status.
            menu.contentPanels = Gos(Count<Building.Status>(), "StatusPanel", t);
            menu.infoPanel = One<BuildingInfoPanel>("InfoPanel", t);
            menu.infoPanel.matPrefab = Prefab("ConstrMat", typeof(MatItemMenu));
            menu.recipeMenu = RecipeMenu("Recipe", t);
            menu.matsConstr = One<StorageMenu>("ConstrMats", t);
            menu.matsConstr.matItemPrefab = Prefab("ConstrMatItem", typeof(MatItemMenu));

            // The storage panel: a row per material, enabled and disabled; the content keeps two
            // trailing rows at its end.
            LogisticsMenu logistics = One<LogisticsMenu>("Logistics", t);
            menu.logistics = logistics;
            logistics.content = Go("Content", logistics.transform).transform;
            Gos(2, "Trailing", logistics.content);
            logistics.logisticItemPrefab = Prefab("LogisticItem", typeof(LogisticItemMenu));
            LogisticItemMenu row = logistics.logisticItemPrefab.GetComponent<LogisticItemMenu>();
            row.limit = One<UnityEngine.UI.Slider>("Limit", row.transform);
            row.recipeMenu = RecipeMenu("Recipe", row.transform);
            logistics.disabledItemPrefab = Prefab("LogisticDisabled", typeof(LogisticsMenuDisabled));
        }

        static RecipeMenu RecipeMenu(string name, Transform parent)
        {
            RecipeMenu recipe = One<RecipeMenu>(name, parent);
            recipe.leftMats = Many<MatItemMenu>(3, "In", recipe.transform);
            recipe.rightMats = Many<MatItemMenu>(3, "Out", recipe.transform);
            return recipe;
        }
    }
}

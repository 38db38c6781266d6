/*
 * Shows a tooltip beside the mouse once the cursor has rested on a building, unit or surface
 * resource for longer than delayTime, or shows a message placed in forceString. Update picks the
 * hovered target in order of priority (building, then unit, then resource) and builds up delay.
 * When the delay runs out it calls the matching Show method. The first call for a new target only
 * records it and restarts the delay, so the panel appears on the next timeout. Each Show method
 * sets the text and then calls ShowContainer, which lists every stored material amount above zero
 * using the icon panels cloned in Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Brinetor.Localize;
using static Brinetor.MatContainer;
using static Brinetor.MouseOverUI;
using static Brinetor.Select;

namespace Brinetor
{
    /// <summary>
    /// Behaviour of the timer that shows a tooltip when mouse stays over an object.
    /// </summary>
    public class CursorInfo : MonoBehaviour
    {
        /// <summary>
        /// Tooltip's panel GameObject
        /// </summary>
        public GameObject panel;
        /// <summary>
        /// Tooltip's panel GameObject rectTransform
        /// </summary>
        public RectTransform rectTransform;
        /// <summary>
        /// Mats container panel master GameObject
        /// </summary>
        public GameObject matMaster;
        /// <summary>
        /// Text displaying the name of object
        /// </summary>
        public TextMeshProUGUI text;
        /// <summary>
        /// Offset position of the tooltip panel from mouse's position
        /// </summary>
        public Vector3 mouseOffset;
        /// <summary>
        /// Holds the base mat panel GameObject that the mat panel GameObject's will be instantiated from
        /// </summary>
        public GameObject matPrefab;
        /// <summary>
        /// Container for mat panel GameObjects
        /// </summary>
        public GameObject[] mats;
        /// <summary>
        /// Seconds the cursor has rested on the current target; set back to zero when a tooltip is
        /// shown, when a new target is recorded, or when nothing is hovered.
        /// </summary>
        private float delay;
        /// <summary>
        /// A static delay time when tooltip should show up.
        /// </summary>
        static float delayTime = .5f;
        /// <summary>
        /// A static string written to the tooltip for its remaining duration
        /// </summary>
        public static string forceString;
        /// <summary>
        /// Reference to the infobox panel
        /// </summary>
        public InfoBoxes infoBoxes;
        /// <summary>
        /// Starts at none so that the first resource hovered counts as a new target in
        /// ShowResource.
        /// </summary>
        private Biome.BiomeType lastResource = Biome.BiomeType.none;
        /// <summary>
        /// Check if a different building is hovered over
        /// </summary>
        private Building lastBuilding;
        /// <summary>
        /// Check if a different unit is hovered over
        /// </summary>
        private Unit lastUnit;
        private void Start()
        {
            // There is one slot per material type, so mats[i] matches material index i in
            // ShowContainer. The prefab itself fills slot 0. Clones for slots 1 and up share its
            // parent so they sit in the same layout, and each takes the icon of blueprint i.
            mats = new GameObject[MatManager.NumOfMatTypes()];
            mats[0] = matPrefab;
            for (int i = 1; i < MatManager.NumOfMatTypes(); i++)
            {
                GameObject newMat = Instantiate(matPrefab, matPrefab.transform.parent);
                newMat.GetComponent<Image>().sprite = MatManager.instance.blueprints[i].icon;
                mats[i] = newMat;
            }
        }
        void Update()
        {
            //Check if a message should be shown
            if(forceString != null)
            {
                // Delay builds up only on frames where forceString is set, and it is not reset
                // here. Once it passes delayTime, the message shows on every frame it is set.
                delay += Time.deltaTime;
                if (delay > delayTime)
                {
                    panel.transform.position = Input.mousePosition + mouseOffset;
                    panel.SetActive(true);
                    text.text = forceString;
                    // A storage building under the mouse still lists its stored materials beneath
                    // the forced message.
                    Building building = Select.instance.BuildingUnderMouse();
                    if(building != null)
                    {
                        if(building is StorageBuilding)
                        {
                            ShowContainer((building as StorageBuilding).storage);
                        }
                        else
                        {
                            ShowContainer(null);
                        }
                    }
                    else
                    {
                        ShowContainer(null);
                    }
                    // Rebuilding now lets the panel size fit the new text in this same frame.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                }
                // Cleared every frame, so the message stays up only while other code keeps setting
                // forceString each frame. The return also skips the UI and view checks below.
                forceString = null;
                return;
            }
            //Check if mouse is not over UI or in ground/orbital 
            else if (IsMouseOverUI())
            {
                // Hidden while over UI, but delay is kept, so the tooltip can return quickly when
                // the cursor leaves the UI.
                panel.SetActive(false);
                return;
            }
            else if (GameManager.instance.gameView != GameManager.GameView.ground && GameManager.instance.gameView != GameManager.GameView.orbital )
            {
                panel.SetActive(false);
                return;
            }

            Building buildingUnderMouse = Select.instance.BuildingUnderMouse();
            //Check if mouse is over a building
            if (buildingUnderMouse != null)
            {
                // A different building hides the panel at once. lastBuilding changes only inside
                // ShowBuilding, so the first timeout (about 0.5 s) only records the building and
                // the second one shows it, about 1 s after arrival.
                if (lastBuilding != buildingUnderMouse)
                {
                    panel.SetActive(false);
                }
                delay += Time.deltaTime;
                if (delay > delayTime)
                {
                    ShowBuilding(buildingUnderMouse);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                    // Resetting after each show makes the text and position refresh about every
                    // half second while hovering, not every frame.
                    delay = 0;
                }
            }
            else
            {
                // Units are only checked when no building is under the mouse, so buildings take
                // priority.
                Unit unit = Select.instance.UnitUnderMouse();
                //Check if mouse is over a unit
                if(unit != null)
                {
                    if (lastUnit != unit)
                    {
                        panel.SetActive(false);
                    }
                    delay += Time.deltaTime;
                    if(delay > delayTime)
                    {
                        ShowUnit(unit);
                        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                        delay = 0;
                    }
                }
                else
                {
                    Biome.BiomeType resourceUnderMouse = Select.instance.ResourceUnderMouse();
                    if(resourceUnderMouse != Biome.BiomeType.none)
                    {
                        if (lastResource != resourceUnderMouse)
                        {
                            panel.SetActive(false);
                        }
                        delay += Time.deltaTime;
                        if(delay > delayTime)
                        {
                            var point = GameManager.instance.PointUnderMouse();
                            ShowResource(resourceUnderMouse, point);
                            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
                            delay = 0;
                        }
                    }
                    else
                    {
                        // Nothing is hovered, so the timer restarts. The last* fields are kept, so
                        // returning to the same target shows the panel after a single delay.
                        delay = 0;
                        panel.SetActive(false);
                    }

                }
            }
        }

        private void ShowBuilding(Building building)
        {
            // A new target is only recorded here, and the delay restarts, so the panel is not
            // shown yet.
            if (lastBuilding != building)
            {
                lastBuilding = building;
                delay = 0;
                return;
            }
            panel.transform.position = Input.mousePosition + mouseOffset;
            panel.SetActive(true);
            text.text = building.GetBlueprint().TranslatedNameSingularCapital();
            if(building is StorageBuilding)
            {
                ShowContainer((building as StorageBuilding).storage);
            }
            else
            {
                ShowContainer(null);
            }
        }
        private void ShowUnit(Unit unit)
        {
            if (lastUnit != unit)
            {
                lastUnit = unit;
                delay = 0;
                return;
            }
            panel.transform.position = Input.mousePosition + mouseOffset;
            panel.SetActive(true);
            text.text = unit.GetBlueprint().TranslatedNameSingular();
            ShowContainer(unit.mats);
        }
        private void ShowResource(Biome.BiomeType resource, Point point)
        {
            if (lastResource != resource)
            {
                lastResource = resource;
                delay = 0;
                return;
            }
            panel.transform.position = Input.mousePosition + mouseOffset;
            panel.SetActive(true);
            // For a city, the house state picks the text. A missing house is ruined. Liberation
            // below 100 shows the floored percent, so 72.6 gives "House: 72%". Otherwise the count
            // comes from which inhabitant slots hold something other than -1, so [4, -1, -1] gives
            // one inhabitant.
            if (resource == Biome.BiomeType.city)
            {
                var house = BuildingManager.instance.GetHouse(point);
                if(house == null)
                {
                    text.text = Translate("Ruined house");
                }
                else if (house.liberation < 100)
                {
                    text.text = Translate("House: {0}%", Mathf.FloorToInt(house.liberation));
                }
                else if(house.inhabitants[2] != -1)
                {
                    text.text = Translate("House: 3 inhabitants");
                }
                else if(house.inhabitants[1] != -1)
                {
                    text.text = Translate("House: 2 inhabitants");
                }
                else
                {
                    text.text = Translate("House: 1 inhabitant");
                }

            }
            else
            {
                // Biome entries are indexed by the enum's integer value.
                text.text = Grid.instance.biomes[(int)resource].TranslatedName();
            }
            ShowContainer(null);

        }
        private void HideMats()
        {
            foreach (GameObject mat in mats)
            {
                mat.SetActive(false);
            }
        }
        /// <summary>
        /// Every icon and the master panel are hidden first, so counts from the previous target
        /// never linger. A null container leaves the material section hidden.
        /// </summary>
        private void ShowContainer(MatContainer container)
        {
            HideMats();
            matMaster.SetActive(false);
            if(container == null)
            {
                return;
            }
            for (int i = 0; i < mats.Length; i++)
            {
                // matMaster is switched on only when at least one material amount is above zero.
                // The count text is read from the first child of each icon panel.
                var matAmount = container.NumOfMats(i, MatAmountParam.stored);
                if (matAmount > 0)
                {
                    matMaster.SetActive(true);
                    mats[i].SetActive(true);
                    mats[i].transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = matAmount.ToString();
                }
            }
        }
    }
}

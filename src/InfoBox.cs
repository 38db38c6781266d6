/*
 * Renders a pooled on-screen panel for one building and refreshes it every physics step from that
 * building's blueprint and current state. OnRequest and OnReturn bind the panel to and from the
 * pool, and Start builds one material slot per material type by cloning a prefab. Show picks one
 * of three layouts: a health bar alone for walls without cannons, a growth bar for fields, or a
 * full panel with name, icon, stored materials, an optional health bar and worker slots. Most
 * toggled child objects have a bool that mirrors their active state, so SetActive is called only
 * when visibility actually changes. ShowMe tells the managing code whether the panel should appear
 * at all.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brinetor
{
    public class InfoBox : MonoBehaviour, IPoolable
    {
        public RectTransform rectTransform;
        public Building building;
        public bool showing;
        /// <summary>
        /// Far off to the left of the canvas; OnRequest moves a newly handed-out box here, and it
        /// stays there until something sets its anchoredPosition.
        /// </summary>
        private static Vector2 startVec = new Vector2(-10000, 0);

        public ObjectPool objectPool { get; set; }

        public GameObject matMaster;
        public GameObject line1;
        public TextMeshProUGUI text;
        public Image icon;
        public GameObject matPrefab;
        public Image[] mats;
        /// <summary>
        /// This flag array and activeMatNums mirror the active state of the matching entries in
        /// mats and matNums, so each object is toggled only on a change.
        /// </summary>
        bool[] activeMats;
        TextMeshProUGUI[] matNums;
        bool[] activeMatNums;
        public GameObject healthBar;
        public RectTransform healthBar2;
        public RectTransform line;
        public bool activeLine = false;
        public Image[] workers;
        public bool[] activeWorkers;
        public GameObject[] bags;
        public bool[] activeBags;
        /// <summary>
        /// These start true, so the first layout that hides line1 or the health bar really
        /// deactivates it.
        /// </summary>
        bool activeLine1 = true;
        bool activeHealthbar = true;
        Color colorOn = Color.white;
        /// <summary>
        /// Quarter-opacity white; ShowContainer uses it to dim the icon of a shown material whose
        /// stored count is zero.
        /// </summary>
        Color colorOff = new Color(1, 1, 1, 0.25f);


        /// <summary>
        /// Runs when the pool hands out this box; the building is assigned afterwards by the
        /// caller.
        /// </summary>
        public void OnRequest()
        {
            showing = true;
            rectTransform.anchoredPosition = startVec;
        }

        /// <summary>
        /// Clearing building makes Show and ShowMe return early while the box sits in the pool.
        /// </summary>
        public void OnReturn()
        {
            building = null;
            showing = false;
        }

        /// <summary>
        /// Slot 0 reuses the prefab itself, kept hidden, with no sprite or number label, so
        /// matNums[0] stays null; ShowContainer starts at 1 and never touches it. Slots 1 and up
        /// are clones under the prefab's parent, each with the icon of the blueprint at
        /// matOrder[i].
        /// </summary>
        void Start()
        {
            mats = new Image[MatManager.NumOfMatTypes()];
            activeMats = new bool[MatManager.NumOfMatTypes()];
            matNums = new TextMeshProUGUI[MatManager.NumOfMatTypes()];
            activeMatNums = new bool[MatManager.NumOfMatTypes()];
            mats[0] = matPrefab.GetComponent<Image>();
            mats[0].gameObject.SetActive(false);
            activeMats[0] = false;
            activeMatNums[0] = false;
            for (int i = 1; i < MatManager.NumOfMatTypes(); i++)
            {
                GameObject obj = Instantiate(matPrefab, matPrefab.transform.parent);
                mats[i] = obj.GetComponent<Image>();
                mats[i].sprite = MatManager.instance.blueprints[(int)MatManager.instance.matOrder[i]].icon;
                mats[i].gameObject.SetActive(false);
                activeMats[i] = false;
                // The number label must be the clone's first child.
                matNums[i] = obj.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                matNums[i].gameObject.SetActive(false);
                activeMatNums[i] = false;
            }
            line.gameObject.SetActive(false);
            activeLine = false;
        }

        void FixedUpdate()
        {
            Show();
        }

        public void Show()
        {
            if (building == null) return;

            // The checks run in order, so a building that is both a wall and a field takes the
            // wall layout, and a wall with a cannon falls through to the full panel.
            BuildingBlueprint buildingBlueprint = building.GetBlueprint();

            if (buildingBlueprint.functionWall && !buildingBlueprint.functionCannon)
            {
                if (activeLine1)
                {
                    line1.gameObject.SetActive(false);
                    activeLine1 = false;
                }

                HideMats();
                ShowHealthBar(building);
                rectTransform.ForceUpdateRectTransforms();
                return;
            }
            else if (buildingBlueprint.functionField)
            {
                if (activeLine1)
                {
                    line1.gameObject.SetActive(false);
                    activeLine1 = false;
                }

                // The growth bar replaces the health bar here; the name line stays hidden, as it
                // does for walls.
                ShowGrowFieald(building as FieldBuilding);
                rectTransform.ForceUpdateRectTransforms();
                return;
            }
            else if (buildingBlueprint.showInfoBox)
            {
                if (!activeLine1)
                {
                    line1.gameObject.SetActive(true);
                    activeLine1 = true;
                }
                // Name and icon are written every step, with no change check.
                text.text = buildingBlueprint.TranslatedNameSingularCapital();
                icon.sprite = buildingBlueprint.icon;

                if (building is StorageBuilding)
                {
                    ShowContainer(building as StorageBuilding);
                }
                else
                {
                    HideMats();
                }

                if (buildingBlueprint.functionCannon)
                {
                    ShowHealthBar(building);
                }
                else
                {
                    if (activeHealthbar)
                    {
                        healthBar.SetActive(false);
                        activeHealthbar = false;
                    }
                }

                // Each slot is either hidden, empty or filled. Example: workerCapacity 3, one
                // assigned worker and desiredWorkers 2 give slot 0 the worker's icon, slot 1 the
                // no-worker icon, slot 2 the blocked icon, and any further slots are hidden.
                for (int i = 0; i < workers.Length; i++)
                {
                    if (buildingBlueprint.workerCapacity <= i)
                    {
                        if (activeWorkers[i])
                        {
                            workers[i].gameObject.SetActive(false);
                            activeWorkers[i] = false;
                        }
                    }
                    else
                    {
                        if (!activeWorkers[i])
                        {
                            workers[i].gameObject.SetActive(true);
                            activeWorkers[i] = true;
                        }

                        if (building.workers.Count <= i)
                        {
                            if (building.desiredWorkers <= i)
                            {
                                workers[i].sprite = UnitManager.instance.blockedWorkerIcon;
                            }
                            else
                            {
                                workers[i].sprite = UnitManager.instance.noWorkerIcon;
                            }
                            // Empty slots have a fixed 12 by 24 size and never show a bag.
                            workers[i].rectTransform.sizeDelta = new Vector2(12, 24);
                            if (activeBags[i])
                            {
                                bags[i].SetActive(false);
                                activeBags[i] = false;
                            }
                        }
                        else
                        {
                            UnitBlueprint workerBlueprint = building.workers[i].GetBlueprint();
                            workers[i].sprite = workerBlueprint.Icon(building.workers[i]);
                            // Width is the blueprint's iconWidth scaled by 0.375 at a fixed height
                            // of 24; an iconWidth of 32 gives 12, the same size as an empty slot.
                            workers[i].rectTransform.sizeDelta = new Vector2(building.workers[i].GetBlueprint().iconWidth * 0.375f, 24);

                            bool showBag;
                            // A worker carrying backpack equipment gets the bag overlay in its
                            // slot.
                            if (building.workers[i].HasEquipment(Mats.Type.backpack)) { showBag = true; }
                            else { showBag = false; }

                            if (activeBags[i] != showBag)
                            {
                                bags[i].SetActive(showBag);
                                activeBags[i] = showBag;
                            }
                        }
                    }
                }
            }
            rectTransform.ForceUpdateRectTransforms();
        }

        void HideMats()
        {
            for (int i = 0; i < mats.Length; i++)
            {
                if (activeMats[i])
                {
                    mats[i].gameObject.SetActive(false);
                    activeMats[i] = false;
                }
            }
        }



        /// <summary>
        /// Runs from index 1 to match Start's slot layout. MatManager.ShowMat decides which
        /// materials appear. A shown material with a positive stored count gets full color and an
        /// abbreviated number; with zero it is dimmed and the number is hidden. The color is reset
        /// on every call.
        /// </summary>
        void ShowContainer(StorageBuilding storageBuilding)
        {
            for (int i = 1; i < mats.Length; i++)
            {
                Mats.Type mat = MatManager.instance.matOrder[i];
                if (MatManager.ShowMat(mat, storageBuilding))
                {
                    if (!activeMats[i])
                    {
                        mats[i].gameObject.SetActive(true);
                        activeMats[i] = true;
                    }

                    int num = storageBuilding.storage.NumOfMats(mat, MatContainer.MatAmountParam.stored);
                    if (num > 0)
                    {
                        if (!activeMatNums[i])
                        {
                            matNums[i].gameObject.SetActive(true);
                            activeMatNums[i] = true;
                        }
                        matNums[i].text = Utils.NumAbbrevation(num);
                        mats[i].color = colorOn;
                    }
                    else
                    {
                        if (activeMatNums[i])
                        {
                            matNums[i].gameObject.SetActive(false);
                            activeMatNums[i] = false;
                        }
                        mats[i].color = colorOff;
                    }
                }
                else
                {
                    if (activeMats[i])
                    {
                        mats[i].gameObject.SetActive(false);
                        activeMats[i] = false;
                    }
                }
            }
        }

        /// <summary>
        /// The bar appears only for a building that is damaged but not destroyed, 0 &lt; health
        /// &lt; hitpoints. Its width is the health fraction of a 50-unit full width, and it is 5
        /// units tall.
        /// </summary>
        public void ShowHealthBar(Building building)
        {
            if (building.Health() < building.GetBlueprint().hitpoints && building.Health() > 0)
            {
                if (!activeHealthbar)
                {
                    healthBar.SetActive(true);
                    activeHealthbar = true;
                }
                healthBar2.sizeDelta = new Vector2((building.Health() / building.GetBlueprint().hitpoints) * 50, 5);
            }
            else
            {
                if (activeHealthbar)
                {
                    healthBar.SetActive(false);
                    activeHealthbar = false;
                }
            }
        }

        /// <summary>
        /// Fields always show the bar, sized by growth as a fraction of FieldBuilding.growTime over
        /// the same 50-unit width; materials are hidden.
        /// </summary>
        public void ShowGrowFieald(FieldBuilding field)
        {
            HideMats();

            if (!activeHealthbar)
            {
                healthBar.SetActive(true);
                activeHealthbar = true;
            }
            healthBar2.sizeDelta = new Vector2((field.growth / FieldBuilding.growTime) * 50, 5);
        }

        public void Click()
        {
            if (building == null) return;
            // suspendSelection is set before the building is chosen, and any selected resource is
            // cleared.
            Select.suspendSelection = true;
            Select.instance.selectedResource = null;
            Select.instance.selectedBuilding = building;
        }

        /// <summary>
        /// Walls without cannons appear only when health is neither exactly zero nor exactly full.
        /// Every other building, fields included, depends only on its blueprint's showInfoBox.
        /// </summary>
        public bool ShowMe()
        {
            if (building == null) return false;

            if (building.GetBlueprint().functionWall && !building.GetBlueprint().functionCannon)
            {
                if (building.Health() == 0) return false;
                if (building.Health() == building.GetBlueprint().hitpoints) return false;
                return true;
            }
            else
            if (building.GetBlueprint().showInfoBox) return true;
            return false;
        }
    }
}

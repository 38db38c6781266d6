/*
 * Builds and refreshes a scrolling side list of counts for unit types, building types and
 * materials, plus four selection-group buttons. Start instantiates one row per type under
 * scrollable and caches each row's text fields in arrays indexed by type, or by list position for
 * materials. FixedUpdate refreshes the group buttons on every call, then on every maxDelay-th
 * passing call restarts a coroutine that tallies the simulation's units and buildings over several
 * frames and writes counts and row visibility. The ground view also counts on-screen and idle
 * units; the orbital view shows totals only. Update keeps the list's vertical position between the
 * header and the last visible row, and the Click methods toggle sections or categories and refresh
 * at once.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System.Diagnostics;

namespace Brinetor
{
    public class ListsMenu : MonoBehaviour
    {
        public static ListsMenu instance;

        public float          scrollableTop = -64.66f;
        /// <summary>
        /// Row prefab shared by buildings and materials: child 0 holds the total count text, child
        /// 1 the on-screen count text, child 2 the icon with its popup.
        /// </summary>
        public GameObject itemPrefab;
        /// <summary>
        /// Unit row prefab: children 0, 1 and 2 are the total, on-screen and idle count texts,
        /// child 3 the icon with its popup.
        /// </summary>
        public GameObject unitItemPrefab;
        public Transform  scrollable;
        public RectTransform  scrollableRecttransform;
        public GameObject onScreenIcon;
        public GameObject idleIcon;

        public GameObject buildingHeader;
        public GameObject matsHeader;

        /// <summary>
        /// The units section starts expanded; showingBuildings and showingMats default to false, so
        /// those sections start collapsed.
        /// </summary>
        private bool      showingUnits = true;
        /// <summary>
        /// Scroll distance per wheel notch as a fraction of screen height, e.g. 0.02 × 1080 = 21.6
        /// pixels.
        /// </summary>
        public float      scrollStep  = 0.02f;
        
        /// <summary>
        /// Unit rows and all unit count arrays are indexed by (int)Unit.Type; slot 0 is never
        /// filled, so every loop over them starts at 1.
        /// </summary>
        public UnitListItem[]          units;
        /// <summary>
        /// Maps list position to unit type; Start reads entries 1 up to the enum count minus one,
        /// so it needs at least that many entries.
        /// </summary>
        public List<Unit.Type> orderInList;
        public int[]                   unitCounts;
        private TextMeshProUGUI[]      unitCountsTxt;
        public int[]                   screenUnitCounts;
        private TextMeshProUGUI[]      screenUnitCountsTxt;
        public int[]                   idleUnitCounts;
        private TextMeshProUGUI[]      idleUnitCountsTxt;
        /// <summary>
        /// Building rows, counts and texts are indexed by the Building.Type value itself, starting
        /// at 1.
        /// </summary>
        public ListItem[]          buildings;
        public int[]                   buildCounts;
        private TextMeshProUGUI[]      buildCountsTxt;
        public GameObject[]            buildCategories;
        /// <summary>
        /// Expanded flag per construction category, indexed by a blueprint's constructionCategory;
        /// buildCategories holds the matching header objects.
        /// </summary>
        public bool[]                  showCategories;
        public int[]                   screenBuildCounts;
        private TextMeshProUGUI[]      screenBuildCountsTxt;
        /// <summary>
        /// Material rows and their texts are indexed by position in MatManager's matOrder, while
        /// matCounts and screenMatCounts are indexed by the material type value.
        /// </summary>
        public ListItem[]          mats;
        public int[]                   matCounts;
        private TextMeshProUGUI[]      matCountsTxt;
        public int[]                   screenMatCounts;
        private TextMeshProUGUI[]      screenMatCountsTxt;
        private bool                   showingBuildings;
        private bool                   showingMats;

        /// <summary>
        /// One entry per selection group (four are used in FixedUpdate): button image, member-count
        /// text and hover popup.
        /// </summary>
        public Image[] groupImgs;
        public TextMeshProUGUI[] groupNums;
        public MenuPopup[] groupPopups;
        private Color groupEmpty = new UnityEngine.Color(1f, 1f, 1f, 0.5f);

        public static bool mouseOverScroll = false;
        public static int maxDelay = 5; // every X frames update list of items
        public static long maxYield = 16; // (set to 16 for 60 frames per second) stop coroutine and resume next frame to keep fps high, ex 32 = 32ms, 100ms = 10 fps

        public RectTransform header;
        /// <summary>
        /// Counts passing FixedUpdate calls since the last list refresh.
        /// </summary>
        private int              delay;

        public TextMeshProUGUI buildingClickArrow;
        public TextMeshProUGUI matClickArrow;
        public TextMeshProUGUI unitClickArrow;
        public TextMeshProUGUI[] buildCategoryPlusMinus;

        void Start()
        {
            instance = this;

            // Arrays get one slot per Unit.Type value; the loop below skips index 0, so that slot
            // stays null.
            units              = new UnitListItem[Enum.GetValues(typeof(Unit.Type)).Length];
            unitCounts         = new int[units.Length];
            unitCountsTxt      = new TextMeshProUGUI[units.Length];
            screenUnitCounts    = new int[units.Length];
            screenUnitCountsTxt = new TextMeshProUGUI[units.Length];
            idleUnitCounts    = new int[units.Length];
            idleUnitCountsTxt = new TextMeshProUGUI[units.Length];
            for (int i = 1; i < Enum.GetValues(typeof(Unit.Type)).Length; i++)
            {
                // Rows are created in orderInList order but stored under the type's own index.
                Unit.Type type= orderInList[i];
                GameObject unitItem = GameObject.Instantiate(unitItemPrefab, scrollable);
                // Veteran and elite use the blueprint's second and third icon; every other type
                // uses the first.
                int iconVersion = 0;
                if (type == Unit.Type.veteran)
                    iconVersion = 1;
                if (type == Unit.Type.elite)
                    iconVersion = 2;
                unitItem.transform.GetChild(3).GetComponent<Image>().sprite = UnitManager.instance.blueprints[(int)type].icons[iconVersion];
                // The icon is half the blueprint's iconWidth wide at a fixed height of 32, e.g. an
                // iconWidth of 80 gives a 40 × 32 icon.
                unitItem.transform.GetChild(3).GetComponent<Image>().rectTransform.sizeDelta = new Vector2((UnitManager.instance.blueprints[(int)type].iconWidth / 2f), 32);
                MenuPopup pop = unitItem.transform.GetChild(3).GetComponent<MenuPopup>();
                pop.originalText = UnitManager.instance.blueprints[(int)type].NamePluralCapital();
                pop.SetPopupText(pop.originalText);
                UnitListItem li = unitItem.GetComponent<UnitListItem>();
                li.Init(type, showingUnits);
                unitItem.SetActive(showingUnits);
                // The new row is the last child, so index childCount - 8 leaves seven siblings
                // below it; each following row lands just after the previous one, keeping
                // orderInList order.
                unitItem.transform.SetSiblingIndex(scrollable.childCount - 8);
                units[(int)type]         = li;
                unitCountsTxt[(int)type] = unitItem.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                screenUnitCountsTxt[(int)type] = unitItem.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
                idleUnitCountsTxt[(int)type] = unitItem.transform.GetChild(2).GetComponent<TextMeshProUGUI>();
            }

            // Building rows read blueprints[i] directly, so blueprint order must match the
            // Building.Type values.
            buildings                     = new ListItem[Enum.GetValues(typeof(Building.Type)).Length];
            buildCounts                   = new int[buildings.Length];
            buildCountsTxt                = new TextMeshProUGUI[buildings.Length];
            screenBuildCounts              = new int[buildings.Length];
            screenBuildCountsTxt           = new TextMeshProUGUI[buildings.Length];
            for (int i = 1; i < Enum.GetValues(typeof(Building.Type)).Length; i++)
            {
                GameObject item = GameObject.Instantiate(itemPrefab, scrollable);
                item.transform.GetChild(2).GetComponent<Image>().sprite = BuildingManager.instance.blueprints[i].icon;
                MenuPopup pop = item.transform.GetChild(2).GetComponent<MenuPopup>();
                pop.originalText = BuildingManager.instance.blueprints[i].NamePluralCapital();
                pop.SetPopupText(pop.originalText);
                // A row starts visible only if the buildings section and its category are both
                // expanded; _showing is set to the same value.
                item.SetActive(showingBuildings && showCategories[(int)BuildingManager.instance.blueprints[i].constructionCategory]);
                int cat = (int)BuildingManager.instance.blueprints[i].constructionCategory;
                // Each row goes directly after its category header, so later types in a category
                // end up above earlier ones.
                item.transform.SetSiblingIndex(buildCategories[cat].transform.GetSiblingIndex()  + 1);
                buildings[i]              = item.GetComponent<ListItem>();
                buildings[i]._showing = showingBuildings && showCategories[(int)BuildingManager.instance.blueprints[i].constructionCategory];
                buildCountsTxt[i]         = item.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                screenBuildCountsTxt[i] = item.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
                item.GetComponent<ListItem>().type = (Building.Type)i;//building type
            }

            mats                          = new ListItem[MatManager.NumOfMatTypes()];
            matCounts                     = new int[mats.Length];
            matCountsTxt                  = new TextMeshProUGUI[mats.Length];
            screenMatCounts                = new int[mats.Length];
            screenMatCountsTxt             = new TextMeshProUGUI[mats.Length];
            // Materials are created in matOrder order; row i shows material matOrder[i].
            for (int i = 1; i < MatManager.NumOfMatTypes(); i++)
            {
                Mats.Type type = MatManager.instance.matOrder[i];
                GameObject item = GameObject.Instantiate(itemPrefab, scrollable);
                item.transform.GetChild(2).GetComponent<Image>().sprite = MatManager.instance.blueprints[(int)type].icon;
                MenuPopup pop = item.transform.GetChild(2).GetComponent<MenuPopup>();
                pop.originalText = MatManager.instance.blueprints[(int)type].NamePluralCapital();
                // The popup keeps the untranslated name and madeFrom text but displays their
                // translations.
                pop.originalmoreLines = new string[] { MatManager.instance.blueprints[(int)type].madeFrom };
                string first = MatManager.instance.blueprints[(int)type].TranslatedNamePlural();
                string second = Localize.Translate(MatManager.instance.blueprints[(int)type].madeFrom);
                pop.SetPopupTextDontTranslate(new string[] { first, second });
                // The on-screen count text of a material row gets no hover popup.
                item.transform.GetChild(1).GetComponent<MenuPopup>().enabled = false;
                item.SetActive(showingMats);
                mats[i]                     = item.GetComponent<ListItem>();
                mats[i]._showing        = showingMats;
                matCountsTxt[i]             = item.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
                screenMatCountsTxt[i]           = item.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
            }
        }

        void Update()
        {
            // Stored in a static field; wheel scrolling below only applies while it is true.
            mouseOverScroll = MouseOverUI.IsMouseOverUI(scrollable.gameObject);

            //make it so u cannot scroll beyond the bottom of the list
            float bot = 10000;
            // bot ends as the screen y of the last active child in sibling order; with no active
            // child it stays 10000.
            for (int i = scrollable.childCount - 1; i >= 0; i--)
            {
                GameObject item = scrollable.GetChild(i).gameObject;
                if (item.activeSelf)
                {
                    bot = item.transform.position.y;
                    break;
                }
            }

            float positionY = scrollableRecttransform.position.y;
            // Header height is authored for a 1080-pixel-high screen and scaled, e.g. a 100-pixel
            // header on a 720-pixel screen gives 66.7.
            float headerHeight = header.sizeDelta.y * ((float)Screen.height / 1080f);
            // If the list's top has moved further below the screen top than the header is tall, it
            // is snapped back to sit just under the header.
            if (Screen.height - positionY > headerHeight)
            {
                scrollableRecttransform.position = new Vector2(scrollableRecttransform.position.x, Screen.height - headerHeight);
            }
            else if (bot - scrollStep * Screen.height> 128 && Screen.height - positionY < headerHeight)
            {
                // Reached when the list is scrolled above its top position while its last visible
                // row still sits more than one step above y 128, so the list is pulled back to its
                // top.
                scrollableRecttransform.position = new Vector2(scrollableRecttransform.position.x, Screen.height - headerHeight);
            }
            else
            {
                // Otherwise each frame with wheel input moves the list by scrollStep ×
                // Screen.height.
                if (mouseOverScroll)
                {
                    if (Input.mouseScrollDelta.y != 0)
                    {
                        if (Input.mouseScrollDelta.y < 0)
                        {
                            // Scrolling down raises the list, but the step is undone while the
                            // last visible row is above y 128, so the list only rises while that
                            // row is at or below y 128.
                            positionY = positionY + scrollStep * Screen.height;
                            if (bot > 128) positionY = positionY - scrollStep * Screen.height;
                            scrollableRecttransform.position = new Vector2(scrollableRecttransform.position.x, positionY);
                        }
                        else
                        if (Input.mouseScrollDelta.y > 0)
                        {
                            positionY = positionY - scrollStep * Screen.height;
                            if (Screen.height - positionY > headerHeight)
                            {
                                // Scrolling up is clamped so the list's top never drops below the
                                // header.
                                positionY = Screen.height - headerHeight;
                            }
                            scrollableRecttransform.position = new Vector2(scrollableRecttransform.position.x, positionY);
                        }
                    }
                }
            }
        }

        void FixedUpdate()
        {
            // Group buttons refresh on every call, even when paused; an empty group shows "?" at
            // half opacity and a hint, e.g. group index 0 shows "CTRL+1 - set group".
            for (int i = 0; i < 4; i++)
            {
                if (SimManager.instance.sim.simData.selectGroups[i].Count == 0)
                {
                    groupImgs[i].color = groupEmpty;
                    groupNums[i].text = "?";
                    groupPopups[i].SetPopupText("CTRL+"+(i+1)+ " - set group");
                }
                else
                {
                    groupImgs[i].color = Color.white;
                    groupNums[i].text = SimManager.instance.sim.simData.selectGroups[i].Count.ToString();
                    groupPopups[i].SetPopupText((i + 1) + " - select group");
                }
            }

            // List counts are only gathered while the game is not paused and SimIsRunning()
            // returns false.
            if (SimManager.instance.gameSpeed == SimManager.GameSpeed.pause) return;
            if (SimManager.instance.SimIsRunning()) return;

            //always update icons
            onScreenIcon.SetActive(GameManager.instance.gameView == GameManager.GameView.ground);
            // The idle icon needs both the ground view and an expanded units section.
            idleIcon.SetActive(showingUnits && GameManager.instance.gameView == GameManager.GameView.ground);

            //other updates can wait a couple frames
            delay++;
            // With maxDelay 5, calls 1 to 4 return and the fifth resets the counter and refreshes,
            // so the lists update on every fifth passing call.
            if (delay < maxDelay) return;
            delay = 0;

            // Views other than orbital and ground leave the list unchanged.
            switch (GameManager.instance.gameView)
            {
                case GameManager.GameView.orbital:
                    UpdateOrbital();
                    break;

                case GameManager.GameView.ground:
                    UpdateGround();
                    break;

                default: break;
            }
        }

        private void UpdateGround()
        {
            // Stopping first abandons any refresh still spread over frames, so only one routine
            // writes the shared count arrays; this stops every coroutine on this component.
            StopAllCoroutines();
            StartCoroutine(GroundRoutine());
        }


        IEnumerator GroundRoutine()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            // Totals start from zero; slot 0 is not cleared by these loops.
            for (int i = 1; i < matCounts.Length; i++)
            {
                matCounts[i] = 0;
                screenMatCounts[i] = 0;
            }
            
            for (int i = 1; i < unitCounts.Length; i++)
            {
                unitCounts[i] = 0;
                screenUnitCounts[i] = 0;
                idleUnitCounts[i] = 0;
            }

            //mats, units     
            for (int i = SimManager.instance.sim.safeListUnits.Count-1; i >= 0; i--)
            {
                //keep fps high
                if (sw.ElapsedMilliseconds > maxYield)
                {
                    // Once a pass has used more than maxYield milliseconds, the routine waits a
                    // frame and continues at the same index with a fresh stopwatch.
                    sw.Restart();
                    yield return null;
                }

                Unit u = SimManager.instance.sim.safeListUnits[i];
                // Units with no health left are not counted anywhere.
                if (u.Health() <= 0) continue;

                bool onScreen = Ground.instance.groundCam.OnScreen(Grid.PointToVec3(u.point));

                unitCounts[(int)u.type]++;
                if (onScreen)
                {
                    screenUnitCounts[(int)u.type]++;
                    // Idle is counted only for on-screen units that have neither a workplace nor a
                    // current action.
                    if (u.GetWorkplace() == null && u.CurrentAction() == null)
                    {
                        idleUnitCounts[(int)u.type]++;
                    }
                }

                // A unit's stored materials of every type from 1 up add to the totals, indexed by
                // type value.
                if (u.mats != null)
                {
                    for (int m = 1; m < MatManager.NumOfMatTypes(); m++)
                    {
                        matCounts[m] += u.mats.NumOfMats(m, MatContainer.MatAmountParam.stored);
                        if (onScreen)
                        {
                            screenMatCounts[m] += u.mats.NumOfMats(m, MatContainer.MatAmountParam.stored);
                        }
                    }
                }
            }

            for (int i = 1; i < units.Length; i++)
            {
                // A type with no living units has its row hidden regardless of the section toggle.
                if (unitCounts[i] == 0)
                {
                    units[i].SetShowing(false);
                    continue;
                }
                units[i].SetShowing(showingUnits);
                unitCountsTxt[i].text = Utils.NumAbbrevation(unitCounts[i]);
                // The ground view re-enables the on-screen and idle texts that the orbital routine
                // hides.
                screenUnitCountsTxt[i].gameObject.SetActive(true);
                screenUnitCountsTxt[i].text = Utils.NumAbbrevation(screenUnitCounts[i]);
                idleUnitCountsTxt[i].gameObject.SetActive(true);
                idleUnitCountsTxt[i].text = Utils.NumAbbrevation(idleUnitCounts[i]);
            }

            for (int i = 1; i < buildCounts.Length; i++)
            {
                buildCounts[i] = 0;
                screenBuildCounts[i] = 0;
            }

            // With no buildings the buildings header is hidden and nothing is counted, so every
            // building row is hidden below.
            if (SimManager.instance.sim.safeListBuildings.Count == 0)
            { 
                buildingHeader.SetActive(false);
            }
            else
            {
                buildingHeader.SetActive(true);

                for (int i = SimManager.instance.sim.safeListBuildings.Count-1; i >= 0; i--)
                {
                    //keep fps high
                    if (sw.ElapsedMilliseconds > maxYield)
                    {
                        sw.Restart();
                        yield return null;
                    }

                    Building b = SimManager.instance.sim.safeListBuildings[i];
                    bool onScreen = Ground.instance.groundCam.OnScreen(Grid.PointToVec3(b.point));

                    buildCounts[(int)b.type]++;
                    if (onScreen)
                    {
                        screenBuildCounts[(int)b.type]++;
                    }

                    // Storage buildings add their stored materials to the totals, and to the
                    // on-screen totals when the building is on screen.
                    if (b is StorageBuilding)
                    {
                        StorageBuilding storage = b as StorageBuilding;
                        for (int m = 0; m < MatManager.NumOfMatTypes(); m++)
                        {
                            matCounts[m] += storage.storage.NumOfMats(m, MatContainer.MatAmountParam.stored);
                            if (onScreen)
                            {
                                screenMatCounts[m] += storage.storage.NumOfMats(m, MatContainer.MatAmountParam.stored);
                            }
                        }
                    }
                }
            }

            for (int i = 1; i < buildings.Length; i++)
            {
                if (buildCounts[i] == 0)
                {
                    buildings[i].SetShowing(false);
                    continue;
                }
                // A building row with a nonzero count shows only while the buildings section and
                // its category are both expanded.
                buildings[i].SetShowing(showingBuildings && showCategories[(int)BuildingManager.instance.blueprints[i].constructionCategory]);
                buildCountsTxt[i].text = Utils.NumAbbrevation(buildCounts[i]);
                screenBuildCountsTxt[i].text = Utils.NumAbbrevation(screenBuildCounts[i]);
            }

            // mat0 stays true when every material total is zero; then the materials header and
            // every material row are hidden.
            bool mat0 = true;
            for (int i = 0; i < matCounts.Length; i++)
            {
                if (matCounts[i] > 0)
                {
                    mat0 = false;
                    break;
                }
            }
            if (mat0)
            {
                matsHeader.SetActive(false);
            }
            else matsHeader.SetActive(true);

            for (int i = 1; i < mats.Length; i++)
            {
                // Row i displays material matOrder[i], so counts are read by that type value, not
                // by i.
                Mats.Type type = MatManager.instance.matOrder[i];
                // Materials that MatAllowedInTechTree rejects are hidden whatever their totals.
                if (!MatManager.instance.MatAllowedInTechTree(type))
                {
                    mats[i].SetShowing(false);
                    continue;
                }
                else
                {
                    mats[i].SetShowing(showingMats && !mat0);
                    matCountsTxt[i].text = Utils.NumAbbrevation(matCounts[(int)type]);
                    screenMatCountsTxt[i].text = Utils.NumAbbrevation(screenMatCounts[(int)type]);
                }
            }

            yield return null;
        }

        private void UpdateOrbital()
        {
            StopAllCoroutines();
            StartCoroutine(OrbitalRoutine());
        }

        /// <summary>
        /// Same tally as GroundRoutine without camera checks: totals only, on-screen and idle
        /// columns hidden or blanked, and the buildings and materials headers left unchanged.
        /// </summary>
        IEnumerator OrbitalRoutine()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            for (int i = 1; i < matCounts.Length; i++)
                matCounts[i] = 0;

            for (int i = 1; i < unitCounts.Length; i++)
                unitCounts[i] = 0;

            //mats, units           
            for (int i = SimManager.instance.sim.safeListUnits.Count-1; i >= 0;  i--)
            {
                //keep fps high
                if (sw.ElapsedMilliseconds > maxYield)
                {
                    sw.Restart();
                    yield return null;
                }

                 Unit u = SimManager.instance.sim.safeListUnits[i];
                if (u.Health() <= 0) continue;

                unitCounts[(int)u.type]++;

                if (u.mats != null)
                {
                    for (int m = 1; m < MatManager.NumOfMatTypes(); m++)
                    {
                        matCounts[m] += u.mats.NumOfMats(m, MatContainer.MatAmountParam.stored);
                    }
                }
            }
           
            for (int i = 1; i < units.Length; i++)
            {
                if (unitCounts[i] == 0)
                { 
                    units[i].SetShowing(false);

                    continue;
                }
                units[i].SetShowing(showingUnits);
                unitCountsTxt[i].text = Utils.NumAbbrevation(unitCounts[i]);
                // The orbital view has no on-screen or idle figures, so those texts are hidden.
                screenUnitCountsTxt[i].gameObject.SetActive(false);
                idleUnitCountsTxt[i].gameObject.SetActive(false);
            }            

            for (int i = 1; i < buildCounts.Length; i++)
                buildCounts[i] = 0;

            // Every building adds to its type's count; storage contents add to material totals
            // from type 1.
            for (int i = SimManager.instance.sim.safeListBuildings.Count-1; i >= 0; i--)
            {
                //keep fps high
                if (sw.ElapsedMilliseconds > maxYield)
                {
                    sw.Restart();
                    yield return null;
                }

                Building b = SimManager.instance.sim.safeListBuildings[i];
                buildCounts[(int)b.type]++;

                if (b is StorageBuilding)
                {
                    StorageBuilding storage = b as StorageBuilding;
                    for (int m = 1; m < MatManager.NumOfMatTypes(); m++)
                    {
                        matCounts[m] += storage.storage.NumOfMats(m, MatContainer.MatAmountParam.stored);
                    }
                }
            }

            for (int i = 1; i < buildings.Length; i++)
            {
                if (buildCounts[i] == 0)
                {
                    buildings[i].SetShowing(false);
                    continue;
                }
                buildings[i].SetShowing(showingBuildings && showCategories[(int)BuildingManager.instance.blueprints[i].constructionCategory]);
                buildCountsTxt[i].text = Utils.NumAbbrevation(buildCounts[i]);
                // On-screen columns are blanked in the orbital view.
                screenBuildCountsTxt[i].text = "";
            }
            
            for (int i = 1; i < mats.Length; i++)
            {
                Mats.Type type = MatManager.instance.matOrder[i];
                if (!MatManager.instance.MatAllowedInTechTree(type))
                {
                    mats[i].SetShowing(false);
                    continue;
                }
                else
                {
                    // Allowed materials follow the section toggle alone, even when their total is
                    // zero.
                    mats[i].SetShowing(showingMats);
                    matCountsTxt[i].text = Utils.NumAbbrevation(matCounts[(int)type]);
                    screenMatCountsTxt[i].text = "";
                }
            }
        }

        /// <summary>
        /// Toggles the buildings section: rows follow the new flag and their category flags, the
        /// arrow shows "-" when expanded and "+" when collapsed, then the current view refreshes.
        /// </summary>
        public void ClickBuildings()
        {
            showingBuildings = !showingBuildings;

            for (int i = 1; i < buildings.Length; i++)
            {
                buildings[i].SetShowing(showingBuildings && showCategories[(int)BuildingManager.instance.blueprints[i].constructionCategory]);
            }

            for (int i = 0; i < buildCategories.Length; i++)
            {
                // Category headers follow the section flag regardless of their own expanded flag.
                buildCategories[i].SetActive(showingBuildings);
            }

            if (showingBuildings)
            {
                buildingClickArrow.text = "-";
            }
            else
            {
                buildingClickArrow.text = "+";
            }

            // Refreshes immediately instead of waiting for the delayed update; in other views
            // nothing is refreshed.
            switch (GameManager.instance.gameView)
            {
                case GameManager.GameView.orbital:
                    UpdateOrbital();
                    break;

                case GameManager.GameView.ground:
                    UpdateGround();
                    break;
            }
        }

        /// <summary>
        /// Expanding shows every material row, including disallowed or zero-total ones; the refresh
        /// started below hides those again when it finishes.
        /// </summary>
        public void ClickMats()
        {
            showingMats = !showingMats;
            for (int i = 1; i < mats.Length; i++)
            {
                mats[i].SetShowing(showingMats);
            }

            if (showingMats)
            {
                matClickArrow.text = "-";
            }
            else
            {
                matClickArrow.text = "+";
            }
            switch (GameManager.instance.gameView)
            {
                case GameManager.GameView.orbital:

                    UpdateOrbital();
                    break;

                case GameManager.GameView.ground:
                    UpdateGround();
                    break;
            }
        }

        /// <summary>
        /// All unit rows follow the new flag; the refresh started afterwards hides types with no
        /// living units again.
        /// </summary>
        public void ClickUnits()
        {
            showingUnits = !showingUnits;
            for (int i = 1; i < units.Length; i++)
            {
                units[i].SetShowing(showingUnits);
            }
            if (showingUnits)
            {
                unitClickArrow.text = "-";
            }
            else
            {
                unitClickArrow.text = "+";
            }

            switch (GameManager.instance.gameView)
            {
                case GameManager.GameView.orbital:
                    UpdateOrbital();
                    break;

                case GameManager.GameView.ground:
                    UpdateGround();
                    break;
            }
        }

        /// <summary>
        /// With left Control held the group is passed to SetGroupSelection, matching the "CTRL+n -
        /// set group" hint; otherwise SelectGroupSelection is called.
        /// </summary>
        public void ClickGroup(int index)
        {
            if (Input.GetKey(KeyCode.LeftControl))
            {
                UnitManager.instance.SetGroupSelection(index);
            }
            else
            {
                UnitManager.instance.SelectGroupSelection(index);
            }
        }

        /// <summary>
        /// Flips one category and rewrites every category's "+" or "-" label, so
        /// buildCategoryPlusMinus needs an entry per showCategories entry; the refresh then applies
        /// the new visibility to building rows.
        /// </summary>
        public void ClickBuildingCategory(int index)
        {
            showCategories[index] = !showCategories[index];

            for (int i = 0; i < showCategories.Length; i++)
            {
                if (showCategories[i])
                {
                    buildCategoryPlusMinus[i].text = "-";
                }
                else
                {
                    buildCategoryPlusMinus[i].text = "+";
                }
            }

            switch (GameManager.instance.gameView)
            {
                case GameManager.GameView.orbital:
                    UpdateOrbital();
                    break;

                case GameManager.GameView.ground:
                    UpdateGround();
                    break;
            }
        }
    }
}

/*
 * Shows the current unit selection held by Select.instance and carries out the panel's buttons and
 * hotkeys on it. FixedUpdate calls ShowInfo every physics step, and ShowInfo picks a layout:
 * SingleUnit for one unit, MultipleLevel0 when the selected units touch at most one of five
 * categories (housekeeper, recruit, veteran, elite, vehicle), and MultipleLevel1 when they touch
 * several. Both multi-unit layouts then run Filters to decide which filter and action buttons
 * appear, and the layouts end by calling Nuke to show or hide the nuke health bar. The public
 * Click and Select methods edit the selection or the units, and the next refresh redraws the
 * panel. Init must run before any multi-unit refresh, because it builds the icon pool that
 * MultipleLevel0 fills.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace Brinetor{
public class SelectedUnitMenu : MonoBehaviour{
    /// <summary>
    /// Prefab cloned by Init to build the pool of grouped-unit icons; its root must carry a
    /// UnitIcon component.
    /// </summary>
    public GameObject      iconPrefab;
    /// <summary>
    /// Parent of the pooled icons; it is shown only in the MultipleLevel0 layout.
    /// </summary>
    public Transform       iconMasterLevel0;
    /// <summary>
    /// Container for the per-category count widgets; it is shown only in the MultipleLevel1 layout.
    /// </summary>
    public Transform       iconMasterLevel1;
    /// <summary>
    /// Fixed pool of icons created once in Init and reused on every refresh; icons without a group
    /// are hidden rather than destroyed.
    /// </summary>
    private UnitIcon[]     multiIcons;

    public GameObject      workPanel;
    public Image           workIcon;
    public GameObject      buttonQuitWork;
    public GameObject      buttonDisembark;
    public GameObject      buttonResupply;
    public MenuPopup       workPopup;
    public StorageMenu     backpack;

    public GameObject      singlePanel;
    public GameObject      multiPanel;
    public GameObject      nukePanel;
    public RectTransform   nukeHealth;
    public TextMeshProUGUI nukeHealthText;
    public UnitIcon        singleIcon;
    public TextMeshProUGUI singleText;
    public TextMeshProUGUI singleNameText;
    public Sprite          handSprite;
    public Sprite          backpackSprite;
    public Image           backpackImg;
    public MenuPopup       backpackPopup;
    /// <summary>
    /// Tints applied to the stance button images: a button gets buttonOn when the single unit, or
    /// at least one selected unit, has that stance.
    /// </summary>
    public Color           buttonOn;
    public Color           buttonOff;
    public Image           defensive;
    public Image           offensive;
    public GameObject      defensiveButton;
    public GameObject      offensiveButton;
    public GameObject      filterMilitary;
    public GameObject      filterMelee;
    public GameObject      filterRanged;
    public GameObject      filterNonMilitary;
    public GameObject      filterWounded;
    public GameObject      filterNoPassengers;
    public MenuPopup       woundedPopup;
    public RectTransform   crewPanel;
    public UnitIcon        crewIconDriver;
    public UnitIcon        crewIconPasengers;
    public TextMeshProUGUI crewTextNum;
    public GameObject      filterNoAmmo;
    public MenuPopup       noAmmoPopup;
    public GameObject      filterNoSupplies;
    public MenuPopup       noSuppliesPopup;

    public GameObject      level1Housekeepers;
    public TextMeshProUGUI[] level1HousekeepersText;
    public GameObject        level1HousekeepersRanged;
    public TextMeshProUGUI[] level1HousekeepersTextRanged;
    public GameObject      level1Recruits;
    public TextMeshProUGUI[] level1RecruitsText;
    public GameObject        level1RecruitsRanged;
    public TextMeshProUGUI[] level1RecruitsTextRanged;
    public GameObject      level1Veterans;
    public TextMeshProUGUI[] level1VeteransText;
    public RectTransform[]   level1VetIconss;
    public GameObject        level1VeteransRanged;
    public TextMeshProUGUI[] level1VeteransTextRanged;
    public RectTransform[]   level1VetIconssRanged;
    public GameObject      level1Elites;
    public TextMeshProUGUI[] level1ElitesText;
    public RectTransform[]  level1ElitesIconss;
    public GameObject       level1ElitesRanged;
    public TextMeshProUGUI[] level1ElitesTextRanged;
    public RectTransform[]   level1ElitesIconssRanged;
    public GameObject      level1Vehicles;
    public TextMeshProUGUI[] level1VehiclesText;
    public RectTransform[]   level1VehIconss;
    public GridLayoutGroup grid;
    public RectTransform   XPfill;
    public TextMeshProUGUI XPtext;
    public GameObject      XPpanel;
    public RectTransform   Healthfill;
    public TextMeshProUGUI Healthtext;
    public Image           healthColor;
    public GameObject      backpackFilter;
    public GameObject      woodenBatFilter;
    public GameObject      bowFilter;
    public GameObject      warhammerFilter;
    public GameObject      rifleFilter;
    public GameObject      shockBatonFilter;
    public GameObject      granadeLauncherFilter;
    public GameObject      veteranArmoFilter;
    public GameObject      eliteArmoFilter;

    /// <summary>
    /// Tint and popup strings for the crew icons; noCrewColor and noCrewPopup are used when the
    /// seat has no unit, crewPopup when it is filled.
    /// </summary>
    public Color           noCrewColor;
    public string          crewPopup;
    public string          noCrewPopup;
    /// <summary>
    /// Remembers, from one refresh to the next, whether the single selected unit was busy picking
    /// up a vehicle, so SingleUnit can move the selection to that vehicle once the unit is driving
    /// it.
    /// </summary>
    private bool           pickingUpVehicle;

    /// <summary>
    /// Layout step for the stacked armor badges in MultipleLevel1: iconSlide is the horizontal
    /// offset added for each further pair of badges, and iconScaleDown is the amount of scale they
    /// lose.
    /// </summary>
    public float           iconSlide;
    public float           iconScaleDown;

    /// <summary>
    /// One grouped entry in MultipleLevel0: a unit type, its equipment, and how many selected units
    /// share that combination.
    /// </summary>
    private class MultiIcon{
        public Unit.Type     type;
        public List<Mats.Type> equip = new List<Mats.Type>();
        public int           count = 1;

        /// <summary>
        /// Two groups match when the types are equal and each equipment list contains every item of
        /// the other, so order and repeats are ignored: [bow, backpack] matches [backpack, bow],
        /// and [bow, bow] matches [bow].
        /// </summary>
        public bool IsSame(MultiIcon other){
            if (type != other.type){
                return false;
            }

            for (int i = 0; i < equip.Count; i++){
                if (!other.equip.Contains(equip[i])){
                    return false;
                }
            }
            for (int i = 0; i < other.equip.Count; i++){
                if (!equip.Contains(other.equip[i])){
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Builds the twelve pooled icons under iconMasterLevel0. MultipleLevel0 indexes multiIcons
    /// directly, so this must run before a selection of two or more units is shown.
    /// </summary>
    public void Init(){
        multiIcons = new UnitIcon[12];
        for (int i = 0; i < multiIcons.Length; i++){
            GameObject icon = Instantiate(iconPrefab, iconMasterLevel0);
            multiIcons[i] = icon.GetComponent<UnitIcon>();
        }
    }

    /// <summary>
    /// Refreshes the whole panel every physics step. Unity stops calling this once ShowInfo
    /// deactivates the object, so the panel stays hidden until something reactivates it or calls
    /// ShowInfo.
    /// </summary>
    private void FixedUpdate(){
        ShowInfo();
    }

    /// <summary>
    /// Handles Escape and the configurable filter hotkeys; each hotkey calls the same method as its
    /// on-screen button.
    /// </summary>
    private void Update(){
        // Escape is ignored while the tech panel or the game menu is open, so that press is left
        // to close those screens.
        if (Input.GetKeyDown(KeyCode.Escape)){
            if (Tech.instance.techPanel.activeSelf){
                return;
            }
            if (UI.instance.gameMenu.activeSelf){
                return;
            }
            // Acts only if no other handler has already claimed this Escape press through the
            // shared flag, then claims it: the selection is cleared and the panel hidden.
            if (!EscResponse.alreadyCalled){
                Select.instance.ClearUnitSelection();
                gameObject.SetActive(false);
                EscResponse.alreadyCalled = true;
            }
        }

        if (Input.GetKeyDown(Settings.instance.gameSettings.keyWounded)){
            SelectWounded();
        }
        if (Input.GetKeyDown(Settings.instance.gameSettings.keyNonMilitary)){
            SelectNonMilitary();
        }
        if (Input.GetKeyDown(Settings.instance.gameSettings.keyMilitary)){
            SelectMilitary();
        }
        if (Input.GetKeyDown(Settings.instance.gameSettings.keyMelee)){
            SelectMelee();
        }
        if (Input.GetKeyDown(Settings.instance.gameSettings.keyRanged)){
            SelectRanged();
        }
        if (Input.GetKeyDown(Settings.instance.gameSettings.keyNoAmmo)){
            SelectOutOfAmmo();
        }
        if (Input.GetKeyDown(Settings.instance.gameSettings.keyNoSupplies)){
            SelectNoSupplies();
        }
        if (Input.GetKeyDown(Settings.instance.gameSettings.keyNoPassengers)){
            SelectNoPassengers();
        }
    }

    /// <summary>
    /// Entry point for redrawing. It hides the panel when nothing is selected and otherwise routes
    /// to one of the three layouts depending on the selection size and how mixed the selection is.
    /// </summary>
    public void ShowInfo(){
        // A null or empty selection hides this object, and with it Update and FixedUpdate, until
        // something shows it again.
        if (Select.instance.selectedUnits == null  ||  Select.instance.selectedUnits.Count == 0){
            gameObject.SetActive(false);
            return;
        }else{
            gameObject.SetActive(true);
        }

        // Each refresh passes null to the other selection menus, so their display is driven from
        // here while units are selected.
        Select.instance.resourceMenu.ShowInfo(null);
        Select.instance.enemyMenu.ShowInfo(null);
        Select.instance.buildingMenu.ShowInfo(null);

        // A single unit always gets the detailed layout, whatever its category.
        if (Select.instance.selectedUnits.Count == 1){
            SingleUnit(Select.instance.selectedUnits[0]);
            return;
        }
        // The flags count which categories occur in the selection. A unit can set two flags when
        // its type is one of the four soldier types and its blueprint is also a vehicle.
        bool housekeepers = false;
        bool recruits     = false;
        bool veterans     = false;
        bool elites       = false;
        bool vehicles     = false;
        // Level 0 means at most one category is present and grouped icons are shown; level 1 means
        // several categories and per-category counters are shown.
        byte level = 0;

        foreach (Unit unit in Select.instance.selectedUnits){
            if (unit.type == Unit.Type.housekeeper){
                housekeepers = true;
            }
            if (unit.type == Unit.Type.recruit){
                recruits = true;
            }
            if (unit.type == Unit.Type.veteran){
                veterans = true;
            }
            if (unit.type == Unit.Type.elite){
                elites = true;
            }
            if (unit.GetBlueprint().isVehicle){
                vehicles = true;
            }
            // The categories seen so far are recounted after every unit, and the loop stops as
            // soon as a second one appears. Example: recruit, recruit, veteran gives counts 1, 1,
            // 2, so the loop breaks at the third unit with level 1.
            byte num = 0;
            if (housekeepers) num++;
            if (recruits) num++;
            if (veterans) num++;
            if (elites) num++;
            if (vehicles) num++;
            if (num > 1){
                level = 1;
                break;
            }
        }
        if (level == 0){
            MultipleLevel0();
        }else{
            MultipleLevel1();
        }
    }

    /// <summary>
    /// Fills the detailed layout for one unit: icon, info text, work, disembark, resupply,
    /// inventory, stance, crew seats, health, XP and nuke bar.
    /// </summary>
    private void SingleUnit(Unit unit){
        singlePanel.SetActive(true);
        multiPanel.SetActive(false);
        UnitBlueprint ubp = unit.GetBlueprint();

        singleIcon.Fill(unit);
        singleText.text = unit.InfoText();
        singleNameText.text = UnitIcon.UnitHeader(unit.type, unit.EquipmentToArray());

        // The value of pickingUpVehicle checked here comes from the previous refresh. If the unit
        // was picking up a vehicle and is now driving it, the selection moves to the vehicle and
        // this refresh stops early; the next refresh shows the vehicle.
        if (pickingUpVehicle  &&  unit.CurrentActionType() == Action.Type.drive  &&  unit.inVehicle != null){
            Select.instance.SelectOneUnit(unit.inVehicle);
            return;
        }

        // Stored for the next refresh's check above.
        pickingUpVehicle = unit.CurrentActionType() == Action.Type.pickupVehicle;

        // The work icon and name come from the building blueprint table, indexed by the
        // workplace's type.
        if (unit.GetWorkplace() == null){
            workPanel.SetActive(false);
            buttonQuitWork.SetActive(false);
        }else{
            workPanel.SetActive(true);
            buttonQuitWork.SetActive(true);
            if (unit.GetWorkplace() != null){
                workIcon.sprite = BuildingManager.instance.blueprints[(int)unit.GetWorkplace().type].icon;
                workPopup.SetPopupText(BuildingManager.instance.blueprints[(int)unit.GetWorkplace().type].nameSingular);
            }
        }

        // By default a seated crew member may leave only when the vehicle moves the same way the
        // unit does, for example a ground vehicle carrying a ground unit.
        bool canDisembark = (unit.IsSeatedCrew()  &&  unit.inVehicle.GetBlueprint().movementType == ubp.movementType);
        // The driver of a water vehicle instead needs a ground tile among the eight tiles around
        // it to step onto, which overrides the result above.
        if (unit.IsSeatedDriver()  &&  unit.inVehicle.GetBlueprint().movementType == UnitBlueprint.MovementType.water){
            canDisembark = (Grid.Around8PointFirst(unit.point, UnitBlueprint.MovementType.ground) != null);
        }
        // A vehicle with more than one seated unit standing on ground-passable terrain can always
        // unload, even when the earlier checks said no.
        if (unit.NumOfSeatedCrew() > 1  &&  UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, unit.point)){
            canDisembark = true;
        }

        buttonDisembark.SetActive(canDisembark);
        buttonResupply.SetActive(unit.Resupplyable());
        // The inventory widget appears only for units whose blueprint has carrying capacity; it is
        // filled from unit.mats either way.
        backpack.gameObject.SetActive(unit.GetBlueprint().basicCapacity > 0);
        backpack.Fill(unit.mats);

        // The inventory label and icon say where goods are carried: a backpack if one is equipped,
        // otherwise the hand. For vehicles this is overwritten by the cargo-hold label and the
        // blueprint's first icon.
        if (unit.HasEquipment(Mats.Type.backpack)){
            backpackImg.sprite = backpackSprite;
            backpackPopup.SetPopupText("In backpack");
        }else{
            backpackImg.sprite = handSprite;
            backpackPopup.SetPopupText("In hand");
        }
        if (ubp.isVehicle){
            backpackImg.sprite = ubp.icons[0];
            backpackPopup.SetPopupText("In cargo hold");
        }

        // Both stance buttons are always shown for a single unit; only their tint changes. A
        // stance other than the two listed leaves the tints from the previous refresh.
        defensiveButton.SetActive(true);
        offensiveButton.SetActive(true);

        switch(unit.stance){
            case Unit.Stance.defensive:
                defensive.color  = buttonOn;
                offensive.color  = buttonOff;
                break;
            case Unit.Stance.offensive:
                defensive.color  = buttonOff;
                offensive.color  = buttonOn;
                break;
        }

        // A blueprint with crewCount 0 carries nobody, so the crew panel is hidden.
        if (ubp.crewCount == 0){
            crewPanel.gameObject.SetActive(false);
        }else{
            crewPanel.gameObject.SetActive(true);
            // The crew panel is placed further right when the work panel is visible, so the two do
            // not overlap.
            if (workPanel.activeSelf){
                crewPanel.anchoredPosition = new Vector2(880, 2);
            }else{
                crewPanel.anchoredPosition = new Vector2(771, 2);
            }

            // Crew entry 0 is shown as the driver seat; an empty or null crew list shows an empty
            // tinted seat instead.
            if (unit.crew != null  &&  unit.crew.Count > 0){
                crewIconDriver.Fill(unit.crew[0]);
                crewIconDriver.icon.color = Color.white;
                crewIconDriver.icon.GetComponent<MenuPopup>().SetPopupText(crewPopup);
            }else{
                crewIconDriver.Fill(null);
                crewIconDriver.icon.color = noCrewColor;
                crewIconDriver.icon.GetComponent<MenuPopup>().SetPopupText(noCrewPopup);
            }

            // A vehicle with a single seat has only the driver, so the passenger icon is hidden.
            if (ubp.crewCount == 1){
                crewIconPasengers.gameObject.SetActive(false);
            }else{
                crewIconPasengers.gameObject.SetActive(true);

                // The passenger count leaves out the driver on both sides. Example: crewCount 5
                // with 3 units aboard shows "2/4", and the icon shows crew entry 1.
                if (unit.crew != null  &&  unit.crew.Count > 1){
                    crewTextNum.text = string.Format("{0}/{1}", unit.crew.Count - 1, ubp.crewCount - 1);

                    crewIconPasengers.Fill(unit.crew[1]);
                    crewIconPasengers.icon.color = Color.white;
                    crewIconPasengers.icon.GetComponent<MenuPopup>().SetPopupText(crewPopup);
                }else{
                    crewTextNum.text = string.Format("0/{0}", ubp.crewCount - 1);

                    crewIconPasengers.Fill(null);
                    crewIconPasengers.icon.color = noCrewColor;
                    crewIconPasengers.icon.GetComponent<MenuPopup>().SetPopupText(noCrewPopup);
                }
            }
        }

        // Health is a fraction of the blueprint's hit points and sets a bar up to 450 wide.
        // Example: 60 of 100 hit points gives width 270.
        float health = unit.Health()/ubp.hitpoints;
        Healthfill.sizeDelta = new Vector2(health * 450, 19);
        Healthtext.text = Localize.Translate("Health {0}/{1}", Mathf.FloorToInt(unit.Health()), Mathf.FloorToInt(ubp.hitpoints));
        // The bar color runs from red at no health to green at full health at half brightness.
        // Example: fraction 0.6 gives red 0.2 and green 0.3.
        healthColor.color = new Color((1-health)*0.5f, health*0.5f, 0f);

        // XP is hidden for blueprints without an XP tech, while that tech is locked, and in the
        // demo.
        if (ubp.gainXpTech == Tech.TechType.none  ||  !Tech.TechUnlocked(ubp.gainXpTech)  ||  GameManager.instance.isDemo){
            XPpanel.gameObject.SetActive(false);
        }else{
            XPpanel.gameObject.SetActive(true);
            // The XP fraction is clamped to 0..1 before it sets the 450-wide bar, but the text
            // shows the raw numbers. Example: 30 of 120 gives 0.25 and width 112.5.
            float xp = (float)unit.GetXP()/(float)ubp.nextXPlevel;
            XPfill.sizeDelta = new Vector2(Mathf.Clamp(xp, 0, 1) * 450, 19);

            XPtext.text = Localize.Translate("XP points {0}/{1}", unit.GetXP(), ubp.nextXPlevel);
        }

        Nuke();
    }

    /// <summary>
    /// Layout for a selection within a single category: units are grouped by type plus equipment
    /// set, and each group is drawn on one pooled icon with its count.
    /// </summary>
    private void MultipleLevel0(){
        singlePanel.SetActive(false);
        multiPanel.SetActive(true);

        iconMasterLevel0.gameObject.SetActive(true);
        iconMasterLevel1.gameObject.SetActive(false);

        workPanel.SetActive(false); 
        crewPanel.gameObject.SetActive(false);
        backpack.gameObject.SetActive(false);

        // Groups are built in selection order, so the icon order follows the first occurrence of
        // each combination.
        List<MultiIcon> icons = new List<MultiIcon>();
        bool hasNuke = false;

        for (int i = 0; i < Select.instance.selectedUnits.Count; i++){
            MultiIcon mi = new MultiIcon();
            
            mi.type = Select.instance.selectedUnits[i].type;
            mi.equip.AddRange(Select.instance.selectedUnits[i].EquipmentToArray());

            // Matching is an equivalence on the type and the set of equipment, and a group is
            // added only when no existing group matches. So a unit matches at most one group and
            // is counted once.
            bool first = true;
            for (int j = 0; j < icons.Count; j++){
                if (icons[j].IsSame(mi)){
                    first = false;
                    icons[j].count++;
                }
            }

            if (first){
                icons.Add(mi);
            }

            if (Select.instance.selectedUnits[i].type == Unit.Type.nuke){
                hasNuke = true;
            }
            if (!hasNuke  &&  Select.instance.selectedUnits[i].NumOfSeatedCrew() > 0){
                foreach (Unit passenger in Select.instance.selectedUnits[i].crew){
                    if (passenger.type == Unit.Type.nuke  &&  passenger.IsSeatedCrew()){
                        hasNuke = true;
                    }
                }
            }
        }

        // Only the first twelve groups get an icon, because the pool size is set in Init; the
        // remaining pooled icons are hidden. Calling SetActive(true) only when the icon is
        // inactive avoids re-enabling active icons on every step.
        for (int i = 0; i < multiIcons.Length; i++){
            if (i < icons.Count){
                multiIcons[i].PreFillMulti(icons[i].type, icons[i].equip.ToArray(), icons[i].count);
                if (!multiIcons[i].gameObject.activeSelf){
                    multiIcons[i].gameObject.SetActive(true);
                }
            }else{
                multiIcons[i].gameObject.SetActive(false);
            }
        }

        // Filters uses the full selection, so the filter buttons reflect every selected unit, not
        // only the shown groups.
        Filters(Select.instance.selectedUnits);

        Nuke();
    }

    /// <summary>
    /// Layout for a mixed selection: it counts soldiers by category and by melee or ranged, marks
    /// which armor levels and vehicle kinds occur, and shows these as badges.
    /// </summary>
    private void MultipleLevel1(){
        singlePanel.SetActive(false);
        multiPanel.SetActive(true);

        iconMasterLevel0.gameObject.SetActive(false);
        iconMasterLevel1.gameObject.SetActive(true);

        workPanel.SetActive(false); 
        crewPanel.gameObject.SetActive(false);
        backpack.gameObject.SetActive(false);

        int housekeepers        = 0;
        int housekeepersRanged  = 0;
        int recruits            = 0;
        int recruitsRanged      = 0;
        int veterans            = 0;
        int veteransRanged      = 0;
        // Index 0 of the veteran arrays means no veteran armor and index 1 means veteran armor.
        // The arrays are sized from the icon arrays, so those need at least two entries.
        bool[] vetHasEquipment        = new bool[level1VetIconss.Length];
        bool[] vetHasEquipmentRanged  = new bool[level1VetIconssRanged.Length];
        int elites              = 0;
        int elitesRanged        = 0;
        // Elite indexes: 0 means no armor, 1 veteran armor, 2 elite armor. Elite armor wins when a
        // unit has both, so each elite sets exactly one index.
        bool[] eliteHasEquipment       = new bool[level1ElitesIconss.Length];
        bool[] eliteHasEquipmentRanged = new bool[level1ElitesIconssRanged.Length];
        int vehicles            = 0;
        // Vehicle badge indexes: cart 0, raft 1, balloon 2, truck 3, tank 4, barge 5, zeppelin 6,
        // nuke 7; level1VehIconss must follow the same order.
        bool[] hasVehicle       = new bool[level1VehIconss.Length];
        bool hasNuke = false;

        foreach (Unit unit in Select.instance.selectedUnits){
            if (unit.type == Unit.Type.housekeeper){
                // A unit counts as ranged when it does any ranged damage; otherwise it is counted
                // in the melee group of its category.
                if (unit.RangedDamage() > 0){
                    housekeepersRanged++;
                }else{
                    housekeepers++;
                }
            }
            if (unit.type == Unit.Type.recruit){
                if (unit.RangedDamage() > 0){
                    recruitsRanged++;
                }else{
                    recruits++;
                }
            }
            if (unit.type == Unit.Type.veteran){
                if (unit.RangedDamage() > 0){
                    veteransRanged++;

                    if (unit.HasEquipment(Mats.Type.veteranArmor)){
                        vetHasEquipmentRanged[1] = true;
                    }else{
                        vetHasEquipmentRanged[0] = true;
                    }
                }else{
                    veterans++;

                    if (unit.HasEquipment(Mats.Type.veteranArmor)){
                        vetHasEquipment[1] = true;
                    }else{
                        vetHasEquipment[0] = true;
                    }
                }
            }
            if (unit.type == Unit.Type.elite){
                if (unit.RangedDamage() > 0){
                    elitesRanged++;

                    if (unit.HasEquipment(Mats.Type.eliteArmor)){
                        eliteHasEquipmentRanged[2] = true;
                    }else if (unit.HasEquipment(Mats.Type.veteranArmor)){
                        eliteHasEquipmentRanged[1] = true;
                    }else{
                        eliteHasEquipmentRanged[0] = true;
                    }
                }else{
                    elites++;

                    if (unit.HasEquipment(Mats.Type.eliteArmor)){
                        eliteHasEquipment[2] = true;
                    }else if (unit.HasEquipment(Mats.Type.veteranArmor)){
                        eliteHasEquipment[1] = true;
                    }else{
                        eliteHasEquipment[0] = true;
                    }
                }
            }
            // Vehicles are counted independently of the soldier categories above; the switch only
            // marks which vehicle kinds are present.
            if (unit.GetBlueprint().isVehicle){
                vehicles ++;
                switch(unit.type){
                    default: Debug.Log("todo"); break;
                    case Unit.Type.none: break;
                    case Unit.Type.recruit: break;
                    case Unit.Type.housekeeper: break; 
                    case Unit.Type.veteran: break;
                    case Unit.Type.elite: break;
                    case Unit.Type.cart: hasVehicle[0] = true; break;
                    case Unit.Type.raft: hasVehicle[1] = true; break;
                    case Unit.Type.truck: hasVehicle[3] = true; break;
                    case Unit.Type.barge: hasVehicle[5] = true; break;
                    case Unit.Type.baloon: hasVehicle[2] = true; break;
                    case Unit.Type.zeppelin: hasVehicle[6] = true; break;
                    case Unit.Type.tank: hasVehicle[4] = true; break;
                    case Unit.Type.nuke: hasVehicle[7] = true; break;
                }
            }
            if (unit.type == Unit.Type.nuke){
                hasNuke = true;
            }
            if (!hasNuke  &&  unit.NumOfSeatedCrew() > 0){
                foreach (Unit passenger in unit.crew){
                    if (passenger.type == Unit.Type.nuke  &&  passenger.IsSeatedCrew()){
                        hasNuke = true;
                    }
                }
            }
        }
        // Each counter widget is shown only when its count is positive, and every text element
        // attached to it gets the same number.
        level1Housekeepers.SetActive(housekeepers > 0);
        foreach (TextMeshProUGUI text in level1HousekeepersText){
            text.text = housekeepers.ToString();
        }

        level1HousekeepersRanged.SetActive(housekeepersRanged > 0);
        foreach (TextMeshProUGUI text in level1HousekeepersTextRanged){
            text.text = housekeepersRanged.ToString();
        }

        level1Recruits.SetActive(recruits > 0);
        foreach (TextMeshProUGUI text in level1RecruitsText){
            text.text = recruits.ToString();
        }

        level1RecruitsRanged.SetActive(recruitsRanged > 0);
        foreach (TextMeshProUGUI text in level1RecruitsTextRanged){
            text.text = recruitsRanged.ToString();
        }

        level1Veterans.SetActive(veterans > 0);
        foreach (TextMeshProUGUI text in level1VeteransText){
            text.text = veterans.ToString();
        }

        level1VeteransRanged.SetActive(veteransRanged > 0);
        foreach (TextMeshProUGUI text in level1VeteransTextRanged){
            text.text = veteransRanged.ToString();
        }

        // Badge stacking: walking from the highest armor index down, the first badge present sits
        // at x 0 with scale 1, and later ones alternate left and right, shrinking once per pair.
        // Example with iconSlide 10 and iconScaleDown 0.1 and all three elite levels: index 2 at 0
        // scale 1, index 1 at -10 scale 0.9, index 0 at +10 scale 0.9.
        float xPos = 0f;
        float scale = 1f;
        for (int i = vetHasEquipment.Length - 1; i >= 0; i--){
            level1VetIconss[i].gameObject.SetActive(vetHasEquipment[i]);
            if (vetHasEquipment[i]){
                level1VetIconss[i].anchoredPosition = new Vector3(xPos, 0, 0);
                level1VetIconss[i].localScale = new Vector3(scale, scale, scale);

                // The offset and shrink grow only when the last badge went right or to the centre,
                // so each left/right pair shares one size: 0, -s, +s, -2s, +2s.
                if (xPos >= 0){
                    xPos += iconSlide;
                    scale -= iconScaleDown;
                }
                // Flipping the sign puts the next badge on the opposite side from the last one.
                xPos = -xPos;
            }
        }

        xPos = 0f;
        scale = 1f;
        for (int i = vetHasEquipmentRanged.Length - 1; i >= 0; i--){
            level1VetIconssRanged[i].gameObject.SetActive(vetHasEquipmentRanged[i]);
            if (vetHasEquipmentRanged[i]){
                level1VetIconssRanged[i].anchoredPosition = new Vector3(xPos, 0, 0);
                level1VetIconssRanged[i].localScale = new Vector3(scale, scale, scale);
                if (xPos >= 0){
                    xPos += iconSlide;
                    scale -= iconScaleDown;
                }
                xPos = -xPos;
            }
        }

        level1Elites.SetActive(elites > 0);
        foreach (TextMeshProUGUI text in level1ElitesText){
            text.text = elites.ToString();
        }

        xPos = 0f;
        scale = 1f;
        // The melee elite badges use the same stacking as the veteran badges, over three armor
        // levels instead of two.
        for (int i = eliteHasEquipment.Length - 1; i >= 0; i--){
            level1ElitesIconss[i].gameObject.SetActive(eliteHasEquipment[i]);
            if (eliteHasEquipment[i]){
                level1ElitesIconss[i].anchoredPosition = new Vector3(xPos, 0, 0);
                level1ElitesIconss[i].localScale = new Vector3(scale, scale, scale);

                if (xPos >= 0){
                    xPos += iconSlide;
                    scale -= iconScaleDown;
                }
                xPos = -xPos;
            }
        }

        level1ElitesRanged.SetActive(elitesRanged > 0);
        foreach (TextMeshProUGUI text in level1ElitesTextRanged){
            text.text = elitesRanged.ToString();
        }

        xPos = 0f;
        scale = 1f;
        for (int i = eliteHasEquipmentRanged.Length - 1; i >= 0; i--){
            level1ElitesIconssRanged[i].gameObject.SetActive(eliteHasEquipmentRanged[i]);
            if (eliteHasEquipmentRanged[i]){
                level1ElitesIconssRanged[i].anchoredPosition = new Vector3(xPos, 0, 0);
                level1ElitesIconssRanged[i].localScale = new Vector3(scale, scale, scale);

                if (xPos >= 0){
                    xPos += iconSlide;
                    scale -= iconScaleDown;
                }
                xPos = -xPos;
            }
        }

        // The vehicle counter shows the total number of selected vehicles, and the badges show
        // which kinds are present.
        level1Vehicles.SetActive(vehicles > 0);
        foreach (TextMeshProUGUI text in level1VehiclesText){
            text.text = vehicles.ToString();
        }
        int count = 0;
        for (int i = hasVehicle.Length - 1; i >= 0; i--){
            level1VehIconss[i].gameObject.SetActive(hasVehicle[i]);
            if (hasVehicle[i]){
                count ++;
            }
        }

        // The grid cell size shrinks as more vehicle kinds are shown: 1 kind gives 64, 2 to 4 give
        // 32, 5 or more give 20. A count of 0 falls into the 32 branch.
        if (count == 1){
            grid.cellSize = new Vector2(64, 64);
        }else if (count < 5){
            grid.cellSize = new Vector2(32, 32);        
        }else{
            grid.cellSize = new Vector2(20, 20);
        }

        Filters(Select.instance.selectedUnits);

        Nuke();
    }

    /// <summary>
    /// Scans the units once to set the stance tints and decide which action buttons and filter
    /// buttons to show, with counts in the popups for ammo, supplies and wounded.
    /// </summary>
    private void Filters(List<Unit> units){
        // unit Stance
        bool offensive   = false; // at least one is offensive
        bool defensive   = false; // at least one is defensive
        bool atWork      = false; // any of units has work
        bool inCrew      = false; // at least one carries passengers

        bool nonmilitary = false; // at least one is nonmilitary
        bool military    = false; // at least one is military
        bool melee       = false; // at least one is melee
        bool ranged      = false; // at least one is ranged

        // Each "all" flag starts true and is cleared by the first unit that breaks it, so a filter
        // button appears only when the selection is split on that trait.
        bool allMilitary    = true;
        bool allMelee       = true;
        bool allRanged      = true;
        bool allNonMilitary = true;

        int outOfAmmo    = 0;
        int outOfSupplies = 0;
        int wontedNum    = 0;
        int noPassengerNum = 0;
        int backpackAmo   = 0;
        int woodenBatAmo  = 0;
        int bowAmo        = 0;
        int warhammerAmo  = 0;
        int rifleAmo      = 0;
        int shockBatonAmo = 0;
        int granadeLauncherAmo = 0;
        int veteranArmoAmo = 0;
        int eliteArmoAmo   = 0;

        for (int i = 0; i < units.Count; i++){
            if (units[i].stance == Unit.Stance.defensive){
                defensive = true;
            }
            if (units[i].stance == Unit.Stance.offensive){
                offensive = true;
            }

            if (units[i].GetWorkplace() != null){
                atWork = true;
            }

            // Only vehicles that do not move on water count here, and they need more than one
            // seated unit, so a driver alone never shows the disembark button.
            if (units[i].GetBlueprint().movementType != UnitBlueprint.MovementType.water  &&  units[i].NumOfSeatedCrew() > 1){
                inCrew = true;
            }

            if (units[i].NoSupplies()){
                outOfSupplies ++;
            }
            // Units seated inside a vehicle are not counted as wounded.
            if (!units[i].IsSeatedCrew()  &&  units[i].Wounded()){
                wontedNum ++;
            }
            // A vehicle nobody has boarded yet (or an empty one after a load) has no crew list.
            if (units[i].GetBlueprint().crewCount > 1){
                if (units[i].crew == null  ||  units[i].crew.Count < 2){
                    noPassengerNum ++;
                }
            }

            // Every unit is either military or non-military, so both of these buttons appear
            // exactly when the selection holds at least one of each.
            if (units[i].GetBlueprint().isNonMilitary){
                nonmilitary = true;
                allMilitary = false;
            }else{
                military = true;
                allNonMilitary = false;
            }

            // Melee is decided by the unit's own filter check; a unit failing it clears allMelee
            // even if it has no weapon.
            if (units[i].Filter(Unit.UnitFilter.melee)){
                melee = true;
            }else{
                allMelee = false;
            }

            // Only units that do ranged damage are checked for the ranged filter and for ammo;
            // units without ranged damage clear allRanged and never count as out of ammo.
            if (units[i].RangedDamage() > 0){
                if (units[i].Filter(Unit.UnitFilter.ranged)){
                    ranged = true;
                }else{
                    allRanged = false;
                }

                if (units[i].OutOfAmmo()){
                    outOfAmmo ++;
                }
            }else{
                allRanged = false;
            }

            // Each equipment counter counts units, not items; a positive count shows the matching
            // equipment filter button.
            if (units[i].HasEquipment(Mats.Type.backpack)){
                backpackAmo ++;
            }
            if (units[i].HasEquipment(Mats.Type.woodenBat)){
                woodenBatAmo ++;
            }
            if (units[i].HasEquipment(Mats.Type.bow)){
                bowAmo ++;
            }
            if (units[i].HasEquipment(Mats.Type.warhammer)){
                warhammerAmo ++;
            }
            if (units[i].HasEquipment(Mats.Type.rifle)){
                rifleAmo ++;
            }
            if (units[i].HasEquipment(Mats.Type.shockBaton)){
                shockBatonAmo ++;
            }
            if (units[i].HasEquipment(Mats.Type.granadeLauncher)){
                granadeLauncherAmo ++;
            }
            if (units[i].HasEquipment(Mats.Type.veteranArmor)){
                veteranArmoAmo ++;
            }
            if (units[i].HasEquipment(Mats.Type.eliteArmor)){
                eliteArmoAmo ++;
            }
        }

        // Unlike the single-unit case, both stance tints can be on at once when the selection
        // mixes stances.
        defensiveButton.SetActive(true);
        offensiveButton.SetActive(true);
        if (defensive){
            this.defensive.color  = buttonOn;
        }else{
            this.defensive.color = buttonOff;
        }
        if (offensive){
            this.offensive.color  = buttonOn;
        }else{
            this.offensive.color = buttonOff;
        }

        // The popup text is translated here with the count filled in, then set without a second
        // translation.
        if (outOfAmmo == 0){
            filterNoAmmo.SetActive(false);
        }else{
            filterNoAmmo.SetActive(true);
            noAmmoPopup.SetPopupTextDontTranslate(Localize.Translate("Out of ammo: {0} units [F6]", outOfAmmo));
        }

        if (outOfSupplies == 0){
            filterNoSupplies.SetActive(false);
        }else{
            filterNoSupplies.SetActive(true);
            noSuppliesPopup.SetPopupTextDontTranslate(Localize.Translate("No supplies: {0} units [F7]", outOfSupplies));
        }

        if (wontedNum == 0){
            filterWounded.SetActive(false);
        }else{
            filterWounded.SetActive(true);
            woundedPopup.SetPopupTextDontTranslate(Localize.Translate("Wounded: {0} units [F1]", wontedNum));
        }

        // The no-passengers button only toggles visibility; its popup text is not updated here.
        if (noPassengerNum == 0){
            filterNoPassengers.SetActive(false);
        }else{
            filterNoPassengers.SetActive(true);
        }

        // The resupply button appears as soon as any selected unit can be resupplied; the loop
        // stops at the first such unit.
        buttonQuitWork.SetActive(atWork);
        buttonDisembark.SetActive(inCrew);
        bool resup = false;
        foreach (Unit unit in Select.instance.selectedUnits){
            if (unit.Resupplyable()){
                resup = true;
                break;
            }
        }
        buttonResupply.SetActive(resup);

        // The "&& !all" form hides a filter button when it would keep the whole selection.
        // Example: five melee units out of five give melee true and allMelee true, so the melee
        // button stays hidden.
        filterMilitary.SetActive(military && !allMilitary);
        filterMelee.SetActive(melee && !allMelee);
        filterRanged.SetActive(ranged && !allRanged);
        filterNonMilitary.SetActive(nonmilitary && !allNonMilitary);

        backpackFilter.SetActive(backpackAmo > 0);
        woodenBatFilter.SetActive(woodenBatAmo > 0);
        bowFilter.SetActive(bowAmo > 0);
        warhammerFilter.SetActive(warhammerAmo > 0);
        rifleFilter.SetActive(rifleAmo > 0);
        shockBatonFilter.SetActive(shockBatonAmo > 0);
        granadeLauncherFilter.SetActive(granadeLauncherAmo > 0);
        veteranArmoFilter.SetActive(veteranArmoAmo > 0);
        eliteArmoFilter.SetActive(eliteArmoAmo > 0);
    }

    /// <summary>
    /// Jumps the camera to the first selected unit's world position at height 0; an empty selection
    /// does nothing.
    /// </summary>
    public void Center(){
        if (Select.instance.selectedUnits.Count == 0){
            return;
        }
        
        Ground.instance.JumpCamera(new Vector3(Select.instance.selectedUnits[0].worldX, 0, Select.instance.selectedUnits[0].worldZ));
    }

    /// <summary>
    /// Clears the workplace of every selected unit, then redraws at once so the work panel and
    /// button update.
    /// </summary>
    public void QuitWork(){
        for (int i = 0; i < Select.instance.selectedUnits.Count; i++){
            Select.instance.selectedUnits[i].SetWorkplace(null);
        }
        ShowInfo();
    }

    /// <summary>
    /// Works only for a single selected unit with a workplace. The unit is dropped from the
    /// selection and the workplace becomes the selected building, so the panel switches to that
    /// building.
    /// </summary>
    public void CenterOnWork(){
        if (Select.instance.selectedUnits.Count != 1){
            return;
        }

        Building building = Select.instance.selectedUnits[0].GetWorkplace();
        if (building == null){
            return;
        }
        Select.instance.RemoveUnitFromSelection(Select.instance.selectedUnits[0]);
        Ground.instance.JumpCamera(Grid.PointToVec3(building.point));
        Select.instance.selectedBuilding = building;
    }

    /// <summary>
    /// Defensive is set on the field directly, while offensive goes through SetOffensiveStance;
    /// both then redraw at once.
    /// </summary>
    public void ClickDefensive(){
        for (int i = 0; i < Select.instance.selectedUnits.Count; i++){
            Select.instance.selectedUnits[i].stance = Unit.Stance.defensive;
        }
        ShowInfo();
    }
    public void ClickOffensive(){
        for (int i = 0; i < Select.instance.selectedUnits.Count; i++){
            Select.instance.selectedUnits[i].SetOffensiveStance();
        }
        ShowInfo();
    }

    /// <summary>
    /// The military, melee, ranged and non-military filters are left to Select; the filters below
    /// are done here by removing units.
    /// </summary>
    public void SelectMilitary(){
        Select.instance.FilterMilitary();
    }
    public void SelectMelee(){
        Select.instance.FilterMelee();    
    }

    public void SelectRanged(){
        Select.instance.FilterRanged();
    }

    /// <summary>
    /// Walks backwards so that removing a unit from selectedUnits does not shift the indexes still
    /// to be visited.
    /// </summary>
    public void SelectOutOfAmmo(){
        for (int i = Select.instance.selectedUnits.Count - 1; i >= 0 ; i--){
            if (!Select.instance.selectedUnits[i].OutOfAmmo()){
                Select.instance.RemoveUnitFromSelection(Select.instance.selectedUnits[i]);
            }
        }
    }
    public void SelectNoSupplies(){
        for (int i = Select.instance.selectedUnits.Count - 1; i >= 0 ; i--){
            if (!Select.instance.selectedUnits[i].NoSupplies()){
                Select.instance.RemoveUnitFromSelection(Select.instance.selectedUnits[i]);
            }
        }
    }
    public void SelectWounded(){
        for (int i = Select.instance.selectedUnits.Count - 1; i >= 0 ; i--){
            if (!Select.instance.selectedUnits[i].Wounded()){
                Select.instance.RemoveUnitFromSelection(Select.instance.selectedUnits[i]);
            }
        }
    }
    /// <summary>
    /// Keeps only multi-seat vehicles with no passengers aboard, the same test that gives
    /// noPassengerNum in Filters: crewCount above 1 and a crew list that is null or holds fewer
    /// than 2 units.
    /// </summary>
    public void SelectNoPassengers(){
        for (int i = Select.instance.selectedUnits.Count - 1; i >= 0 ; i--){
            if (Select.instance.selectedUnits[i].GetBlueprint().crewCount <= 1  ||  (Select.instance.selectedUnits[i].crew != null  &&  Select.instance.selectedUnits[i].crew.Count >= 2)){
                Select.instance.RemoveUnitFromSelection(Select.instance.selectedUnits[i]);
            }
        }
    }
    public void SelectNonMilitary(){
        Select.instance.FilterNonMilitary();
    }

    /// <summary>
    /// Replaces the selection of a vehicle with its driver, crew entry 0. It reads selectedUnits[0]
    /// without checking the count, and it returns when there is no crew list or HasDriver is false.
    /// </summary>
    public void ClickDriver(){
        if (Select.instance.selectedUnits[0].crew == null  ||  !Select.instance.selectedUnits[0].HasDriver()){
            return;
        }
        // The driver is read before the selection is cleared, because afterwards selectedUnits[0]
        // no longer refers to the vehicle.
        Unit driver = Select.instance.selectedUnits[0].crew[0];
        Sound.instance.PlayInterface(2);
        Sound.instance.PlayUnitSelection();
        // suspendSelection is raised before the selection changes, and UnitManager.suspendCommand
        // after the redraw; both are static flags acted on by those classes.
        Select.suspendSelection = true;

        Select.instance.selectedBuilding = null;
        Select.instance.ClearUnitSelection();
        Select.instance.AddUnitToSelection(driver);
        ShowInfo();

        UnitManager.suspendCommand = true;
    }

    /// <summary>
    /// Replaces the selection of a vehicle with its passengers, crew entries 1 and up; it does
    /// nothing unless at least one passenger is aboard.
    /// </summary>
    public void ClickPassengers(){
        if (Select.instance.selectedUnits[0].crew == null  ||  Select.instance.selectedUnits[0].crew.Count <= 1){
            return;
        }
        // The passengers are copied out first, because clearing the selection below makes
        // selectedUnits[0] stop referring to the vehicle.
        List<Unit> passengers = new List<Unit>();
        for (int i = 1; i < Select.instance.selectedUnits[0].crew.Count; i++){
            passengers.Add(Select.instance.selectedUnits[0].crew[i]);
        }
        Sound.instance.PlayInterface(2);
        Sound.instance.PlayUnitSelection();
        Select.suspendSelection = true;

        Select.instance.selectedBuilding = null;
        Select.instance.ClearUnitSelection();
        for (int i = 0; i < passengers.Count; i++){
            Select.instance.AddUnitToSelection(passengers[i]);
        }
        ShowInfo();
        UnitManager.suspendCommand = true;
    }

    /// <summary>
    /// Maps a level-1 counter button to a filter pair: even indexes 0 to 6 are melee and odd
    /// indexes 1 to 7 are ranged for housekeeper, recruit, veteran and elite, and 8 is vehicles.
    /// Any other index leaves the filter null.
    /// </summary>
    public void ClickLevel1(int indx){
        Unit.UnitFilter[] filter = null;
        if (indx == 0){
            filter = new Unit.UnitFilter[]{Unit.UnitFilter.housekeeper, Unit.UnitFilter.melee};
        }
        if (indx == 1){
            filter = new Unit.UnitFilter[]{Unit.UnitFilter.housekeeper, Unit.UnitFilter.ranged};
        }
        if (indx == 2){
            filter = new Unit.UnitFilter[]{Unit.UnitFilter.recruit, Unit.UnitFilter.melee};
        }
        if (indx == 3){
            filter = new Unit.UnitFilter[]{Unit.UnitFilter.recruit, Unit.UnitFilter.ranged};
        }
        if (indx == 4){
            filter = new Unit.UnitFilter[]{Unit.UnitFilter.veteran, Unit.UnitFilter.melee};     
        }
        if (indx == 5){
            filter = new Unit.UnitFilter[]{Unit.UnitFilter.veteran, Unit.UnitFilter.ranged};     
        }
        if (indx == 6){
            filter = new Unit.UnitFilter[]{Unit.UnitFilter.elite, Unit.UnitFilter.melee};     
        }
        if (indx == 7){
            filter = new Unit.UnitFilter[]{Unit.UnitFilter.elite, Unit.UnitFilter.ranged};     
        }
        if (indx == 8){
            filter = new Unit.UnitFilter[]{Unit.UnitFilter.vehicle};     
        }
        // Holding either Control key inverts the filter, keeping the units that do not match.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)){
            Select.instance.InverseFilter(filter);
        }else{
            Select.instance.Filter(filter);
        }
    }

    /// <summary>
    /// The button passes a Mats.Type as an int. Plain click keeps the units carrying that
    /// equipment, and Control-click keeps the units without it.
    /// </summary>
    public void ClickEquipmentFilter(int equipment){
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)){
            Select.instance.FilterWithoutEquipment((Mats.Type)equipment);
        }else{
            Select.instance.FilterWithEquipment((Mats.Type)equipment);
        }
    }

    /// <summary>
    /// Unloads each selected unit in a set order: a water-vehicle driver goes to the first ground
    /// tile found around it, other seated crew leave their vehicle, and vehicles on ground-passable
    /// tiles drop their occupants.
    /// </summary>
    public void Disembark(){
        foreach (Unit unit in Select.instance.selectedUnits){
            // When no ground tile is nearby, the water driver falls through to the general steps
            // below.
            if (unit.IsSeatedDriver()  &&  unit.inVehicle.GetBlueprint().movementType == UnitBlueprint.MovementType.water){
                Point driverStep = Grid.Around8PointFirst(unit.point, UnitBlueprint.MovementType.ground);
                if (driverStep != null){
                    unit.ExitVehicle();
                    unit.point = driverStep;
                    unit.StepOut(true);
                    continue;
                }
            }

            if (unit.IsSeatedCrew()){
                unit.ExitVehicle();
            }

            // Only a unit standing on a ground-passable tile lets its occupants out; vehicles on
            // water keep them.
            if (UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, unit.point)){
                int crewNum = unit.NumOfSeatedCrew();
                // A vehicle holding only its driver is emptied only when it is the sole selected
                // unit, and only if that driver has a house set.
                if (crewNum == 1  &&  Select.instance.selectedUnits.Count == 1){
                    Unit driver = unit.crew[0];

                    if (driver.house != null){
                        unit.RemoveAllCrew();
                        driver.StepOut(true);
                    }
                }
                if (crewNum > 1){
                    // Holds every crew entry after the driver. Example: crew of 4 (driver plus
                    // 3) gives an array of 3 holding entries 1 to 3.
                    Unit[] passengers = new Unit[unit.crew.Count - 1];
                    for (int i = 0; i < passengers.Length; i++){
                        passengers[i] = unit.crew[i+1];
                    }

                    // The passengers were copied above so that StepOut is called on the same units
                    // that were aboard, whatever DisembarkButDriver does to the crew list.
                    unit.DisembarkButDriver();

                    for (int i = 0; i < passengers.Length; i++){
                        passengers[i].StepOut(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the first nuke, either a selected unit or any crew entry of a selected unit, then
    /// detonates at its tile and queues that unit in unitsToKill. Nothing happens when no nuke is
    /// found.
    /// </summary>
    public void DetonateNuke(){
        Unit unit = null;
        foreach (Unit u in Select.instance.selectedUnits){
            if (u.type == Unit.Type.nuke){
                unit = u;
                break;
            }
            // Passengers are searched only when the selected unit itself is not a nuke; the inner
            // break leaves only the crew loop, so the check below ends the outer loop.
            if (u.NumOfSeatedCrew() > 0){
                foreach (Unit passenger in u.crew){
                    if (passenger.type == Unit.Type.nuke){
                        unit = passenger;
                        break;
                    }
                }
            }
            if (unit != null){
                break;
            }
        }

        if (unit != null){
            SimManager.instance.sim.DetonateNuke(unit.point);
            SimManager.instance.sim.unitsToKill.Add(unit);
        }
    }

    /// <summary>
    /// Shows the nuke health bar when a nuke is selected or seated as crew in a selected unit, and
    /// hides it otherwise. Unlike DetonateNuke, a crew entry counts only while IsSeatedCrew is
    /// true.
    /// </summary>
    public void Nuke(){
        Unit nuke = null;
        foreach (Unit unit in Select.instance.selectedUnits){
            if (unit.type == Unit.Type.nuke){
                nuke = unit;
                break;
            }
            if (unit.NumOfSeatedCrew() > 0){
                foreach (Unit passenger in unit.crew){
                    if (passenger.type == Unit.Type.nuke  &&  passenger.IsSeatedCrew()){
                        nuke = passenger;
                        break;
                    }
                }
            }
            if (nuke != null){
                break;
            }
        }
        if (nuke == null){
            nukePanel.SetActive(false);
            return;
        }

        nukePanel.SetActive(true);

        // The fill is the health fraction times 536. Example: 150 of 300 hit points gives width
        // 268, and the text shows the floored values.
        float health = nuke.Health()/nuke.GetBlueprint().hitpoints;
        nukeHealth.sizeDelta = new Vector2(health * 536, 19);
        nukeHealthText.text = Localize.Translate("Health {0}/{1}", Mathf.FloorToInt(nuke.Health()), Mathf.FloorToInt(nuke.GetBlueprint().hitpoints));
    }

    /// <summary>
    /// Asks every selected unit to resupply; whether a unit can, and what it takes, is decided by
    /// Unit.Resupply.
    /// </summary>
    public void Resupply(){
        foreach (Unit unit in Select.instance.selectedUnits){
            unit.Resupply();
        }
    }
}
}

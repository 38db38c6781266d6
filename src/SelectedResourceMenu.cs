/*
 * Shows details for the map tile held in Select.instance.selectedResource. FixedUpdate re-reads
 * the tile's amount on each physics step and redraws through ShowInfo only when that amount
 * changes. ShowInfo builds the description: city tiles get liberation state, water and food,
 * inhabitant slots and marketplace warnings, while resource biomes get their description and
 * remaining amount. Update closes the menu on Escape, and ClickInhabitant moves the camera to a
 * house inhabitant and selects that unit.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brinetor
{
    public class SelectedResourceMenu : MonoBehaviour
    {
        public TextMeshProUGUI typeInfo;
        public TextMeshProUGUI desription;
        public Image icon;

        public GameObject panelHouse;
        public TextMeshProUGUI houseWater;
        public TextMeshProUGUI houseFood;
        public Image[] inhabitantIcons;
        public Color offColor;
        /// <summary>
        /// Starts at -1, so the first amount of 0 or more triggers a redraw. It is not reset when
        /// the selection changes, so a new tile with the same amount is redrawn only by a direct
        /// ShowInfo call.
        /// </summary>
        private int lastAmount = -1;
        public GameObject warning;
        public TextMeshProUGUI warningText;

        public MenuPopup flagPopup;
        public MenuPopup[] inhabitantPopups;
        /// <summary>
        /// Indexed per inhabitant slot alongside inhabitantIcons and inhabitantPopups, so each
        /// array needs at least inhabitantIcons.Length entries.
        /// </summary>
        public string[] stringsEmpty;
        public string[] stringsOccupied;


        void Update()
        {
            // Uses the same shared Escape flag and the same tech-panel and game-menu precedence as
            // the enemy menu.
            if (Input.GetKeyDown(KeyCode.Escape) && !EscResponse.alreadyCalled)
            {
                if (Tech.instance.techPanel.activeSelf)
                    return;
                if (UI.instance.gameMenu.activeSelf)
                    return;

                Select.instance.selectedResource.OnDeSelect();
                Select.instance.selectedResource = null;
                gameObject.SetActive(false);

                EscResponse.alreadyCalled = true;
            }
        }


        void FixedUpdate()
        {
            if (Select.instance.selectedResource != null)
            {                
                Biome biome = Grid.instance.GetBiome(Select.instance.selectedResource.point, out int amount);
                // Only a change in amount triggers a redraw, so house changes that leave the
                // amount as it was do not refresh the text here.
                if (amount != lastAmount)
                {
                    lastAmount = amount;
                    ShowInfo(Select.instance.selectedResource);
                }
            }
            else
            {
                // A cleared selection, as ClickInhabitant makes, closes the menu on the next fixed
                // step.
                gameObject.SetActive(false);
            }
        }
        

        public void ShowInfo(ResourceObject resource)
        {
            if (resource == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            Biome biome = Grid.instance.GetBiome(resource.point, out int amount);
            typeInfo.text = biome.TranslatedName();

            // Cleared on each redraw and raised again only by the marketplace check below.
            warning.SetActive(false);

            string text = "";
            if (biome.icon == null)
                icon.enabled = false;
            else
            {
                icon.enabled = true;
                icon.sprite = biome.icon;
            }

            if (resource.type == Biome.BiomeType.city)
            {
                panelHouse.SetActive(true);
                float liberationValue = BuildingManager.instance.Liberation(resource.point);

                // A negative value means enslaved, a value from 0 to under 100 gives a truncated
                // percentage (57.8 shows 57%), and 100 or more means liberated.
                if (liberationValue < 0)
                    text = Localize.Translate("descHouseEnslaved");
                else if (liberationValue < 100)
                    text = Localize.Translate("descHouseLiberation") + ((int)liberationValue).ToString() + "%";
                else
                    text = Localize.Translate("descHouseLibearated");

                House h;
                if (SimManager.instance.sim.simData.houses.TryGetValue(resource.point, out h))
                {
                    houseWater.text = string.Format("{0}/{1}", h.water, House.ResourceNeed());
                    houseFood.text = string.Format("{0}/{1}", h.food, House.ResourceNeed());

                    for (int i = 0; i < inhabitantIcons.Length; i ++)
                    {

                        // An entry of -1 marks an empty slot, drawn in offColor with the empty
                        // popup text.
                        if (h.inhabitants[i] == -1)
                        {
                            inhabitantIcons[i].color = offColor;
                            inhabitantPopups[i].SetPopupText(stringsEmpty[i]);

                        }
                        else
                        {
                            inhabitantIcons[i].color = Color.white;
                            inhabitantPopups[i].SetPopupText(stringsOccupied[i]);
                        }

                    }

                    // The water message appears only once the marketplace tech is unlocked, and
                    // whether slot 1 is occupied picks which of the two messages is added.
                    if (h.water < House.ResourceNeed() && Tech.TechUnlocked(Tech.TechType.marketplace))
                    {
                        if (h.inhabitants[1] != -1)
                            text += "\n" + Localize.Translate("descEnoughWater");
                        else
                            text += "\n" + Localize.Translate("descNoWater");
                    }

                    // Slot 0 is the inhabitant whose workplace is named; ClickInhabitant plays the
                    // housekeeper sound for this slot.
                    Unit u = UnitManager.instance.GetUnit(h.inhabitants[0]);
                    if (u != null && u.GetWorkplace() != null)
                    {
                        text += "\n" + Localize.Translate("descWorksAt", BuildingManager.instance.blueprints[(int)(u.GetWorkplace().type)].TranslatedNameSingular());
                    }

                    // Warns when no open marketplace lies within the marketplace blueprint's
                    // service reach of this house.
                    if (Tech.TechUnlocked(Tech.TechType.marketplace) && BuildingManager.instance.FindBuildingsInRange(resource.point, BuildingManager.instance.blueprints[(int)Building.Type.marketplace].serviceReach, Building.Type.marketplace, Building.Status.open).Length == 0)
                    {
                        warning.SetActive(true);
                        warningText.text = Localize.Translate("No marketplace in range!");
                    }
                }

                else
                {
                    // A city tile with no house record shows every slot as empty.
                    for (int i = 0; i < inhabitantIcons.Length; i ++)
                    {
                        inhabitantIcons[i].color = offColor;
                        inhabitantPopups[i].SetPopupText(stringsEmpty[i]);
                    }
                }
            }

            else
            {
                panelHouse.SetActive(false);
            }

            // For resource biomes this replaces the whole text, including any house lines built
            // above.
            if (biome.isResource)
            {
                text = Localize.Translate(biome.description) + "\n" + Localize.Translate("Amount of {0} left: {1}", MatManager.instance.blueprints[(int)biome.resource].TranslatedNamePlural(), amount);
            }

            desription.text = text;
        }


        public void ClickInhabitant(int index)
        {
            if (Select.instance.selectedResource == null)
                return;

            bool found = SimManager.instance.sim.simData.houses.TryGetValue(Select.instance.selectedResource.point, out House house);
            // Returns quietly when the house is missing or the slot is empty.
            if (!found || house.inhabitants[index] <= -1)
                return;

            found = SimManager.instance.sim.simData.units.TryGetValue(house.inhabitants[index], out Unit u);
            if (!found)
                return;
            
            // The camera jumps first, and suspendSelection is set before the new selection is
            // made. Clearing selectedResource makes this menu close on its next FixedUpdate.
            Ground.instance.JumpCamera(Grid.PointToVec3(u.point));
            Select.suspendSelection = true;
            Select.instance.selectedResource = null;
            Select.instance.SelectOneUnit(u);
            Ground.instance.unitSpawner.UpdateSelector(u);

            // Slot 0 plays the housekeeper sound and every other slot plays the peasant sound.
            if (index == 0)
                Sound.instance.PlaySoundEffect(Sound.SoundType.selectHousekeeper);
            else
                Sound.instance.PlaySoundEffect(Sound.SoundType.selectPeasant);
        }
    }
}

/*
 * Keeps the enemy info menu in step with Select.instance.selectedEnemy. FixedUpdate passes that
 * selection to ShowInfo on every physics step, which closes the menu when the selection or the
 * data behind it is gone, and otherwise shows giant health, hive amount, mother health and eased
 * bug counts read from the simulation. Update closes the menu and clears the selection on Escape,
 * and keeps the large selector ring on a selected giant. FillPanelBug and FillPanelGiant fill the
 * shared detail panel for one index, and OnDisable hides that panel whenever the menu closes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace Brinetor
{
    public class SelectedEnemyMenu : MonoBehaviour
    {
        /// <summary>
        /// Slots are indexed by enemy type in ShowInfo's count loop, and slot 3 shows the hive
        /// amount.
        /// </summary>
        public TextMeshProUGUI[] countsBugs;
        public GameObject[] iconsBugs;
        /// <summary>
        /// Indexed by (int)giant.type, and ShowInfo walks iconsGiants over giantsBlueprints.Length,
        /// so it needs at least that many entries.
        /// </summary>
        public TextMeshProUGUI[] countsGiants;
        public GameObject[] iconsGiants;
        public GameObject mother;
        public TextMeshProUGUI motherHealth;
        public GameObject infoPanel;
        public TextMeshProUGUI infoHeader;
        public TextMeshProUGUI infoDescr;
        public TextMeshProUGUI healthText;
        public TextMeshProUGUI damageText;
        /// <summary>
        /// Lifts the selector ring 0.01 units above the giant's position.
        /// </summary>
        private Vector3 bigOffset = new Vector3(0f, 0.01f, 0f);
        public Transform selectorBIG;

        /// <summary>
        /// Point of the enemy drawn by the previous ShowInfo call, used to spot a change of
        /// selection.
        /// </summary>
        Point lastBpoint;

        /// <summary>
        /// Displayed bug counts that creep toward the real counts. ShowInfo indexes it up to
        /// EnemyManager.numOfEnemyTypes, so that count must stay at most 3.
        /// </summary>
        private float[] easeCounts = new float[3];

        void Update()
        {
            // EscResponse.alreadyCalled lets only one menu react to a single Escape press. An open
            // tech panel or game menu takes precedence, and the early return also skips the
            // selector update for that frame.
            if (Input.GetKeyDown(KeyCode.Escape) && !EscResponse.alreadyCalled)
            {
                if (Tech.instance.techPanel.activeSelf)
                    return;
                if (UI.instance.gameMenu.activeSelf)
                    return;

                Select.instance.selectedEnemy.OnDeSelect();
                Select.instance.selectedEnemy = null;

                // Deactivating the object also runs OnDisable, which hides the info panel.
                gameObject.SetActive(false);
                EscResponse.alreadyCalled = true;
                infoPanel.SetActive(false);
            }

            // doing the biggie icon
            if (Select.instance.selectedEnemy != null && Select.instance.selectedEnemy.isGiant)
            {
                // Set every frame so the ring follows a moving giant.
                selectorBIG.position = Select.instance.selectedEnemy.transform.position + bigOffset;
            }
        }
        

        void FixedUpdate()
        {
            // Easing advances once per call, so the speed at which counts change is tied to the
            // fixed timestep.
            ShowInfo(Select.instance.selectedEnemy);
        }

        void OnDisable()
        {
            infoPanel.SetActive(false);
        }

        public void ShowInfo(EnemyObject enemyObject)
        {
            // A cleared selection closes the menu here. Once the object is inactive, Unity stops
            // calling FixedUpdate, so something else must call ShowInfo to open the menu again.
            if (enemyObject == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            if (enemyObject.isGiant)
            {
                Giant giant = (enemyObject as GiantObject).giant;

                // A giant object whose giant is gone closes the menu rather than drawing stale
                // data.
                if (giant == null)
                {
                    gameObject.SetActive(false);
                    return;
                }
                
                // Only the icon for this giant's type stays active.
                for (int i = 0; i < EnemyManager.instance.giantsBlueprints.Length; i ++)
                {
                    iconsGiants[i].SetActive(i == (int)giant.type);
                }

                // Both values are floored. For example, health 152.7 with 200 blueprint hitpoints
                // shows "152/" with "200" on the next line.
                countsGiants[(int)giant.type].text = Mathf.FloorToInt(giant.Health()).ToString() + "/\n" + Mathf.FloorToInt(EnemyManager.instance.giantsBlueprints[(int)giant.type].hitpoints);
            }

            else 
            {
                for (int i = 0; i < EnemyManager.instance.giantsBlueprints.Length; i ++)
                {
                    iconsGiants[i].SetActive(false);
                }
            }


            if (enemyObject.isHive)
            {
                // A floored hive value of 0 at a point with no enemy entry leaves nothing to show,
                // so the menu closes.
                int hiveAmount = Mathf.FloorToInt(SimManager.instance.sim.hive.HiveValue(Select.instance.selectedEnemy.point));

                if (hiveAmount > 0)
                {
                    iconsBugs[3].SetActive(true);
                    countsBugs[3].text = hiveAmount.ToString();
                }
                else if (!SimManager.instance.sim.simData.enemies.ContainsKey(enemyObject.point))
                {
                    gameObject.SetActive(false);
                    return;
                }
            }

            else
            {
                iconsBugs[3].SetActive(false);
            }

            if (enemyObject.isMother)
            {
                mother.SetActive(true);
                // Mother health is read at the simulation's motherPoint, not at the selected
                // point.
                motherHealth.text = Mathf.FloorToInt(SimManager.instance.sim.hive.HiveValue(SimManager.instance.sim.simData.motherPoint)).ToString() ;
            }
            
            else
            {
                mother.SetActive(false);
            }


            float[] enemies;
            if (SimManager.instance.sim.simData.enemies.TryGetValue(enemyObject.point, out enemies))
            {
                for (int i = 0; i < EnemyManager.numOfEnemyTypes; i ++)
                {
                    // When the selected point changes, easing is reseeded with the real counts, so
                    // the numbers do not count from the previous enemy's values.
                    if (lastBpoint != enemyObject.point)
                    {
                        easeCounts[i] = enemies[i];
                    }

                    // A zero count hides the icon. At game speed 0 the exact floored count is
                    // shown without easing.
                    if (enemies[i] == 0f)
                    {
                        iconsBugs[i].SetActive(false);
                    }
                    else if (SimManager.instance.gameSpeed == 0)
                    {
                        iconsBugs[i].SetActive(true);
                        countsBugs[i].text = Mathf.FloorToInt(enemies[i]).ToString();
                    }
                    else
                    {
                        iconsBugs[i].SetActive(true);

                        if (enemies[i] < 20f)
                            easeCounts[i] = enemies[i];  // to avoid "6.3" rounded to 6

                        // At most one 0.1 step toward the real count per call. For example, eased
                        // 30 against a real 35 becomes 30.1, so closing that gap takes 50 fixed
                        // steps.
                        if (easeCounts[i] < enemies[i])
                            easeCounts[i] += 0.1f;
                        if (easeCounts[i] > enemies[i])
                            easeCounts[i] -= 0.1f;
                        
                        countsBugs[i].text = Mathf.FloorToInt(easeCounts[i]).ToString();
                    }
                }
            }

            // Remembered so the next call can tell whether the selection moved.
            lastBpoint = enemyObject.point;

        }
        

        /// <summary>
        /// Index 4 is the mother, 3 is the hive, and any other index reads
        /// EnemyManager.instance.blueprints.
        /// </summary>
        public void FillPanelBug(int index)
        {
            if (index == 4)
            {
                infoHeader.text = Localize.Translate("Mother");
                infoDescr.text = Localize.Translate("mother_descr");
                infoDescr.RecalculateClipping();
                // Fixes the description box at 380 wide and sizes its height to the text's
                // preferred height plus 20, so the box fits the translated text.
                infoDescr.GetComponent<RectTransform>().sizeDelta = new Vector2(380f, infoDescr.preferredHeight + 20f);

                // Without a selection, the health text keeps whatever it held before. The damage
                // line is hidden for the mother.
                if (Select.instance.selectedEnemy != null)
                {
                     healthText.text = Localize.Translate("Health: {0}", Mathf.FloorToInt(SimManager.instance.sim.hive.HiveValue(SimManager.instance.sim.simData.motherPoint)).ToString());
                    damageText.gameObject.SetActive(false);
                }
                
            }

            else if (index == 3)
            {
                infoHeader.text = Localize.Translate("Hive");
                infoDescr.text = Localize.Translate("hive_descr");
                infoDescr.RecalculateClipping();
                infoDescr.GetComponent<RectTransform>().sizeDelta = new Vector2(380f, infoDescr.preferredHeight + 20f);

                if (Select.instance.selectedEnemy != null) 
                {
                    // Health and sting strength come from the tentacle at the selected point. If
                    // there is none, both texts are left unchanged.
                    Tentacle tentacle = SimManager.instance.sim.hive.GetTentacle(Select.instance.selectedEnemy.point);

                    if (tentacle != null)
                    {
                        healthText.text = Localize.Translate("Health: {0}", Mathf.FloorToInt(tentacle.health).ToString());

                        damageText.gameObject.SetActive(true);
                        damageText.text = Localize.Translate("Sting attack: {0}", Mathf.FloorToInt(tentacle.AttackStrength()).ToString());
                    }
                    
                }
            }

            else
            {
                damageText.gameObject.SetActive(true);
                infoHeader.text = EnemyManager.instance.blueprints[index].TranslatedNameSingular();
                infoDescr.text = Localize.Translate(EnemyManager.instance.blueprints[index].description);
                infoDescr.RecalculateClipping();
                infoDescr.GetComponent<RectTransform>().sizeDelta = new Vector2(380f, infoDescr.preferredHeight + 20f);
                healthText.text = Localize.Translate("Health: {0}", EnemyManager.instance.blueprints[index].hitpoints);

                // Index 0 shows melee DPS, 1 ranged DPS and 2 explosion damage. Any other index
                // leaves the previous damage text in place.
                if (index == 0)
                {
                    damageText.text = Localize.Translate("Claw attack: {0}DPS", EnemyManager.instance.blueprints[index].DamageMelee());
                }

                if (index == 1)
                {
                    damageText.text = Localize.Translate("Acid spit attack: {0}DPS", EnemyManager.instance.blueprints[index].DamageRanged());
                }

                if (index == 2)
                {
                    damageText.text = Localize.Translate("Explosive damage: {0}", EnemyManager.instance.blueprints[index].DamageExplosion());
                }
            }
        }


        public void FillPanelGiant(int index)
        {
            infoHeader.text = EnemyManager.instance.giantsBlueprints[index].TranslatedNameSingular();
            infoDescr.text = Localize.Translate(EnemyManager.instance.giantsBlueprints[index].description);
            infoDescr.RecalculateClipping();
            infoDescr.GetComponent<RectTransform>().sizeDelta = new Vector2(380f, infoDescr.preferredHeight + 20f);

            // With a giant selected, current health is shown over the blueprint's maximum;
            // otherwise only the maximum is shown.
            if (Select.instance.selectedEnemy != null && Select.instance.selectedEnemy.isGiant)
            {
                Giant giant = (Select.instance.selectedEnemy as GiantObject).giant;

                healthText.text = Localize.Translate("Health: {0}/{1}",  giant.Health(), EnemyManager.instance.giantsBlueprints[index].hitpoints);
            }

            else
            {
                healthText.text = Localize.Translate("Health: {0}", EnemyManager.instance.giantsBlueprints[index].hitpoints);
            }

            // The stomp line appears only for a blueprint with positive melee damage.
            if (EnemyManager.instance.giantsBlueprints[index].DamageMelee() > 0f)
            {
                damageText.text = Localize.Translate("Stomp attack: {0}DPS", EnemyManager.instance.giantsBlueprints[index].DamageMelee());
                damageText.gameObject.SetActive(true);
            }
            else 
                damageText.gameObject.SetActive(false);
        }
    }
}

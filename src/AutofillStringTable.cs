/*
 * Fills a Localization StringTable with English source strings taken from the scene and from game
 * data, as a one-shot tool run by pressing A. Autofill walks through UI labels that carry a
 * LocalizeStringEvent, popup texts, unit, building and enemy blueprints, tech items and help
 * entries. For each string it asks ContainsKeyEntry whether the string is already present before
 * calling AddEntry or AddEntryPair. Most strings serve as their own key, while tech texts and help
 * headers are stored under a separate key. The pass runs only while the selected locale is
 * English, and the component disables itself after one run.
 */
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Brinetor
{
    public class AutofillStringTable : MonoBehaviour
    {
        
        /// <summary>
        /// Scene object whose children, including inactive ones, are searched for TextMeshProUGUI
        /// labels.
        /// </summary>
        public GameObject root;
        /// <summary>
        /// Receives the new keys and English values; ContainsKeyEntry checks its shared data to
        /// avoid duplicates.
        /// </summary>
        public StringTable stringTable;

        

        private void FixedUpdate()
        {
            // Prints on every fixed step until the key is pressed, as a prompt in the console.
            print("press a to AutofillStringTable");
            if (Input.GetKeyDown(KeyCode.A))
            {
                Autofill();
                
                // Disabling the component stops FixedUpdate, so Autofill runs at most once per
                // enable.
                enabled = false;
            }
        }
      

        private void Autofill()
        {
            // Only the exact locale name "English (en)" passes; any other locale returns before
            // the table is touched, so the values written are the texts shown under English.
            if (LocalizationSettings.SelectedLocale.LocaleName != "English (en)")
            {
                print("Change locale to english to start AutofillStringTable !");
                return;
            }
            // find all localized gameObjects and update their reference text
            TMPro.TextMeshProUGUI[] texts = root.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true);

            for (int i = 0; i < texts.Length; i++)
            {
                // Labels without a LocalizeStringEvent are left out, so only text already set up
                // for localization is collected.
                LocalizeStringEvent l = texts[i].gameObject.GetComponent<LocalizeStringEvent>();

                if (l != null)
                {
                    // put the complete text in all engish fields
                    if (!ContainsKeyEntry(texts[i].text, stringTable))
                    {
                        AddEntry(texts[i].text, stringTable);
                        print("TextMeshProUGUI " + texts[i].text);
                    }

                    // Points the label at table "MachinefallLocals" with its current text as the
                    // key, the same string that AddEntry uses as both key and value.
                    l.StringReference.SetReference("MachinefallLocals", texts[i].text);
                }
            }

            // popups
            MenuPopup[] popups = UI.instance.GetComponentsInChildren<MenuPopup>(true);
            for (int i = 0; i < popups.Length; i++)
            {
                // Popups with an empty originalText are skipped entirely, including their
                // originalmoreLines.
                if (popups[i].originalText != "")
                {
                    if (!ContainsKeyEntry(popups[i].originalText, stringTable))
                    {
                        AddEntry(popups[i].originalText, stringTable);
                        print("popupText " + popups[i].originalText);
                    }
                        
                    // Each extra line becomes a separate entry keyed by its own text.
                    for (int j = 0; j < popups[i].originalmoreLines.Length; j++)
                    {
                        if (!ContainsKeyEntry(popups[i].originalmoreLines[j], stringTable))
                        {
                            AddEntry(popups[i].originalmoreLines[j], stringTable);
                            print("moreLines " + popups[i].originalmoreLines[j]);
                        }
                    }
                }
                
            }

            // units
            for (int i = 1; i < UnitManager.instance.blueprints.Length; i++)
            {
                // The loop starts at index 1, so blueprint 0 is never collected; the building loop
                // does the same, while the enemy loop starts at 0.
                UnitBlueprint b = UnitManager.instance.blueprints[i];

                if (!ContainsKeyEntry(b.unitName, stringTable))
                {
                    AddEntry(b.unitName, stringTable);
                    print(b.unitName);
                }
                if (!ContainsKeyEntry(b.namePlural, stringTable))
                {
                    AddEntry(b.namePlural, stringTable);
                    print(b.namePlural);
                }
                if (!ContainsKeyEntry(b.description, stringTable))
                {
                    AddEntry(b.description, stringTable);
                    print(b.description);
                }
            }

            // buildings
            for (int i = 1; i < BuildingManager.instance.blueprints.Length; i++)
            {
                BuildingBlueprint b = BuildingManager.instance.blueprints[i];

                if (!ContainsKeyEntry(b.nameSingular, stringTable))
                {
                    AddEntry(b.nameSingular, stringTable);
                    print(b.nameSingular);
                }
                if (!ContainsKeyEntry(b.namePlural, stringTable))
                {
                    AddEntry(b.namePlural, stringTable);
                    print(b.namePlural);
                }
                if (!ContainsKeyEntry(b.description, stringTable))
                {
                    AddEntry(b.description, stringTable);
                    print(b.description);
                }
                // workerHeading is optional, so an empty heading is skipped before the lookup.
                if (b.workerHeading != "" && !ContainsKeyEntry(b.workerHeading, stringTable))
                {
                    AddEntry(b.workerHeading, stringTable);
                    print(b.workerHeading);
                }
            }

            // enemies
            for (int i = 0; i < EnemyManager.instance.blueprints.Length; i++)
            {
                EnemyBlueprint b = EnemyManager.instance.blueprints[i];

                if (!ContainsKeyEntry(b.nameSingular, stringTable))
                {
                    AddEntry(b.nameSingular, stringTable);
                    print(b.nameSingular);
                }
                if (!ContainsKeyEntry(b.description, stringTable))
                {
                    AddEntry(b.description, stringTable);
                    print(b.description);
                }
            }

            // techs

            foreach (TechItem item in Tech.instance.techItems)
            {
                // Null slots in techItems are skipped.
                if (item == null) continue;

                // Tech strings use a built key instead of their text. An item whose type prints as
                // X gets tech_X_TechName and tech_X_Description, and, if it has an objective,
                // tech_X_ObjectiveShort and tech_X_ObjectiveLong.
                string key = "tech_"+item.type.ToString()+"_TechName";
                if (!ContainsKeyEntry(key, stringTable))
                {
                    AddEntryPair(key, item.techName, stringTable);
                    print(key+" "+ item.techName);
                }

                key = "tech_" + item.type.ToString() + "_Description";
                if (!ContainsKeyEntry(key, stringTable))
                {
                    AddEntryPair(key, item.description, stringTable);
                    print(key + " " + item.description);
                }
                // Objective entries are added only for items that have an objective.
                if(item.objective != null)
                {
                    key= "tech_" + item.type.ToString() + "_ObjectiveShort";
                    if (!ContainsKeyEntry(key, stringTable))
                    {
                        AddEntryPair(key, item.objective.shortDesc, stringTable);
                        print(key + " " + item.objective.shortDesc);
                    }
                    key = "tech_" + item.type.ToString() + "_ObjectiveLong";
                    if (!ContainsKeyEntry(key, stringTable))
                    {
                        AddEntryPair(key, item.objective.longDesc, stringTable);
                        print(key + " " + item.objective.longDesc);
                    }
                }
            }


            // help entries

            Help.HelpEntry[] helpEntries = Help.instance.helpEntries;
            for (int i = 0; i < helpEntries.Length; i++)
            {
                Help.HelpEntry h= helpEntries[i];
                // The help entry's name is the key for its header, while text1 and text2 below use
                // their own text as key.
                string key = h.name;
                if (!ContainsKeyEntry(key, stringTable))
                {
                    AddEntryPair(key, h.header, stringTable);
                    print(key + " " + h.header);
                }

               
                if (h.text1 != "" && !ContainsKeyEntry(h.text1, stringTable))
                {
                    AddEntry(h.text1, stringTable);
                    print(h.text1);
                }
                if (h.text2 != "" && !ContainsKeyEntry(h.text2, stringTable))
                {
                    AddEntry(h.text2, stringTable);
                    print(h.text2);
                }
         
            }
        }

        /// <summary>
        /// Reports whether entry is already a key in the table's shared data. It also returns true
        /// for strings that must not be added, so callers skip them: the empty string, and any
        /// string longer than five characters that starts with "Trans". For example, "Trans" alone
        /// has five characters and is looked up normally, while "Transport" returns true without a
        /// lookup.
        /// </summary>
        private bool ContainsKeyEntry(string entry, StringTable table)
        {
            if (entry == "") return true;
            if(entry.Length> 5 && entry.Substring(0, 5) == "Trans") return true;

            // A GetId result of -1 means no such key; an id that has no shared entry also counts
            // as absent.
            long key = table.SharedData.GetId(entry);
            if (key == -1) return false;
            if(table.SharedData.GetEntry(key)== null) return false;
            return true;
        }

        /// <summary>
        /// Creates a shared key equal to entry and stores entry itself as this table's value, so
        /// key and English text are identical. It repeats the guards of ContainsKeyEntry, so empty
        /// and "Trans" strings are ignored even when it is called directly.
        /// </summary>
        private void AddEntry(string entry, StringTable table)
        {
            if (entry == "") return;
            if (entry.Length > 5 && entry.Substring(0, 5) == "Trans") return;

            SharedTableData.SharedTableEntry ste = table.SharedData.AddKey(entry);
            table.AddEntry(ste.Id, entry);
        }

        /// <summary>
        /// Like AddEntry, but key and stored text differ; the empty check applies to key, while the
        /// "Trans" check applies to engText.
        /// </summary>
        private void AddEntryPair(string key, string engText, StringTable table)
        {
            if (key == "") return;
            if (engText.Length > 5 && engText.Substring(0, 5) == "Trans") return;

            SharedTableData.SharedTableEntry ste = table.SharedData.AddKey(key);
            table.AddEntry(ste.Id, engText);
        }
    }
}

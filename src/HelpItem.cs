/*
 * One row in the help list: it keeps an entry's name as its lookup key, shows the translated
 * header, and on click asks the shared Help window to display that entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using static Brinetor.Help;

namespace Brinetor
{
    public class HelpItem : MonoBehaviour
    {
        public string itemString;
        public TextMeshProUGUI lineText;
        public RawImage underBox;

        public void SetItem(HelpEntry helpEntry)
        {
            // This key is what Help.ShowHelp compares against, so it must equal
            // helpEntries[i].name for the same row.
            itemString = helpEntry.name;
            lineText.text = Localize.Translate(helpEntry.header);
        }

        public void Click()
        {
            Help.instance.ShowHelp(itemString);
        }
    }
}

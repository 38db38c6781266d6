/*
 * Builds a help window with one clickable row per configured entry, and fills a content pane with
 * the chosen entry's video, texts and image. Init must run first: it publishes the instance and
 * creates the rows. OnEnable then labels the rows from the entries by index. ShowHelp finds the
 * row whose key matches and shows the entry at the same index. HelpItem rows call back into
 * ShowHelp through the static instance.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using static Brinetor.Help;
using System;

namespace Brinetor
{
    public class Help : MonoBehaviour
    {
        [Serializable]
        public struct HelpEntry
        {
            public string name;
            public string header;
            public VideoClip videoClip;
            public string text1;
            public Sprite image;
            public string text2;
        }

        /// <summary>
        /// Assigned in Init; HelpItem.Click reaches the window through it, so clicks before Init
        /// fail.
        /// </summary>
        public static Help instance;
        public HelpEntry[] helpEntries;
        public GameObject helpItemPrefab;

        /// <summary>
        /// Parallel to helpEntries: row i always shows entry i, and ShowHelp relies on that shared
        /// index.
        /// </summary>
        public HelpItem[] helpItemLines;
        public Transform helpItemsMaster;
        public Color colorOn;
        public Color colorOff;
        public VideoPlayer videoPlayer;
        public TextMeshProUGUI contentText1;
        public Image image;
        public TextMeshProUGUI contentText2;

        public ScrollRect scrollRect;

        public void Init()
        {
            instance = this;

            // An empty helpEntries array makes the assignment to slot 0 fail, so at least one
            // entry is required.
            helpItemLines = new HelpItem[helpEntries.Length];

            // The object referenced by helpItemPrefab is itself used as row 0, and only the
            // remaining rows are instantiated under helpItemsMaster.
            helpItemLines[0] = helpItemPrefab.GetComponent<HelpItem>();
            for (int i = 1; i < helpEntries.Length; i++)
            {
                var obj = Instantiate(helpItemPrefab, helpItemsMaster);
                helpItemLines[i] = obj.GetComponent<HelpItem>();
            }
        }

        private void OnEnable()
        {
            // Rows are relabelled on every enable, so keys and translated headers follow whatever
            // helpEntries holds at that moment.
            for (int i = 0; i < helpEntries.Length; i++)
            {
                helpItemLines[i].SetItem(helpEntries[i]);
            }
        }

        public void ShowHelp(string help)
        {
            // Activating first runs OnEnable if the window was hidden, so each row's itemString is
            // set before the search below compares against it.
            gameObject.SetActive(true);

            // Every row is dimmed first, so at most one row keeps colorOn after a lookup.
            for (int i = 0; i < helpItemLines.Length; i++)
            {
                helpItemLines[i].underBox.color = colorOff;
            }

            // Matches on the entry name stored in each row. The first match wins and returns, and
            // a name with no match only logs an error after all rows are dimmed.
            for (int i = 0; i < helpItemLines.Length; i++)
            {
                if (help == helpItemLines[i].itemString)
                {
                    helpItemLines[i].underBox.color = colorOn;

                    // Each part of the pane is hidden when its entry field is missing, so no
                    // content is left over from the previous entry.
                    if (helpEntries[i].videoClip == null)
                    {
                        videoPlayer.gameObject.SetActive(false);
                    }
                    else
                    {
                        videoPlayer.gameObject.SetActive(true);
                        videoPlayer.clip = helpEntries[i].videoClip;
                        videoPlayer.Play();
                    }

                    if (helpEntries[i].text1 == "")
                    {
                        contentText1.gameObject.SetActive(false);
                    }
                    else
                    {
                        contentText1.gameObject.SetActive(true);
                        // Texts are translated each time they are shown, not cached.
                        contentText1.text = Localize.Translate(helpEntries[i].text1);
                    }
                    
                    if (helpEntries[i].image == null)
                    {
                        image.gameObject.SetActive(false);
                    }
                    else
                    {
                        image.gameObject.SetActive(true);
                        image.sprite = helpEntries[i].image;
                    }

                    if (helpEntries[i].text2 == "")
                    {
                        contentText2.gameObject.SetActive(false);
                    }
                    else
                    {
                        contentText2.gameObject.SetActive(true);
                        contentText2.text = Localize.Translate(helpEntries[i].text2);
                    }
                    return;
                }
            }

            Debug.LogError("missing help " + help);
        }

        public float scrollSpeed = 40;

        /// <summary>
        /// Adds a pixel-based wheel step to the normalised scroll position; for example, delta 1,
        /// speed 40 and content height 800 move it by 0.05. A positive delta moves toward the top.
        /// </summary>
        public void OnScroll()
        {
            float scroll = Input.mouseScrollDelta.y;
            if (scroll != 0)
            {
                float contentHeight = scrollRect.content.sizeDelta.y;
                float scrollAmount = scroll * scrollSpeed;
                scrollRect.verticalNormalizedPosition += scrollAmount / contentHeight;
            }
        }
    }
}

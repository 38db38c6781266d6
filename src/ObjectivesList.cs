/*
 * Drives the objectives panel. Every fixed tick it rebuilds the visible lines from
 * Tech.instance.ActiveObjectives(), or hides everything when the header conditions fail. On the
 * main screen it also puts a flashing prompt in the first free slot. Each line's techType is kept
 * between ticks so a finished objective can be caught and replayed as a shrinking strip, which
 * Update animates through the shared fadeout and textW fields. Popup sizes an info box for one
 * objective and records its index in viewIndx, which ClickView later reads to jump the camera.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class ObjectivesList : MonoBehaviour
    {
        public GameObject header;
        /// <summary>
        /// The alpha is rewritten on every tick the prompt shows, and the colour is also passed to
        /// techImage so both flash together.
        /// </summary>
        private Color flashing = Color.white;
        public ObjectiveListItem[] lines;
        public bool isMainScreen;
        public GameObject startGame;
        public Image techImage;
        public TextMeshProUGUI fadeoutLine;
        public RawImage fadeoutImg;
        /// <summary>
        /// Seconds left of the completion strip: set to 2 when an objective finishes, then counted
        /// down by Update to exactly 0.
        /// </summary>
        private float fadeout;
        /// <summary>
        /// Width of the finished line's text plus 20, which is the strip's full width at the start
        /// of the fade.
        /// </summary>
        private float textW;
        public TextMeshProUGUI popupText;
        public RectTransform popupRect;
        public GameObject popup;
        public Vector3 popupOffset;
        public float popupLineBorder;
        public RectTransform viewButton;
        /// <summary>
        /// Active-objective index of the last popup that showed a view button; it stays -1 until
        /// one has.
        /// </summary>
        private int viewIndx = -1;

        private void FixedUpdate()
        {
            // Nothing is drawn before a simulation exists, and the lines keep whatever state they
            // had.
            if (SimManager.instance.sim == null)
            {
                return;
            }

            // The panel shows only while some tech is still locked, the tech panel is not covering
            // the main screen, the start-game screen is hidden, and a finished demo is not running
            // outside the intro.
            if (!SimManager.instance.sim.simData.allTechUnlocked &&
                (!isMainScreen
                || !Tech.instance.techPanel.activeSelf)
                && !startGame.activeSelf
                && !(GameManager.instance.isDemo
                && Tech.TechProgress(Tech.TechType.demoCompleted) == 1
                && !SimManager.instance.sim.simData.isIntro))
            {
                header.SetActive(true);
                List<TechItem> activeObjectives = Tech.instance.ActiveObjectives();
                Color imageColor = Color.white;

                int AllowedObjectives = Tech.instance.AllowedObjectives();
                int NumOfObjectives = Tech.instance.NumOfUnlockableObjectives();

                for (int i = 0; i < lines.Length; i++)
                {
                    // techType still holds the type stored on the previous tick, so this check
                    // must run before the slot is reassigned below. Progress of 1 or more starts
                    // the 2-second strip, copies the line's text and plays interface sound 7.
                    if (isMainScreen && lines[i].techType != Tech.TechType.none
                        && Tech.TechProgress(lines[i].techType) >= 1)
                    {
                        fadeout = 2;
                        fadeoutLine.text = lines[i].line.text;
                        textW = lines[i].line.preferredWidth + 20;
                        Sound.instance.PlayInterface(7);
                    }

                    if (i < activeObjectives.Count)
                    {
                        lines[i].line.text = activeObjectives[i].ToString();
                        lines[i].line.color = Color.white;
                        lines[i].gameObject.SetActive(true);
                        lines[i].techType = activeObjectives[i].type;
                    }
                    else if (isMainScreen && !SimManager.instance.sim.simData.isIntro
                        && i == activeObjectives.Count && i < AllowedObjectives
                        && NumOfObjectives > 0 && fadeout == 0)
                    {
                        // Only the first slot after the active objectives gets this prompt, and
                        // only when more objectives are allowed, some can be unlocked and no strip
                        // is fading.
                        lines[i].line.text = Localize.Translate("Select new objective from technology tree");
                        // sin(t*10)*0.5 + 0.75 makes the alpha swing between 0.25 and 1.25 about
                        // 1.6 times a second: sin = 1 gives 1.25 and sin = -1 gives 0.25.
                        flashing.a = (Mathf.Sin(Time.timeSinceLevelLoad * 10) * 0.5f) + 0.75f;
                        lines[i].line.color = flashing;
                        imageColor = flashing;
                        lines[i].gameObject.SetActive(true);
                        lines[i].techType = Tech.TechType.none;
                    }
                    else
                    {
                        // Clearing techType keeps a hidden slot from starting the completion strip
                        // on the next tick.
                        lines[i].gameObject.SetActive(false);
                        lines[i].techType = Tech.TechType.none;
                    }

                }

                techImage.color = imageColor;

                // During the intro the popup follows the newest objective and is placed again on
                // every tick.
                if (SimManager.instance.sim.simData.isIntro && activeObjectives.Count > 0)
                    Popup(activeObjectives.Count - 1);
            }
            else
            {
                header.SetActive(false);
                foreach (var l in lines)
                    l.gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (isMainScreen)
            {
                if (fadeout > 0)
                {
                    fadeoutLine.gameObject.SetActive(true);
                    // As fadeout falls from 2 to 0, the alpha rises from 0 to 0.5 and the width
                    // shrinks from textW to 0. At fadeout 1 the strip is half of textW wide with
                    // alpha 0.25.
                    fadeoutImg.color = new Color(1, 1, 1, 0.5f - fadeout / 4);
                    fadeoutImg.rectTransform.sizeDelta = new Vector2(fadeout / 2 * textW, 27);
                    fadeout -= Time.deltaTime;
                    // Clamping to exactly 0 matters because FixedUpdate shows the flashing prompt
                    // only when fadeout == 0.
                    if (fadeout <= 0)
                    {
                        fadeout = 0;
                    }
                }
                else
                {
                    fadeoutLine.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Ignored during the intro. A line that holds an objective focuses its tech, and any other
        /// line, such as the prompt, opens the tech panel.
        /// </summary>
        public void Click(int line)
        {
            if (SimManager.instance.sim.simData.isIntro) return;
            List<TechItem> activeObjectives = Tech.instance.ActiveObjectives();
            if (line < activeObjectives.Count)
            {
                popup.SetActive(false);
                Tech.instance.FocusTech(activeObjectives[line].type);
            }
            else
            {
                Tech.instance.Show();
                Tech.instance.techPanel.SetActive(true);
            }
        }

        public void Popup(int line)
        {
            List<TechItem> activeObjectives = Tech.instance.ActiveObjectives();
            if (line < activeObjectives.Count)
            {
                // popupOffset is scaled by the screen height, so the same offset keeps its
                // relative place at any resolution.
                popup.transform.position = lines[line].transform.position + popupOffset * Screen.height;
                // The text is the localized description, a blank line, then the long objective,
                // each looked up by a key built from the tech type name.
                string text1 = Localize.Translate("tech_" + activeObjectives[line].type.ToString() + "_Description");
                string text2 = Localize.Translate("tech_" + activeObjectives[line].type.ToString() + "_ObjectiveLong");
                this.popupText.text = text1 + "\n \n" + text2;

                // The mesh update runs first so the rect width read next is current. The preferred
                // height is then measured at that width with no height limit.
                this.popupText.ForceMeshUpdate();
                float width = this.popupText.rectTransform.rect.width;
                Vector2 preferredSize = this.popupText.GetPreferredValues(this.popupText.text, width, Mathf.Infinity);

                // A non-zero viewPointX marks an objective as having a place to look at, and the
                // view button adds 40 to the measured height.
                if (activeObjectives[line].objective != null && activeObjectives[line].objective.viewPointX != 0)
                {
                    this.viewButton.gameObject.SetActive(true);
                    preferredSize.y += 40;
                    this.viewIndx = line;
                }
                else
                    this.viewButton.gameObject.SetActive(false);

                // The width stays fixed at 195, and the height is the text height plus
                // popupLineBorder.
                this.popupRect.sizeDelta = new Vector2(195, preferredSize.y + this.popupLineBorder);
                this.popup.SetActive(true);
            }
            else
                this.popup.SetActive(false);
        }

        public void ClickView()
        {
            // viewIndx may come from an earlier popup, so the index is checked against the current
            // list and the objective is checked for null before the camera jumps to (viewPointX,
            // 0, viewPointZ).
            if (this.viewIndx == -1) return;
            List<TechItem> activeObjectives = Tech.instance.ActiveObjectives();
            if (this.viewIndx >= activeObjectives.Count) return;
            if (activeObjectives[this.viewIndx].objective == null) return;
            Ground.instance.JumpCamera(new Vector3(activeObjectives[this.viewIndx].objective.viewPointX, 0, activeObjectives[this.viewIndx].objective.viewPointZ));
        }
    }
}

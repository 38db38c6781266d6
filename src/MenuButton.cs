/*
 * Menu button visuals: hovering shows side decorations, an underline that stretches to the text
 * width, and a highlight colour, and plays an interface sound. Leaving reverses this, and clicks
 * are forwarded to a ButtonClick.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Brinetor
{
    public class MenuButton : MonoBehaviour
    {
        public GameObject leftside;
        public GameObject rightside;
        public StretchUnderline underLine;
        public TextMeshProUGUI text;
        public Color colorOFF;
        public Color colorON;
        public ButtonClick click;
        public void OnMouseEnter()
        {
            leftside.SetActive(true);
            rightside.SetActive(true);
            underLine.gameObject.SetActive(true);
            // preferredWidth is the rendered text width, so the underline grows to the label
            // length minus StretchUnderline's shorter margin.
            underLine.StartStretch(text.preferredWidth);
            text.color = colorON;
            Sound.instance.PlayInterfaceDontInterrupt(3);
        }
        public void OnMouseExit()
        {
            leftside.SetActive(false);
            rightside.SetActive(false);
            underLine.gameObject.SetActive(false);
            text.color = colorOFF;
        }

        /// <summary>
        /// Hides the hover decorations so a disabled button does not come back showing them.
        /// </summary>
        public void OnDisable()
        {
            leftside.SetActive(false);
            rightside.SetActive(false);
            underLine.gameObject.SetActive(false);
        }

        public void OnClick()
        {
            click.Click();
        }
    }
}

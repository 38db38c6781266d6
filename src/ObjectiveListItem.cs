/*
 * Hides an objective popup after the pointer leaves: at once when the objective's viewPointX is 0,
 * otherwise after a five-second countdown run in Update. Nothing happens without a popup or with
 * techType none.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Brinetor
{
    public class ObjectiveListItem : MonoBehaviour
    {
        public Tech.TechType          techType;
        public TextMeshProUGUI line;
        public GameObject     popup;
        private float         timer = 0;

        public void OnMouseExit()
        {
            if (popup == null) return;
            if (techType == Tech.TechType.none) return;
            if (Tech.instance.techItems[(int)techType].objective.viewPointX == 0)
            {
                popup.SetActive(false);
                return;
            }
            // Update subtracts frame time and hides the popup when it reaches zero.
            timer = 5;
        }

        void Update()
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                if (timer <= 0)
                {
                    timer = 0;
                    popup.SetActive(false);
                }
            }
        }
    }
}

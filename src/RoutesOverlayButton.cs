/*
 * Cycles the routes overlay through three states kept in the static isOn, from a button click or
 * the routes hotkey, and shows the current state on the button sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class RoutesOverlayButton : MonoBehaviour
    {
        public Image sprite;

        public static byte isOn = 0;
        public Sprite imgOn;
        public Sprite imgOff;

        private void Update()
        {
            // The hotkey is ignored while the load, main or save menu is open.
            if (!UI.instance.loadMenu.activeSelf && !UI.instance.mainMenu.gameObject.activeSelf && !UI.instance.saveMenu.activeSelf)
            {
                if (Input.GetKeyDown(Settings.instance.gameSettings.keyRoutes))
                {
                    Sound.instance.PlayInterface(2);
                    Click();
                }
            }
        }

        public void SetRoutesOverlay(byte value)
        {
            isOn = value;
            // 0 shows imgOn, 1 shows imgOff, and any other value shows imgOn at 40% alpha.
            if (isOn == 0)
            {
                sprite.color = Color.white;
                sprite.sprite = imgOn;
            }
            else if (isOn == 1)
            {
                sprite.sprite = imgOff;
                sprite.color = Color.white;
            }
            else
            {
                sprite.sprite = imgOn;
                sprite.color = new Color(1, 1, 1, 0.4f);
            }
        }
        public void Click()
        {
            // Steps through 0, 1, 2 and back to 0.
            isOn += 1;
            if (isOn == 3)
            {
                isOn = 0;
            }

            SetRoutesOverlay(isOn);
        }
    }
}

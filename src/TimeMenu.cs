/*
 * Sets the simulation speed held in SimManager.instance.gameSpeed from hotkeys and buttons, and
 * colours the three speed buttons to match. The speed-up and speed-down keys step between pause,
 * normal and fast without wrapping. The pause key toggles pause and restores the speed stored in
 * beforePause.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class TimeMenu : MonoBehaviour
    {
        public Image[] buttons;
        public Color timeButtonsOFF;
        public Color timeButtonsON;
        public ButtonClick click;

        private void Update()
        {
            if (Input.GetKeyDown(Settings.instance.gameSettings.keyPause))
            {
                SwitchPause();
            }
            if (Input.GetKeyDown(Settings.instance.gameSettings.keySpeedUp))
            {
                // Pause goes to normal and normal goes to fast; fast stays fast.
                if (SimManager.instance.gameSpeed == SimManager.GameSpeed.pause)
                {
                    SimManager.instance.gameSpeed = SimManager.GameSpeed.normal;
                }
                else if (SimManager.instance.gameSpeed == SimManager.GameSpeed.normal)
                {
                    SimManager.instance.gameSpeed = SimManager.GameSpeed.fast;
                }
            }
            if (Input.GetKeyDown(Settings.instance.gameSettings.keySpeedDown))
            {
                // Fast goes to normal and normal goes to pause; pause stays paused.
                if (SimManager.instance.gameSpeed == SimManager.GameSpeed.fast)
                {
                    SimManager.instance.gameSpeed = SimManager.GameSpeed.normal;
                }
                else if (SimManager.instance.gameSpeed == SimManager.GameSpeed.normal)
                {
                    SimManager.instance.gameSpeed = SimManager.GameSpeed.pause;
                }
            }
        }

        public void ClickTimeSpeed(int speed)
        {
            // Button values are 0 for pause, 1 for normal and 3 for fast. Any other value changes
            // nothing but still plays the click.
            if (speed == 0)
            {
                SimManager.instance.gameSpeed = SimManager.GameSpeed.pause;
            }
            if (speed == 1)
            {
                SimManager.instance.gameSpeed = SimManager.GameSpeed.normal;
            }

            if (speed == 3)
            {
                SimManager.instance.gameSpeed = SimManager.GameSpeed.fast;
            }

            click.Click();
        }

        public void UpdateButtons()
        {
            // All buttons are dimmed first, then button 0, 1 or 2 lights for pause, normal or
            // fast, so at least three buttons are needed.
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].color = timeButtonsOFF;
            }
            switch (SimManager.instance.gameSpeed)
            {
                case SimManager.GameSpeed.pause:
                    buttons[0].color = timeButtonsON;
                    break;
                case SimManager.GameSpeed.normal:
                    buttons[1].color = timeButtonsON;
                    break;
                case SimManager.GameSpeed.fast:
                    buttons[2].color = timeButtonsON;
                    break;
            }
        }
        /// <summary>
        /// The speed to return to when pause is switched off; it is normal until the first pause.
        /// </summary>
        private SimManager.GameSpeed beforePause = SimManager.GameSpeed.normal;
        private void SwitchPause()
        {
            SimManager.GameSpeed speed = SimManager.instance.gameSpeed;
            // From pause, the stored speed comes back. From normal or fast, that speed is stored
            // and the game pauses. Any other speed is left as it is.
            if (speed == SimManager.GameSpeed.pause)
            {
                SimManager.instance.gameSpeed = beforePause;
                return;
            }
            else
            {
                if (speed != SimManager.GameSpeed.normal && speed != SimManager.GameSpeed.fast)
                {
                    return;
                }
            }
            beforePause = SimManager.instance.gameSpeed;
            SimManager.instance.gameSpeed = SimManager.GameSpeed.pause;
        }
    }
}

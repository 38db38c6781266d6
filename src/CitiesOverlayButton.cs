/*
 * Toggles the earth mesh between a plain material and a city-overlay material, either by a
 * settings-defined key or by Click, and dims the button image while the overlay is off. Update
 * ignores the key while the load, main or save menus are open.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class CitiesOverlayButton : MonoBehaviour
    {
        public Material earthMat;
        public Material earthMatCities;
        public Image sprite;
        public MeshRenderer earth;
        /// <summary>
        /// Starts true, but no material is applied until SetCitiesOverlay first runs.
        /// </summary>
        public bool isOn = true;

        private void Update()
        {
            if (UI.instance.loadMenu.activeSelf || UI.instance.mainMenu.gameObject.activeSelf || UI.instance.saveMenu.activeSelf)
            {
                return;
            }

            if (Input.GetKeyDown(Settings.instance.gameSettings.keyCities))
            {
                Sound.instance.PlayInterface(2);
                Click();
            }
        }

        public void SetCitiesOverlay(bool isOn)
        {
            this.isOn = isOn;
            if (isOn)
            {
                earth.material = earthMatCities;
                sprite.color = Color.white;
            }
            else
            {
                earth.material = earthMat;
                // An alpha of 0.4 marks the off state.
                sprite.color = new Color(1f, 1f, 1f, 0.4f);
            }
        }
        
        public void Click()
        {
            SetCitiesOverlay(!isOn);
        }
    }
}

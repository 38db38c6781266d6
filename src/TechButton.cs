/*
 * Opens or closes the tech panel from its hotkey or a click, ignoring the key while the load, main
 * or save menu is open; during the intro, the panel is forced closed instead.
 */
using UnityEngine;
namespace Brinetor
{
	public class TechButton : MonoBehaviour
	{
		public SwitchActive switchPanel;
		private void Update()
		{
			if (UI.instance.loadMenu.activeSelf || UI.instance.mainMenu.gameObject.activeSelf || UI.instance.saveMenu.activeSelf)
			{
				return;
			}
			if (Input.GetKeyDown(Settings.instance.gameSettings.keyTech))
			{
				Click();
			}
		}
		public void Click()
		{
			if (SimManager.instance.sim.simData.isIntro)
			{
				switchPanel.gameObject.SetActive(value: false);
				return;
			}
			switchPanel.Switch();
			// Items are refreshed after the toggle, so an opened panel shows current state.
			Tech.instance.Show();
		}
	}
}

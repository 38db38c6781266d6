/*
 * Opens the game menu on Escape only when no EscResponse handled it. LateUpdate runs after every
 * Update, and the flag is cleared each frame.
 */
using UnityEngine;

namespace Brinetor {
	public class EscToGameMenu : MonoBehaviour {
		public GameObject gameMenu;

		private void LateUpdate(){
			if(Input.GetKeyDown(KeyCode.Escape)){
				if(!EscResponse.alreadyCalled){
					gameMenu.SetActive(true);
				}
			}
			EscResponse.alreadyCalled=false;
		}
	}
}

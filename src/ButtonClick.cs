/*
 * Plays interface sound number soundIndex when a UI button calls Click.
 */
using UnityEngine;

namespace Brinetor{
	public class ButtonClick : MonoBehaviour{
		public int soundIndex=2;

		public void Click(){
			Sound.instance.PlayInterface(soundIndex);
		}
	}
}

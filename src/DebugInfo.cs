/*
 * Holds a shared debug text display and refreshes an FPS counter, with the simulation step time,
 * once per second.
 */
using UnityEngine;
using TMPro;

namespace Brinetor {
	public class DebugInfo : MonoBehaviour{
		public static DebugInfo instance;
		public TextMeshProUGUI textInfo;
		public TextMeshProUGUI textFPS;
		int frames;
		float oneSec;

		private void Awake(){
			instance=this;
		}

		public void ShowInfo(string info){
			textInfo.text=info;
		}

		private void Update(){
			oneSec+=Time.deltaTime;
			frames+=1;
			if(oneSec>=1f){
				// Subtracting one second keeps the overshoot, so later windows stay aligned.
				oneSec-=1f;
				textFPS.text="FPS:"+frames+" Sim:"+SimManager.instance.sim.lastStepTime;
				frames=0;
			}
		}
	}
}

/*
 * Pulses an image's brightness with a sine wave over the time since level load.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor{
	public class FlashingImage : MonoBehaviour{
		public float flashingSpeed=10;
		public float minColor=0.75f;
		public Image image;//the image that flashes

		private void Update(){
			// Sine spans -1..1, so brightness swings between 2*minColor-1 and 1. The default 0.75
			// gives 0.5 to 1.
			float col=minColor+(Mathf.Sin(Time.timeSinceLevelLoad*flashingSpeed)*(1-minColor));
			image.color=new Color(col,col,col);
		}
	}
}

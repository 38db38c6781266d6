/*
 * When Escape is pressed, hides this object, shows another, or both. The static flag lets only the
 * first responder updated in a frame act, and EscToGameMenu clears it each LateUpdate.
 */
using UnityEngine;

namespace Brinetor{
	public class EscResponse : MonoBehaviour{
		public enum Response{hideSelf,showOther,hideSelfandShowOther}
		public static bool alreadyCalled;
		public Response response;
		public GameObject other;

		private void Update(){
			if(Input.GetKeyDown(KeyCode.Escape)){
				if(!alreadyCalled){
					alreadyCalled=true;
					Respond();
				}
			}
		}

		private void Respond(){
			switch(response){
				case Response.hideSelf:
					gameObject.SetActive(false);
					break;
				case Response.showOther:
					other.SetActive(true);
					break;
				case Response.hideSelfandShowOther:
					gameObject.SetActive(false);
					other.SetActive(true);
					break;
			}
		}
	}
}

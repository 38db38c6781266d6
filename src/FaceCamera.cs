/*
 * Each frame turns facingObject toward the orbital or ground camera, picked by viewCam. Any other
 * view leaves its rotation unchanged.
 */
using UnityEngine;

namespace Brinetor
{
	public class FaceCamera : MonoBehaviour
	{
		private void Update()
		{
			GameManager.GameView gameView = this.viewCam;
			if (gameView != GameManager.GameView.orbital)
			{
				if (gameView != GameManager.GameView.ground)
				{
					return;
				}
				this.facingObject.LookAt(Ground.instance.groundCam.cam.transform.position);
			}
			else
			{
				this.facingObject.LookAt(Orbital.instance.orbitalCamera.orbitCamera.transform.position);
				return;
			}
		}

		public Transform facingObject;

		public GameManager.GameView viewCam;
	}
}

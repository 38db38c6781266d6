/*
 * Each frame, moves the ground camera toward any screen edge the mouse is near, unless edge
 * scrolling is off in the settings or the mouse is over UI.
 */
using UnityEngine;

namespace Brinetor
{
    public class EdgeScroll : MonoBehaviour
    {
        public float edgeDist;
        public GroundCamera groundCamera;

        void Update()
        {
            if (!Settings.instance.gameSettings.edgeScroll)
            {
                return;
            }

            //return if mouse is over ui
            if (MouseOverUI.IsMouseOverUI())
            {
                return;
            }

            // The margin is a fraction of screen width and is used vertically too: edgeDist 0.02
            // on a 1920-wide screen gives 38.4 pixels on every side.
            float edgeAbs = Screen.width * edgeDist;

            if (Input.mousePosition.x < edgeAbs)
            {
                groundCamera.MoveCamLeft();
            }

            if (Input.mousePosition.x > Screen.width - edgeAbs)
            {
                groundCamera.MoveCamRight();
            }

            if (Input.mousePosition.y < edgeAbs)
            {
                groundCamera.MoveCamDown();
            }

            if (Input.mousePosition.y > Screen.height - edgeAbs)
            {
                groundCamera.MoveCamUp();
            }
        }
    }
}

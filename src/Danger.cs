/*
 * Places off-screen warning markers for bug attacks. Each frame, skull i tracks entry i of the
 * simulation's bugAttacks list. A skull is hidden during the intro, when there is no attack for
 * its index, or when the attack's ground point is on screen. Otherwise it is pinned to the nearest
 * screen edge with a pulsing orange tint. Start must run first, because it caches each skull's
 * Image and the parent canvas rectangle that Update relies on. ClickSkull moves the camera to the
 * matching attack.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Brinetor
{
    public class Danger : MonoBehaviour
    {
        public Camera mainCamera;
        public RectTransform[] skulls;
        /// <summary>
        /// Pixels kept between a skull and the screen border. For example, on a 1920-pixel-wide
        /// screen x is clamped to the range 70..1850.
        /// </summary>
        public float edgeBuffer = 70; // screen space

        /// <summary>
        /// Rebuilt in Start so that imgs[i] is the Image on skulls[i]. Any values assigned in the
        /// inspector are discarded.
        /// </summary>
        public Image[] imgs;
        private RectTransform canvasRect;

        private void Start()
        {
            imgs = new Image[skulls.Length];
            // Needs at least one skull, and skulls[0] must sit under a Canvas. That canvas's
            // rectangle is the space all skull positions are converted into.
            canvasRect = skulls[0].GetComponentInParent<Canvas>().GetComponent<RectTransform>();

            for (int i = 0; i < imgs.Length; i++)
            {
                imgs[i] = skulls[i].GetComponent<Image>();
            }
    }

        void Update()
        {
            if (SimManager.instance.sim.simData.isIntro)
            {
                for (int i = 0; i < skulls.Length; i++)
                {
                    skulls[i].gameObject.SetActive(false);
                }
                return;
            }


            for (int i = 0; i < skulls.Length; i++)
            {
                // Skulls beyond the current number of attacks are hidden. If there are more
                // attacks than skulls, the extra attacks get no marker.
                if (SimManager.instance.sim.simData.bugAttacks.Count <= i)
                {
                    skulls[i].gameObject.SetActive(false);
                    continue;
                }

                ShowSkul(i);
            }
        }

        void ShowSkul(int indx)
        {
            // While the simulation is running the skull is left exactly as it was on the last
            // frame.
            if (SimManager.instance.SimIsRunning())
                return;

            if (indx < 0)
                return;
            if (indx >= SimManager.instance.sim.simData.bugAttacks.Count)
                return;



            if (!SimManager.instance.sim.simData.bugAttacks[indx].ShoWskull())
            {
                skulls[indx].gameObject.SetActive(false);
                return;
            }
            Vector3 worldPos = Grid.PointToVec3(SimManager.instance.sim.simData.bugAttacks[indx].point);
            // Flattening to ground height means the marker targets the tile's footprint, whatever
            // the grid height.
            worldPos.y = 0;
            Vector3 screenPos = mainCamera.WorldToScreenPoint(worldPos);

            // A negative z from WorldToScreenPoint means the point is behind the camera, and its
            // projected x/y come out mirrored.
            bool isBehind = screenPos.z < 0f;
            Vector3 viewportPos = mainCamera.WorldToViewportPoint(worldPos);
            // Counts as visible only when strictly inside the 0..1 viewport and in front of the
            // camera. Points exactly on an edge still get a marker.
            bool isOnScreen = viewportPos.x > 0f && viewportPos.x < 1f &&
                              viewportPos.y > 0f && viewportPos.y < 1f &&
                              !isBehind;
            skulls[indx].gameObject.SetActive(!isOnScreen);
            if (!isOnScreen)
            {
                // Reflect point behind camera
                if (isBehind)
                {
                    // Mirrors through the screen centre so the marker lands on the side the point
                    // really lies on. For example, x 300 on a 1920-wide screen becomes 1620.
                    screenPos.x = Screen.width - screenPos.x;
                    screenPos.y = Screen.height - screenPos.y;
                }

                // Clamp to screen bounds with buffer
                screenPos.x = Mathf.Clamp(screenPos.x, edgeBuffer, Screen.width - edgeBuffer);
                screenPos.y = Mathf.Clamp(screenPos.y, edgeBuffer, Screen.height - edgeBuffer);



                // A null camera is the value Unity expects for a Screen Space Overlay canvas.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, screenPos, null, out Vector2 anchoredPos);
                skulls[indx].anchoredPosition = anchoredPos;
                // Alpha is sin(t*8)*0.25+0.4, so it pulses between 0.15 and 0.65.
                imgs[indx].color = new Color(1, 0.44f, 0, Mathf.Sin(Time.timeSinceLevelLoad * 8.0f) * 0.25f + 0.4f);
            }
        }

        /// <summary>
        /// indx must be a valid index into bugAttacks. No range check is done here.
        /// </summary>
        public void ClickSkull(int indx)
        {
            Ground.instance.JumpCamera(SimManager.instance.sim.simData.bugAttacks[indx].point);
            Sound.instance.PlayInterface(2);
        }

    }
}

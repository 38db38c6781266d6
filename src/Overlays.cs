using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Scene-wide overlay settings: how unit underlines are shown, and the refresh of the routes
    /// overlay.
    /// </summary>
    public class Overlays : MonoBehaviour
    {
        public static Overlays instance;

        /// <summary>
        /// off: underline and health bar follow selection; on: every unit shows its underline;
        /// health and spec: every unit shows underline and health bar, and spec also gives person
        /// units the selector icon of their weapon.
        /// </summary>
        public enum UnderlineStyle { off, on, health, spec }

        public UnderlineStyle underline = UnderlineStyle.off;

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Returns every route arrow to its pool, so LongArrows builds them anew on its next
        /// LateUpdate from the current routes and RoutesOverlayButton.isOn.
        /// </summary>
        public void RefreshRoutesOverlay()
        {
            LongArrows.instance.Clear();
        }
    }
}

/*
 * Deletes the route for the material whose icon was clicked.
 */
using UnityEngine;

namespace Brinetor {
    public class LongArrowClick : MonoBehaviour {
        public LongArrow longArrow;

        public void Click() {
            longArrow.DeleteRoute(transform.GetSiblingIndex());
        }
    }
}

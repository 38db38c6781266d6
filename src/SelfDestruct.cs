/*
 * Destroys its GameObject once the frame time accumulated since it appeared reaches time; a time
 * of zero or less destroys it on the first Update.
 */
using UnityEngine;

namespace Brinetor {
    public class SelfDestruct : MonoBehaviour {
        public float time;
        private float countdown;
        void Update() {
            countdown += Time.deltaTime;
            if (countdown >= time) {
                Destroy(this.gameObject);
            }

        }
    }
}

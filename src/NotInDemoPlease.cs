/*
 * Deactivates its own GameObject each time it is enabled while gameManager.isDemo is true.
 */
using UnityEngine;

namespace Brinetor
{
    public class NotInDemoPlease : MonoBehaviour
    {
        public GameManager gameManager;

        private void OnEnable()
        {
            if (gameManager.isDemo)
            { 
                this.gameObject.SetActive(false);
            }
        }
    }
}

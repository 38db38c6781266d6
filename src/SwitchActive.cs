using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Toggles its own GameObject's active state each time Switch is called.
    /// </summary>
    public class SwitchActive : MonoBehaviour
    {
        public Construction.ConstructionCategory category;

        public void Switch()
        {
            gameObject.SetActive(gameObject.activeSelf == false);
        }
    }
}

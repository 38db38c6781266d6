/*
 * Copies its stored ambient colour into the scene's global render settings whenever Activate is
 * called.
 */
using UnityEngine;

namespace Brinetor
{
    public class Environment : MonoBehaviour
    {
        public Color ambientColor;

        public void Activate()
        {
            RenderSettings.ambientLight = ambientColor;
        }
    }
}

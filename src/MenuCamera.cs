/*
 * Menu backdrop: it turns the earth sphere to a random angle and activates the environment on
 * start and on each enable, then keeps it spinning slowly every frame.
 */
using UnityEngine;

namespace Brinetor
{
    public class MenuCamera : MonoBehaviour
    {
        public Transform earthSphere;
        public Environment environment;

        /// <summary>
        /// Degrees per second; the negative default spins opposite to positive values.
        /// </summary>
        public float earthMenuRotation = -0.2f;

        void Start()
        {
            // OnEnable runs before Start on the first activation, so the first showing gets two
            // random turns and two Activate calls.
            earthSphere.Rotate(0, 0, Random.Range(0f, 360f), Space.World);
            environment.Activate();
        }

        void Update()
        {
            earthSphere.Rotate(0, 0, Time.deltaTime * earthMenuRotation, Space.World);
        }

        private void OnEnable()
        {
            earthSphere.Rotate(0, 0, Random.Range(0f, 360f), Space.World);
            environment.Activate();
        }
    }
}

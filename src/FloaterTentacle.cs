/*
 * Stretches a tentacle toward target while timer counts down, then clears the target and hides
 * itself. A zero target means it is idle.
 */
using UnityEngine;

namespace Brinetor
{
    public class FloaterTentacle : MonoBehaviour
    {
        public float timer;
        public Transform tentacle;
        public Vector3 target = Vector3.zero;

        void Update()
        {
            if (target == Vector3.zero)
            {
                return;
            }

            timer -= Time.deltaTime;

            if (timer < 0)
            {
                target = Vector3.zero;
                gameObject.SetActive(false);
                return;
            }

            transform.LookAt(target);

            float dist = Vector3.Distance(target, transform.position);
            // Length envelope: it grows while timer falls from 1 to 0.6, is full from 0.6 to 0.4,
            // then shrinks to 0. Timer 0.8 or 0.2 both give half length, and the z scale is ten
            // times the result.
            if (timer > 0.6f)
            {
                dist = dist * (1 - timer) * 2.5f;
            }
            if (timer < 0.4f)
            {
                dist = dist * timer * 2.5f;
            }
            tentacle.localScale = new Vector3(1, 1, dist * 10);
        }

    }
}

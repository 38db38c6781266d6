/*
 * Draws one hive tile from its Tentacle. Each frame it feeds an animation clock, and a size
 * derived from value, into the tile's material, and it plays a short sting whenever the tentacle
 * reports an attack. The object is pooled, so OnRequest and OnReturn reset its state, and tentacle
 * must be set before Update runs.
 */
using UnityEngine;

namespace Brinetor {
    public class HiveObject : EnemyObject, IPoolable {
        public Transform spikes;
        public float value;
        public Transform stinger;
        public Tentacle tentacle;
        private float stinging = 0;
        private Vector3 bitePos = Vector3.zero;
        private float targetDist = 0;
        public MeshRenderer animMat;
        private float animTime = 0;
        private bool activeStinger = false;

        public void OnReturn() {
            value = 0.2f;
            tentacle = null;
            base.OnReturn();
        }

        public void OnRequest() {
            value = 0.2f;
            // A random start phase keeps neighbouring tiles from animating in lockstep.
            animTime = Random.value;
            stinger.gameObject.SetActive(false);
            activeStinger = false;
            base.OnRequest();
        }

        private void Update() {
            animTime += SimManager.DeltaTime;
            animMat.material.SetFloat(EnemyManager.hiveAnimTImer, animTime);
            // Scale is value * 0.002 clamped to 0.2 to 1.5; a value of 500 gives 1.0, and 750 or
            // more gives 1.5.
            animMat.material.SetFloat(EnemyManager.hiveScale, Mathf.Clamp(value * 0.002f, 0.2f, 1.5f));
            // While paused the shader still updates, but no sting starts or animates.
            if (SimManager.DeltaTime == 0) return;
            if (tentacle.attacking) {
                stinging = 0.3f;
                bitePos = Grid.PointToVec3(tentacle.attackP) + Utils.halfVec;
                // Clearing the tentacle's flags consumes the attack, so each one triggers a single
                // sting.
                tentacle.attackP = null;
                tentacle.attacking = false;
                stinger.LookAt(bitePos);
                targetDist = Vector3.Distance(transform.position, bitePos) * 2.6f;
                Sound.instance.PlaySoundEffect(Sound.SoundType.tentacleSting, transform.position);
            }
            if (stinging > 0) {
                var e = stinger.localEulerAngles;
                stinging -= SimManager.DeltaTime;
                // Over 0.3 seconds the stinger stretches out for the first half and retracts in
                // the second. At the midpoint its length is 0.15 * targetDist and its pitch is -50
                // + 0.15 * 333, about 0.
                if (stinging < 0.15f) {
                    stinger.localScale = new Vector3(1, 1, (stinging * targetDist));
                    e.x = -50 + (stinging * 333f);
                } else {
                    stinger.localScale = new Vector3(1, 1, (0.3f - stinging) * targetDist);
                    e.x = -50 + ((0.3f - stinging) * 333f);
                }
                stinger.localEulerAngles = e;
                // The activeStinger flag avoids calling SetActive every frame.
                if (!activeStinger) {
                    stinger.gameObject.SetActive(true);
                    activeStinger = true;
                }
            } else {
                if (activeStinger) {
                    stinger.gameObject.SetActive(false);
                    activeStinger = false;
                }
            }
        }
    }
}

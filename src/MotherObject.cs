/*
 * Shows the mother hive's state each frame by looking up the hive tentacle at motherPoint. While
 * that entry has health above zero, it shows the alive and tentacle renderers and advances the
 * shader animation timer. With health at zero or below, or with no entry, it shows the dead
 * renderer and turns on the smoke. activeSmoke mirrors the smoke object's state so SetActive is
 * called only on a change.
 */
using UnityEngine;

namespace Brinetor {
    public class MotherObject : EnemyObject {
        public MeshRenderer animMat;
        float animTime;
        public MeshRenderer alive;
        public MeshRenderer dead;
        public MeshRenderer tentacles;
        public GameObject smoke;
        bool activeSmoke;

        private void OnEnable() {
            // Synced on enable so that smoke which is already active is not switched on again.
            this.activeSmoke = this.smoke.activeSelf;
        }

        void Update() {
            // Without a mother point the renderers are left as they are.
            if (SimManager.instance.sim.simData.motherPoint == null)
                return;

            Tentacle value;
            if (SimManager.instance.sim.simData.hive.TryGetValue(SimManager.instance.sim.simData.motherPoint, out value)) {
                if (value.health <= 0f) {
                    tentacles.enabled = false;
                    dead.enabled = true;
                    alive.enabled = false;
                    if (activeSmoke == false) {
                        this.smoke.SetActive(true);
                        activeSmoke = true;
                    }
                }
                else {
                    this.tentacles.enabled = true;
                    dead.enabled = false;
                    alive.enabled = true;

                    // Accumulates sim delta time and passes the running total to the material
                    // through EnemyManager's property id.
                    this.animTime += SimManager.DeltaTime;
                    animMat.material.SetFloat(EnemyManager.hiveAnimTImer, animTime);

                    if (activeSmoke == true) {
                        this.smoke.SetActive(false);
                        activeSmoke = false;
                    }
                }
            }
            else {
                this.tentacles.enabled = false;
                this.dead.enabled = true;
                this.alive.enabled = false;
                if (activeSmoke == false) {
                    this.smoke.SetActive(true);
                    activeSmoke = true;
                }
            }
        }
    }
}

/*
 * Plays the firing visuals of a defensive building, driven by its first worker's fire-cannon
 * action. Update first advances any machine-gun burst in progress. Then, while the action has a
 * target, it counts aim down by the simulation delta and fires one volley per 1.0 of it, shaped by
 * building type. Finally it turns the gun toward the target.
 */
using UnityEngine;

namespace Brinetor
{
    public class CannonObject : MonoBehaviour
    {
        public BuildingObject buildingObject;
        /// <summary>
        /// Countdown to the next volley; 0 makes the first frame of a new action fire at once.
        /// </summary>
        float aim = 0;
        public Transform gun;
        /// <summary>
        /// fireDelay and fireCount drive a machine-gun burst across frames, and targetP keeps the
        /// last target for it.
        /// </summary>
        float fireDelay;
        int fireCount;
        Point targetP;
        public Transform muzzle;
        private void Update()
        {
            // The burst runs on Time.deltaTime, one round every 0.05 seconds, and continues even
            // after the worker stops. Spread is 0.1 plus 0.05 per remaining round: 10 rounds left
            // gives 0.6.
            if (fireCount > 0 && buildingObject.building != null)
            {
                fireDelay -= Time.deltaTime;
                if (fireDelay <= 0.0f)
                {
                    SFXManager.instance.FireProjectile(gun.position, Grid.PointToVec3(targetP) + SimRandom.RandomVec(0.1f + (fireCount * 0.05f)) + Utils.halfVec, targetP, buildingObject.building.GetBlueprint().usingAmmo, false, Sound.SoundType.machinegunFire);
                    fireDelay = 0.05f;
                    fireCount--;
                }
            }

            if (buildingObject.building == null)
            { return; }

            if (buildingObject.building.workers == null)
            { return; }

            if (buildingObject.building.workers.Count == 0)
            { return; }

            Unit worker = buildingObject.building.workers[0];
            if (worker == null)
            { return; }

            if (worker.CurrentActionType() != Action.Type.fireCannon)
            {
                aim = 0.0f;
                return;
            }

            // Only the first queued action is read; any other action type ends the frame here.
            ActionFireCannon afc = worker.actions[0] as ActionFireCannon;
            if (afc == null)
            { return; }
            if (afc.target == null)
            {
                aim = 0.0f;
                return;
            }
            targetP = afc.target;
            aim -= SimManager.DeltaTime;
            if (aim > 0.0f) { return; }
            aim = 1.0f;
            Vector3 target = Grid.PointToVec3(afc.target);

            if (buildingObject.building.type == Building.Type.ballista)
            {
                // Ballista rounds all leave at once, with spread 0.1 for the first and 0.1 more
                // for each next round.
                for (int j = 0; j < buildingObject.building.GetBlueprint().roundsPerShot; j++)
                {
                    SFXManager.instance.FireProjectile(gun.position, target + SimRandom.RandomVec(0.1f + (j * 0.1f)) + Utils.halfVec, afc.target, buildingObject.building.GetBlueprint().usingAmmo, true, Sound.SoundType.ballistaFire);
                }
            }

            if (buildingObject.building.type == Building.Type.machinegun)
            {
                // A new burst starts only after the previous one has emptied.
                if (fireCount <= 0)
                {
                    fireCount = buildingObject.building.GetBlueprint().roundsPerShot;
                    fireDelay = 0.0f;
                    Sound.instance.PlaySoundEffect(Sound.SoundType.machinegunFire, gun.position);
                }
            }

            if (buildingObject.building.type == Building.Type.cannon)
            {
                // Shots at a giant aim 0.3 higher, and shots at a floater 1.5 higher.
                float offset = 0.0f;
                Giant giant = SimManager.instance.sim.horde.giants.GetGiant(targetP);
                if (giant != null)
                {
                    offset = 0.3f;
                    if (giant.type == Giant.Type.floater)
                    {
                        offset = 1.5f;
                    }
                }
                SFXManager.instance.FireProjectile(muzzle.position, target + SimRandom.RandomVec(0.1f) + new Vector3(0.0f, offset, 0.0f), afc.target, buildingObject.building.GetBlueprint().usingAmmo, true, Sound.SoundType.cannonFire);
                SFXManager.instance.explosions.Request(Ground.instance.explosionMaster, muzzle.position);
            }

            if (buildingObject.building.type == Building.Type.catapult)
            {
                float offset = 0.0f;
                Giant giant = SimManager.instance.sim.horde.giants.GetGiant(targetP);
                if (giant != null)
                {
                    offset = 0.3f;
                    if (giant.type == Giant.Type.floater)
                    {
                        offset = 1.5f;
                    }
                }
                SFXManager.instance.FireProjectile(gun.position, target + SimRandom.RandomVec(0.1f) + new Vector3(0.0f, offset, 0.0f), afc.target, buildingObject.building.GetBlueprint().usingAmmo, true, Sound.SoundType.catapultFire);
            }

            // The target is taken at the gun's own height, so the gun turns only around the
            // vertical axis.
            gun.LookAt(new Vector3(target.x, gun.position.y, target.z), Vector3.up);
        }
    }
}

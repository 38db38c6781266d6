/*
 * Fires shells while the unit's current action is a ranged fight, a giant fight, or a drive with a
 * target. A single timer accumulates simulation time, and a shot goes out once it passes one
 * second. FireShell resets the timer to zero, takes a pooled bullet aimed at the target's grid
 * position with a random offset, and spawns a pooled muzzle flash matching the muzzle's rotation.
 */
using UnityEngine;

namespace Brinetor
{
    public class TankScript : MonoBehaviour
    {
        public UnitObject unitObject;
        /// <summary>
        /// Shared by every firing branch and reset only in FireShell.
        /// </summary>
        private float fireTime = 0;

        public Transform muzzle;

        void Update()
        {
            if (unitObject.unit.CurrentActionType() == Action.Type.fightRanged)
            {
                fireTime += SimManager.DeltaTime;
                if (fireTime > 1)
                {
                    var thisAction = unitObject.unit.CurrentAction() as ActionFightRanged;
                    FireShell(thisAction.target);
                }
            }
            if (unitObject.unit.CurrentActionType() == Action.Type.fightGiant)
            {
                fireTime += SimManager.DeltaTime;
                if (fireTime > 1)
                {
                    var thisAction = unitObject.unit.CurrentAction() as ActionFightGiant;
                    // While the giant is null the timer keeps growing, so a shot fires on the
                    // first frame a giant is set.
                    if (thisAction.giant != null)
                    {
                        FireShell(thisAction.giant.point);
                    }
                }
            }
            if (unitObject.unit.CurrentActionType() == Action.Type.drive)
            {
                var thisAction = unitObject.unit.CurrentAction() as ActionDrive;
                if (thisAction.rangedTarget != null)
                {
                    fireTime += SimManager.DeltaTime;
                    if (fireTime > 1)
                    {
                        FireShell(thisAction.rangedTarget);
                    }
                }
                // If a drive has both targets, the timer advances twice per frame. When the ranged
                // shot fires, the reset makes the giant shot wait for later frames.
                if (thisAction.giantTarget != null)
                {
                    fireTime += SimManager.DeltaTime;
                    if (fireTime > 1)
                    {
                        FireShell(thisAction.giantTarget.point);
                    }
                }
            }
        }

        private void FireShell(Point point)
        {
            var thisBullet = SFXManager.instance.bullets.Request(Ground.instance.bulletMaster)
                .GetComponent<Bullet>();
            // The aim adds SimRandom.RandomVec(0.3f) and Utils.halfVec to the grid position, and
            // the target point itself is passed along unchanged.
            thisBullet.FireShell(muzzle.position, Grid.PointToVec3(point) + SimRandom.RandomVec(0.3f) + Utils.halfVec, point);
            fireTime = 0;
            var thisFlash = SFXManager.instance.muzzleFlashes.Request(Ground.instance.muzzleFlashMaster, muzzle.position).transform;
            thisFlash.rotation = muzzle.rotation;
        }
    }
}

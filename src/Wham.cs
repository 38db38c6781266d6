/*
 * Spawns melee and projectile effects for the unit in unitObject. Wham1 hits the bug standing on
 * the unit's tile and plays a club sound; FireArrow, FireBullet and LaunchGranade each read the
 * unit's current action to pick a target tile, return quietly when there is none, and request a
 * pooled Arrow or Bullet launched from the unit's left hand with a small random spread.
 */
using UnityEngine;

namespace Brinetor
{
    public class Wham : MonoBehaviour
    {
        /// <summary>
        /// The unit whose tile, action and hand position drive every effect here.
        /// </summary>
        public UnitObject unitObject;

        public void Wham1()
        {
            // Looks up the bug on the unit's own tile; the club sound below plays even when none
            // is found.
            if (Ground.instance.enemySpawner.spawned.TryGetValue(unitObject.unit.point, out BugObject bugObject))
            {
                bugObject.MeleeWham(unitObject.transform.position, unitObject.transform.forward);
            }
            Sound.instance.PlaySoundEffect(Sound.SoundType.clubHit, unitObject.transform.position);
        }

        public void FireArrow()
        {
            // Target choice: fightRanged uses its target; drive uses rangedTarget, but giantTarget
            // overrides it when both are set, with height 0.3, or 1.5 for a floater; fightGiant
            // uses rangedTarget with the same heights, keeping 0.3 when giant is null.
            if (unitObject.unit.CurrentAction() == null) return;

            Point target = null;
            float height = 0;

            if (unitObject.unit.CurrentAction().type == Action.Type.fightRanged)
            {
                target = (unitObject.unit.CurrentAction() as ActionFightRanged).target;
            }

            if (unitObject.unit.CurrentAction().type == Action.Type.drive)
            {
                ActionDrive actionDrive = unitObject.unit.CurrentAction() as ActionDrive;
                if (actionDrive.rangedTarget != null)
                {
                    target = actionDrive.rangedTarget;
                }
                if (actionDrive.giantTarget != null)
                {
                    target = actionDrive.giantTarget.point;
                    height = 0.3f;
                    if (actionDrive.giantTarget.type == Giant.Type.floater)
                    {
                        height = 1.5f;
                    }
                }
            }

            if (unitObject.unit.CurrentAction().type == Action.Type.fightGiant)
            {
                ActionFightGiant actionFightGiant = unitObject.unit.CurrentAction() as ActionFightGiant;
                target = actionFightGiant.rangedTarget;
                height = 0.3f;
                if (actionFightGiant.giant!=null && actionFightGiant.giant.type == Giant.Type.floater)
                {
                    height = 1.5f;
                }
            }

            // No target, such as a drive action with neither target set, fires nothing.
            if (target == null) return;

            // Aim point is the target tile's position plus a random offset from
            // SimRandom.RandomVec(0.3f), plus 0.5 in x and z and the chosen height in y.
            Vector3 targetPos = Grid.PointToVec3(target) + SimRandom.RandomVec(0.3f) + new Vector3(0.5f, height, 0.5f);

            // Fires a pooled Arrow from the left hand with the quiver material and the bow sound.
            SFXManager.instance.arrows.Request(Ground.instance.arrowMaster).GetComponent<Arrow>().FireArrow(unitObject.leftHand.position, targetPos, Mats.Type.quiver, true, Sound.SoundType.shootBow);
        }

        public void FireBullet()
        {
            if (unitObject.unit.CurrentAction() == null) return;

            // Same target selection as FireArrow, without any height.
            Point target = null;

            if (unitObject.unit.CurrentAction().type == Action.Type.fightRanged)
            {
                target = (unitObject.unit.CurrentAction() as ActionFightRanged).target;
            }

            if (unitObject.unit.CurrentAction().type == Action.Type.drive)
            {
                ActionDrive actionDrive = unitObject.unit.CurrentAction() as ActionDrive;
                if (actionDrive.rangedTarget != null)
                {
                    target = actionDrive.rangedTarget;
                }
                if (actionDrive.giantTarget != null)
                {
                    target = actionDrive.giantTarget.point;
                }
            }

            if (unitObject.unit.CurrentAction().type == Action.Type.fightGiant)
            {
                target = (unitObject.unit.CurrentAction() as ActionFightGiant).rangedTarget;
            }

            if (target == null) return;

            // Aim adds a random offset and Utils.halfVec; the target tile is passed along too.
            SFXManager.instance.bullets.Request(Ground.instance.bulletMaster).GetComponent<Bullet>().FireBullet(unitObject.leftHand.position, Grid.PointToVec3(target) + SimRandom.RandomVec(0.3f) + Utils.halfVec, target, true, Sound.SoundType.fireRifle);
        }

        public void LaunchGranade()
        {
            if (unitObject.unit.CurrentAction() == null) return;

            // Same target selection as FireBullet.
            Point target = null;

            if (unitObject.unit.CurrentAction().type == Action.Type.fightRanged)
            {
                target = (unitObject.unit.CurrentAction() as ActionFightRanged).target;
            }

            if (unitObject.unit.CurrentAction().type == Action.Type.drive)
            {
                ActionDrive actionDrive = unitObject.unit.CurrentAction() as ActionDrive;
                if (actionDrive.rangedTarget != null)
                {
                    target = actionDrive.rangedTarget;
                }
                if (actionDrive.giantTarget != null)
                {
                    target = actionDrive.giantTarget.point;
                }
            }

            if (unitObject.unit.CurrentAction().type == Action.Type.fightGiant)
            {
                target = (unitObject.unit.CurrentAction() as ActionFightGiant).rangedTarget;
            }

            if (target == null) return;

            Vector3 targetPos = Grid.PointToVec3(target) + SimRandom.RandomVec(0.3f) + Utils.halfVec;

            // Reuses the arrow pool, with the explosives material and the grenade launcher sound.
            SFXManager.instance.arrows.Request(Ground.instance.arrowMaster).GetComponent<Arrow>().FireArrow(unitObject.leftHand.position, targetPos, Mats.Type.explosives, true, Sound.SoundType.granadeLauncher);
        }
    }
}

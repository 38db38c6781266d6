/*
 * Drives the visible object for one Giant. Each frame it copies the giant's tile, turns and slides
 * toward Giant.WorldPos while the giant lives, and plays per-type animations and sounds based on
 * health and inFight. For stompers and spiders, animNames index 0 is the default clip, 1 is the
 * attack and 2 is death; for floaters, 1 is death. OnReturn resets the object for reuse, and clip
 * speeds follow the game speed setting.
 */
using UnityEngine;
namespace Brinetor {
    public class GiantObject : EnemyObject {
        [System.NonSerialized]
        public static float turnSpeed = 5;
        public Giant giant;
        public Animation anim;

        public FloaterTentacle tentacle;
        public FloatObject floatObject;
        public string[] animNames;

        /// <summary>
        /// Makes the death clip and sound play once; OnReturn clears it so a reused object plays
        /// them again.
        /// </summary>
        bool deadAnimPlayed;
        /// <summary>
        /// Game speed that the clip speeds were last set for; Update compares against it so clip
        /// speeds are reapplied only when the speed changes.
        /// </summary>
        SimManager.GameSpeed lastSpeed;
        public void OnReturn()
        {
            base.OnReturn();
            giant = null;
            deadAnimPlayed = false;
            if(floatObject != null)
            {
                floatObject.dying = false;
            }
        }

        public void OnRequest()
        {
            base.OnRequest();
            SetAnimSpeeds();
        }

        void Update()
        {
            point = giant.point;
            //turn
            if (giant.Health() > 0)
            {
                // Movement is along the object's own forward axis after a partial turn, so it
                // curves toward the target. Its speed is proportional to the remaining distance,
                // so it eases in near the target. Example: distance 2, speed 1 and DeltaTime 0.1
                // move it 0.2 this frame.
                Vector3 dir = giant.WorldPos() - transform.position;
                dir.y = 0;
                float dist = dir.magnitude;
                if (dist > 0.001f)
                {
                    float speed = EnemyManager.instance.giantsBlueprints[(int)giant.type].speed;
                    Quaternion rotation = Quaternion.LookRotation(dir);
                    transform.rotation = Quaternion.Slerp(transform.rotation, rotation, SimManager.DeltaTime * turnSpeed);
                    transform.Translate(Vector3.forward * SimManager.DeltaTime * dist * speed, Space.Self);
                }
            }

            switch (giant.type)
            {
                case Giant.Type.stomper:
                    AdvanceStomper();
                    break;
                case Giant.Type.floater:
                    AdvanceFloater();
                    break;
                case Giant.Type.spider:
                    AdvanceSpider();
                    break;
                default:
                    print("missing");
                    break;
            }
            if(lastSpeed != SimManager.instance.gameSpeed)
            {
                SetAnimSpeeds();
            }
        }

        void AdvanceStomper()
        {
            // Each clip is left to finish. While inFight stays true, the attack clip and sound
            // restart every time the previous clip ends.
            if (anim.isPlaying)
            {
                return;
            }
            if (giant.Health() == 0)
            {
                // Once the death clip has played, no further clip starts.
                if (!deadAnimPlayed)
                {
                    anim.Play(animNames[2]);
                    Sound.instance.PlaySoundEffect(Sound.SoundType.stomperDie, transform.position);
                    deadAnimPlayed = true;
                    return;
                }
            }
            else
            {
                if (giant.inFight)
                {
                    anim.Play(animNames[1]);
                    Sound.instance.PlaySoundEffect(Sound.SoundType.stomperAttack, transform.position); 
                    return;
                }
                else
                {
                    if (!anim.isPlaying)
                    {
                        anim.Play(animNames[0]);
                    }
                }
            }
        }

        void AdvanceFloater()
        {
            if (giant.Health() == 0)
            {
                if (!deadAnimPlayed)
                {
                    floatObject.dying = true;
                    anim.Play(animNames[1]);
                    Sound.instance.PlaySoundEffect(Sound.SoundType.floaterDie, transform.position);
                    deadAnimPlayed = true;
                }
                return;
            }
            // The tentacle fires whether or not a clip is playing. Clearing inFight afterwards
            // makes each bugmine drop fire it once.
            if (giant.inFight && giant.attackP != null)
            {
                tentacle.timer = 1f;
                tentacle.target = Grid.PointToVec3(giant.attackP) + Utils.halfVec;
                tentacle.gameObject.SetActive(true);
                Sound.instance.PlaySoundEffect(Sound.SoundType.floaterSpit, transform.position);
                giant.inFight = false;
            }
            if (anim.isPlaying)
            {
                return;
            }
            anim.Play(animNames[0]);
        }

        /// <summary>
        /// Mirrors AdvanceStomper, with the spider's sounds.
        /// </summary>
        void AdvanceSpider()
        {
            if (anim.isPlaying)
            {
                return;
            }
            if (giant.Health() == 0)
            {
                if (!deadAnimPlayed)
                {
                    anim.Play(animNames[2]);
                    Sound.instance.PlaySoundEffect(Sound.SoundType.spiderDie, transform.position);
                    deadAnimPlayed = true;
                    return;
                }
            }
            else
            {
                if (giant.inFight)
                {
                    anim.Play(animNames[1]);
                    Sound.instance.PlaySoundEffect(Sound.SoundType.spiderAttack, transform.position);
                    return;
                }
                else
                {
                    if (!anim.isPlaying)
                    {
                        anim.Play(animNames[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Sets every listed clip to the multiplier for the current game speed.
        /// </summary>
        void SetAnimSpeeds()
        {
            for (int i = 0; i < animNames.Length; i++)
            {
                anim[animNames[i]].speed = SimManager.instance.gameSpeeds[(int)SimManager.instance.gameSpeed];
            }
            lastSpeed = SimManager.instance.gameSpeed;
        }

    }
}

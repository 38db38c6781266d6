/*
 * Animates individual bugs on one tile. UpdateVFX keeps a list of TickData for each enemy type and
 * sizes each list to the simulated count on the tile, capped by the graphics setting. It moves
 * each entry according to its status. New bugs rise from below ground, or appear already walking
 * when there are more than 30. Surplus bugs sink and are removed, and a bug picked for a bite or a
 * melee hit leaps and then re-emerges at a random spot. UpdateVFXold drives the visual effect
 * directly, cycles bite, bugmine and spit targets around the tile, and sets the crawlwrBite vector
 * that UpdateVFX reads. Init must run before either update touches the lists, and OnReturn empties
 * them while keeping them allocated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

namespace Brinetor
{
    public class BugObject : EnemyObject
    {
        /// <summary>
        /// One rendered bug. pos is in world units and has y below zero while underground, rot is
        /// its heading, and jumpTime holds the seconds left in a leap.
        /// </summary>
        public class TickData
        {
            public Vector3 pos;
            public Quaternion rot;
            public TickStatus status;
            public float jumpTime;
        }
        public VisualEffect visualEffect;
        /// <summary>
        /// Indexed by enemy type index, one list per type.
        /// </summary>
        public List<TickData>[] tickDatas; // to spawn per area
        public void Init()
        {
            tickDatas = new List<TickData>[EnemyManager.numOfEnemyTypes];
            for (int a = 0; a < EnemyManager.numOfEnemyTypes; a++)
                tickDatas[a] = new List<TickData>();
        }

        public void OnReturn()
        {
            for (int a = 0; a < EnemyManager.numOfEnemyTypes; a++)
                tickDatas[a].Clear();
        }
        public enum TickStatus
        {
            normal,
            showing,
            hiding,
            jumping
        }

        /// <summary>
        /// Depth in world units at which new bugs start and below which hiding bugs are removed.
        /// </summary>
        public static float underground = 0.1f;
        /// <summary>
        /// rise and burry are vertical parts added to the forward step while emerging or sinking;
        /// emerging is twice as steep as sinking.
        /// </summary>
        static Vector3 rise = new Vector3(0, 0.4f, 0);
        static Vector3 burry = new Vector3(0, -0.2f, 0);
        /// <summary>
        /// Scales blueprint speed for rendering: a blueprint speed of 2 at 60 frames per second (dt
        /// 1/60) moves a bug 0.01 units per frame.
        /// </summary>
        public static float speedAdjust = 0.3f;
        static Vector3 boomOffset = new Vector3(0, 0.1f, 0);
        public void UpdateVFX()
        {
            // A tile with no entry in the enemy table is left untouched, so its lists keep
            // whatever they hold.
            if (!SimManager.instance.sim.simData.enemies.TryGetValue(point, out float[] enemies))
                return;
            float dt = SimManager.DeltaTime;
            Vector3 origin = Grid.PointToVec3(point) + Utils.halfVec; // all depend on centered position
            for (int a = 0; a < EnemyManager.numOfEnemyTypes; a++)
            {
                // Fractional counts are floored, so 0.9 enemies renders no bug.
                int amount = Mathf.FloorToInt(enemies[a]);
                float speed = dt * EnemyManager.instance.blueprints[a].speed * speedAdjust;
                if (amount > EnemyManager.instance.maxRenderedPerTile[Settings.instance.gameSettings.graphicsDetail])
                    amount = EnemyManager.instance.maxRenderedPerTile[Settings.instance.gameSettings.graphicsDetail];
                bool crawlerChosen = false;
                if (tickDatas[a].Count > 0)
                {
                    // Walking the list backwards lets the hiding case remove entry b without
                    // skipping the entry before it.
                    for (int b = tickDatas[a].Count - 1; b >= 0; b--)
                    {
                        // Entries at or above the target count start sinking; with amount 4 and 6
                        // entries, entries 5 and 4 hide and are removed once deep enough.
                        if (b >= amount)
                            tickDatas[a][b].status = TickStatus.hiding;

                        // At most one normal bug per type per call is sent toward crawlwrBite, and
                        // only from the lower half of the target count; its leap starts at ground
                        // level facing the bite point.
                        if (crawlwrBite != Vector3.zero && b < amount / 2 && !crawlerChosen && tickDatas[a][b].status == TickStatus.normal)
                        {
                            tickDatas[a][b].pos.y = 0;
                            tickDatas[a][b].status = TickStatus.jumping;
                            tickDatas[a][b].rot = Quaternion.LookRotation(crawlwrBite - tickDatas[a][b].pos, Vector3.up);
                            tickDatas[a][b].jumpTime = 1f;
                            crawlerChosen = true;
                        }

                        switch (tickDatas[a][b].status)
                        {
                            case TickStatus.normal:
                                tickDatas[a][b].pos += speed * (tickDatas[a][b].rot * Vector3.forward);
                                ResetTarget(origin, tickDatas[a][b]);
                                break;
                            case TickStatus.showing:
                                tickDatas[a][b].pos += speed * (tickDatas[a][b].rot * Vector3.forward + rise);
                                ResetTarget(origin, tickDatas[a][b]);
                                if (tickDatas[a][b].pos.y >= 0)
                                {
                                    tickDatas[a][b].status = TickStatus.normal;
                                    tickDatas[a][b].pos.y = 0;
                                    tickDatas[a][b].rot = LevelQuaternion(tickDatas[a][b].rot);
                                }
                                break;
                            case TickStatus.hiding:
                                tickDatas[a][b].pos += speed * (tickDatas[a][b].rot * Vector3.forward + burry);
                                ResetTarget(origin, tickDatas[a][b]);
                                if (tickDatas[a][b].pos.y < -underground)
                                    tickDatas[a].RemoveAt(b);
                                break;
                            case TickStatus.jumping:
                                // Vertical speed sin(1.57 + 8·dist) is about +1 at the bite point
                                // and first turns negative beyond about 0.2 units away. The step
                                // uses dt rather than speed, so every type leaps at one unit per
                                // second horizontally.
                                float dist = Vector3.Distance(tickDatas[a][b].pos, crawlwrBite);
                                tickDatas[a][b].jumpTime -= dt;

                                float vAdd = Mathf.Sin(1.57f + dist * 8f);
                                tickDatas[a][b].pos += dt * (tickDatas[a][b].rot * Vector3.forward + new Vector3(0, vAdd, 0));
                                if (tickDatas[a][b].jumpTime <= 0f)
                                {
                                    // After one second the bug reappears underground at a random
                                    // spot on its own tile and emerges again.
                                    tickDatas[a][b].pos = new Vector3((float)(point.x + UnityEngine.Random.value), -underground, (float)(point.y + UnityEngine.Random.value));
                                    tickDatas[a][b].status = TickStatus.showing;
                                    tickDatas[a][b].jumpTime = 0f;
                                }
                                break;
                        }
                    }
                }
                // Above 30 bugs, new ones appear already walking at ground level; at 30 or fewer
                // they start underground and rise, so each arrival is visible.
                if (amount > 30)
                {
                    if (amount > tickDatas[a].Count) // add
                        for (int b = tickDatas[a].Count; b < amount; b++)
                        {
                            TickData tickData = new TickData();
                            // Grid x maps to world x and grid y to world z; Random.value in 0..1
                            // spreads the bugs over the whole tile.
                            tickData.pos = new Vector3((float)(point.x + UnityEngine.Random.value), 0, (float)(point.y + UnityEngine.Random.value));
                            tickData.rot = Quaternion.Euler(0, UnityEngine.Random.value * 360, 0);
                            tickData.status = TickStatus.normal;
                            tickDatas[a].Add(tickData);
                        }
                }
                else
                {
                    if (amount > tickDatas[a].Count) // add
                        for (int b = tickDatas[a].Count; b < amount; b++)
                        {
                            TickData tickData = new TickData();
                            tickData.pos = new Vector3((float)(point.x + UnityEngine.Random.value), -underground, (float)(point.y + UnityEngine.Random.value));
                            tickData.rot = Quaternion.Euler(0, UnityEngine.Random.value * 360, 0);
                            tickData.status = TickStatus.showing;
                            tickDatas[a].Add(tickData);
                        }
                }
            }
        }

        /// <summary>
        /// Keeps a bug on its tile: once its ground position is more than 0.6 from the tile centre,
        /// it turns toward a fresh random point inside the tile. The move already made this frame
        /// stands.
        /// </summary>
        void ResetTarget(Vector3 origin, TickData tickData)
        {
            Vector3 tickPoint = new Vector3(tickData.pos.x, 0, tickData.pos.z);
            if (Vector3.Distance(origin, tickPoint) > 0.6f) // refresh target
            {
                Vector3 target = new Vector3((float)(point.x + UnityEngine.Random.value), 0, (float)(point.y + UnityEngine.Random.value));
                tickData.rot = Quaternion.LookRotation(target - tickPoint, Vector3.up);
            }
        }

        /// <summary>
        /// Drops pitch and roll and keeps only the heading, so a bug that leapt at an angle walks
        /// level again.
        /// </summary>
        Quaternion LevelQuaternion(Quaternion quaternion)
        {
            Vector3 e = quaternion.eulerAngles;
            e.x = 0;
            e.z = 0;
            return Quaternion.Euler(e);
        }

        /// <summary>
        /// crawlwrBite is set only by UpdateVFXold, which clears it at the start of each unpaused
        /// call; zero means no bite for UpdateVFX.
        /// </summary>
        Vector3 crawlwrBite = Vector3.zero;
        Vector3 bugmineBoom = Vector3.zero;
        float kaboomTime;
        /// <summary>
        /// One round-robin index is shared by crawler, bugmine and spit targeting, so each use also
        /// shifts the position for the others.
        /// </summary>
        int lastTarget;
        public void UpdateVFXold()
        {
            // Play rate follows the selected game speed. On pause the method returns before
            // clearing bite and boom, so they keep their previous values.
            visualEffect.playRate = SimManager.instance.gameSpeeds[(int)SimManager.instance.gameSpeed];
            if (SimManager.instance.gameSpeed == SimManager.GameSpeed.pause)
                return;

            crawlwrBite = Vector3.zero;
            bugmineBoom = Vector3.zero;
            if (SimManager.instance.sim.simData.enemies.TryGetValue(point, out float[] enemies))
            {
                // Type indices 0 and 2 are read directly; more than one enemy of either type is
                // needed before attack vectors around the tile are gathered.
                if (enemies[0] > 1 || enemies[2] > 1)
                {
                    // The shared dirs array is overwritten on each call with the four neighbours
                    // and the tile itself.
                    dirs[0] = Grid.N_Point(point);
                    dirs[1] = Grid.E_Point(point);
                    dirs[2] = Grid.S_Point(point);
                    dirs[3] = Grid.W_Point(point);
                    dirs[4] = point;
                    Vector3[] targets = EnemyManager.instance.AttackVecs(dirs);
                    if (targets.Length > 0)
                    {
                        if (enemies[0] > 1)
                        {
                            lastTarget += 1;
                            if (lastTarget >= targets.Length)
                                lastTarget = 0;
                            crawlwrBite = targets[lastTarget];
                            Sound.instance.PlaySoundEffect(Sound.SoundType.screech, transform.position);
                        }
                        if (enemies[2] > 1)
                        {
                            // Bugmine jumps use frame time: once kaboomTime passes 0.1 it resets
                            // to zero and fires one jump, so at most one jump fires per frame.
                            kaboomTime += Time.deltaTime;
                            if (kaboomTime > 0.1f)
                            {
                                kaboomTime = 0;
                                lastTarget += 1;
                                if (lastTarget >= targets.Length)
                                    lastTarget = 0;
                                bugmineBoom = targets[lastTarget];
                                // Each jump starts from a random spot in the middle half of the
                                // tile, 0.25 to 0.75 on each axis.
                                Vector3 pos = Grid.PointToVec3(point) + new Vector3(UnityEngine.Random.Range(0.25f, 0.75f), 0, UnityEngine.Random.Range(0.25f, 0.75f));
                                SFXManager.instance.bugmineJumps.Request(Ground.instance.bugmineJumpMaster, pos).GetComponent<BugmineJump>().Jump(pos, bugmineBoom);
                            }
                        }
                    }
                }
            }

            Vector3 spitTarget = Vector3.zero;
            // enemies is null when the tile has no entry, and the effect then receives a spitter
            // count of zero.
            visualEffect.SetInt(EnemyManager.enemyVFXnames[(int)Horde.EnemyType.spitter], enemies != null ? Mathf.FloorToInt(enemies[(int)Horde.EnemyType.spitter]) : 0);
            if (SimManager.instance.sim.simData.enemies.ContainsKey(point) && SimManager.instance.sim.simData.enemies[point][(int)Horde.EnemyType.spitter] > 1)
            {
                // fireRange is floored to whole tiles for the target search.
                int range = Mathf.FloorToInt(EnemyManager.instance.blueprints[(int)Horde.EnemyType.spitter].fireRange);
                Point[] targets = SimManager.instance.sim.areas.FindTargetsInRange(point, range);
                if (targets.Length > 0)
                {
                    int target = UnityEngine.Random.Range(0, targets.Length);

                    Vector3[] bitings = EnemyManager.instance.AttackVecs(targets[target]);
                    if (bitings.Length > 0)
                    {
                        lastTarget += 1;
                        if (lastTarget >= bitings.Length)
                            lastTarget = 0;
                        // The spit direction is relative to this object's position. It stays zero
                        // when no spit happens, and the effect is sent this value on every
                        // unpaused call.
                        spitTarget = bitings[lastTarget] - transform.position;
                        Sound.instance.PlaySoundEffect(Sound.SoundType.spit, transform.position);
                    }
                }
            }
            visualEffect.SetVector3(EnemyManager.enemyVFXtargetNames[(int)Horde.EnemyType.spitter], spitTarget);
        }

        Point[] dirs = new Point[5];
        /// <summary>
        /// Hands one walking bug to a melee hit: the first normal entry across all types moves to
        /// vecPos, turns along vecDir and leaps for one second. If no bug is walking, nothing
        /// happens.
        /// </summary>
        public void MeleeWham(Vector3 vecPos, Vector3 vecDir)
        {
            for (int a = 0; a < EnemyManager.numOfEnemyTypes; a++)
            {
                if (tickDatas[a].Count > 0)
                {
                    for (int b = 0; b < tickDatas[a].Count; b++)
                    {
                        if (tickDatas[a][b].status == TickStatus.normal)
                        {
                            tickDatas[a][b].pos = vecPos;
                            tickDatas[a][b].rot = Quaternion.LookRotation(vecDir, Vector3.up);
                            tickDatas[a][b].jumpTime = 1f;
                            tickDatas[a][b].status = TickStatus.jumping;
                            return;
                        }
                    }
                }
            }
        }
    }
}

/*
 * Keeps a grid of EnvironPatch blocks filled around a position, recycling blocks that leave the
 * range through a queue instead of destroying them. Repos starts a coroutine that adds missing
 * blocks, spreading the work across frames, then releases those outside the range around the
 * camera target. DiffChanged buffers map changes, and Update forwards them to every used block
 * while the ground view is shown. Init must run before the other members, since it creates both
 * collections.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Brinetor
{
    public class Environs : MonoBehaviour
    {
        public GameObject environPatchPrefab;

        public Transform environsMaster;

        /// <summary>
        /// Keyed by each block's origin tile, which ReposTask builds as a multiple of
        /// EnvironPatch.patchSize.
        /// </summary>
        private Dictionary<Point, EnvironPatch> usedPatches;
        private Queue<EnvironPatch> unusedPatches;

        public int patchesLeft;
        public int patchesRight;
        public int patchesUp;
        public int patchesDown;

        /// <summary>
        /// Milliseconds of block creation allowed before the coroutine waits for the next frame.
        /// </summary>
        long maxYield = 8;

        /// <summary>
        /// Gathered separately because the dictionary cannot be changed while it is being
        /// enumerated.
        /// </summary>
        List<Point> toRemove = new List<Point>();

        public void Init()
        {
            usedPatches = new Dictionary<Point, EnvironPatch>();
            unusedPatches = new Queue<EnvironPatch>();
        }

        public void Repos(Vector3 newPos)
        {
            StartCoroutine(ReposTask(newPos));
        }

        IEnumerator ReposTask(Vector3 newPos)
        {
            var sw = new Stopwatch();
            sw.Start();

            // Snaps to the block grid: x 19.5 with patchSize 8 gives floor(2.44) * 8 = 16.
            Point newPoint = new Point(
                Mathf.FloorToInt(newPos.x / EnvironPatch.patchSize) * EnvironPatch.patchSize,
                Mathf.FloorToInt(newPos.z / EnvironPatch.patchSize) * EnvironPatch.patchSize);

            // Covers patchesLeft blocks to the left through patchesRight - 1 blocks to the right,
            // and likewise down and up.
            for (int x = -patchesLeft; x < patchesRight; x++)
            {
                for (int z = -patchesDown; z < patchesUp; z++)
                {
                    Point currPoint = new Point(newPoint.x + x * EnvironPatch.patchSize, newPoint.y + z * EnvironPatch.patchSize);
                    if (!usedPatches.ContainsKey(currPoint)) //add
                    {
                        EnvironPatch e;
                        // A released block is reused when one is queued; a new one is instantiated
                        // only when the queue is empty.
                        if (unusedPatches.Count == 0)
                        {
                            e = Instantiate(environPatchPrefab, environsMaster).GetComponent<EnvironPatch>();
                        }
                        else
                        {
                            e = unusedPatches.Dequeue();
                        }
                        // Assigning the origin makes the block fill itself.
                        e.origPoint = currPoint;

                        usedPatches.Add(currPoint, e);

                        // The time is checked only after a block is added, so one block's filling
                        // can run past the limit.
                        if (sw.ElapsedMilliseconds > maxYield)
                        {
                            yield return null;
                            sw.Restart();
                        }
                    }
                }
            }

            // Removal is measured from the camera target's current position, not from newPos.
            foreach (var key in usedPatches)
            {
                if (OffScreen(key.Key))
                {
                    // Resetting the origin returns the block's objects to their pools before it is
                    // queued.
                    key.Value.origPoint = new Point(-1, -1);
                    unusedPatches.Enqueue(key.Value);
                    toRemove.Add(key.Key);
                }
            }

            foreach (var remove in toRemove)
            {
                usedPatches.Remove(remove);
            }
            toRemove.Clear();
        }

        public void Clear()
        {
            foreach (var element in usedPatches)
            {
                element.Value.origPoint = new Point(-1, -1);
                unusedPatches.Enqueue(element.Value);
            }

            // Blocks are queued and emptied first so their objects return to the pools; then every
            // child is destroyed and both collections cleared, so the next Repos instantiates
            // fresh blocks.
            Utils.DeleteChildren(environsMaster);

            usedPatches.Clear();
            unusedPatches.Clear();
        }

        bool OffScreen(Point point)
        {
            // The camera's tile is snapped to the block grid the same way ReposTask snaps its
            // position.
            Point camPoint = Grid.Vec3ToPoint(Ground.instance.groundCam.camTarget.position);
            camPoint = new Point(
                Mathf.FloorToInt((float)camPoint.x / EnvironPatch.patchSize) * EnvironPatch.patchSize,
                Mathf.FloorToInt((float)camPoint.y / EnvironPatch.patchSize) * EnvironPatch.patchSize);
            if (point.x < camPoint.x - patchesLeft * EnvironPatch.patchSize)
            {
                return true;
            }
            // The far bounds are inclusive: an origin exactly patchesRight blocks away still
            // counts as on screen.
            if (point.x > camPoint.x + patchesRight * EnvironPatch.patchSize)
            {
                return true;
            }
            if (point.y < camPoint.y - patchesDown * EnvironPatch.patchSize)
            {
                return true;
            }
            if (point.y > camPoint.y + patchesUp * EnvironPatch.patchSize)
            {
                return true;
            }

            return false;
        }


        //diff stuff
        List<Point> diffUpdates = new List<Point>();
        public void DiffChanged(Point point)
        {
            // Duplicates are dropped by a linear search, so each changed tile is forwarded once
            // per Update.
            if (!diffUpdates.Contains(point))
            {
                diffUpdates.Add(point);
            }
        }

        private void Update()
        {
            // Outside the ground view, changes keep piling up and are sent once the view returns.
            if (GameManager.instance.gameView != GameManager.GameView.ground)
            {
                return;
            }

            if (diffUpdates.Count > 0)
            {
                foreach (var point in diffUpdates)
                {
                    // Changed tiles outside the camera range are skipped.
                    if (OffScreen(point))
                    {
                        continue;
                    }

                    foreach (var patch in usedPatches.Values)
                    {
                        patch.DiffChanged(point);
                    }
                }

                diffUpdates.Clear();
            }
        }

        public HouseObject GetHouse(Point point)
        {
            var biom = Grid.instance.GetBiome(point);
            if (biom == null)
            {
                return null;
            }

            // Only city tiles are searched; each used block ignores points outside its own area.
            if (biom.type != Biome.BiomeType.city)
            {
                return null;
            }

            foreach (var patch in usedPatches.Values)
            {
                var house = patch.GetHouse(point);
                if (house != null)
                {
                    return house;
                }
            }
            return null;
        }
    }
}

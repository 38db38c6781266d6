/*
 * Static helpers shared across the game: removing a transform's children, screen-space checks for
 * UI rectangles, short number labels, a drag threshold, Bresenham tile lines, finding where a sea
 * route meets land, an object's hierarchy path, and turning a transform toward a point. FindShore
 * is the involved one. It checks the sea and land tiles, floods outward from the land point, ranks
 * coastal candidates, and accepts the first candidate whose water neighbour has a water path to
 * the sea point.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;

namespace Brinetor
{
    public class Utils : MonoBehaviour
    {
        static public Vector3 halfVec = new Vector3(0.5f, 0, 0.5f);
        public static void DeleteChildren(GameObject fromObject)
        {
            if (fromObject.transform.childCount == 0)
            {
                return;
            }
            // Children are destroyed from the last index down. DetachChildren then sets childCount
            // to 0 at once, because Destroy only takes effect at the end of the frame and the
            // objects would otherwise still count as children.
            for (int i = fromObject.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(fromObject.transform.GetChild(i).gameObject);
            }
            fromObject.transform.DetachChildren();
        }

        /// <summary>
        /// Same as the GameObject overload, for callers that already hold a Transform.
        /// </summary>
        public static void DeleteChildren(Transform fromObject)
        {
            if (fromObject.childCount == 0)
            {
                return;
            }
            for (int i = fromObject.childCount - 1; i >= 0; i--)
            {
                Destroy(fromObject.GetChild(i).gameObject);
            }
            fromObject.DetachChildren();
        }

        public static int NumOfBuildingTypes()
        {
            // Counts enum names, so each member of Building.Type adds one, including any alias
            // that shares another member's value.
            return Enum.GetNames(typeof(Building.Type)).Length;
        }

        /// <summary>
        /// The mouse and the rect both measure y down from the top of the screen, which is why the
        /// mouse y is flipped here.
        /// </summary>
        public static bool MouseIsInRect(RectTransform rectTransform)
        {
            return RectTransformToScreenSpace(rectTransform).Contains(
                new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
        }

        /// <summary>
        /// Treats the RectTransform's position as screen pixels, scales its size by lossyScale,
        /// then shifts from the pivot to the top-left corner. For pivot (0.5, 0.5), size 200 x 100
        /// and position (400, 300) on a 1080-high screen: x = 400 - 100 = 300 and y = 1080 - 300 -
        /// 50 = 730.
        /// </summary>
        public static Rect RectTransformToScreenSpace(RectTransform transform)
        {
            Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
            Rect rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
            rect.x -= (transform.pivot.x * size.x);
            rect.y -= ((1.0f - transform.pivot.y) * size.y);
            return rect;
        }

        /// <summary>
        /// Negative numbers fall under 1000 and print in full. 1500 gives 1.5k and 2500000 gives
        /// 2.5m, but 999999 gives 1000k because the k branch is chosen before rounding; the decimal
        /// mark follows the current culture.
        /// </summary>
        public static string NumAbbrevation(int num)
        {
            if (num < 1000)
            {
                return num.ToString();
            }
            else if (num < 1000000)
            {
                return (String.Format("{0:0.#k}", num / 1000.0f));
            }
            else
            {
                return (String.Format("{0:0.#m}", num / 1000000.0f));
            }
        }

        public static float MinMouseDragPixels()
        {
            // 0.2% of the monitor's current width, for example 3.84 pixels at 1920 wide.
            return Screen.currentResolution.width * 0.002f;
        }

        /// <summary>
        /// Includes both endpoints and may step diagonally, giving max(dx, dy) + 1 points, and
        /// equal points give one. From (0,0) to (3,1) it yields (0,0), (1,0), (2,1), (3,1).
        /// </summary>
        public static Point[] GetStraightLine(Point from, Point to)
        {
            //Bresenham's Formula

            int x0 = from.x;
            int x1 = to.x;
            int y0 = from.y;
            int y1 = to.y;

            List<Point> ret = new List<Point>();

            int dx = Mathf.Abs(x1 - x0);
            int dy = Mathf.Abs(y1 - y0);
            int sx = (x0 < x1) ? 1 : -1;
            int sy = (y0 < y1) ? 1 : -1;
            int err = dx - dy;

            while (true)
            {
                ret.Add(new Point(x0, y0));

                if (x0 == x1 && y0 == y1)
                {
                    break;
                }
                    

                int e2 = 2 * err;
                if (e2 > -dy)
                {
                    err -= dy;
                    x0 += sx;
                }
                if (e2 < dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }

            return ret.ToArray();
        }

        public static bool FindShore(Point sea, Point land, out Point shoreSea, out Point shoreLand)
        {
            shoreSea = new Point();
            shoreLand = new Point();
            Biome _s = Grid.instance.GetBiome(sea);
            if (_s == null) return false; //out of grid
            // A shallow-water sea tile needs no search: both outputs are the sea point.
            if (_s.type == Biome.BiomeType.shallowWater)
            {
                shoreSea = sea;
                shoreLand = sea;
                return true;
            }
            else if (_s.type != Biome.BiomeType.water)
            {
                return false; //sea is not water AND not shallow water
            }
            if (!UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, land))
            {
                return false; //land cannot be reached by unit
            }

            // A land target that is water or shallow water also ends early, with both outputs set
            // to it.
            Biome _l = Grid.instance.GetBiome(land);
            if (_l == null) return false; //out of grid
            else if (_l.type == Biome.BiomeType.water || _l.type == Biome.BiomeType.shallowWater)
            {
                shoreLand = land;
                shoreSea = land;
                return true;
            }

            //point is land

            //next changed from exhaustive search to flood from land (faster, kinda bitmapline)
            //in case target is enclosed in ponds, flood need to go further
            //IMPORTANT : edge suroundedness is ignored, can be very bad
            FloodPathfinder f = new FloodPathfinder(land, 50, UnitBlueprint.MovementType.ground);
            // An empty flood means nothing around the land point was reached, so there is nothing
            // to rank.
            if (f.costSoFar.Count == 0)
            {
                return false;
            }
            Priority_Queue.SimplePriorityQueue<Point, float> pq = new Priority_Queue.SimplePriorityQueue<Point, float>();
            foreach (KeyValuePair<Point, float> pair in f.costSoFar)
            {
                if (Grid.instance.Surrounded4ByAny(pair.Key + Grid.instance.offSet, (int)Biome.BiomeType.water))
                {
                    // Priority is the flood cost plus 0.3 times the straight distance to the sea
                    // point, dequeued lowest first. Cost 4 at distance 10 scores 7 and beats cost
                    // 2 at distance 20, which scores 8.
                    pq.Enqueue(pair.Key, pair.Value + Point.Distance(pair.Key, sea) * 0.3f);
                }
            }

            if (pq.Count == 0)
            {
                return false; //no shore tiles in tallhah of land target
            }

            bool found = false;
            while (!found && pq.Count > 0)
            {
                shoreLand = pq.Dequeue();
                Point[] on4OnLand = Grid.Around4Points(shoreLand, UnitBlueprint.MovementType.water);
                if (on4OnLand.Length == 0)
                {
                    continue; //dunno why, but whatever
                }
                // Only the first water neighbour is tried. Because || short-circuits, the
                // LongPathfinder is built only when the 2048 search returned no path.
                Point _s2 = on4OnLand[0]; //only go through first, for simplicity
                Pathfinder _p = new Pathfinder(_s2, sea, UnitBlueprint.MovementType.water, 2048);
                if (_p.path.Count != 0 || new LongPathfinder(_s2, sea, UnitBlueprint.MovementType.water, 1024).longPath.Count != 0)
                {
                    shoreSea = _s2;
                    found = true;
                    break;
                }
            }
            // When every candidate fails, shoreLand still holds the last candidate dequeued.
            if (!found)
            {
                return false;
            }

            return true;
        }

        //doesnt work with obstacles, bitmapping
        public static bool FindShoreOld(Point sea, Point land, out Point shoreSea, out Point shoreLand)
        {
            // Makes the same early checks as FindShore, then walks the Bresenham line from sea
            // toward land. The first tile that is not deep water and is ground-passable becomes
            // shoreLand, and the tile before it becomes shoreSea; shallow water counts as not deep
            // water here.
            shoreSea = new Point();
            shoreLand = new Point();
            Biome _s = Grid.instance.GetBiome(sea);
            if (_s == null) return false; //out of grid
            if (_s.type == Biome.BiomeType.shallowWater)
            {
                shoreSea = sea;
                shoreLand = sea;
                return true;
            }
            else if (_s.type != Biome.BiomeType.water)
            {
                return false; //sea is not water AND not shallow water
            }
            if (!UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, land))
            {
                return false; //land cannot be reached by unit
            }

            Biome _l = Grid.instance.GetBiome(land);
            if (_l == null) return false; //out of grid
            else if (_l.type == Biome.BiomeType.water || _l.type == Biome.BiomeType.shallowWater)
            {
                shoreLand = land;
                shoreSea = land;
                return true;
            }

            //point is land

            //line_bitmap between, ratcast
            //to find nearest land point and shore sea point
            int x0 = sea.x;
            int x1 = land.x;
            int y0 = sea.y;
            int y1 = land.y;

            int dx = Mathf.Abs(x1 - x0);
            int dy = Mathf.Abs(y1 - y0);
            int sx = (x0 < x1) ? 1 : -1;
            int sy = (y0 < y1) ? 1 : -1;
            int err = dx - dy;
            
            // Trails one step behind x0 and y0, so the previous tile is at hand when land is hit.
            int o_x = x0;
            int o_y = y0;

            while (true)
            {
                Biome _s2 = Grid.instance.GetBiome(x0, y0);
                if (_s2 != null && _s2.type != Biome.BiomeType.water
                    && UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, new Point(x0, y0)))
                {
                    shoreSea.x = o_x;
                    shoreSea.y = o_y;
                    shoreLand.x = x0;
                    shoreLand.y = y0;
                    return true;
                }

                if (x0 == x1 && y0 == y1)
                {
                    break;
                }

                o_x = x0;
                o_y = y0;

                int e2 = 2 * err;
                if (e2 > -dy)
                {
                    err -= dy;
                    x0 += sx;
                }
                if (e2 < dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }

            return false;
        }

        public static string GetFullPath(GameObject obj)
        {
            // Prepends each ancestor's name, so a Button under Panel under Canvas gives
            // Canvas/Panel/Button.
            string path = obj.name;
            for(Transform parent = obj.transform.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }
            return path;
        }

        public static void OrientTo(Transform transform, Vector3 vec, float rotationSpeed)
        {
            // This is the signed distance of the target from the plane through the transform whose
            // normal is its right axis. The turn about transform.up is that distance times
            // rotationSpeed times SimManager.DeltaTime, so it slows as the target lines up. Within
            // 0.01 there is no turn at all, and this also holds for a target straight behind.
            Plane plane = new Plane(transform.right, transform.position);
            float distanceFromPlane = plane.GetDistanceToPoint(vec);

            if (Mathf.Abs(distanceFromPlane) > 0.01f)//max vision angles too small
            {
                transform.Rotate(transform.up, SimManager.DeltaTime * rotationSpeed * distanceFromPlane);
            }
        }
    }
}

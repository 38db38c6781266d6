/*
 * Serves cheap pseudo-random values from a table of 1024 floats filled from UnityEngine.Random
 * when a SimRandom is constructed. The table and cursor are static, so all static helpers read the
 * table built by the most recent constructor. Range maps a table value onto an interval, and the
 * point helpers build random offsets from it.
 */
using UnityEngine;

namespace Brinetor
{
    public class SimRandom
    {
        private static float[] rnds;
        private static int next;

        public SimRandom()
        {
            rnds = new float[1024];
            for (int i = 0; i < rnds.Length; i++)
            {
                rnds[i] = UnityEngine.Random.value;
            }
        }

        public static float Value01()
        {
            return rnds[Next()];
        }

        public static int Range(int from, int to)
        {
            float val = rnds[Next()];
            // Example: Range(-3, 3) with table value 0.5 gives -3 + floor(6 * 0.5) = 0.
            return from + Mathf.FloorToInt((to - from) * val);
        }

        public static float Range(float from, float to)
        {
            float val = rnds[Next()];
            return from + (to - from) * val;
        }

        /// <summary>
        /// Returns 1, 2, … 1022, then 0, and repeats, so the values cycle every 1023 calls.
        /// </summary>
        private static int Next()
        {
            next++;
            if (next >= rnds.Length - 1)
            {
                next = 0;
            }
            return next;
        }

        public static Point RandomPoint(int squareRange)
        {
            return new Point(
                SimRandom.Range(-squareRange, squareRange),
                SimRandom.Range(-squareRange, squareRange));
        }

        /// <summary>
        /// Redraws until at least one coordinate is nonzero; a range of 0 returns the origin
        /// directly.
        /// </summary>
        public static Point RandomPointExcludeZero(int squareRange)
        {
            if (squareRange == 0)
            {
                return new Point(0, 0);
            }

            Point point = new Point(0, 0);
            while (point.x == 0 && point.y == 0)
            {
                point = new Point(
                    SimRandom.Range(-squareRange, squareRange),
                    SimRandom.Range(-squareRange, squareRange));
            }
            return point;
        }

        /// <summary>
        /// Rejection sampling: redraws square offsets until one lies within the radius. Radii below
        /// 2 return the origin.
        /// </summary>
        public static Point RandomPointInCircle(int radius)
        {
            if (radius < 2)
            {
                return new Point(0, 0);
            }

            Point startPoint = new Point(0, 0);
            Point point = new Point(
              SimRandom.Range(-radius, radius),
              SimRandom.Range(-radius, radius));
            while (Point.Distance(startPoint, point) > radius)
            {
                point = new Point(
                    SimRandom.Range(-radius, radius),
                    SimRandom.Range(-radius, radius));
            }
            return point;
        }

        public static Vector3 RandomVec(float squareRange)
        {
            return new Vector3(
                SimRandom.Range(-squareRange, squareRange), 0,
                SimRandom.Range(-squareRange, squareRange));
        }
    }
}

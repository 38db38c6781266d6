using System;

namespace Brinetor
{
    /// <summary>
    /// An area of the Areas map (Area.areaSize tiles square). Compared by value, so it can key
    /// dictionaries and be looked for in lists.
    /// </summary>
    [Serializable]
    public class AreaPoint
    {
        public int x;
        public int y;

        /// <summary>
        /// Areas in one row of the map.
        /// </summary>
        public static int areasInRow
        {
            get { return Grid.mapWidth / Area.areaSize; }
        }

        public AreaPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static AreaPoint operator +(AreaPoint a, AreaPoint b)
        {
            return new AreaPoint(a.x + b.x, a.y + b.y);
        }

        public static bool operator ==(AreaPoint a, AreaPoint b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(AreaPoint a, AreaPoint b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is AreaPoint other && x == other.x && y == other.y;
        }

        public override int GetHashCode()
        {
            return x * 73856093 ^ y * 19349663;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }
}

using System;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// A tile of the map grid. Compared by value, so it can key dictionaries and priority queues;
    /// x and y stay writable because pathfinding and the grid helpers move points in place.
    /// </summary>
    [Serializable]
    public class Point
    {
        public int x;
        public int y;

        public Point()
        {
        }

        public Point(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public static Point operator +(Point a, Point b)
        {
            return new Point(a.x + b.x, a.y + b.y);
        }

        public static Point operator -(Point a, Point b)
        {
            return new Point(a.x - b.x, a.y - b.y);
        }

        public static bool operator ==(Point a, Point b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(Point a, Point b)
        {
            return !(a == b);
        }

        public static implicit operator Vector2(Point point)
        {
            return new Vector2(point.x, point.y);
        }

        public override bool Equals(object obj)
        {
            return obj is Point other && x == other.x && y == other.y;
        }

        public override int GetHashCode()
        {
            return x * 73856093 ^ y * 19349663;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }

        public static float Distance(Point a, Point b)
        {
            return Mathf.Sqrt(SquareDist(a, b));
        }

        /// <summary>
        /// The squared distance, so neighbours give 1 and diagonal neighbours 2.
        /// </summary>
        public static int SquareDist(Point a, Point b)
        {
            int dx = a.x - b.x;
            int dy = a.y - b.y;
            return dx * dx + dy * dy;
        }

        public static float DistanceFromZero(Point point)
        {
            return Mathf.Sqrt(point.x * point.x + point.y * point.y);
        }

        /// <summary>
        /// True on the same tile or one of the eight around it.
        /// </summary>
        public static bool NextTo(Point a, Point b)
        {
            return Mathf.Abs(a.x - b.x) <= 1 && Mathf.Abs(a.y - b.y) <= 1;
        }

        /// <summary>
        /// True when a step from a to b changes both x and y.
        /// </summary>
        public static bool Diagonal(Point a, Point b)
        {
            return a.x != b.x && a.y != b.y;
        }

        /// <summary>
        /// The point itself when the movement type can stand on it, else the first tile around it
        /// that it can; null when there is none.
        /// </summary>
        public static Point OnBoardPoint(Point point, UnitBlueprint.MovementType movementType)
        {
            if (UnitManager.instance.CanMoveOver(movementType, point)) return point;
            return Grid.Around8PointFirst(point, movementType);
        }

        /// <summary>
        /// The tile around target that the movement type can stand on and that lies nearest to
        /// from; null when there is none.
        /// </summary>
        public static Point NearestAccesible(Point target, Point from, UnitBlueprint.MovementType movementType)
        {
            Point nearest = null;
            foreach (Point around in Grid.Around8Points(target, movementType))
            {
                if (nearest == null || SquareDist(around, from) < SquareDist(nearest, from)) nearest = around;
            }
            return nearest;
        }
    }
}

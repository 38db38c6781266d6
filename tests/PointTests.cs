/*
 * Pins down how the map's coordinate types behave. Point and AreaPoint compare by value through
 * ==, Equals and hashing, so dictionaries and lists find an equal copy. Point arithmetic and the
 * distance helpers give fixed results. AreaPoint.areasInRow follows the current Grid.mapWidth
 * rather than a value fixed earlier.
 */
using System.Collections.Generic;
using Brinetor;
using Xunit;

namespace Brinetor.Tests
{
    public class PointTests
    {
        [Fact]
        public void PointsAreEqualByValueAndKeyCollections()
        {
            Point a = new Point(3, 4), b = new Point(3, 4);
            // A null Point on either side of == must not throw: a real point compares unequal to
            // it, and null equals null.
            Point none = null;
            Assert.True(a == b);
            Assert.False(a != b);
            Assert.False(a == none);
            Assert.True(none == null);
            // Looking up with b in a dictionary keyed by a only works when hashing and Equals both
            // go by the coordinates.
            var costs = new Dictionary<Point, int> { [a] = 7 };
            Assert.Equal(7, costs[b]);
            var path = new List<Point> { a };
            Assert.Contains(new Point(3, 4), path);
            Assert.True(path.Remove(b));
            // Point is mutable: b becomes (5,4), so a + b is (8,8) and a - b is (-2,0).
            b.x = 5;
            Assert.NotEqual(a, b);
            Assert.Equal(new Point(8, 8), a + b);
            Assert.Equal(new Point(-2, 0), a - b);
        }

        [Fact]
        public void DistancesAndNeighbours()
        {
            Point from = new Point(1, 1);
            // From (1,1) to (4,5) is 3 across and 4 up: 25 squared, distance 5.
            Assert.Equal(25, Point.SquareDist(from, new Point(4, 5)));
            Assert.Equal(5f, Point.Distance(from, new Point(4, 5)));
            Assert.Equal(5f, Point.DistanceFromZero(new Point(-3, 4)));
            Assert.Equal(2, Point.SquareDist(from, new Point(2, 2)));
            // NextTo counts a diagonal step and the point itself, but not a point two columns
            // away.
            Assert.True(Point.NextTo(from, new Point(2, 0)));
            Assert.True(Point.NextTo(from, from));
            Assert.False(Point.NextTo(from, new Point(3, 1)));
            Assert.True(Point.Diagonal(from, new Point(2, 2)));
            Assert.False(Point.Diagonal(from, new Point(1, 2)));
        }

        [Fact]
        public void AreaPointsAreEqualByValueAndAreasInRowFollowsTheMap()
        {
            var seen = new Dictionary<AreaPoint, bool> { [new AreaPoint(2, 3)] = true };
            Assert.True(seen.ContainsKey(new AreaPoint(1, 1) + new AreaPoint(1, 2)));
            Assert.True(new AreaPoint(2, 3) == new AreaPoint(2, 3));
            Assert.True(new AreaPoint(2, 3) != null);
            int width = Grid.mapWidth;
            try
            {
                // Grid.mapWidth is static and shared, so it is restored in finally even when the
                // assertion fails.
                Grid.mapWidth = 256;
                Assert.Equal(256 / Area.areaSize, AreaPoint.areasInRow);
            }
            finally
            {
                Grid.mapWidth = width;
            }
        }
    }
}

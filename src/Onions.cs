/*
 * Builds onions once at Start: a static table of concentric rings of grid offsets around the
 * origin. Layer i, stored at index i-1, holds the offsets in the square from -i to i-1 that lie
 * within distance i-0.1 of the origin and appear in no earlier layer. Walking the layers in order
 * therefore visits cells outward by distance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor {
    public class Onions : MonoBehaviour {
        public static Point[][] onions;
        public int onionLayers = 30;

        void Start() {
            List<Point> onion = new List<Point>();
            Onions.onions = new Point[this.onionLayers][];
            for (int i = 1; i <= this.onionLayers; i++) {
                onion.Clear();
                for (int j = -i; j < i; j++) {
                    for (int k = -i; k < i; k++) {
                        Point p = new Point(j, k);
                        // The 0.1 margin excludes points at exactly distance i. Layer 1 holds only
                        // (0,0), since (-1,0) lands at 1.1. Layer 2 holds the eight neighbours at
                        // distances 1 and 1.41, while (-2,0) waits for layer 3.
                        if (Vector2.Distance(Vector2.zero, new Vector2(p.x, p.y)) + 0.1f <= (float)i &&
                            this.CanAdd(p, i)) {
                            onion.Add(p);
                        }
                    }
                }
                Onions.onions[i - 1] = onion.ToArray();
            }
        }

        private bool CanAdd(Point point, int maxlayer) {
            // Scans only earlier layers, which are already filled; the current layer is stored
            // after its own loop ends.
            for (int i = 0; i < maxlayer - 1; i++) {
                for (int j = 0; j < Onions.onions[i].Length; j++) {
                    if (Onions.onions[i][j] == point) {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}

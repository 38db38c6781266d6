/*
 * Spreads overlapping info boxes apart on screen, then draws a connector from each box to its
 * building. Rearrange tests every pair with RectsOverlap, which compares the world rectangles
 * built by GetWorldRect, and pushes overlapping pairs in opposite directions. It stops once a pass
 * finds no overlap or maxIterations passes have run. DrawLine then stretches each box's line
 * between the building's screen point and the box.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Brinetor
{
    public class RectTransformRearranger : MonoBehaviour
    {

        public static bool redraw = true;
        [SerializeField] private float padding = 10f;
        [SerializeField] private int maxIterations = 100;
        [SerializeField] private float pushStrength = 1f;

        public void Rearrange(List<InfoBox> rectTransforms, Camera camera)
        {
            if (rectTransforms == null || rectTransforms.Count == 0) return;

            int iterations = 0;
            bool overlapFound = true;

            // Each overlapping pair moves evenly: a by +pushDir*pushStrength and b by the
            // opposite. With padding 10 and pushStrength 1 their centres move 20 units further
            // apart per pass. Boxes can still overlap when maxIterations runs out.
            while (overlapFound && iterations < maxIterations)
            {
                overlapFound = false;

                for (int i = 0; i < rectTransforms.Count; i++)
                {
                    for (int j = i + 1; j < rectTransforms.Count; j++)
                    {
                        RectTransform a = rectTransforms[i].rectTransform;
                        RectTransform b = rectTransforms[j].rectTransform;
                        if (RectsOverlap(a, b, out Vector2 pushDir))
                        {
                            overlapFound = true;
                            a.anchoredPosition += pushDir * pushStrength;
                            b.anchoredPosition -= pushDir * pushStrength;
                        }
                    }
                }

                iterations++;
            }
            foreach (var rec in rectTransforms)
            {
                // A box whose building is not found keeps its old line.
                BuildingObject building = Ground.instance.buildingSpawner.GetBuildingObject(rec.building);
                if (building == null) continue;

                Vector3 to = rec.rectTransform.position;
                Vector3 from = camera.WorldToScreenPoint(building.transform.position);
                DrawLine(from, to, rec.line);
            }
        }
        public void DrawLine(Vector3 start, Vector3 end, RectTransform rectTransform)
        {
            // Midpoint between the points
            Vector3 normPos = (start + end) / 2f;

            // Position the rectTransform in the middle of the line
            rectTransform.position = normPos;

            // Calculate the direction vector
            Vector3 direction = end - start;

            // Calculate the angle to align with the direction vector
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            rectTransform.rotation = Quaternion.Euler(0, 0, angle);

            // Set the width of the rectangle to match the distance between points
            float uiScale = UI.instance.uiCanvas.scaleFactor;
            // The distance is in screen pixels while sizeDelta is in canvas units, so it is
            // divided by the canvas scale factor: 200 pixels at scale 2 gives a width of 100.
            float randomMod = direction.magnitude  / uiScale ;
            rectTransform.sizeDelta = new Vector2(randomMod, rectTransform.sizeDelta.y);
        }


        private bool RectsOverlap(RectTransform a, RectTransform b, out Vector2 pushDir)
        {
            Rect rectA = GetWorldRect(a);
            Rect rectB = GetWorldRect(b);

            // Rect.Overlaps is strict, so boxes whose edges only touch count as apart.
            if (rectA.Overlaps(rectB))
            {
                // Compute push-out direction
                Vector2 delta = rectA.center - rectB.center;
                if (delta == Vector2.zero)
                    delta = Random.insideUnitCircle * 0.1f; // Prevent perfect overlap deadlock

                // pushDir points from b's centre toward a's centre and always has length padding.
                pushDir = delta.normalized * padding;
                return true;
            }

            pushDir = Vector2.zero;
            return false;
        }

        private Rect GetWorldRect(RectTransform rt)
        {
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0
            // and 2 give the lower-left origin and the size.
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);

            float width = corners[2].x - corners[0].x;
            float height = corners[2].y - corners[0].y;
            float x = corners[0].x;
            float y = corners[0].y;

            return new Rect(x, y, width, height);
        }
    }
}

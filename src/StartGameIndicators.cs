/*
 * Places pooled icon markers on the orbital surface for candidate start areas, with one marker per
 * area. Show picks a single icon by priority: awakened first, then recruitable, food, gems and raw
 * materials, each compared against a start menu threshold. AddIndicator puts the marker at the
 * area's ground meeting point when it has one, turns it toward the world origin and starts its
 * grow effect. Clear returns all markers to the pool, and RemoveOuter shrinks the markers that lie
 * beyond the menu's search distance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    public class StartGameIndicators : MonoBehaviour
    {
        /// <summary>
        /// Keyed by area point. An entry is dropped when its marker starts shrinking, so a later
        /// Show can add a new marker for that area.
        /// </summary>
        Dictionary<AreaPoint, Indicator> indicators = new();

        public Material[] icons;
        public ObjectPool pool;
        public Transform master;
        public StartGameMenu startgameMenu;

        public void Show(Area area, int[] values)
        {
            if (indicators.ContainsKey(area.areaPoint))
            {
                return;
            }

            //if area has awakened, just show it
            if (values[(int)Ground.AreaType.awakened] > 0)
            {
                AddIndicator(area, 0);
            }
            //... or recruitable items are available
            else if (values[(int)Ground.AreaType.recruitable] > startgameMenu.threshholds[2])
            {
                AddIndicator(area, 2);
            }
            //...food
            else if (values[(int)Ground.AreaType.food] > startgameMenu.threshholds[1])
            {
                AddIndicator(area, 1);
            }
            //...gems
            else if (values[(int)Ground.AreaType.gems] > startgameMenu.threshholds[3])
            {
                AddIndicator(area, 3);
            }
            //...raw materials
            else if (values[(int)Ground.AreaType.rawMaterials] > startgameMenu.threshholds[4])
            {
                AddIndicator(area, 4);
            }
        }

        private void AddIndicator(Area area, int iconIndex)
        {
            var thisIndicator = pool.Request(master).GetComponent<Indicator>();
            Point p;
            if (area.groundMeeting != null)
            {
                p = area.groundMeeting;
            }
            else
            {
                p = Area.AreaToPoint(area.areaPoint);
            }
            thisIndicator.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(p, 0);
            thisIndicator.transform.LookAt(Vector3.zero, Vector3.up);
            thisIndicator.grow.GrowFromZero();
            thisIndicator.meshRenderer.material = icons[iconIndex];
            thisIndicator.areaPoint = area.areaPoint;
            // Show's key check runs first, because Dictionary.Add throws on a duplicate key.
            indicators.Add(area.areaPoint, thisIndicator);
        }

        public void Clear()
        {
            pool.ReturnAll(master);
            indicators.Clear();
        }

        public void RemoveOuter(Point fromPoint)
        {
            // This is the surface position of fromPoint at height 0, the same mapping used to
            // place the markers.
            var dummyPoint = Orbital.instance.orbitalCamera.PointToSurfaceVec(fromPoint, 0);
            for (int i = 0; i < master.childCount; i++)
            {
                if (Vector3.Distance(master.GetChild(i).position, dummyPoint) > startgameMenu.searchSize)
                {
                    var thisIndicator = master.GetChild(i).GetComponent<Indicator>();
                    // Markers whose shrink is already enabled are skipped, so each marker is
                    // shrunk and removed from the map only once.
                    if (!thisIndicator.shrink.enabled)
                    {
                        thisIndicator.shrink.ShrinkInit();
                        indicators.Remove(thisIndicator.areaPoint);
                    }
                }
            }
        }

    }
}

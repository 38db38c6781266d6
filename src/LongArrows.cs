/*
 * Keeps one pooled LongArrow per route to display. Each LateUpdate, once the sim is loaded,
 * collects enabled outgoing connections of all depot buildings unless the routes overlay state is
 * 2 or more. Entries sharing both ends are merged into one with several materials, and plotted
 * routes are appended. Arrows are requested only when more are needed; surplus ones are marked
 * inactive rather than returned, and only Clear returns them.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace Brinetor {

    public class LongArrows : MonoBehaviour {
        public static LongArrows instance;
        public ObjectPool pool;
        public Transform master;

        public List<LongArrow> arrows = new List<LongArrow>();
        /// <summary>
        /// Appended to the drawn routes every frame until they are replaced or HideLongPlot runs.
        /// </summary>
        public List<BoxPair> plotArrows = new List<BoxPair>();
        Point emptyPoint = new Point(-1, -1);

        void Start() {
            instance = this;
        }

        public void Clear() {
            pool.ReturnAll(master);
            arrows.Clear();
        }

        /// <summary>
        /// A null or empty list leaves the current plot unchanged.
        /// </summary>
        public void PlotLongRoute(List<BoxPair> plots) {
            if(plots == null || plots.Count == 0) return;
            plotArrows.Clear();
            plotArrows.AddRange(plots);
        }

        /// <summary>
        /// Replaces any plot with this single route. mats is copied, and showBox stays false.
        /// </summary>
        public void PlotLongRoute(Point from, Point to, List<Mats.Type> mats, Building building) {
            plotArrows.Clear();
            BoxPair plot = new BoxPair();
            plot.from    = from;
            plot.to      = to;
            plot.types   = new List<Mats.Type>(mats);
            plot.building = building;
            
            if(plotArrows.Count < 1) {
                plotArrows.Add(plot);
            } else {
                plotArrows[0] = plot;
            }
        }

        public void HideLongPlot() {
            plotArrows.Clear();
        }

        /// <summary>
        /// On a pair with the same ends, the existing pair gains the new pair's first type. Pairs
        /// built in LateUpdate carry exactly one type each.
        /// </summary>
        bool BoxPairInCollection(List<BoxPair> list, BoxPair boxPair) {
            foreach(BoxPair pair in list) {
                if(pair.from == boxPair.from && pair.to == boxPair.to) {
                    pair.types.Add(boxPair.types[0]);
                    return true;
                }
            }
            return false;
        }

        void LateUpdate() { 
            if(!SimManager.instance.SimIsLoaded()) return;
            // Each building returned here is treated as a StorageBuilding.
            Building[] buildings = BuildingManager.instance.AllBuildingsDepotFunc();
            List<BoxPair> boxPairs = new List<BoxPair>();
            if(RoutesOverlayButton.isOn < 2) {
                foreach(Building building in buildings) {
                    StorageBuilding bld = building as StorageBuilding;
                    for(int i = 0; i < bld.connections.Count; i++) {
                        if(bld.storage.enabled[(int)bld.connections[i].matType]) {
                            BoxPair boxpair  = new BoxPair();
                                    boxpair.from  = bld.connections[i].building.point;
                                    boxpair.to    = bld.connections[i].toPoint;
                                    boxpair.types = new List<Mats.Type>();
                                    boxpair.types.Add(bld.connections[i].matType);
                                    boxpair.building = bld;
                                    boxpair.showBox  = RoutesOverlayButton.isOn == 0;


                            if(!BoxPairInCollection(boxPairs, boxpair)) boxPairs.Add(boxpair);
                        }
                    }
                }
            }
            if(plotArrows != null && plotArrows.Count > 0) {
                boxPairs.AddRange(plotArrows);
            }

            // Arrow i is reused for pair i each frame, so an arrow can switch routes when the list
            // order changes.
            for(int i = 0; i < boxPairs.Count; i++) {
                if(i >= arrows.Count) {
                    LongArrow arrow = pool.Request(master).GetComponent<LongArrow>();
                    arrows.Add(arrow);
                }
                arrows[i].SetLine(boxPairs[i].from, boxPairs[i].to, boxPairs[i].types, boxPairs[i].building, boxPairs[i].showBox);
                arrows[i].active = true;

                if(GameManager.instance.gameView == GameManager.GameView.orbital) {
                    arrows[i].ShowOrbital();
                }
            }
            // Inactive arrows hide themselves in their own LateUpdate.
            for(int i = arrows.Count-1; i >= boxPairs.Count; i--) {
                arrows[i].active = false;
            }
        }

        public void ShowOrbital() {
            if(arrows == null) return;
            for(int i = arrows.Count-1; i >= 0; i--) {
                arrows[i].ShowOrbital();
            }
        }

        public class BoxPair {
            public Point from;
            public Point to;
            public List<Mats.Type> types;

            public Building building;

            public bool showBox;

            /// <summary>
            /// True when both pairs list the same material types in any order. Endpoints are not
            /// compared.
            /// </summary>
            public static bool Compare(BoxPair a, BoxPair b) {
                if(a.types.Count != b.types.Count) return false;
                for(int i = 0; i < a.types.Count; i++) {
                    if(!b.types.Contains(a.types[i])) return false;
                }
                for(int i = 0; i < b.types.Count; i++) {
                    if(!a.types.Contains(b.types[i])) return false;
                }
                return true;
            }
                
        }
    }
}

/*
 * Keeps one pooled RallyLine for each building returned by BuildingManager.AllRallyBuildings, but
 * only while some building is selected. Update grows and shrinks the list to match and refreshes
 * each line's endpoints every frame. ShowOrbital, called from outside, passes the orbital layout
 * on to each line. With no selection, both hand all lines under master back through
 * pool.ReturnAll.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions.Must;

namespace Brinetor {
    public class RallyPoints : MonoBehaviour {
        public static RallyPoints instance;
        public ObjectPool pool;
        public Transform master;
        public List<RallyLine> lines;

        void Start() {
            instance = this;
        }

        public void Clear() {
            pool.ReturnAll(master);
            lines.Clear();
        }

        public void HideAll() {
            pool.ReturnAll(master);
            lines.Clear();
        }

        void Update() {
            if (!SimManager.instance.SimIsLoaded()) {
                return;
            }
            if (Select.instance.selectedBuilding == null) {
                HideAll();
                return;
            }

            Building[] buildings = BuildingManager.instance.AllRallyBuildings();
            for (int i = 0; i < buildings.Length; i++) {
                if (i >= lines.Count) {
                    RallyLine line = pool.Request(master).GetComponent<RallyLine>();
                    lines.Add(line);
                }
                lines[i].SetLine(buildings[i].point, buildings[i].rallyPoint, buildings[i].type == Building.Type.launchPad);
            }
            // Surplus lines are removed from the end backwards so RemoveAt never shifts an index
            // still to be visited; for example, 5 lines and 3 buildings remove index 4 and then
            // index 3.
            for (int i = lines.Count - 1; i >= buildings.Length; i--) {
                pool.Return(lines[i].gameObject);
                lines.RemoveAt(i);
            }
        }

        public void ShowOrbital() {
            if (Select.instance.selectedBuilding == null) {
                HideAll();
                return;
            }

            foreach (RallyLine line in lines) {
                line.ShowOrbital();
            }
        }
    }
}

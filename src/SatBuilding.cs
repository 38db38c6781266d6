/*
 * Pooled building marker for the orbital view. Pool callbacks reset its cached state, and
 * SetSelected places it on the globe and picks its material from the building blueprint or the
 * selection state.
 */
using UnityEngine;

namespace Brinetor
{
    public class SatBuilding : MonoBehaviour, IPoolable
    {
        public ObjectPool objectPool { get; set; }

        public Point point;
        public Building.Type btype = Building.Type.none;

        public OrbitResize orbitResize;

        public MeshRenderer meshRenderer;

        /// <summary>
        /// -1 means nothing has been applied yet, so the first SetSelected after a reset always
        /// updates.
        /// </summary>
        int _selected = -1;

        public void OnRequest()
        {
            _selected = -1;
            btype = Building.Type.none;
        }

        public void OnReturn()
        {
            point = null;
            _selected = -1;
            btype = Building.Type.none;
        }

        public void SetSelected(int selected, Building.Type buildingType)
        {
            // Nothing is done unless the selection or the type changed, so repeated calls stay
            // cheap. A blueprint's satellite material takes priority over selection. Those markers
            // and selected ones sit at surface level 3, and unselected ones at level 1.
            if (_selected != selected || btype != buildingType)
            {
                if (BuildingManager.instance.blueprints[(int)buildingType].satMat != null)
                {
                    transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(point, 3);
                    meshRenderer.material = BuildingManager.instance.blueprints[(int)buildingType].satMat;
                } else if (selected == 1)
                { 
                    transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(point, 3);
                    meshRenderer.material = SatView.instance.buildingSelectedMat;
                }
                else
                {
                    transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(point, 1);
                    meshRenderer.material = SatView.instance.buildingUnSelectedMat;
                }
                _selected = selected;
                btype = buildingType;
            }
        }
    }
}

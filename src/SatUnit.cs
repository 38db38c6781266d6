/*
 * Pooled unit marker for the orbital view. SetSelected sizes it by unit count through OrbitResize
 * and swaps its material only when the appearance changes. OnReturn clears the point and
 * appearance so the next use reapplies a material.
 */
using UnityEngine;

namespace Brinetor
{
    public class SatUnit : MonoBehaviour, IPoolable
    {
        public ObjectPool objectPool { get; set; }

        public Point point;
        public MeshRenderer meshRenderer;

        public OrbitResize orbitResize;

        /// <summary>
        /// Last applied appearance. It is undecided after a return, so any real appearance triggers
        /// a material change.
        /// </summary>
        SatUnitAppearance _appearance = SatUnitAppearance.undecided;

        public enum SatUnitAppearance { undecided, houseKeeperNotSel, houseKeeperSel, soldierNotSel, soldierSel, nuke, vehicleNotSel, vehicleSel}

        /// <summary>
        /// Does nothing. State is reset in OnReturn instead.
        /// </summary>
        public void OnRequest()
        {
            
        }

        public void OnReturn()
        {
            point = null;
            _appearance = SatUnitAppearance.undecided;
        }

        public void SetSelected(SatUnitAppearance appearance, int count)
        {
            // Integer division and then a clamp. For example, count 7 gives 3, count 1 gives 0,
            // which is raised to 1, and any count of 100 or more gives 50.
            orbitResize.multiply = Mathf.Clamp(count / 2, 1, 50);

            if (_appearance != appearance)
            {
                switch (appearance)
                {
                    case SatUnitAppearance.houseKeeperNotSel:
                        meshRenderer.material = SatView.instance.housekeeperUnSelectedMat;
                        break;
                    case SatUnitAppearance.houseKeeperSel:
                        meshRenderer.material = SatView.instance.housekeeperSelectedMat;
                        break;
                    case SatUnitAppearance.soldierNotSel:
                        meshRenderer.material = SatView.instance.soldierUnSelectedMat;
                        break;
                    case SatUnitAppearance.soldierSel:
                        meshRenderer.material = SatView.instance.soldierSelectedMat; 
                        break;
                    case SatUnitAppearance.nuke:
                        meshRenderer.material = SatView.instance.nukeMat;
                        break;
                    case SatUnitAppearance.vehicleNotSel:
                        meshRenderer.material = SatView.instance.vehicleUnSelectedMat;
                        break;
                    case SatUnitAppearance.vehicleSel:
                        meshRenderer.material = SatView.instance.vehicleSelectedMat;
                        break;
                    // Assigns no material and leaves the renderer's current one, but undecided is
                    // still recorded as the appearance.
                    case SatUnitAppearance.undecided:
                        break;
                }
                _appearance = appearance;
            }
        }
    }
}

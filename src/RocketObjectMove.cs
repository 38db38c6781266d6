/*
 * Animates a rocket mesh lifting off: each frame it tilts from -90 toward 0 degrees and rises
 * toward a height of 10, both scaled by the simulation's current game speed multiplier. On enable
 * it picks the starting pose from the unit's move-to path, so a rocket enabled partway along a
 * route appears already level and airborne.
 */
using UnityEngine;

namespace Brinetor
{
    public class RocketObjectMove : MonoBehaviour
    {
        public UnitObjectMove UnitObjectMove;
        public float inclination = -90;
        public float altitude;
        public float altGain;
        public Transform mesh;
        private void Update()
        {
            // At 75 degrees per second and a multiplier of 1, the swing from -90 to 0 takes 1.2
            // seconds, and the clamp below then holds it level.
            inclination += Time.deltaTime * 75 * SimManager.instance.gameSpeeds[(int)SimManager.instance.gameSpeed];
            if (inclination > 0)
                inclination = 0;
            altitude += Time.deltaTime * altGain * SimManager.instance.gameSpeeds[(int)SimManager.instance.gameSpeed];
            if (altitude > 10)
                altitude = 10;
            mesh.localRotation = Quaternion.AngleAxis(inclination, Vector3.right);
            mesh.localPosition = new Vector3(0, altitude, 0);
        }

        private void OnEnable()
        {
            if (UnitObjectMove.unitObject.unit != null && UnitObjectMove.unitObject.unit.ActionTypeScheduled(Action.Type.moveTo))
            {
                var thisAction = (ActionMoveTo)UnitObjectMove.unitObject.unit.actions[0];
                // With a 10-point path, indices 8 and 9 exceed 7, so only the last two steps start
                // grounded and vertical.
                if (thisAction.pathIndex > thisAction.path.Count - 3)
                {
                    inclination = -90;
                    altitude = 0;
                }
                else
                {
                    inclination = 0;
                    altitude = 10;
                    // Faces the previous path point, which is read only when pathIndex is above 1.
                    if (thisAction.pathIndex > 1)
                        transform.LookAt(Grid.PointToVec3(thisAction.path[thisAction.pathIndex - 1]), Vector3.up);
                }
            }
            else
            {
                inclination = -90;
                altitude = 0;
            }
        }
    }
}

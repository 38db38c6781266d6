/*
 * Bobs a child transform up and down at a rate scaled by game speed. Once it is marked dying, the
 * child instead moves along its own z axis while its local height is above zero. It freezes while
 * paused.
 */
using UnityEngine;

namespace Brinetor
{
    public class FloatObject : MonoBehaviour
    {
        public Transform floatObject;
        public float minHeight;
        public float maxHeight;
        public float wave;
        public bool dying;
        void Update()
        {
            if (SimManager.instance.gameSpeed == SimManager.GameSpeed.pause) return;
            if (dying)
            {
                if (floatObject.localPosition.y > 0)
                {
                    floatObject.Translate(0, 0, SimManager.instance.gameSpeeds[(int)SimManager.instance.gameSpeed] * Time.deltaTime * 2);
                }
            }
            else
            {
                // Height swings between 2·minHeight − maxHeight and maxHeight: with min 1 and max
                // 2 it ranges over 0..2.
                floatObject.localPosition = new Vector3(0, minHeight + Mathf.Sin(Time.timeSinceLevelLoad * wave * SimManager.instance.gameSpeeds[(int)SimManager.instance.gameSpeed]) * (maxHeight - minHeight), 0);
            }
        }
    }

}

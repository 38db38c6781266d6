/*
 * Drives the sun's rotation from the sim clock. Each frame while a sim exists, the hour sets its
 * yaw and the day of year sets its tilt. SetMainMenuTime and SetRandomTime place the sun without
 * the clock, and are overridden on the next frame whenever a sim exists.
 */
using UnityEngine;

namespace Brinetor {
    public class GameTime : MonoBehaviour {
        public Transform sun;
        public SimManager simManager;
        public Vector3 mainMenuTime;

        public float testDay = 0f;
        
        public void SetHour(float hour) {
            hour = Mathf.Clamp(hour, 0, 24);
            Vector3 vector = sun.eulerAngles;
            // 15 degrees per hour covers 360 in 24 hours, so 14:30 gives 14.5 and a yaw of 217.5.
            vector.y = 15f * hour;
            sun.rotation = Quaternion.Euler(vector);
        }

        public void SetDay(float day) {
            // Tilt follows a sine with a 360-day period and a swing of 33 degrees either way,
            // shifted by 91 days. Day 91 gives 0, and day 181 gives 90 after the shift, so sin is
            // 1 and the tilt is +33.
            day -= 91f;
            Vector3 vector = sun.eulerAngles;
            vector.x = Mathf.Sin(day / 360f * Mathf.PI * 2f) * 33f;
            sun.rotation = Quaternion.Euler(vector);
        }

        public void SetRandomTime() {
            this.SetHour(Random.Range(0f, 24f));
            this.SetDay(Random.Range(0f, 365f));
        }

        public void SetMainMenuTime() {
            sun.rotation = Quaternion.Euler(mainMenuTime);
        }

        private void Update() {
            if (simManager.sim == null)
                return;

            // Minutes add a fraction of an hour so the sun moves smoothly between whole hours.
            float hour = (float)simManager.sim.simData.dateTime.Hour +
                ((float)simManager.sim.simData.dateTime.Minute / 60f);
            this.SetHour(hour);
            this.SetDay((float)simManager.sim.simData.dateTime.DayOfYear);
        }
    }
}

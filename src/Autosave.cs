/*
 * Writes rotating autosaves while a sim is loaded and autosave is on. Each frame it adds frame
 * time to a counter in the sim's data. Once that counter passes the interval picked by the
 * autosave setting and no step is running, it saves to one of six numbered slots.
 */
using UnityEngine;

namespace Brinetor {
    public class Autosave : MonoBehaviour {
        public SimManager simManager;
        public float[] autoSaveTimes;

        public void Update() {
            if (!simManager.SimIsLoaded())
                return;

            if (Settings.instance.gameSettings.autosave == 0) // none
                return;

            simManager.sim.simData.timeSinceAutoSaved += Time.deltaTime;
            // The autosave setting indexes autoSaveTimes, and setting 0 returns above, so element
            // 0 is never read.
            if (simManager.sim.simData.timeSinceAutoSaved <
                autoSaveTimes[Settings.instance.gameSettings.autosave])
                return;

            // A save that falls due while a step runs waits for the first frame after the step.
            if (simManager.SimIsRunning())
                return;

            simManager.sim.simData.timeSinceAutoSaved = 0f;

            simManager.loadSave.Save("autosave" + simManager.sim.simData.lastAutosaveIndex.ToString());

            // The slot index runs from 0 to 5 and then wraps, so the seventh autosave overwrites
            // autosave0.
            simManager.sim.simData.lastAutosaveIndex++;
            if (simManager.sim.simData.lastAutosaveIndex > 5)
                simManager.sim.simData.lastAutosaveIndex = 0;
        }
    }
}

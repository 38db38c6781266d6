/*
 * Shows the nuke model on a launch pad when its status is instaled or targetLocked, and hides it
 * otherwise and for ghost previews, on each fixed update.
 */
using UnityEngine;
using Brinetor;

public class LaunchPadBuildingObject : MonoBehaviour
{
    public GameObject nuke;

    public BuildingObject buildingObject;
    void FixedUpdate()
    {
        if(buildingObject.isGhost)
        {
            nuke.SetActive(false);
            return;
        }

        var building = buildingObject.building as LaunchPadBuilding;        
        // NukeStatus is computed up to twice here.
        if(building.NukeStatus() == LaunchPadBuilding.NukeInstalation.targetLocked || building.NukeStatus() == LaunchPadBuilding.NukeInstalation.instaled)
        {
            nuke.SetActive(true);
        }
        else
        {
            nuke.SetActive(false);
        }
    }

}

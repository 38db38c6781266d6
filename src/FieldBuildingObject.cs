/*
 * Shows a field's crop model from its simulation state on each fixed update. It hides the crop
 * while growth is negative, otherwise shows it and raises it along local Z in proportion to
 * growth. activeWheat caches the active state so SetActive is called only on a change.
 */
using Brinetor;
using UnityEngine;

public class FieldBuildingObject : MonoBehaviour
{
    public GameObject wheat;

    public BuildingObject buildingObject;

    bool activeWheat;

    void OnEnable()
    {
        activeWheat = wheat.activeSelf;
    }    

    void FixedUpdate()
    {
        if (buildingObject.isGhost) return;

        var building = buildingObject.building as FieldBuilding;
        if (building.growth < 0)
        {            
            if (activeWheat)
            {
                wheat.SetActive(false);
                activeWheat = false;
            }           
        }
        else
        {
            if (!activeWheat)
            {
                wheat.SetActive(true);  // Feed wheat on if off
                activeWheat = true;
            }
            // Height grows up to 0.1 at full growth; growth 30 of 60 gives z = 0.05.
            wheat.transform.localPosition = new Vector3(0, 0, (building.growth / FieldBuilding.growTime) * 0.1f);
        }
    }

}

/*
 * Spins a radar mesh about the back axis by speed degrees per second of simulation delta time, and
 * hides it while the building is closed.
 */
using Brinetor;
using UnityEngine;

public class labRadar : MonoBehaviour
{
    public float speed;

    public BuildingObject buildingObject;

    public MeshRenderer meshRenderer;

    void Update()
    {
        if (buildingObject.building.status == Brinetor.Building.Status.closed)
        {
            meshRenderer.enabled = false;
            return;
        }
        else
        {
            meshRenderer.enabled = true;
            transform.Rotate(Vector3.back, speed * SimManager.DeltaTime);
        }
    }

}

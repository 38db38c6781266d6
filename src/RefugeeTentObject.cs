/*
 * Picks a random mesh variant and a random Z rotation at start, using Unity's Random.
 */
using UnityEngine;

public class RefugeeTentObject : MonoBehaviour
{
    public MeshFilter meshFilter;
    public Mesh[] variants;

    private void Start() {
        meshFilter.mesh = variants[Random.Range(0, variants.Length)];
        transform.Rotate(Vector3.forward, Random.Range(0f, 360f));
    }

}

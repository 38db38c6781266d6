/*
 * Pooled crumble effect for a demolished building: it copies the building's transform and takes
 * its mesh and material, then sinks the mesh with small random jitter while smoke plays. It stops
 * the smoke and returns itself to the pool as its timer grows.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Brinetor
{
    public class DemolishObject : MonoBehaviour, IPoolable
    {
        public MeshFilter mesh;
        public MeshRenderer meshRenderer;
        public VisualEffect smoke;        
        
        /// <summary>
        /// Starts at 0.03 and is reset to it on return; Update grows it in proportion to itself, so
        /// sinking speeds up over time.
        /// </summary>
        float crumbleTime = 0.03f;
        bool zAxis;

        public ObjectPool objectPool { get; set; }

        /// <summary>
        /// Restarts the smoke rate each time the object leaves the pool.
        /// </summary>
        public void OnRequest()
        {
            smoke.SetFloat(SFXManager.rateString, 256f);
        }

        /// <summary>
        /// Clears the mesh so a returned object shows nothing.
        /// </summary>
        public void OnReturn()
        {
            crumbleTime = 0.03f;
            mesh.mesh = null;
        }

        public void Init(Mesh mesh, Transform building, Material material)
        {
            transform.position = building.position;
            transform.rotation = building.rotation;

            
            this.mesh.mesh = mesh;

            meshRenderer.material = material;
        }

        public void InitZAxis(Mesh mesh, Transform building, Material material)
        {
            transform.position = building.position;
            transform.rotation = building.rotation;


            this.mesh.mesh = mesh;

            meshRenderer.material = material;

            zAxis = true;
        }


        private void Update()
        {            
            // Each frame multiplies crumbleTime by (1 + DeltaTime); for example, 0.03 at DeltaTime
            // 0.1 becomes 0.033. It stays still while DeltaTime is zero.
            crumbleTime += SimManager.DeltaTime * crumbleTime;
            

            // Smoke stops past 0.5 and the object returns to the pool past 1.5.
            if(crumbleTime > 0.5f)
            {
                smoke.SetFloat(SFXManager.rateString, 0);
            }

            if(crumbleTime > 1.5f)
            {
                objectPool.Return(gameObject);
            }


            // zAxis sinks the mesh along local Y, otherwise along local Z; the 0.03 offset makes
            // the drop start at zero.
            if(zAxis)
            {                
                mesh.transform.localPosition = new Vector3((Random.value - 0.5f) * 0.01f, -crumbleTime + 0.03f, (Random.value - 0.5f) * 0.01f);
            }
            else
            {
                mesh.transform.localPosition = new Vector3((Random.value - 0.5f) * 0.01f, (Random.value - 0.5f) * 0.01f, -crumbleTime + 0.03f);
            }           

        }

       
    }
}

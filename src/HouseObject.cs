using System;
using UnityEngine;
using UnityEngine.Rendering;
using static Brinetor.Ground;
using static Brinetor.HouseObject;

namespace Brinetor
{
    /// <summary>
    /// Behaviour for a house on the game world.
    /// Handles giving data from the simulation to the visualization : 
    /// Liberation level, smoke effect, inhabitant meshs
    /// </summary>
    public class HouseObject : ResourceObject, IPoolable, ISmokable
    {
        /// <summary>
        /// The flagpole mesh
        /// </summary>
        public GameObject flagpole;
        /// <summary>
        /// The flag mesh, moves up and down depending on liberation level
        /// </summary>
        public Transform flag;
        /// <summary>
        /// Index of this house type, used to choose meshes
        /// </summary>
        public byte index;
        /// <summary>
        /// The mesh of the first floor, 1 and above inhabitants
        /// </summary>
        public GameObject firstFloor;
        /// <summary>
        /// The mesh of the second floor, 2 and above inhabitants
        /// </summary>
        public GameObject secondFloor;
        /// <summary>
        /// The mesh of the third floor, 3 and above inhabitants
        /// </summary>
        public GameObject thirdFloor;
        /// <summary>
        /// The mesh of the ruined tent, when liberation is under 100%
        /// </summary>
        public GameObject ruinedTent;
        /// <summary>
        /// The dirt mesh under the house, initialized randomly
        /// </summary>
        public MeshFilter ground;
        /// <summary>
        /// Used to reset flagpole rotation when returned
        /// </summary>
        public Quaternion poleRot;
        /// <summary>
        /// Starts at -100, a value liberation never takes here, so the first Update always sees a
        /// change and lays out the flag and floors.
        /// </summary>
        private float flagPos = -100f;
        /// <summary>
        /// Used to check smoke.
        /// </summary>
        public float lastHealth { get; set; }
        /// <summary>
        /// Red smoke stops after a time limit
        /// </summary>
        public float smokeFadeTime { get; set; }

        /// <summary>
        /// The red smoke effect
        /// </summary>
        public UnityEngine.VFX.VisualEffect smoke { get; set; }
        /// <summary>
        /// The object pool it derives from
        /// </summary>
        public ObjectPool objectPool { get; set; }

        /// <summary>
        /// Reset position of flag object
        /// Random rotation to face flagpole to random direction
        /// </summary>
        public void OnRequest()
        {
            // Forcing the sentinel makes the next Update rebuild flag, floors and tent for the
            // reused object.
            flagPos = -100;
            //Reset saved lastHealth to -1, so it wont smoke immdediately if it was smoking previously
            lastHealth = -1; 
            smokeFadeTime = 0;
            // Rotation accumulates on each request, so a pooled house keeps turning further from
            // its previous facing.
            transform.Rotate(Vector3.forward, UnityEngine.Random.Range(0f, 360f));
            // Only the pole is set back to its stored rotation, so the flag stands the same way
            // regardless of the house's random spin.
            flagpole.transform.rotation = poleRot;
        }
        /// <summary>
        /// Return FloorObjects of children to their object pools to be reused 
        /// </summary>
        public void OnReturn()
        {
            // The sentinel also stops OnSmoke from comparing against a stale liberation from the
            // previous owner of this object.
            flagPos = -100;
            flag.localPosition = new(0, 0, -1);
            //Reset saved lastHealth to -1, so it wont smoke immdediately if it was smoking previously
            lastHealth = -1; 
            smokeFadeTime = 0;
            if(smoke != null)
            {
                // The rate is zeroed before returning so the pooled effect does not keep emitting
                // when it is next requested.
                smoke.SetFloat(SFXManager.rateString, 0);
                SFXManager.instance.smokes.Return(smoke.gameObject);
                smoke = null;
            }
            if(firstFloor != null)
            {
                // First floors come from a pool per house type, so index must match the pool the
                // mesh was taken from.
                CityPools.instance.firstFloors[index].Return(firstFloor);
            }
            firstFloor = null;
            if(secondFloor != null)
            {
                // Pooled floors and tents were given a random local rotation, which is cleared so
                // the next user starts from identity.
                secondFloor.transform.localRotation = Quaternion.identity;
                CityPools.instance.secondFloors.Return(secondFloor);
            }
            secondFloor = null;
            if(thirdFloor != null)
            {
                thirdFloor.transform.localRotation = Quaternion.identity;
                CityPools.instance.thirdFloors.Return(thirdFloor);
            }
            thirdFloor = null;
            if(ruinedTent != null)
            {
                ruinedTent.transform.localRotation = Quaternion.identity;
                CityPools.instance.ruinedTents.Return(ruinedTent);
            }
            ruinedTent = null;
            // Reset to -1 so that when a house reaches full liberation again the floor checks see
            // a change and rebuild the floors.
            lastSecondFloorInhabitant = -1;
            lastThirdFloorInhabitant = -1;
        }
        private void Start()
        {
            // The dirt mesh is picked once per instance and kept across pool reuse.
            ground.mesh = CityPools.instance.grounds[UnityEngine.Random.Range(0, CityPools.instance.grounds.Length)];
        }
        /// <summary>
        /// Forces flag position to change
        /// </summary>
        public void ForceUpdate()
        {
            // Any value that liberation cannot equal works here; the next Update then reapplies
            // every visual.
            flagPos = -100;
        }
        private void Update()
        {
            // Houses are keyed by grid point; with no entry the house is treated as ruined and
            // only the tent is shown.
            if (SimManager.instance.sim.simData.houses.TryGetValue(point, out House data))
            {
                // Runs before flagPos is updated, so it compares the liberation applied last frame
                // with the one before it.
                OnSmoke();
                //Flag position updates only when liberation has changed
                if (data.liberation != flagPos)
                {
                    flagPos = data.liberation;
                    //Flag's z position changes from -1 to 0.3 depending on liberation level
                    if (flagPos <= 0)
                    {
                        flag.localPosition = new(0, 0, -1);
                    }
                    else
                    {
                        // Liberation 0..100 maps to z 0..0.3, for example 50 gives 0.15; zero or
                        // below hides the flag at -1.
                        flag.localPosition = new(0, 0, data.liberation * 0.003f);
                    }
                    //If liberation is under 100% :
                    if(flagPos < 100)
                    {
                        //deactivate first floor
                        if(firstFloor != null)
                        {
                            //Request a demolish animation from the demolish pool 
                            BuildingManager.instance.demolishPool.Request(BuildingManager.instance.demolitionsMaster).GetComponent<DemolishObject>().Init(firstFloor.GetComponent<MeshFilter>().mesh, firstFloor.transform, firstFloor.GetComponent<MeshRenderer>().material);
                            //Return mesh to the house object pool
                            CityPools.instance.firstFloors[index].Return(firstFloor);
                            Sound.instance.PlaySoundEffect(Sound.SoundType.houseCollapse, transform.position);
                        }
                        firstFloor = null;
                        //Also Deactivate second floor
                        if (secondFloor != null)
                        {
                            CityPools.instance.secondFloors.Return(secondFloor);
                        }
                        secondFloor = null;
                        // Clearing the cached inhabitants forces the upper floors to be
                        // re-evaluated once liberation is back at 100.
                        lastSecondFloorInhabitant = -1;
                        if(thirdFloor != null)
                        {
                            CityPools.instance.thirdFloors.Return(thirdFloor);
                        }
                        thirdFloor = null;
                        lastThirdFloorInhabitant = -1;
                    }
                    //else activate first floor, if not activated prior
                    else if(firstFloor == null)
                    {
                        // The first floor appears only at full liberation and stays until
                        // liberation drops below 100.
                        firstFloor = CityPools.instance.firstFloors[index].Request(transform);
                        firstFloor.transform.rotation = transform.rotation;
                    }
                    //if liberation is full :
                    if (flagPos >= 100)
                    {
                        //deactivate the ruined tent
                        if (ruinedTent != null)
                        {
                            CityPools.instance.ruinedTents.Return(ruinedTent);
                        }
                        ruinedTent = null;
                        //Check if second floor has an inhabitant
                        if (lastSecondFloorInhabitant != data.inhabitants[1])
                        {
                            lastSecondFloorInhabitant = data.inhabitants[1];
                            if (data.inhabitants[1] == -1)
                            {
                                //Deactivate second floor if it has no inhabitant
                                if (secondFloor != null)
                                {
                                    CityPools.instance.secondFloors.Return(secondFloor);
                                }
                                secondFloor = null;
                            }
                            //activate second floor, if it has an inhabitant and wasnt activated prior
                            else if (secondFloor == null)
                            {
                                secondFloor = CityPools.instance.secondFloors.Request(transform);
                                //Each floor has a different random rotation
                                secondFloor.transform.rotation = transform.rotation;
                                // Setting world rotation first and then local Z keeps the house's
                                // tilt while adding a random spin around its up axis.
                                secondFloor.transform.localEulerAngles = new(0, 0, UnityEngine.Random.Range(0f, 360f));
                            }
                        }
                        //Check if third floor has an inhabitant
                        if (lastThirdFloorInhabitant != data.inhabitants[2])
                        {

                            lastThirdFloorInhabitant = data.inhabitants[2];
                            if (data.inhabitants[2] == -1)
                            {
                                //Deactivate third floor if it has no inhabitant
                                if (thirdFloor != null)
                                {
                                    CityPools.instance.thirdFloors.Return(thirdFloor);
                                }
                                thirdFloor = null;
                            }
                            //activate third floor, if it has an inhabitant and wasnt activated prior
                            else if (thirdFloor == null)
                            {
                                thirdFloor = CityPools.instance.thirdFloors.Request(transform);
                                //Each floor has a different random rotation
                                thirdFloor.transform.rotation = transform.rotation;
                                thirdFloor.transform.localEulerAngles = new(0, 0, UnityEngine.Random.Range(0f, 360f));
                            }
                        }
                    }
                    else
                    {
                        // and Activate the ruined tent
                        if (ruinedTent == null)
                        {
                            ruinedTent = CityPools.instance.ruinedTents.Request(transform);
                            ruinedTent.transform.rotation = transform.rotation;
                            ruinedTent.transform.localEulerAngles = new(0, 0, UnityEngine.Random.Range(0f, 360f));
                        }
                    }
                }
            }
            else
            {
                //Activate ruined tent if no data found
                if (ruinedTent == null)
                {
                    ruinedTent = CityPools.instance.ruinedTents.Request(transform);
                    ruinedTent.transform.rotation = transform.rotation;
                    ruinedTent.transform.localEulerAngles = new(0, 0, UnityEngine.Random.Range(0f, 360f));
                }
            }
        }
        /// <summary>
        /// Checks liberation of house, activating or deactivating red smoke effect depending on it
        /// </summary>
        public void OnSmoke()
        {
            // With flagPos still at the -100 sentinel this check does not return, but lastHealth
            // is -1 after a reset and stops the comparison.
            if (flagPos == -1)
            {
                return;
            }
            // -1 marks no previous reading, so a freshly requested house records its level without
            // starting smoke.
            if(lastHealth == -1)
            {
                lastHealth = flagPos;
                return;
            }
            //Start smoking each time a house has lost liberation
            if(flagPos < lastHealth)
            {
                if(smoke == null)
                {
                    //Request smoke effect from the object pool
                    smoke = SFXManager.instance.smokes.Request(transform).GetComponent<UnityEngine.VFX.VisualEffect>();
                }
                smoke.SetFloat(SFXManager.rateString, 16);
            }
            else
            {
                //Stop smoking after a certain time
                smokeFadeTime += SimManager.DeltaTime;
                if(smokeFadeTime > SFXManager.smokeFadeLimit)
                {
                    // Only the emission rate is zeroed; the effect stays attached until the house
                    // is returned to its pool.
                    smokeFadeTime = 0;
                    if(smoke != null)
                    {
                        smoke.SetFloat(SFXManager.rateString, 0);
                    }
                }
            }
            lastHealth = flagPos;
            //VisualEffect must be paused and resumed along time pause and resume
            if (smoke != null)
            {
                // Play rate follows the current game speed, so a speed of 0 freezes the particles
                // together with the simulation.
                smoke.playRate = SimManager.instance.gameSpeeds[(int)SimManager.instance.gameSpeed];
            }
        }
        private int lastSecondFloorInhabitant = -1;
        private int lastThirdFloorInhabitant = -1;
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        public static Vector3 groundVec = new(0, 0.1f, 0);
    }
}

/*
 * Keeps the scene object of one simulated building in step with that building's data. The spawner
 * calls Refresh repeatedly. Each call either returns the object to its blueprint pool when the
 * building has left the simulation, or updates the pieces hung under it: material boxes,
 * construction site, worker tents, smoke, info box, connector star objects and rotation. OnRequest
 * and OnReturn reset the pooled object so nothing from a previous building carries over, and
 * OnReturn hands the child pooled objects back. ShowStars makes the per-neighbour connector
 * decision that UpdateStarObjects combines into straight, diagonal and gate layouts.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.VFX;

namespace Brinetor
{
    public class BuildingObject : MonoBehaviour, IPoolable, ISelectable, ISmokable
    {
        public MatContainerObject matContainerObject;
        public MeshRenderer meshRenderer;
        public Transform constrMatMaster;
        public ConstructionSiteObject constructionSiteObject;
        public GameObject[] hiddenDuringConstruction;
        public Transform[] tentPositions;
        public bool isGhost;
        /// <summary>
        /// Tracks whether the hiddenDuringConstruction objects are currently active, so they are
        /// toggled only when the construction state flips.
        /// </summary>
        private bool activeHiddenDuringConstruction = true;
        public Transform[] workPositions;
        /// <summary>
        /// Cached active state for star slots 0 to 7, read instead of activeSelf so SetActive is
        /// skipped when a slot already has the wanted state. UpdateStarObjects assigns the slots as
        /// 0 S, 1 SE, 2 E, 3 NE, 4 N, 5 NW, 6 W, 7 SW, so opposite slots differ by 4.
        /// </summary>
        private bool[] activeStarObjects = new bool[8];
        /// <summary>
        /// Created on the first construction refresh and reused afterwards.
        /// </summary>
        private MaterialPropertyBlock constrMatBlock;
        public InfoBox infoBox;
        public Building building;
        public GameObject[] starObjects;
        /// <summary>
        /// Connector lengths along x: a direct step is 1 and a diagonal step is about the square
        /// root of 2 (1.42). The extended variants double both.
        /// </summary>
        static Vector3 regularDirectScale = new Vector3(1f, 1f, 1f);
        static Vector3 extendedDirectScale = new Vector3(2f, 1f, 1f);
        static Vector3 regularDiagonalScale = new Vector3(1.42f, 1f, 1f);
        static Vector3 extendedDiagonalScale = new Vector3(2.84f, 1f, 1f);
        /// <summary>
        /// Edge and bridge rotations share the -90 x tilt and differ only in yaw (180, 90, 0, 270).
        /// </summary>
        public static Quaternion northAngle = Quaternion.Euler(-90, 180, 0);
        public static Quaternion eastAngle = Quaternion.Euler(-90, 90, 0);
        public static Quaternion southAngle = Quaternion.Euler(-90, 0, 0);
        public static Quaternion westAngle = Quaternion.Euler(-90, 270, 0);
        public ObjectPool objectPool { get; set; }

        /// <summary>
        /// Health seen on the previous OnSmoke call; a lower current health means damage since
        /// then.
        /// </summary>
        public float lastHealth { get; set; }
        public float smokeFadeTime { get; set; }
        public VisualEffect smoke { get; set; }

        #region FRAMEWORK

        /// <summary>
        /// Runs when the pool hands out this object. lastHealth starts at zero, so the first
        /// OnSmoke compares against zero. All star objects start hidden, so the next Refresh builds
        /// connectors from scratch.
        /// </summary>
        public void OnRequest()
        {
            lastHealth = 0.0f;
            for (int i = 0; i < starObjects.Length; i++)
            {
                starObjects[i].SetActive(false);
                activeStarObjects[i] = false;
            }
        }

        /// <summary>
        /// Runs when the object goes back to its pool. Child objects requested from other pools are
        /// returned, and the smoke and fade state are reset. The blueprint's finished material
        /// replaces the construction material and its property block. building is cleared last
        /// because the material step reads its blueprint.
        /// </summary>
        public void OnReturn()
        {
            //Remove building materials
            MatManager.instance.matBoxPool.ReturnAll(constrMatMaster);

            //Remove construction site object
            if (constructionSiteObject != null)
            {
                BuildingManager.instance.constrSitePool.Return(constructionSiteObject.gameObject);
            }
            constructionSiteObject = null;

            //Remove tent objects
            foreach (Transform trans in tentPositions)
            {
                BuildingManager.instance.tentPool.ReturnAll(trans);
            }

            isGhost = false;
            lastHealth = 0.0f;
            smokeFadeTime = 0.0f;

            if (smoke != null) { 
                smoke.SetFloat(SFXManager.rateString, 0.0f);
                SFXManager.instance.smokes.Return(smoke.gameObject);
                smoke = null;
            }

            if (building != null && building.GetBlueprint() != null)
            {
                meshRenderer.material = building.GetBlueprint().buildingMat;
                // Passing null drops the condition value set during construction, so the next user
                // of this renderer draws with the plain material.
                meshRenderer.SetPropertyBlock(null);
                for (int i = 0; i < starObjects.Length; i++)
                {
                    starObjects[i].GetComponent<MeshRenderer>().material = building.GetBlueprint().buildingMat;
                }
            }

            if (infoBox != null)
            {
                InfoBoxes.instance.pool.Return(infoBox.gameObject);
                infoBox = null;
            }

            // The objects hidden during construction are re-enabled only if they are currently
            // hidden, then marked active for the next user.
            if (!activeHiddenDuringConstruction)
            {
                foreach (GameObject g in hiddenDuringConstruction)
                {
                    g.SetActive(true);
                }
            }
            activeHiddenDuringConstruction = true;
            building = null;
        }

        #endregion

        #region INTERFACES
        public void OnSelect()
        {
        }

        /// <summary>
        /// Clears ground marks and deselects the unit object of each worker; workers with no
        /// spawned unit object are skipped.
        /// </summary>
        public void OnDeSelect()
        {
            GroundMarks.instance.Clear();
            if (building == null) { return; }
            foreach (Unit u in building.workers)
            {
                UnitObject uo = UnitManager.instance.GetUnitObject(u);
                if (uo != null)
                {
                    uo.OnDeSelect();
                }
            }
        }
        #endregion

        #region UTIL

        /// <summary>
        /// Called by the spawner's round-robin pass and once on spawn. Steps run in a fixed order:
        /// existence check, materials, smoke, tents, then either the finished or the construction
        /// branch, then connectors and rotation, which apply in both states.
        /// </summary>
        public void Refresh()
        {
            BuildingBlueprint blueprint = building.GetBlueprint();

            // A building counts as present if it is in the simulation's building map or still
            // waiting in buildingsToAdd. Otherwise the object removes its spawned entry and
            // returns itself to the pool. The early return keeps the later steps from working on
            // that building.
            if (!SimManager.instance.sim.simData.buildings.ContainsKey(building.point) && !SimManager.instance.sim.buildingsToAdd.Contains(building))
            {
                Ground.instance.buildingSpawner.spawned.Remove(building.point);
                blueprint.objectPool.Return(this.gameObject);
                return;
            }

            //Update Mats
            if (matContainerObject != null)
            {
                matContainerObject.Refresh();
            }

            //Check smoke
            OnSmoke();

            //Update tents
            for (int i = 0; i < blueprint.workerCapacity; i++)
            {
                // One tent per worker, filled from slot 0. With workerCapacity 3 and 1 worker,
                // slot 0 gets a tent and any tents in slots 1 and 2 go back to the pool.
                // tentPositions needs at least workerCapacity entries.
                if (building.workers.Count > i)
                {
                    if (tentPositions[i].childCount == 0)
                    {
                        BuildingManager.instance.tentPool.Request(tentPositions[i], Vector3.zero);
                    }
                }
                else if (tentPositions[i].childCount > 0)
                {
                    BuildingManager.instance.tentPool.Return(tentPositions[i].GetChild(0).gameObject);
                }
            }

            // Anything past the construction status counts as finished, so construction leftovers are
            // cleared and the working effects run.
            if (building.status != Building.Status.construction)
            {
                //Remove building materials
                if (constrMatMaster.childCount > 0)
                {
                    // Leftover material boxes mark the first refresh after construction, and the
                    // hidden objects are restored in the same step.
                    MatManager.instance.matBoxPool.ReturnAll(constrMatMaster);
                    if (!activeHiddenDuringConstruction)
                    {
                        foreach (GameObject g in hiddenDuringConstruction)
                        {
                            g.SetActive(true);
                        }
                    }
                    activeHiddenDuringConstruction = true;
                }

                //Remove construction site object
                if (constructionSiteObject != null)
                {
                    // Leaving construction swaps the construction material for the finished one
                    // and clears the condition property block. Star objects get the same material.
                    BuildingManager.instance.constrSitePool.Return(constructionSiteObject.gameObject);
                    constructionSiteObject = null;
                    meshRenderer.material = blueprint.buildingMat;
                    meshRenderer.SetPropertyBlock(null);
                    for (int i = 0; i < starObjects.Length; i++)
                    {
                        starObjects[i].GetComponent<MeshRenderer>().material = blueprint.buildingMat;
                    }
                }

                //Sounds
                if ((building is FactoryBuilding) && (building as FactoryBuilding).production > 0.0f && !(building.GetBlueprint().factorySound == Sound.SoundType.none))
                {
                    // Factories and resource collectors play their sound on each refresh while
                    // production is above zero and the sound type is not none.
                    Sound.instance.PlaySoundEffect(building.GetBlueprint().factorySound, transform.position);
                }
                if (building is ResourceCollectorBuilding && !(building.GetBlueprint().factorySound == Sound.SoundType.none) && (building as ResourceCollectorBuilding).production > 0.0f)
                {
                    Sound.instance.PlaySoundEffect(building.GetBlueprint().factorySound, transform.position);
                }
                // Radar buildings play the sound on every refresh, with no production or
                // sound-type check.
                if (building.GetBlueprint().functionRadar)
                {
                    Sound.instance.PlaySoundEffect(building.GetBlueprint().factorySound, transform.position);
                }

                //Infobox
                if (GameManager.instance.infoBoxes.showing && building.ShowInfoBox() && infoBox == null)
                {
                    // An info box is requested only when boxes are showing, the building wants one
                    // and none is attached yet. Setting redraw asks the rearranger to lay the
                    // boxes out again.
                    infoBox = GameManager.instance.infoBoxes.pool.Request(GameManager.instance.infoBoxes.master).GetComponent<InfoBox>();
                    infoBox.building = building;
                    infoBox.Show();
                    RectTransformRearranger.redraw = true;
                }
            }
            else
            {
                // index counts the material boxes in use, separately from the material slot i.
                int index = 0;
                if (building.constructionSite == null)
                {
                    // If a building in construction status has no site data, it is created here so
                    // the delivery data below exists.
                    building.constructionSite = new ConstructionSite(building);
                }

                //Update building materials
                for (int i = 0; i < building.constructionSite.delivered.Length; i++)
                {
                    // Each delivered material slot gets one box; existing children are reused
                    // before new ones are requested. Example: delivered [0, 5, 3] gives two boxes,
                    // the first with slot 1's icon at x 0 and the second with slot 2's icon at x
                    // 0.1.
                    if (building.constructionSite.delivered[i] > 0)
                    {
                        Transform t;
                        if (constrMatMaster.childCount <= index)
                        {
                            t = MatManager.instance.matBoxPool.Request(constrMatMaster).transform;
                        }
                        else
                        {
                            t = constrMatMaster.GetChild(index);
                        }
                        // The icon comes from blueprints[i], the material slot, not from the
                        // box count index.
                        t.GetChild(1).GetComponent<SpriteRenderer>().sprite = MatManager.instance.blueprints[i].icon;
                        t.localPosition = new Vector3(index * 0.1f, 0, 0);
                        index++;
                    }
                }

                //Build the construction site object
                if (constructionSiteObject == null)
                {
                    // The site object is built once per construction run with the blueprint's
                    // construction mesh. The objects in hiddenDuringConstruction are switched off
                    // at the same time.
                    constructionSiteObject = BuildingManager.instance.constrSitePool.Request(transform, Vector3.zero).GetComponent<ConstructionSiteObject>();
                    constructionSiteObject.meshFilter.mesh = BuildingManager.instance.blueprints[(int)building.type].constrMesh;
                    if (activeHiddenDuringConstruction)
                    {
                        foreach (GameObject g in hiddenDuringConstruction)
                        {
                            g.SetActive(false);
                        }
                    }
                    activeHiddenDuringConstruction = false;
                }

                //Condition is the health relative to the blueprint's maximum hitpoints
                float condition = building.Health() / (float)BuildingManager.instance.blueprints[(int)building.type].hitpoints;

                //Progress is clamped so the construction site never shows less than 10%
                float percentage = Mathf.Clamp(building.constructionSite.DeliveredPercentage(), 0.1f, 1.0f);
                // Example: a delivered percentage of 0.03 shows as 0.1, and 0.6 stays 0.6.
                constructionSiteObject.SetProgress(percentage);

                meshRenderer.sharedMaterial = blueprint.constrMat;
                // A property block on this renderer carries the condition, so setting it does not
                // change other buildings sharing constrMat.
                if (constrMatBlock == null) { constrMatBlock = new MaterialPropertyBlock(); }
                // Example: health 50 with 200 hitpoints sends 0.25 to the shader property.
                constrMatBlock.SetFloat(BuildingManager.constrMatPropertyID, condition);
                meshRenderer.SetPropertyBlock(constrMatBlock);

                //Star objects use the construction material
                for (int i = 0; i < starObjects.Length; i++)
                {
                    // Star objects take the construction material directly, without the condition
                    // block.
                    starObjects[i].GetComponent<MeshRenderer>().material = blueprint.constrMat;
                }
            }

            //Star objects connecting similar objects
            if (blueprint.functionRoad || blueprint.functionWall)
            {
                // Roads and walls recompute their connectors on every refresh, so they follow
                // neighbours built or removed since the last pass.
                UpdateStarObjects(building.point, building.GetBlueprint());
            }

            //Bridge Rotation
            if (blueprint.functionBridge)
            {
                OrientBridge(building.point);
            }

            //Rotation
            if (blueprint.buildOnEdge != Biome.BiomeType.none)
            {
                // Edge-built buildings turn toward the neighbouring cell of the required biome.
                OrientOnEdge(building.point, blueprint.buildOnEdge);
            }
        }

        /// <summary>
        /// Sets connectors toward the four direct neighbours first, then decides each diagonal. A
        /// diagonal is forced hidden when both direct neighbours beside it are shown: north and
        /// east shown hides slot 3 (NE). Otherwise ShowStars decides it. Gates then get a straight
        /// run through them.
        /// </summary>
        public void UpdateStarObjects(Point point, BuildingBlueprint blueprint)
        {
            bool N_S = ShowStars(4, Grid.N_Point(point), false, blueprint);
            bool E_S = ShowStars(2, Grid.E_Point(point), false, blueprint);
            bool S_S = ShowStars(0, Grid.S_Point(point), false, blueprint);
            bool W_S = ShowStars(6, Grid.W_Point(point), false, blueprint);

            //Diagonal hide
            if (N_S && E_S)
            {
                if (activeStarObjects[3]) { starObjects[3].SetActive(false); }
                activeStarObjects[3] = false;
            }
            else
            {
                ShowStars(3, Grid.NE_Point(point), true, blueprint);
            }

            if (S_S && E_S)
            {
                if (activeStarObjects[1]) { starObjects[1].SetActive(false); }
                activeStarObjects[1] = false;
            }
            else
            {
                ShowStars(1, Grid.SE_Point(point), true, blueprint);
            }

            if (S_S && W_S)
            {
                if (activeStarObjects[7]) { starObjects[7].SetActive(false); }
                activeStarObjects[7] = false;
            }
            else
            {
                ShowStars(7, Grid.SW_Point(point), true, blueprint);
            }

            if (N_S && W_S)
            {
                if (activeStarObjects[5]) { starObjects[5].SetActive(false); }
                activeStarObjects[5] = false;
            }
            else
            {
                ShowStars(5, Grid.NW_Point(point), true, blueprint);
            }

            // Gates: with more than one visible star the layout stays as it is. With none, east
            // and west (2 and 6) are shown. With exactly one, the opposite slot (index + 4, mod 8)
            // is added, so a gate with a north connector (4) also shows south (0). Counting reads
            // activeSelf, not the cache.
            if (blueprint.type == Building.Type.palisadeGate || blueprint.type == Building.Type.concreteGate)
            {
                int found = 0;
                int index = -1;

                //Count the visible star objects
                for (int i = 0; i < starObjects.Length; i++)
                {
                    if (starObjects[i].activeSelf) {
                        found++;
                        index = i;
                        if (found > 1) {
                            return;
                        }
                    }
                }

                if (found == 0)
                {
                    if (!activeStarObjects[2]) { starObjects[2].SetActive(true); activeStarObjects[2] = true; }
                    if (!activeStarObjects[6])
                    {
                        starObjects[6].SetActive(true);
                        activeStarObjects[6] = true;
                        return;
                    }

                }
                else
                {
                    if (index == 0)
                    {
                        if (!activeStarObjects[4]) { starObjects[4].SetActive(true); }
                        activeStarObjects[4] = true;
                        return;
                    }

                    if (index == 1)
                    {
                        if (!activeStarObjects[5]) { starObjects[5].SetActive(true); }
                        activeStarObjects[5] = true;
                        return;
                    }

                    if (index == 2)
                    {
                        if (!activeStarObjects[6]) { starObjects[6].SetActive(true); }
                        activeStarObjects[6] = true;
                        return;
                    }

                    if (index == 3)
                    {
                        if (!activeStarObjects[7]) { starObjects[7].SetActive(true); }
                        activeStarObjects[7] = true;
                        return;
                    }

                    if (index == 4)
                    {
                        if (!activeStarObjects[0]) { starObjects[0].SetActive(true); }
                        activeStarObjects[0] = true;
                        return;
                    }

                    if (index == 5)
                    {
                        if (!activeStarObjects[1]) { starObjects[1].SetActive(true); }
                        activeStarObjects[1] = true;
                        return;
                    }

                    if (index == 6)
                    {
                        if (!activeStarObjects[2]) { starObjects[2].SetActive(true); }
                        activeStarObjects[2] = true;
                        return;
                    }

                    if (index == 7)
                    {
                        if (!activeStarObjects[3]) { starObjects[3].SetActive(true); }
                        activeStarObjects[3] = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Hides every slot whose cached state is active and clears its flag.
        /// </summary>
        public void HideAllStarObjects()
        {
            for (int i = 0; i < starObjects.Length; i++)
            {
                if (activeStarObjects[i]) { starObjects[i].SetActive(false); activeStarObjects[i] = false; }
            }
        }

        /// <summary>
        /// Decides one connector slot toward nextPoint and returns whether it ends up shown. Checks
        /// run in priority order and the first match wins: barbed wire next to a palisade or
        /// concrete wall (extended), a wall next to a cell ground units cannot cross (regular), a
        /// neighbour type listed in starObjectConnections (regular), a road next to a storage
        /// building or gate (extended). Anything else hides the slot; diagonal only picks the
        /// length.
        /// </summary>
        private bool ShowStars(int starIndex, Point nextPoint, bool diagonal, BuildingBlueprint blueprint)
        {
            bool roadConstruct = false;
            Building.Type type = Building.Type.none;
            // This local building is the neighbour; this.building is the object's own building.
            Building building = BuildingManager.instance.GetBuilding(nextPoint, false);

            //Barbed wire special
            if (blueprint.type == Building.Type.barbedWire && building != null && (building.type == Building.Type.palisade || building.type == Building.Type.concreteWall))
            {
                if (diagonal)
                {
                    if (!activeStarObjects[starIndex]) { starObjects[starIndex].SetActive(true); activeStarObjects[starIndex] = true; }
                    starObjects[starIndex].transform.localScale = extendedDiagonalScale;
                    return true;
                }
                else
                {
                    if (!activeStarObjects[starIndex]) { starObjects[starIndex].SetActive(true); activeStarObjects[starIndex] = true; }
                    starObjects[starIndex].transform.localScale = extendedDirectScale;
                    return true;
                }
            }

            if (blueprint.functionWall && !UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, nextPoint))
            {
                if (diagonal)
                {
                    if (!activeStarObjects[starIndex]) { starObjects[starIndex].SetActive(true); activeStarObjects[starIndex] = true; }
                    starObjects[starIndex].transform.localScale = regularDiagonalScale;
                    return true;
                }
                else
                {
                    if (!activeStarObjects[starIndex]) { starObjects[starIndex].SetActive(true); activeStarObjects[starIndex] = true; }
                    starObjects[starIndex].transform.localScale = regularDirectScale;
                    return true;
                }
            }

            if (building != null)
            {
                type = building.type;
                // A road links to a storage neighbour only when this building is not a gate; any
                // road next to a gate links to it.
                if (this.building != null && this.building.type != Building.Type.palisadeGate && this.building.type != Building.Type.concreteGate && building is StorageBuilding)
                {
                    roadConstruct = true;
                }

                if (building.type == Building.Type.palisadeGate || building.type == Building.Type.concreteGate)
                {
                    roadConstruct = true;
                }
            }

            //Overrides the type when the point is being constructed on
            if (Construction.instance.constructType != Building.Type.none && Construction.instance.starObjects.Count > 0 && Construction.instance.starObjects.Contains(nextPoint))
            {
                // A cell in the current construction preview counts as the type being placed, so
                // connectors show before it is built, even on an empty cell.
                type = Construction.instance.constructType;
            }

            if (building != null && building is StorageBuilding)
            {
                // While a gate is being placed, a storage neighbour is treated as empty.
                if (Construction.instance.constructType == Building.Type.palisadeGate || Construction.instance.constructType == Building.Type.concreteGate)
                {
                    type = Building.Type.none;
                }
            }

            if (type == Building.Type.none)
            {
                if (activeStarObjects[starIndex]) { starObjects[starIndex].SetActive(false); activeStarObjects[starIndex] = false; }
                return false;
            }

            if (diagonal)
            {
                if (blueprint.starObjectConnections.Contains(type))
                {
                    if (!activeStarObjects[starIndex]) { starObjects[starIndex].SetActive(true); activeStarObjects[starIndex] = true; }
                    starObjects[starIndex].transform.localScale = regularDiagonalScale;
                    return true;
                }
            }
            else
            {
                if (blueprint.starObjectConnections.Contains(type))
                {
                    if (!activeStarObjects[starIndex]) { starObjects[starIndex].SetActive(true); activeStarObjects[starIndex] = true; }
                    starObjects[starIndex].transform.localScale = regularDirectScale;
                    return true;
                }
            }

            if (blueprint.functionRoad && roadConstruct)
            {
                if (diagonal)
                {
                    if (!activeStarObjects[starIndex]) { starObjects[starIndex].SetActive(true); activeStarObjects[starIndex] = true; }
                    starObjects[starIndex].transform.localScale = extendedDiagonalScale;
                    return true;
                }
                else
                {
                    if (!activeStarObjects[starIndex]) { starObjects[starIndex].SetActive(true); activeStarObjects[starIndex] = true; }
                    starObjects[starIndex].transform.localScale = extendedDirectScale;
                    return true;
                }
            }

            if (activeStarObjects[starIndex]) { starObjects[starIndex].SetActive(false); activeStarObjects[starIndex] = false; }
            return false;
        }

        /// <summary>
        /// Drives the smoke effect from health changes between calls. Any drop sets emission to 16,
        /// requesting an effect if none is attached. Without a drop, smokeFadeTime grows by the
        /// simulation delta; once it passes the fade limit, emission goes to 0 and the timer
        /// restarts. The effect stays attached while idle and is returned in OnReturn.
        /// </summary>
        public void OnSmoke()
        {
            if (building.Health() < lastHealth)
            {
                if (smoke == null)
                {
                    smoke = SFXManager.instance.smokes.Request(transform).GetComponent<VisualEffect>();
                }
                smoke.SetFloat(SFXManager.rateString, 16.0f);
            }
            else
            {
                smokeFadeTime += SimManager.DeltaTime;
                if (smokeFadeTime > SFXManager.smokeFadeLimit)
                {
                    smokeFadeTime = 0.0f;
                    if (smoke != null)
                    {
                        smoke.SetFloat(SFXManager.rateString, 0.0f);
                    }
                }
            }
            lastHealth = building.Health();

            if (smoke != null) {
                // The effect plays at the current game speed, and a fully repaired building stops
                // emitting at once instead of waiting for the fade.
                smoke.playRate = SimManager.instance.gameSpeeds[(int)SimManager.instance.gameSpeed];
                if (building.Health() == building.GetBlueprint().hitpoints)
                {
                    smoke.SetFloat(SFXManager.rateString, 0.0f);
                } 
            }
        }

        /// <summary>
        /// Faces south when the north neighbour is water or shallow water. Otherwise it faces east,
        /// including when the north cell has no biome.
        /// </summary>
        public void OrientBridge(Point point)
        {
            Point n = Grid.N_Point(point);
            Biome b = Grid.instance.GetBiome(n);
            if (b != null)
            {
                if (b.type == Biome.BiomeType.water || b.type == Biome.BiomeType.shallowWater)
                {
                    transform.rotation = southAngle;
                }
                else
                {
                    transform.rotation = eastAngle;
                }
            }
            else
            {
                transform.rotation = eastAngle;
            }
        }

        /// <summary>
        /// Checks north, east, south and west in that order, and each match overwrites the
        /// rotation, so the last match wins: a matching biome both north and south gives
        /// southAngle. With no match the rotation is left as it was.
        /// </summary>
        public void OrientOnEdge(Point point, Biome.BiomeType biome)
        {
            Point n = Grid.N_Point(point);
            Biome b = Grid.instance.GetBiome(n);
            if (b != null && b.type == biome)
            {
                transform.rotation = northAngle;
            }

            Point e = Grid.E_Point(point);
            Biome e_biome = Grid.instance.GetBiome(e);
            if (e_biome != null && e_biome.type == biome)
            {
                transform.rotation = eastAngle;
            }

            Point s = Grid.S_Point(point);
            Biome s_biome = Grid.instance.GetBiome(s);
            if (s_biome != null && s_biome.type == biome)
            {
                transform.rotation = southAngle;
            }

            Point w = Grid.W_Point(point);
            Biome w_biome = Grid.instance.GetBiome(w);
            if (w_biome != null && w_biome.type == biome)
            {
                transform.rotation = westAngle;
            }
        }
        #endregion
    }
}

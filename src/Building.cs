/*
 * Models one placed structure on the grid: its lifecycle status, health, worker roster and the
 * construction site that tracks delivered materials. When Damage brings health to zero, the
 * building drops back to construction with every material marked delivered and is queued for
 * demolition; refugee tents are destroyed outright instead. Workers join through AddWorker, which
 * is gated by AcceptsWorker and capacity, and Advance trims surplus workers and recruits one per
 * step while autoEmploy is set. BeforeSave flattens the roster to unit IDs and AfterLoad relinks
 * them, re-registers with the areas and repairs the construction site.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

namespace Brinetor
{
    [Serializable]
    public class Building : ISavable
    {
        /// <summary>
        /// Construction is the first value, so a new Building that never assigns status starts
        /// under construction.
        /// </summary>
        public enum Status
        {
            construction,
            open,
            closed,
            destroyed
        }

        /// <summary>
        /// Each value's integer is used as an index into BuildingManager blueprints, so the order
        /// here must match that array.
        /// </summary>
        public enum Type
        {
            none,
            smallCamp,
            lumberCamp,
            well,
            road,
            carpentersShop,
            fittingStation,
            marketplace,
            barbedWire,
            constructionCamp,
            fieldHospital,
            firstAidStation,
            archery,
            palisade,
            palisadeGate,
            palisadeTower,
            lumberyard,
            woodenBridge,
            cartMaker,
            depot,
            shipyard,
            mine,
            gravelRoad,
            farm,
            field,
            port,
            mediumStorage,
            junkyard,
            wastePlant,
            armory,
            advancedArmory,
            ammoFactory,
            garage,
            hangar,
            airfield,
            concreteWall,
            concreteGate,
            concreteTower,
            largeStorage,
            silo,
            radar,
            ballista,
            machinegun,
            cannon,
            catapult,
            cityHall,
            firingRange,
            repairStation,
            refugeeCamp,
            launchPad,
            refugeeTent,
            spaceShuttleRamp
        }

        public Building.Status status;
        public Point point;
        [NonSerialized]
        private Biome _biome;
        /// <summary>
        /// Looked up lazily from the grid and cached; the backing field is not serialized, so it is
        /// looked up again on first use after loading.
        /// </summary>
        public Biome biome
        {
            get
            {
                if (_biome == null)
                {
                    _biome = Grid.instance.GetBiome(point);
                }
                return _biome;
            }
        }


        public Building.Type type;
        public Point rallyPoint;
        /// <summary>
        /// Starts at 1 in the constructor and is capped by the blueprint's hitpoints in Repair;
        /// zero means the building has been knocked down.
        /// </summary>
        float _health;

        /// <summary>
        /// Not serialized; AfterLoad switches it on again.
        /// </summary>
        [NonSerialized] public bool autoEmploy = true;
        /// <summary>
        /// Rebuilt from workerIDs in AfterLoad rather than saved directly.
        /// </summary>
        [NonSerialized] List<Unit> _workers = new List<Unit>();
        [NonSerialized]
        public List<Unit> constructors;
        public ConstructionSite constructionSite;

        /// <summary>
        /// Filled by BeforeSave and read by AfterLoad to restore the worker links.
        /// </summary>
        int[] workerIDs;
        public int desiredWorkers;

        public float Health()
        {
            return _health;
        }

        /// <summary>
        /// The early return at zero keeps a downed building from being queued and counted again.
        /// For example, health 10 and damage 15 gives -5, which is clamped to 0 before the collapse
        /// handling runs.
        /// </summary>
        public void Damage(float damage)
        {
            if (_health == 0)
            {
                return;
            }
            _health -= damage;
            if (_health <= 0)
            {
                _health = 0;
                RemoveAllWorkers();
                if (type == Building.Type.refugeeTent)
                {
                    Destroy();
                    return;
                }
                // A downed building reverts to a construction site instead of disappearing.
                status = Building.Status.construction;                
                if (constructionSite is null)
                {
                    constructionSite = new ConstructionSite(this);
                }
                var blue = GetBlueprint();
                // Sets each material type's delivered amount to the full requirement the blueprint
                // gives for this point.
                for (int m = 0; m < MatManager.NumOfMatTypes(); m++)
                {
                    constructionSite.delivered[m] = blue.ConstructionMaterials(point)[m];
                }
                // Demolition is queued on the simulation, not done here.
                SimManager.instance.sim.buildingsToDemolish.Add(this);
                SimManager.instance.sim.simData.buildingsDestroyed++;
                RectTransformRearranger.redraw = true;
            }
        }

        /// <summary>
        /// Removal is deferred to the simulation's buildingsToDestroy queue. Zero health also makes
        /// later Damage calls return at once.
        /// </summary>
        public void Destroy()
        {
            _health = 0;
            SimManager.instance.sim.buildingsToDestroy.Add(this);
        }

        /// <summary>
        /// Only the upper bound is enforced: with 100 hitpoints, health 95 plus 10 repair ends at
        /// 100.
        /// </summary>
        public void Repair(float repair)
        {
            _health += repair;
            if (_health > GetBlueprint().hitpoints)
            {
                _health = GetBlueprint().hitpoints;
            }
        }

        /// <summary>
        /// Sums mats.capacity over the constructors list.
        /// </summary>
        public int ColectiveConstructorsCapacity()
        {
            int capacity = 0;
            foreach (var c in constructors)
            {
                capacity += c.mats.capacity;
            }
            return capacity;
        }

        public List<Unit> workers
        {
            get { return _workers; }
        }

        /// <summary>
        /// Checks run in order: null, AcceptsWorker, blueprint capacity, then duplicates.
        /// SetWorkplace is called only after all of them pass.
        /// </summary>
        public bool AddWorker(Unit newWorker)
        {
            if (newWorker == null)
            {
                return false;
            }

            if(!AcceptsWorker(newWorker))
            {
                return false;
            }

            if (_workers.Count >= BuildingManager.instance.blueprints[(int)type].workerCapacity)
            {
                return false;
            }

            if (_workers.Contains(newWorker))
            {
                return false;
            }
            newWorker.SetWorkplace(this);
            _workers.Add(newWorker);
            return true;
        }

        /// <summary>
        /// Does nothing for a unit not in the roster; otherwise clears its workplace, removes it
        /// and calls StepOut.
        /// </summary>
        public void RemoveWorker(Unit worker)
        {
            if (!_workers.Contains(worker))
            {
                return;
            }
            worker.NullWorkplace();
            _workers.Remove(worker);
            worker.StepOut();            
        }

        /// <summary>
        /// Scans from the end, so only the last-listed worker of the given type is released. If
        /// sendTo is given, that worker is sent there at low priority. Unlike RemoveWorker, StepOut
        /// is not called. Returns false when no worker matches.
        /// </summary>
        public bool RemoveWorkerOfType(Unit.Type type, Point sendTo)
        {
            for (int i = workers.Count - 1; i >= 0; i--)
            {
                if (workers[i].type == type)
                {
                    workers[i].NullWorkplace();
                    if (sendTo != null)
                    {
                        workers[i].MoveTo(sendTo, ActionMoveTo.MovePriority.low, null);
                    }
                    _workers.Remove(workers[i]);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Iterates backwards because each RemoveWorker call shrinks the list.
        /// </summary>
        public void RemoveAllWorkers()
        {
            for (int i = _workers.Count - 1; i >= 0; i--)
            {
                RemoveWorker(_workers[i]);
            }
        }

        /// <summary>
        /// The job must be free under both limits. With capacity 4, desiredWorkers 2 and two
        /// workers, this returns false.
        /// </summary>
        public bool HasFreeJob()
        {
            if (_workers.Count < BuildingManager.instance.blueprints[(int)type].workerCapacity
                && _workers.Count < desiredWorkers)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Null entries are skipped, not removed. Workers missing from the simulation's unit
        /// dictionary or at zero health are released. Walking backwards keeps the indices valid as
        /// entries are removed.
        /// </summary>
        public void CheckWorkers()
        {
            for (int i = _workers.Count - 1; i >= 0; i--)
            {
                if(_workers[i] == null)
                {
                   continue;
                }
                if(!SimManager.instance.sim.simData.units.ContainsKey(_workers[i].ID))
                {
                    RemoveWorker(_workers[i]);
                    continue;
                }
                if(_workers[i].Health() == 0)
                {
                    RemoveWorker(_workers[i]);
                }
            }
        }

        public int WorkerIndex(Unit unit)
        {
            return _workers.IndexOf(unit);
        }

        /// <summary>
        /// Dead units and buildings with no worker capacity always reject. Walls without a cannon
        /// take only units with nonzero ranged damage. Everything else is decided by the
        /// blueprint's allowedWorkers list.
        /// </summary>
        public bool AcceptsWorker(Unit unit)
        {
            var blueprint = GetBlueprint();
            if(unit.Health() == 0)
            {
                return false;
            }
            if (blueprint.workerCapacity == 0)
            {
                return false;
            }
            if (blueprint.functionWall
            && !blueprint.functionCannon
            && unit.RangedDamage(true) == 0f)
            {
                return false;
            }
            return blueprint.allowedWorkers.Contains(unit.type);
        }

        /// <summary>
        /// Health starts at 1, not at the blueprint hitpoints. The rally point defaults to the
        /// building's own point.
        /// </summary>
        public Building(Point point, Building.Type type)
        {
            this.point = point;
            this.type = type;
            this.constructionSite = new ConstructionSite(this);
            this._health = 1f;
            this.constructors = new List<Unit>();
            this.rallyPoint = point;
            this.desiredWorkers = GetBlueprint().defaultDesiredworkers;
        }

        /// <summary>
        /// Relies on the Type enum's integer matching the blueprint array index.
        /// </summary>
        public BuildingBlueprint GetBlueprint()
        {
            return BuildingManager.instance.blueprints[(int)type];
        }

        /// <summary>
        /// Detaches every worker through SetWorkplace(null) before clearing the roster.
        /// </summary>
        public virtual void BeforeDestroy()
        {
            for (int w = _workers.Count - 1; w >= 0; w--)
            {
                _workers[w].SetWorkplace(null);
            }
            _workers.Clear();
        }

        /// <summary>
        /// Stores unit IDs because Unit references are not serialized here.
        /// </summary>
        public virtual void BeforeSave()
        {
            this.workerIDs = new int[_workers.Count];
            for (int w = 0; w < _workers.Count; w++)
            {
                workerIDs[w] = _workers[w].ID;
            }
        }

        /// <summary>
        /// Saved IDs whose units no longer exist are dropped silently. The construction site's back
        /// reference is restored. A building still under construction gets a site if it lacks one,
        /// and a fresh delivered array if the stored one is null or its length no longer matches
        /// the current number of material types.
        /// </summary>
        public virtual void AfterLoad()
        {
            autoEmploy = true;
            this._workers = new List<Unit>();
            for (int w = 0; w < workerIDs.Length; w++)
            {
                Unit unit;
                if (SimManager.instance.sim.simData.units.TryGetValue(workerIDs[w], out unit))
                {
                    unit.SetWorkplace(this);
                }
            }
            SimManager.instance.sim.areas.RegisterBuilding(this);
            if (constructionSite is not null)
            {
                constructionSite.building = this;
            }
            if (status == Building.Status.construction)
            {
                if (constructionSite is null)
                {
                    constructionSite = new ConstructionSite(this);
                }
                if (constructionSite.delivered is null || constructionSite.delivered.Length != MatManager.NumOfMatTypes())
                {
                    constructionSite.delivered = new int[MatManager.NumOfMatTypes()];
                }
            }
        }

        /// <summary>
        /// Removes itself from its area's construction sites, opens, and discards the construction
        /// site. Depots, ports and airfields then give each person worker who is not yet in a
        /// vehicle a new cart, raft or baloon. The vehicle spawns on a random neighbouring cell
        /// passable for its movement type, or on the building's point when there is none, and the
        /// worker's actions are cleared before boarding.
        /// </summary>
        public void FinishConstruction()
        {
            var area = SimManager.instance.sim.areas.GetAreaFromWorldPoint(point);
            if (area.constructionSites != null && area.constructionSites.Contains(this))
            {
                area.constructionSites.Remove(this);
            }
            status = Building.Status.open;

            constructionSite = null;
            var bl = GetBlueprint();
            if (bl.type == Building.Type.depot)
            {
                for (int i = workers.Count - 1; i >= 0; i--)
                {
                    if(workers[i].GetBlueprint().isPerson && workers[i].inVehicle == null)
                    {
                        Point p = Grid.Around8PointRandom(point, UnitBlueprint.MovementType.ground);
                        if(p == null)
                        {
                            p = point;
                        }
                        Unit cart = UnitManager.instance.AddUnit(Unit.Type.cart, p, null);
                        workers[i].ClearActions();
                        workers[i].point = point;
                        workers[i].BoardVehicle(cart);
                    }
                }
            }
            if (bl.type == Building.Type.port)
            {
                for (int i = workers.Count - 1; i >= 0; i--)
                {
                    if(workers[i].GetBlueprint().isPerson && workers[i].inVehicle == null)
                    {
                        Point p = Grid.Around8PointRandom(point, UnitBlueprint.MovementType.water);
                        if(p == null)
                        {
                            p = point;
                        }
                        Unit raft = UnitManager.instance.AddUnit(Unit.Type.raft, p, null);
                        workers[i].ClearActions();
                        // Unlike the depot and airfield branches, the worker is placed on the
                        // raft's cell rather than the building's point.
                        workers[i].point = p;
                        workers[i].BoardVehicle(raft);
                    }
                }
            }
            if(bl.type == Building.Type.airfield)
            {
                for (int i = workers.Count - 1; i >= 0; i--)
                {
                    if(workers[i].GetBlueprint().isPerson && workers[i].inVehicle == null)
                    {
                        Point p = Grid.Around8PointRandom(point, UnitBlueprint.MovementType.ground);
                        if(p == null)
                        {
                            p = point;
                        }
                        Unit baloon = UnitManager.instance.AddUnit(Unit.Type.baloon, p, null);
                        workers[i].ClearActions();
                        workers[i].point = point;
                        workers[i].BoardVehicle(baloon);
                    }
                }
            }

            // A finished refugee tent spawns one housekeeper at its point, flagged as a refugee.
            if (bl.type == Building.Type.refugeeTent)
            {
                Unit u = UnitManager.instance.AddUnit(Unit.Type.housekeeper, point, point);
                u.isRefugee = true;
            }

            // Roads, walls and bridges refresh the surrounding area with radius 1. Walls and
            // bridges, which change passability, also trigger a relink and a redraw.
            if (bl.functionRoad || bl.functionWall || bl.functionBridge)
            {
                SimManager.instance.sim.areas.AddRefreshArea(point, 1);
            }
            if (bl.functionWall || bl.functionBridge)
            {
                SimManager.instance.sim.areas.AddRelinkArea(point);
                RectTransformRearranger.redraw = true;
            }
        }

        /// <summary>
        /// Buildings compare equal when they sit on the same x and y, regardless of type or status.
        /// Two nulls are equal; a null and a non-null are not.
        /// </summary>
        public static bool operator ==(Building left, Building right)
        {
            if (left is null || right is null)
            {
                return left is null && right is null;
            }
            return (left.point.x == right.point.x && left.point.y == right.point.y);
        }

        public static bool operator !=(Building left, Building right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Plain walls, meaning walls without a cannon, skip worker management entirely. At most
        /// one worker is dropped and at most one recruited per call.
        /// </summary>
        public virtual void Advance(float stepTime)
        {
            if (GetBlueprint().functionWall && !GetBlueprint().functionCannon)
            {
                return;
            }
            if (_workers.Count > desiredWorkers)
            {
                int toRemove = 0;
                // Picks the last worker who is not a housekeeper. If all are housekeepers,
                // toRemove stays 0 and the first worker is released. For example, with
                // housekeeper, other, housekeeper, the middle worker is removed.
                for (int j = 0; j < _workers.Count; j++)
                {
                    if (_workers[j].type != Unit.Type.housekeeper)
                    {
                        toRemove = j;
                    }
                }
                RemoveWorker(_workers[toRemove]);
            }
            if (autoEmploy)
            {
                // Recruiting pauses while the horde reports an enemy around the point with the
                // value 5. The search radius comes from Construction.searchForWorkersDistance.
                if (_workers.Count < desiredWorkers && !SimManager.instance.sim.horde.EnemyPresentAround(point, 5))
                {
                    Unit worker = SimManager.instance.sim.areas.FindWorker(point, Construction.searchForWorkersDistance, this);
                    if (worker != null)
                    {
                        worker.SetWorkplace(this);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first worker standing on the building's water access point, or null if none
        /// is.
        /// </summary>
        public Unit ShipOnSite()
        {
            foreach (var worker in workers)
            {
                if (worker.point == MovePoint(UnitBlueprint.MovementType.water))
                {
                    return worker;
                }
            }
            return null;
        }

        /// <summary>
        /// Counts only workers standing on the building's own point whose current action is work.
        /// </summary>
        public int NumOfPresentWorkers()
        {
            int number = 0;
            foreach (var worker in workers)
            {
                if (worker.point == point && worker.CurrentAction() != null && worker.CurrentAction().type == Action.Type.work)
                {
                    number++;
                }
            }
            return number;
        }

        /// <summary>
        /// "No workers!" is shown only when the building can employ workers, has none, is not a
        /// plain wall and is not a depot. The second line appears when ConstrWarning holds and no
        /// open construction camp lies within the camp blueprint's serviceReach. Each message
        /// starts with an extra newline.
        /// </summary>
        public virtual string Warning()
        {
            var warn = new StringBuilder();
            if (GetBlueprint().workerCapacity > 0 && workers.Count == 0)
            {
                if (!GetBlueprint().functionWall || GetBlueprint().functionCannon)
                {
                    if (!GetBlueprint().functionDepot)
                    {
                        warn.AppendLine("\n" + Localize.Translate("No workers!"));
                    }
                }
            }
            if (ConstrWarning() && BuildingManager.instance.FindBuildingsInRange(point, BuildingManager.instance.blueprints[(int)Building.Type.constructionCamp].serviceReach, Building.Type.constructionCamp, Building.Status.open).Length == 0)
            {
                warn.AppendLine("\n" + Localize.Translate("No construction camp in range!"));
            }
            return warn.ToString();
        }

        /// <summary>
        /// True only for an unfinished building that has no constructors, no workers and a nonzero
        /// material requirement, is not a refugee tent, and whose construction camp tech is
        /// unlocked.
        /// </summary>
        private bool ConstrWarning()
        {
            if (status != Building.Status.construction)
            {
                return false;
            }
            if (constructors != null && constructors.Count > 0)
            {
                return false;
            }
            if (GetBlueprint().AmountOfConstructionMats(point) == 0)
            {
                return false;
            }
            if ((type == Building.Type.refugeeTent))
            {
                return false;
            }
            if (workers.Count > 0)
            {
                return false;
            }
            if (!(Tech.TechUnlocked(Tech.TechType.constructioncamp)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A bridge under construction returns a very large cost of 1000000. A wall under
        /// construction costs 1. Otherwise the blueprint's value applies.
        /// </summary>
        public float MoveHendicap()
        {
            var blueprint = GetBlueprint();
            if (blueprint.functionBridge && status == Building.Status.construction)
            {
                return 1000000f;
            }
            if (blueprint.functionWall && status == Building.Status.construction)
            {
                return 1f;
            }
            return blueprint.moveHendicap;
        }

        /// <summary>
        /// Uses the building's own cell when the movement type can cross it, else the first
        /// neighbouring cell Grid.Around8PointFirst returns.
        /// </summary>
        public Point MovePoint(UnitBlueprint.MovementType unitMovement)
        {
            if (UnitManager.instance.CanMoveOver(unitMovement, point))
            {
                return point;
            }

            return Grid.Around8PointFirst(point, unitMovement);
        }

        /// <summary>
        /// Plain walls hide their info box when at zero health or at full hitpoints, so it shows
        /// only while damaged.
        /// </summary>
        public bool ShowInfoBox()
        {
            var blue = GetBlueprint();
            if (!blue.showInfoBox){
                return false;
            }
            if (blue.functionWall && !blue.functionCannon)
            {
                if (Health() == 0)
                {
                    return false;
                }
                if (Health() == blue.hitpoints)
                {
                    return false;
                }
            }
            return blue.showInfoBox;
        }

    }
}

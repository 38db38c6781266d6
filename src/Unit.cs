/*
 * Simulates one unit, either a person or a vehicle, as an ordered action queue that the simulation
 * advances step by step. Advance first runs Combat, which can push fight or move actions to the
 * front of the queue. It then advances the head action, and when the queue is empty it picks work
 * through LookForJob or a drive action. Vehicles and riders are linked in both directions: crew on
 * the vehicle, with crew[0] read as the driver, and inVehicle on each rider. The equipment list
 * decides damage, range, armor and resupply trips. BeforeSave turns these live references into
 * IDs, and AfterLoad rebuilds them, so after loading AfterLoad must run before the unit is used.
 */
using System.Collections.Generic;
using UnityEngine;
using Priority_Queue;

namespace Brinetor
{ 
    [System.Serializable]
    public class Unit : ISavable
    {      
        /// <summary>
        /// A unit counts as wounded when health divided by blueprint hitpoints drops below this
        /// ratio. For example, with 50 hitpoints, any health under 30 is wounded.
        /// </summary>
        [System.NonSerialized] public static float woundedThreshhold = 0.6f;
        /// <summary>
        /// An offensive stance makes an idle unit search for enemies on its own in Combat. It also
        /// lets Hurt cancel an interruptible action even when the unit has no loaded ranged weapon.
        /// </summary>
        public Stance stance;
        /// <summary>
        /// Set once in the constructor from the sim's running counter. Equality, inequality and the
        /// hash code compare only this value, and saved crew and vehicle links refer to units by
        /// it.
        /// </summary>
        public int ID;
        public Type type;
        /// <summary>
        /// Backing field for point. The constructor writes it directly, so a new unit does not go
        /// through the area re-registration in the property setter.
        /// </summary>
        private Point _point; public bool isRefugee;
        /// <summary>
        /// Continuous world position. The constructor sets it to the centre of the starting cell
        /// plus a random offset of up to 0.25 on each axis.
        /// </summary>
        public float worldX, worldZ;
        /// <summary>
        /// The queue of actions. Only actions[0] is advanced each step; Advance only checks the
        /// later entries with IsStillValid, and one invalid entry clears the whole queue.
        /// </summary>
        public List<Action> actions; public MatContainer mats;
        /// <summary>
        /// Rounds loaded in each ranged weapon. Relaod refills a count only when it is zero, by
        /// using up one carried quiver, ammo box or explosives item. When bandageHeal is nonzero,
        /// Hurt does not ask for a healer.
        /// </summary>
        public int arrows; public int bullets; public int granades; public float bandageHeal;
        [System.NonSerialized] public AreaPoint areaPoint;
        /// <summary>
        /// workPoint is saved so AfterLoad can find the building again. The workplace reference
        /// itself is not serialized and has to be re-acquired through SetWorkplace.
        /// </summary>
        private Point workPoint; [System.NonSerialized] private Building workplace;
        /// <summary>
        /// Cell of the unit's home house. Die uses it to free the unit's inhabitant slot.
        /// </summary>
        public Point house;
        private int _XP;
        /// <summary>
        /// Seconds between offensive enemy searches when the unit is idle. The ranged search below
        /// uses a shorter interval but the same timer.
        /// </summary>
        public enum Stance { defensive, offensive}; private static float searchForEnemyTime = 2f;
        /// <summary>
        /// Search radius handed to the area lookup that finds a unit able to bring ammunition.
        /// </summary>
        private static float searchForRangedTime = 1f; public static int ammoSearchRange = 8;
        /// <summary>
        /// Seconds between LookForAmmo attempts, counted with lookingForAmmoTime.
        /// </summary>
        private static float lookForAmmoTime = 3f;                       
        private float _health;
        /// <summary>
        /// The unit currently assigned to heal this one. CheckMedic clears it once that medic is
        /// dead or has no bandages left.
        /// </summary>
        [System.NonSerialized] public Unit medic;
        /// <summary>
        /// _inVehicle holds the vehicle's ID for saving, with -1 meaning none. inVehicle is the
        /// live reference, and it is restored from the ID in AfterLoad.
        /// </summary>
        private int _inVehicle; [System.NonSerialized] public Unit inVehicle;
        /// <summary>
        /// _crew holds crew IDs for saving, and crew is the live list. The list is created only
        /// when first needed, so it can be null on a unit that never carried anyone.
        /// </summary>
        private List<int> _crew; [System.NonSerialized] public List<Unit> crew; 
        /// <summary>
        /// One timer for two waits: the ranged search fires after 1 second and the offensive search
        /// after 2. Whichever branch fires resets it to zero.
        /// </summary>
        [System.NonSerialized] private float searchForEnemy;
        /// <summary>
        /// Priming the timer with the full offensive interval makes the next idle Combat step
        /// search at once instead of waiting 2 seconds.
        /// </summary>
        public void SetOffensiveStance()
        {
            stance = Stance.offensive;
            searchForEnemy = searchForEnemyTime;
        }
        public Point point
        {
            get
            {
                return _point;
            }
            // Both area lookups run before _point changes, so RegisterUnit gets the area computed
            // from the old point. Moves that stay inside one area skip registration entirely.
            set
            {
                AreaPoint pointArea = Area.PointToArea(_point);
                AreaPoint valueArea = Area.PointToArea(value);
                _point = value;
                if (pointArea != valueArea)
                {
                    SimManager.instance.sim.areas.RegisterUnit(this, pointArea);
                }
            }
        }  
        /// <summary>
        /// GetBlueprint indexes the blueprint array by this enum's integer value, so the order of
        /// members must match the order of UnitManager blueprints.
        /// </summary>
        public enum Type
        {
            none,
            recruit,
            housekeeper,
            cart,
            raft,
            veteran,
            elite,
            truck,
            barge,
            baloon,
            zeppelin,
            tank,
            nuke,
            rocket,
            spaceShuttle
        }
        public int GetXP()
        {
            return _XP;
        }
        /// <summary>
        /// Adds one XP only when the blueprint names a gainXpTech, that tech is unlocked and the
        /// game is not a demo. A nextXPlevel of 0 means XP is counted but no promotion happens. For
        /// example, with nextXPlevel 5 the fifth counted call promotes the unit, resets XP to 0 and
        /// restores full hitpoints.
        /// </summary>
        public void GainXP()
        {
            if (GetBlueprint().gainXpTech == Tech.TechType.none)
            {
                return;
            }
            if (!Tech.TechUnlocked(GetBlueprint().gainXpTech))
            {
                return;
            }
            if (GameManager.instance.isDemo)
            {
                return;
            }
            _XP += 1;
            int nextXPLevel = GetBlueprint().nextXPlevel;
            if (nextXPLevel == 0)
            {
                return;
            }
            if (_XP >= nextXPLevel)
            {
                // A veteran is promoted to elite, and every other type is set to veteran.
                Type newUnitType = Type.veteran;
                if (type == Type.veteran)
                {
                    newUnitType = Type.elite;
                }
                type = newUnitType;
                _XP = 0;
                // The equipment refresh runs after the type change, and health is then read from
                // the new type's blueprint, so the unit ends at the new type's full hitpoints.
                Ground.instance.unitSpawner.UpdateEquipment(this);
                _health = GetBlueprint().hitpoints;
            }
        }
        /// <summary>
        /// Equipped item types. Melee and ranged weapons are kept mutually exclusive by
        /// AddEquipment and again in AfterLoad, and damage, range and armor pick the best item of
        /// each kind found here.
        /// </summary>
        private List<Mats.Type> _equipment = new List<Mats.Type>{};    

        /// <summary>
        /// The counter is incremented before it is read, so each new unit gets the previous highest
        /// ID plus one. The carry container starts at the blueprint's basic capacity with all
        /// limits maxed. Tanks additionally start with a grenade launcher and 10 explosives.
        /// </summary>
        public Unit(Type type, Point point, Point house)
        {
            SimManager.instance.sim.simData.lastUnitID += 1;
            this.ID = SimManager.instance.sim.simData.lastUnitID;
            this.type = type;
            _point = point;
            this.actions = new List<Action>();
            // areaPoint is set here from the starting point, because the point setter is bypassed
            // when _point is assigned above.
            areaPoint = Area.PointToArea(point);            
            this.mats = new MatContainer(GetBlueprint().basicCapacity);
            this.mats.MaxAllLimits();
            this.house = house;
            this._health = GetBlueprint().hitpoints;
            this.inVehicle = null;
            this._inVehicle = -1;
            // The cell position plus the half-cell offset gives the cell centre. The jitter below
            // spreads units that share a cell so they do not sit exactly on top of each other.
            Vector3 pos = Grid.PointToVec3(point) + Utils.halfVec;            
            worldX = pos.x + SimRandom.Range(-0.25f, 0.25f);
            worldZ = pos.z + SimRandom.Range(-0.25f, 0.25f);
            _XP = 0;
            if (type == Type.tank)
            {
                AddEquipment(Mats.Type.granadeLauncher);
                mats.AddMats(Mats.Type.explosives, 10);
            }
        }
        
        /// <summary>
        /// Checks run in this order: already dead, rocket, space shuttle, seated driver, rider in a
        /// space shuttle. Each of these makes the call a no-op. Otherwise the damage is divided by
        /// Armor, so 10 hurt against armor 2 removes 5 health. Any interruptible action may then be
        /// cancelled, a healer requested and death triggered.
        /// </summary>
        public void Hurt(float hurt)
        {                        
            if (_health == 0f)
            {
                return;
            }
            if (this.type == Type.rocket)
            {
                return;
            }
            if (this.type == Type.spaceShuttle)
            {
                return;
            }
            // Seated drivers take no damage, except a nuke in the driver seat, and that exception
            // does not apply when the nuke sits in a rocket.
            if (IsSeatedDriver()) {
                if (this.type != Type.nuke)
                {
                    return;
                }
                if (this.inVehicle.type == Type.rocket)
                {
                    return;
                }
            }
            if (this.inVehicle != null)
            {
                if (this.inVehicle.type == Type.spaceShuttle)
                {
                    return;
                }
            }
            // Armor sums the base value, the building on the tile, armor, a melee weapon's defense
            // and, for seated crew, the vehicle's own armor. More protection therefore divides the
            // incoming damage further.
            _health -= hurt / Armor();
            // The head action is completed only when the action type allows interruption and the
            // unit would fight back, either by being offensive or by holding a loaded ranged
            // weapon.
            if (Action.StopUnderAttack(CurrentActionType()))
            {
                if (stance == Stance.offensive || RangedDamage(true) > 0f)
                {
                    actions[0].Complete();
                }
            }
            if (Wounded())
            {
                if (GetBlueprint().isPerson)
                {
                    // Only wounded persons ask for help, and only if no getHealing action is
                    // already queued and bandageHeal is zero. The healing action goes to the
                    // front, so it runs before the current work.
                    if (!ActionTypeScheduled(Action.Type.getHealing))
                    {
                        if (bandageHeal == 0)
                        {
                            Unit healer = SimManager.instance.sim.areas.FindHealer(this, ActionHeal.vehicleSearchWoundedRadius);
                            if (healer != null)
                            {
                                actions.Insert(0, new ActionGetHealing(this, healer, worldX, worldZ));
                            }
                        }
                    }
                }
            }
            // Health is clamped to exactly 0 because other code treats Health() == 0f as dead, for
            // example the first check here, AddCrew, CheckMedic, MoveTo and GetMilitaryStrength.
            if (_health <= 0f)
            {
                _health = 0f;
                this.Die();
            }
        }
        
        /// <summary>
        /// Divides current health by blueprint hitpoints. For example, 25 of 50 gives 0.5, which is
        /// below 0.6, so the unit is wounded.
        /// </summary>
        public bool Wounded()
        {
            return (this.Health() / GetBlueprint().hitpoints) < woundedThreshhold;
        }
        
        /// <summary>
        /// Healing never goes above the blueprint maximum, which lets FullHealth compare with exact
        /// equality.
        /// </summary>
        public void Heal(float heal)
        {
            _health += heal;
            if (_health > GetBlueprint().hitpoints)
            {
                _health = GetBlueprint().hitpoints;
            }
        }
        
        public float Health()
        {
            return _health;
        }
        
        public bool FullHealth()
        {
            return _health == GetBlueprint().hitpoints;
        }
        
        /// <summary>
        /// Returns at once if a die action is already at the head, so repeated damage does not
        /// count the unit twice. Otherwise it records the loss as a unit or a vehicle, leaves its
        /// job and vehicle, unloads its crew and clears its queue. A nuke then detonates at its
        /// point and is queued for removal. Every other unit gets ActionDie and frees its house
        /// slot.
        /// </summary>
        public void Die()
        {
            if (CurrentAction() != null && CurrentAction().type == Action.Type.die) 
            {
                return;
            }
            if (GetBlueprint().isPerson)
            {
                SimManager.instance.sim.simData.unitsDestroyed++;
            }
            else
            {
                SimManager.instance.sim.simData.vehiclesDestroyed++;
            }
            if (workplace != null)
            {
                workplace.RemoveWorker(this);
            }
            if (inVehicle != null)
            {                
                ExitVehicle();
            }            
            if (crew != null)
            {
                // Crew are taken from the end of the list, and RemoveCrew shrinks the list on
                // every pass, so the loop ends once the vehicle is empty.
                while (crew.Count > 0)
                {
                    Unit unit = crew[crew.Count - 1];
                    RemoveCrew(unit);
                    // A rider who cannot move over the vehicle's tile with its own movement type
                    // is killed through Hurt, so its own Die bookkeeping runs. Riders who can
                    // stand there step out to a neighbouring cell.
                    if (!UnitManager.instance.CanMoveOver(unit.GetBlueprint().movementType, point))
                    {
                        unit.Hurt(100000); //dead
                    }
                    else
                    {
                        unit.StepOut(true);
                    }
                }
            }
            // The queue is cleared before ActionDie is added, so the die action is the only entry
            // and Advance will advance nothing else.
            ClearActions();
            if (this.type == Type.nuke)
            {
                // A nuke does not get a die action: it detonates and is added to unitsToKill, and
                // the house bookkeeping below is skipped.
                SimManager.instance.sim.DetonateNuke(this.point);
                SimManager.instance.sim.unitsToKill.Add(this);
                return;
            }
            this.actions.Add(new ActionDie(this)); 
            House house = BuildingManager.instance.GetHouse(this.house);
            if (house != null)
            {
                // The slot that holds this unit's ID is set to -1 and Birth is called with that
                // slot index. The break means only the first matching slot is handled.
                for (int i = 0; i < house.inhabitants.Length; i++)
                {
                    if (house.inhabitants[i] == this.ID)
                    {
                        house.inhabitants[i] = -1;
                        house.Birth(i);
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Actions are completed from last to first, so the loop stays valid even if an action's
        /// Complete removes it from the list. Clear then drops whatever is left.
        /// </summary>
        public void ClearActions()
        {
            if (this.actions.Count == 0)
            {
                return;
            }
            for (int i = this.actions.Count - 1; i >= 0; i--)
            {
                this.actions[i].Complete();
            }
            this.actions.Clear();
        }
        
        /// <summary>
        /// Detaches the unit from its vehicle and workplace without changing the death statistics,
        /// the crew or the house, unlike Die.
        /// </summary>
        public void BeforeDie()
        {
            if (inVehicle != null)
            {
                ExitVehicle();
            }
            if (workplace != null)
            {
                workplace.RemoveWorker(this);
                NullWorkplace();
            }
        }

        public Building GetWorkplace()
        {
            return workplace;
        }
        
        /// <summary>
        /// Passing null leaves the current job, clears the queue and steps off the building tile if
        /// the unit was standing on it. A non-null building is refused, with nothing changed, when
        /// the unit is already hired there, the building is full or it is already the workplace.
        /// </summary>
        public void SetWorkplace(Building newWorkplace)
        {            
            if (newWorkplace == null)
            {
                bool revert = false;
                if (workplace != null)
                {
                    // Whether the unit stands on the workplace tile is read before the worker is
                    // removed, so the step-out decision uses the position at the moment of
                    // leaving.
                    revert = point == workplace.point;
                    workplace.RemoveWorker(this);
                }
                workplace = null;
                workPoint = null;
                ClearActions();
                if (revert)
                {
                    StepOut(true);
                }
                return;
            }
            // A unit already hired here, or a building at capacity, is left unchanged. The old
            // workplace is only released once the new one is accepted.
            if (newWorkplace.workers.Contains(this))
            {
                return;
            }
            if (newWorkplace.workers.Count >= newWorkplace.GetBlueprint().workerCapacity)
            {
                return;
            }
            if (newWorkplace == workplace)
            {
                return;
            }            
            if (workplace != null)
            {
                workplace.RemoveWorker(this);
            }
            // workPoint is stored together with the reference, so a saved game can find the
            // building again by position.
            workPoint = newWorkplace.point;
            workplace = newWorkplace;
            newWorkplace.AddWorker(this);
        }
        
        public void NullWorkplace()
        {
            workplace = null;
            workPoint = null;
        }
        
        /// <summary>
        /// Boarding checks eligibility first, then registers the unit through the vehicle's
        /// AddCrew. If a workplace is still set afterwards, the unit drops it and the vehicle takes
        /// it over when the building's allowedWorkers includes the vehicle's type.
        /// </summary>
        public void BoardVehicle(Unit vehicle)
        {
            if (!CanBoardVehicle(vehicle))
            {
                return;
            }
            vehicle.AddCrew(this);
            if (GetWorkplace() != null)
            {
                Building workplace = GetWorkplace();
                SetWorkplace(null);
                if (workplace.GetBlueprint().allowedWorkers.Contains(vehicle.type))
                {
                    vehicle.SetWorkplace(workplace);
                }
            }                                                        
            inVehicle = vehicle;            
        }
        
        /// <summary>
        /// The first unit to board must be one of the blueprint's driverTypes, and later units must
        /// be passangerTypes. The count must stay below crewCount. Outside space shuttles, a unit
        /// with gimmeSpace above 2 in seat 1 blocks more boarding, and such a bulky unit cannot
        /// join once more than one unit is aboard. This creates the vehicle's crew list if it is
        /// missing.
        /// </summary>
        public bool CanBoardVehicle(Unit vehicle)
        {
            if (vehicle.GetBlueprint().isPerson)
            {
                Debug.Log("vehicle is person!");
                return false;
            }  
            if (vehicle.crew == null) { vehicle.crew = new List<Unit>(); }
            if (vehicle.crew.Count == 0) {
                if (!vehicle.GetBlueprint().driverTypes.Contains(type))
                {
                    return false;
                }
            }
            if (vehicle.crew.Count > 0) {
                if (!vehicle.GetBlueprint().passangerTypes.Contains(type))
                {
                    Debug.Log("vehicle does not accept passanger!");
                    return false;
                }
            }
            // For example, with crewCount 3 and three units aboard, boarding is refused.
            if (vehicle.crew.Count >= vehicle.GetBlueprint().crewCount)
            {
                Debug.Log("vehicle full!");
                return false;
            }            
            if (vehicle.type != Unit.Type.spaceShuttle)
            {
                if (vehicle.crew.Count > 1)
                {
                    if (vehicle.crew[1].GetBlueprint().gimmeSpace > 2f)
                    {
                        Debug.Log("vehicle full with " + vehicle.crew[1].type.ToString());
                        return false;
                    }
                }
                if (this.GetBlueprint().gimmeSpace > 2)
                {
                    if (vehicle.crew.Count > 1)
                    {
                        return false;
                    }
                }
            }
            if (vehicle.crew.Contains(this))
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Removes the unit from the vehicle's crew list directly, not through RemoveCrew, so the
        /// vehicle's clearing of its own queue when it becomes empty does not run here. Any drive
        /// actions of the rider are completed.
        /// </summary>
        public void ExitVehicle()
        {            
            if (inVehicle == null)
            {
                return;
            }
            if (inVehicle.crew == null)
            {
                Debug.Log("not on crew!");
                return;
            }
            if (!inVehicle.crew.Contains(this))
            {
                Debug.Log("not on crew!");
                return;
            }
            inVehicle.crew.Remove(this);
            this.inVehicle = null;
            StopAllActionsOfType(Action.Type.drive);
            // When the stored XP has reached the blueprint's nextXPlevel, GainXP runs once more,
            // and that call can promote the unit.
            if (_XP >= GetBlueprint().nextXPlevel)
            {
                GainXP();
            }
        }
        
        /// <summary>
        /// Creates the crew list if needed and rejects a dead unit, a duplicate or any unit that
        /// CanBoardVehicle refuses. On success it sets the rider's inVehicle, and it moves the
        /// rider's storage job to the vehicle when the vehicle can work in storage.
        /// </summary>
        public void AddCrew(Unit newCrew)
        {            
            if (crew == null) { crew = new List<Unit>(); }
            if (crew.Count - 1 == GetBlueprint().crewCount) { return; }
            if (!newCrew.CanBoardVehicle(this))
            {
                return;
            }
            if (newCrew.Health() == 0f)
            {
                Debug.Log("dead crew!");
                return;
            }
            if (crew.Contains(newCrew))
            {
                Debug.Log("already on crew!");
                return;
            }
            crew.Add(newCrew);
            newCrew.inVehicle = this;
            if (newCrew.GetWorkplace() != null)
            {
                // The crew member leaves the job first, so a full building has room for the vehicle.
                Building workplace = newCrew.GetWorkplace();
                newCrew.SetWorkplace(null);
                if (workplace.GetBlueprint().functionStorage && GetBlueprint().canWorkInStorage)
                {
                    SetWorkplace(workplace);
                }
            }
        }
        
        /// <summary>
        /// Unlinks a rider and completes its drive actions. Once the vehicle has no crew left, the
        /// vehicle's own queue is cleared.
        /// </summary>
        public void RemoveCrew(Unit unit)
        {            
            if (crew == null)
            {
                Debug.Log("not on crew!");
                return;
            }
            if (!crew.Contains(unit))
            {
                Debug.Log("not on crew!");
                return;
            }
            crew.Remove(unit);
            unit.inVehicle = null;
            unit.StopAllActionsOfType(Action.Type.drive);
            if (crew.Count == 0)
            {
                ClearActions();
            }
            if (_XP >= GetBlueprint().nextXPlevel)
            {
                GainXP();
            }
        }
        
        /// <summary>
        /// Removes from the end until the list is empty, and it expects the crew list to exist.
        /// </summary>
        public void RemoveAllCrew()
        {
            while (crew.Count > 0)
            {
                RemoveCrew(crew[crew.Count - 1]);
            }
        }
        
        /// <summary>
        /// Keeps crew[0], the driver slot, and unloads everyone behind it.
        /// </summary>
        public void DisembarkButDriver()
        {
            while (crew.Count > 1)
            {
                RemoveCrew(crew[crew.Count - 1]);
            }
        }
        
        /// <summary>
        /// Any bulky member, with gimmeSpace above 2, leaves no free seats. Otherwise the free
        /// seats are crewCount minus the current crew. For example, 4 seats with 1 aboard gives 3,
        /// and a vehicle with no list gets the full crewCount.
        /// </summary>
        public int FreeCrewSlots()
        {
            if (crew == null)
            {
                return GetBlueprint().crewCount;
            }
            foreach (Unit unit in crew)
            {
                if (unit.GetBlueprint().gimmeSpace > 2)
                {
                    return 0;
                }
            }
            return GetBlueprint().crewCount - crew.Count;
        }
        
        /// <summary>
        /// Seated means any queued drive action, not only the head, reports isSeated while the unit
        /// is in a vehicle.
        /// </summary>
        public bool IsSeatedCrew()
        {
            if (inVehicle == null) { return false; }
            foreach (Action action in actions)
            {
                if (action.type == Action.Type.drive)
                {                    
                    if ((action as ActionDrive).isSeated)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Only crew[0], matched by ID, can be the driver, and its current head action must be a
        /// seated drive.
        /// </summary>
        public bool IsSeatedDriver()
        {            
            if (inVehicle == null) { return false; }
            if (inVehicle.crew == null) { return false; }
            if (inVehicle.crew.Count == 0) { return false; }
            if (inVehicle.crew[0].ID != this.ID) { return false; }
            if (CurrentActionType() == Action.Type.drive)
            {
                if ((CurrentAction() as ActionDrive).isSeated)
                {
                    return true;
                }
            }
            return false;
        }
        
        public bool HasDriver()
        {
            if (crew == null) { return false; }
            if (crew.Count == 0) { return false; }
            return crew[0].IsSeatedDriver();
        }
        
        /// <summary>
        /// Nukes and rockets count as carrying a nuke themselves. Any other unit carries one only
        /// if a nuke is seated among its crew.
        /// </summary>
        public bool HasNuke()
        {
            if (type == Type.nuke)
            {
                return true;
            }
            if (type == Type.rocket)
            {
                return true;
            }
            if (crew == null) { return false; }
            if (crew.Count == 0) { return false; }
            foreach (Unit unit in crew)
            {
                if (unit.type == Type.nuke)
                {
                    if (unit.IsSeatedCrew())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Dead crew members are ignored, and an empty or missing crew gives false.
        /// </summary>
        public bool AllCrewSeated()
        {
            if (crew == null) { return false; }
            if (crew.Count == 0) { return false; }
            foreach (Unit unit in crew)
            {
                if (unit.Health() > 0f)
                {
                    if (!unit.IsSeatedCrew())
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        
        public int NumOfSeatedCrew()
        {
            if (crew == null) { return 0; }
            if (crew.Count == 0) { return 0; }
            int seatedNum = 0;
            foreach (Unit unit in crew)
            {
                if (unit.IsSeatedCrew())
                {
                    seatedNum += 1;
                }
            }
            return seatedNum;
        }
        
        /// <summary>
        /// Returns the first nuke in the crew whether or not it is seated, unlike HasNuke.
        /// </summary>
        public Unit NukeInCargo()
        {
            if (crew == null) { return null; }
            foreach (Unit unit in crew)
            {
                if (unit.type == Type.nuke)
                {
                    return unit;
                }
            }
            return null;
        }

        
        /// <summary>
        /// A dying unit only advances its die action. Otherwise Combat may push a fight to the
        /// front, the medic link is checked and the head action advances. With an empty queue, a
        /// wounded person carrying a bandage heals itself. Failing that, a unit on foot looks for
        /// work and a rider gets a drive action.
        /// </summary>
        public void Advance(float stepTime)
        {            
            if (CurrentActionType() == Action.Type.die)
            {
                CurrentAction().Advance(stepTime);
                return;
            }
            Combat(stepTime);
            this.CheckMedic();
            if (this.actions.Count > 0)
            {
                this.actions[0].Advance(stepTime);
                if (this.actions.Count > 1)
                {
                    bool actionInvalidated = false;
                    // Starts at index 1 because the head was just advanced. Any later action that
                    // is no longer valid causes the whole plan to be dropped.
                    for (int i = 1; i < this.actions.Count; i++)
                    {
                        if (!actions[i].IsStillValid())
                        {
                            actionInvalidated = true;
                            break;
                        }
                    }
                    if (actionInvalidated)
                    {
                        ClearActions();
                        return;
                    }
                }                                
            }
            else
            {                
                if (GetBlueprint().isPerson)
                {
                    if (Wounded())
                    {
                        if (mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) > 0)
                        {
                            ActionHeal heal = new ActionHeal(this, this);
                            this.actions.Add(heal);
                            return;
                        }
                    }
                }
                if (this.inVehicle == null)
                {
                    this.LookForJob();
                }
                else
                {
                   // Each time a rider's queue runs empty it gets a fresh drive action tied to the
                   // vehicle, which keeps it seated.
                   this.actions.Add(new ActionDrive(this, this.inVehicle));
                }
            }
        }
        
        /// <summary>
        /// Clears the medic link when the medic is dead or has no stored bandages, so the unit is
        /// no longer tied to a healer that cannot help.
        /// </summary>
        private void CheckMedic()
        {
            if (medic == null) { return; }
            if (medic.Health() == 0f)
            {
                medic = null;
                return;
            }
            if (medic.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0)
            {
                medic = null;
                return;
            }
        }

        /// <summary>
        /// Ranged searching needs at least one loaded round. A seated passenger that is not the
        /// driver may search only while its drive action has no ranged or giant target. Any other
        /// unit may search only when its head action type is none, which includes an empty queue.
        /// </summary>
        private bool SeekRanged()
        {
            if (arrows == 0 && bullets == 0 && granades == 0)
            {
                return false;
            }            
            if (CurrentActionType() == Action.Type.drive)
            {
                if (IsSeatedCrew() && !IsSeatedDriver())
                {
                    ActionDrive drive = CurrentAction() as ActionDrive;
                    if (drive.rangedTarget != null)
                    {
                        return false;
                    }
                    if (drive.giantTarget != null)
                    {
                        return false;
                    }
                    return true;
                }                
            }
            if (CurrentActionType() == Action.Type.none)
            {
                return true;
            }            
            return false;
        }
        
        /// <summary>
        /// Nothing happens when the unit deals no damage, or when it rides without being seated.
        /// Melee is considered only when the queue is empty. Ranged fighting reloads, asks for ammo
        /// and searches within range every second. Offensive units with nothing to do then search a
        /// radius of 7 every 2 seconds.
        /// </summary>
        public void Combat(float stepTime)
        {
            // Ammo is ignored here, so a unit with an equipped but empty ranged weapon still
            // reaches Relaod and LookForAmmo below.
            float rangedDamage = RangedDamage(false);
            float meleeDamage = MeleeDamage();
            if (rangedDamage == 0 && meleeDamage == 0)
            {
                return;
            }
            if (inVehicle != null)
            {
                if (!IsSeatedCrew()) { return; }
            }
            if (meleeDamage > 0f)
            {
                if (actions.Count == 0)
                {
                    bool consideMelee = true;
                    Building workplace = GetWorkplace();
                    if (workplace != null)
                    {                        
                        // A unit posted on a wall does not go into melee when it has a ranged
                        // weapon or the wall is a cannon. A housekeeper does not go into melee
                        // while away from its workplace tile.
                        if (workplace.GetBlueprint().functionWall)
                        {
                            if (rangedDamage > 0  || workplace.GetBlueprint().functionCannon)
                            {
                                consideMelee = false;
                            }
                        }
                        if (type == Type.housekeeper)
                        {
                            if (point != workplace.point)
                            {
                                consideMelee = false;
                            }
                        }
                    }
                    if (consideMelee)
                    {
                        // A living giant on the unit's own tile takes priority over the general
                        // melee check.
                        Giant g = SimManager.instance.sim.horde.giants.GetGiant(point);
                        if (g != null)
                        {
                            if (g.Health() > 0f)
                            {
                                actions.Insert(0, new ActionFightGiant(this, g.ID));
                                return;
                            }
                        }
                        // Melee is started when enemies are around the point or the hive value
                        // there is above zero. The fight action is pushed to the front and Combat
                        // ends for this step.
                        if (SimManager.instance.sim.horde.EnemyPresentAround(point) || SimManager.instance.sim.hive.HiveValue(point) > 0f)
                        {
                            actions.Insert(0, new ActionFightMelee(this, -1f));  
                            return;
                        }
                    } 
                }                
            }            
            if (rangedDamage > 0f)
            {
                bool considerRanged = true;
                {
                    if (GetWorkplace() != null)
                    {
                        if (type == Type.housekeeper)
                        {
                            // A housekeeper that has left its workplace tile does not shoot.
                            if (point != GetWorkplace().point)
                            {
                                considerRanged = false;
                            }
                        }
                    }
                }
                if (considerRanged)
                {
                    // Reloading comes before ammo requests and searching, so a weapon that has
                    // just been refilled counts as loaded in SeekRanged.
                    Relaod();
                    LookForAmmo(stepTime);
                    if (SeekRanged())
                    {
                        // The timer is shared with the offensive search below and is reset only
                        // when this 1-second interval has passed.
                        searchForEnemy += stepTime;
                        if (searchForEnemy >= searchForRangedTime)
                        {
                            searchForEnemy = 0f;
                            Point shootPoint;
                            Giant target;
                            if (EnemyManager.instance.NearestEnemy(point, RangedRange(), out shootPoint, out target))
                            {
                                if (IsSeatedCrew() && CurrentAction().type == Action.Type.drive)
                                {
                                    // Seated crew do not get their own fight action. They aim
                                    // through their drive action instead, holding either a tile
                                    // target or a giant target, and the other one is set to null.
                                    if (target == null)
                                    {
                                        (CurrentAction() as ActionDrive).rangedTarget = shootPoint;
                                        (CurrentAction() as ActionDrive).giantTarget = null;
                                    }
                                    else
                                    {
                                        (CurrentAction() as ActionDrive).rangedTarget = null;
                                        (CurrentAction() as ActionDrive).giantTarget = target;
                                    }
                                    return;
                                }
                                else
                                {
                                    // Units on foot get a fight action at the front: ranged fire
                                    // at a tile, or a giant fight when the search returned a
                                    // giant.
                                    if (target == null)
                                    {
                                        actions.Insert(0, new ActionFightRanged(this, shootPoint));
                                    }
                                    else
                                    {
                                        actions.Insert(0, new ActionFightGiant(this, target.ID));
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                if (GetWorkplace() == null)
                                {
                                    if (stance == Stance.offensive)
                                    {
                                        if (actions.Count == 0)
                                        {
                                            // An offensive, idle unit without a job looks 7 cells
                                            // beyond its weapon range. For example, a range of 5
                                            // searches 12 cells and moves toward a tile hit, or
                                            // fights a giant hit directly.
                                            if (EnemyManager.instance.NearestEnemy(point, RangedRange() + 7, out shootPoint, out target))
                                            {
                                                if (target == null)
                                                {
                                                    MoveTo(shootPoint, ActionMoveTo.MovePriority.low, 0.5f, null, true);
                                                }
                                                else
                                                {
                                                    actions.Insert(0, new ActionFightGiant(this, target.ID));
                                                }
                                                return;
                                            }
                                        }
                                    }
                                }                                    
                            }
                        }                        
                    }
                }                
            }            
            if (stance == Stance.offensive)
            {
                if (actions.Count == 0)
                {                    
                    searchForEnemy += stepTime;
                    if (searchForEnemy < searchForEnemyTime)
                    {
                        return;
                    }
                    // This check counts ammo, so an empty ranged weapon alone does not start an
                    // offensive advance, but a melee-capable unit still does.
                    float rangeDamage = RangedDamage(true);
                    float meleDamage = MeleeDamage();
                    if (rangeDamage == 0 && meleDamage == 0)
                    {
                        return;
                    }
                    searchForEnemy = 0f;
                    Point shootPoint;
                    Giant target;
                    // The search radius here is fixed at 7 whatever the weapon. Moves use a spread
                    // of 0.5 and clear the queue.
                    if (EnemyManager.instance.NearestEnemy(point, 7, out shootPoint, out target))
                    {
                        if (target == null)
                        {
                            MoveTo(shootPoint, ActionMoveTo.MovePriority.low, 0.5f, null, true);
                        }
                        else
                        {
                            actions.Insert(0, new ActionFightGiant(this, target.ID));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks grenade launcher, then rifle, then bow, and returns as soon as an equipped weapon
        /// still has rounds. A weapon at zero uses up one carried item and sets its count to that
        /// item's ammo value from the material blueprint.
        /// </summary>
        public void Relaod()
        {
            if (HasEquipment(Mats.Type.granadeLauncher))
            {
                if (granades > 0) { return; }
                if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) > 0)
                {
                    //granades
                    mats.RemoveMats(Mats.Type.explosives, 1);
                    granades = MatManager.instance.blueprints[(int)Mats.Type.explosives].ammo;
                }
            }
            if (HasEquipment(Mats.Type.rifle))
            {
                if (bullets > 0) { return; }
                if (mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) > 0)
                {
                    //bullets
                    mats.RemoveMats(Mats.Type.ammoBox, 1);
                    bullets = MatManager.instance.blueprints[(int)Mats.Type.ammoBox].ammo;
                }
            }
            if (HasEquipment(Mats.Type.bow))
            {
                if (arrows > 0) { return; }
                if (mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) > 0)
                {
                    //arrows
                    mats.RemoveMats(Mats.Type.quiver, 1);
                    arrows = MatManager.instance.blueprints[(int)Mats.Type.quiver].ammo;
                }
            }
        }

        /// <summary>
        /// Priority is grenade launcher, then rifle, then bow, and only a weapon with loaded rounds
        /// is returned.
        /// </summary>
        public Mats.Type ActiveRangedWeapon()
        {
            if (HasEquipment(Mats.Type.granadeLauncher)){
                if (granades > 0) { return Mats.Type.granadeLauncher; }
            }            
            if (HasEquipment(Mats.Type.rifle))
            {
                if (bullets > 0) { return Mats.Type.rifle; }
            }
            if (HasEquipment(Mats.Type.bow))
            {
                if (arrows > 0) { return Mats.Type.bow; }
            }
            return Mats.Type.none; 
        }
        /// <summary>
        /// The unit asked to bring ammo. While it is set, LookForAmmo makes no new request, and it
        /// is cleared once that unit no longer has a supplyAmmo action queued.
        /// </summary>
        [System.NonSerialized] public Unit ammoBoy;
        [System.NonSerialized] private float lookingForAmmoTime;
        /// <summary>
        /// Runs at most every 3 seconds. A request is skipped when the head action type is none,
        /// while building or while working at a logistics building. A supplier is asked only when
        /// the unit carries no spare ammo item for its weapon and has free capacity. The supplier
        /// gets a supply action at the front of its own queue.
        /// </summary>
        private void LookForAmmo(float stepTime)
        {
            lookingForAmmoTime += stepTime;
            if (lookingForAmmoTime < lookForAmmoTime) { return; }
            lookingForAmmoTime = 0f;
            if (ammoBoy != null) 
            {                
                if (!ammoBoy.ActionTypeScheduled(Action.Type.supplyAmmo))
                {
                    ammoBoy = null;
                }
                return; 
            }            
            if (CurrentAction() != null)
            {
                if (CurrentAction().type == Action.Type.none)
                {
                    return;
                }
            }
            if (ActionTypeScheduled(Action.Type.construct))
            {
                return;
            }
            if (GetWorkplace() != null)
            {
                if (GetWorkplace().GetBlueprint().functionLogistics)
                {
                    return;
                }
            }
            Mats.Type ammo = EquipmentManager.WeaponAmmo(RangedWeapon());
            if (ammo == Mats.Type.none) { return; }
            if (mats.NumOfMats(ammo, MatContainer.MatAmountParam.stored) == 0)
            {
                if (mats.TotalFreeCapacity() > 0)
                {
                    // This local variable shadows the field, and the field is set only when a
                    // supplier is found.
                    Unit ammoBoy = SimManager.instance.sim.areas.LookForAmmo(point, ammoSearchRange, ammo);
                    if (ammoBoy != null)
                    {
                        this.ammoBoy = ammoBoy;
                        ammoBoy.actions.Insert(0, new ActionSupplyAmmo(ammoBoy, this));
                    }
                }
            }            
        }
                
        /// <summary>
        /// Later checks overwrite earlier ones, so the launcher wins over the rifle and the rifle
        /// over the bow. For example, 3 loaded bullets and 2 ammo boxes holding 10 rounds each give
        /// 23.
        /// </summary>
        public int AmmoLeft()
        {
            int ammo = 0;
            if (HasEquipment(Mats.Type.bow))
            {
                ammo = arrows + mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) * MatManager.instance.blueprints[(int)Mats.Type.quiver].ammo;
            }
            if (HasEquipment(Mats.Type.rifle))
            {
                ammo = bullets + mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) * MatManager.instance.blueprints[(int)Mats.Type.ammoBox].ammo;
            }
            if (HasEquipment(Mats.Type.granadeLauncher))
            {
                ammo = granades + mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) * MatManager.instance.blueprints[(int)Mats.Type.explosives].ammo;
            }
            return ammo;
        }
        
        /// <summary>
        /// Indexes the blueprint array by the type's integer value, so each call reads the current
        /// type, including right after a promotion.
        /// </summary>
        public UnitBlueprint GetBlueprint()
        {
            return UnitManager.instance.blueprints[(int)this.type];
        }

        public enum UnitFilter
        {
            military,
            melee,
            ranged,
            nonMilitary,
            housekeeper,
            soldier,
            vehicle,
            recruit,
            veteran,
            elite,
        }
        /// <summary>
        /// Weight added per unit of distance. For example, a partner 10 cells away adds 1.0 to a
        /// task's weight.
        /// </summary>
        public static float taskDistReduction = 0.1f;
        /// <summary>
        /// One candidate delivery. It either moves one material type and amount, or, for depots, a
        /// per-material amounts array. Weight is the queue priority, and the lower values are taken
        /// first.
        /// </summary>
        private class LogisticTask
        {
            public StorageBuilding storageBuilding; public Mats.Type matType;
            public ActionDeliverMats.DeliverDirection direction; public int amount; public float weight;
            public bool isDepotTask; public int[] amounts;
            public int AllAmounts()
            {
                int num = 0;
                for (int i = 0; i < amounts.Length; i++)
                {
                    num += amounts[i];
                }
                return num;
            }
            /// <summary>
            /// Shares toCount one unit at a time across the materials, never going over any
            /// original amount. For example, amounts 5,1,0 with toCount 4 become 3,1,0. When the
            /// amounts add up to less than toCount, the target is never reached and the 10000-step
            /// cap ends the loop, leaving the original amounts.
            /// </summary>
            public void LevelAmounts(int toCount)
            {                
                int num = 0;
                int steps = 0;
                int[] newcounts = new int[amounts.Length];

                while (num < toCount)
                {
                    steps += 1;
                    if (steps > 10000)
                    {
                        break;
                    }
                    // The running total is recounted from the new counts at the start of each
                    // pass, then increased as units are added in this pass.
                    num = 0;
                    for (int i = 0; i < newcounts.Length; i++)
                    {
                        num += newcounts[i];
                    }
                    for (int i = 0; i < amounts.Length; i++)
                    {
                        if (newcounts[i] < amounts[i]) 
                        { 
                            newcounts[i] += 1;
                            num += 1;
                        }
                        if (num >= toCount)
                        {
                            break;
                        }
                    }
                }
                for (int i = 0; i < amounts.Length; i++)
                {
                    amounts[i] = newcounts[i];
                }
            }
            public override string ToString()
            {
                return "mat: " + matType.ToString() +  " dir: " + direction.ToString() +  " num: " + amount.ToString();
            }
        }

        /// <summary>
        /// Goes through the workplace's functions in a fixed order, and the first branch that
        /// queues something returns. Without a workplace nothing is queued. When nothing applies,
        /// the unit walks to the workplace's move point unless it is selected or works at the city
        /// hall.
        /// </summary>
        public void LookForJob()
        {
            Building workplace = GetWorkplace();
            if (workplace == null)
            {
                return;
            }
            // A person at a building under construction only builds once the materials are
            // delivered, none are needed or some are found in the area. Otherwise it waits,
            // because this branch returns without queueing anything.
            if (workplace.status == Building.Status.construction && GetBlueprint().isPerson)
            {
                if (workplace.constructionSite.AllMatsDelivered() || workplace.GetBlueprint().AmountOfConstructionMats(workplace.point) == 0 || SimManager.instance.sim.areas.ConstrMatsInArea(point, workplace))
                {
                    actions.Insert(0, new ActionConstruct(this, workplace));
                }
                return;
            }
            BuildingBlueprint blueprint = workplace.GetBlueprint();
            if (blueprint.functionConstructionOffice)
            {
                // A coin flip chooses between liberating a ruined house and building a
                // construction site. If the chosen search finds nothing, the later function checks
                // still run.
                if (SimRandom.Value01() < 0.5f)
                {
                    House ruinedHouse = SimManager.instance.sim.areas.FindRuinedHouse(workplace.point, blueprint.serviceReach, this);
                    if (ruinedHouse != null)
                    {
                        actions.Add(new ActionLiberate(this, ruinedHouse.point));
                        return;
                    }
                }
                else
                {
                    Building constructionSite = SimManager.instance.sim.areas.FindConstructionSite(workplace.point, blueprint.serviceReach, this);
                    if (constructionSite != null)
                    {
                        actions.Add(new ActionConstruct(this, constructionSite));
                        return;
                    }
                }
            }
            // Carried goods are disposed of first. Then each errand gets a weight: fetching rises
            // as stock falls, for example water 30 of limit 100 gives 0.7, while supplying and
            // liberating weigh 1 or 0. A roll across the total picks one band, and errands that
            // are disabled or locked count as 0.
            if (blueprint.functionMarketplace)
            {
                if (mats.TotalNumOfMats() > 0)
                {
                    DisposeOfMats();
                    return;
                }
                MatContainer market = (workplace as StorageBuilding).storage;
                House ruinedHouse = SimManager.instance.sim.areas.FindRuinedHouse(workplace.point, blueprint.serviceReach, this);
                float liberateWeight = 1f;
                if (ruinedHouse == null)
                {
                    liberateWeight = 0f;
                }
                float fetchWaterWeight = 1f - (float)market.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.available) / (float)market.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.limit);
                float fetchFoodWeight = 1f - (float)market.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.available) / (float)market.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.limit);
                float supplyWaterWeight = 1f;
                if (market.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.available) == 0)
                {
                    supplyWaterWeight = 0f;
                }
                float supplyFoodWeight = 1f;
                if (market.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.available) == 0)
                {
                    supplyFoodWeight = 0f;
                }
                float ragWeight = 1f - (float)market.NumOfMats(Mats.Type.rags, MatContainer.MatAmountParam.available) / (float)market.NumOfMats(Mats.Type.rags, MatContainer.MatAmountParam.limit);
                if (!Tech.TechUnlocked(Tech.TechType.rags))
                {
                    ragWeight = 0f;
                }
                if (!market.enabled[(int)Mats.Type.water])
                {
                    fetchWaterWeight = 0f;
                    supplyWaterWeight = 0f;
                }
                if (!market.enabled[(int)Mats.Type.rags])
                {
                    ragWeight = 0f;
                }
                if (!market.enabled[(int)Mats.Type.food])
                {
                    fetchFoodWeight = 0f;
                    supplyFoodWeight = 0f;
                }
                // For example, weights 1, 0.7, 0.2, 1, 1 and 0 add up to 3.9. A roll of 1.5 lands
                // in the fetch-water band, which covers values from 1 up to 1.7.
                float totalWeight = liberateWeight + fetchWaterWeight + fetchFoodWeight + supplyWaterWeight + supplyFoodWeight + ragWeight;
                if (totalWeight > 0f)
                {
                    float roll = SimRandom.Value01() * totalWeight;
                    if (roll < liberateWeight)
                    {
                        if (ruinedHouse != null)
                        {
                            actions.Add(new ActionLiberate(this, ruinedHouse.point));
                            return;
                        }
                    }
                    else if (roll < liberateWeight + fetchWaterWeight)
                    {
                        // Water is fetched only when the market has free water storage and holds
                        // less than its limit. Pickup and drop-off are both sized to the unit's
                        // current free carrying capacity.
                        if (market.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.freeStorage) > 0 && market.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.stored) < market.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.limit))
                        {
                            StorageBuilding source = SimManager.instance.sim.areas.FindMaterialSupplySource(workplace as StorageBuilding, Mats.Type.water, BuildingManager.routeReach);
                            if (source != null)
                            {
                                actions.Add(new ActionDeliverMats(this, source, ActionDeliverMats.DeliverDirection.fromBuilding, Mats.Type.water, mats.TotalFreeCapacity()));
                                actions.Add(new ActionDeliverMats(this, workplace, ActionDeliverMats.DeliverDirection.toBuilding, Mats.Type.water, mats.TotalFreeCapacity()));
                                return;
                            }
                        }
                    }
                    else if (roll < liberateWeight + fetchWaterWeight + fetchFoodWeight)
                    {
                        if (market.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.freeStorage) > 0 && market.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.stored) < market.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.limit))
                        {
                            StorageBuilding source = SimManager.instance.sim.areas.FindMaterialSupplySource(workplace as StorageBuilding, Mats.Type.food, BuildingManager.routeReach);
                            if (source != null)
                            {
                                actions.Add(new ActionDeliverMats(this, source, ActionDeliverMats.DeliverDirection.fromBuilding, Mats.Type.food, mats.TotalFreeCapacity()));
                                actions.Add(new ActionDeliverMats(this, workplace, ActionDeliverMats.DeliverDirection.toBuilding, Mats.Type.food, mats.TotalFreeCapacity()));
                                return;
                            }
                        }
                    }
                    else if (roll < liberateWeight + fetchWaterWeight + fetchFoodWeight + supplyWaterWeight)
                    {
                        // Supplying a house requires water available in the market, and a thirsty
                        // house within the building's serviceReach.
                        if (market.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.available) > 0)
                        {
                            House thirstyHouse = SimManager.instance.sim.areas.FindThirstyHouse(workplace.point, blueprint.serviceReach, this);
                            if (thirstyHouse != null)
                            {
                                actions.Add(new ActionSupplyHouse(this, thirstyHouse, Mats.Type.water));
                                return;
                            }
                        }
                    }
                    else if (roll < liberateWeight + fetchWaterWeight + fetchFoodWeight + supplyWaterWeight + supplyFoodWeight)
                    {
                        if (market.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.available) > 0)
                        {
                            House hungryHouse = SimManager.instance.sim.areas.FindHungryHouse(workplace.point, blueprint.serviceReach, this);
                            if (hungryHouse != null)
                            {
                                actions.Add(new ActionSupplyHouse(this, hungryHouse, Mats.Type.food));
                                return;
                            }
                        }
                    }
                    else if (Tech.TechUnlocked(Tech.TechType.rags) && market.NumOfMats(Mats.Type.rags, MatContainer.MatAmountParam.freeStorage) > 0)
                    {
                        // The rag band is the final remaining case and also needs the tech and
                        // free rag storage. Here the house search starts from the unit's own
                        // point, while the other searches start from the workplace.
                        House ragHouse = SimManager.instance.sim.areas.FindHouseWithRag(point, blueprint.serviceReach, this);
                        if (ragHouse != null)
                        {
                            actions.Add(new ActionCollectRag(this, ragHouse));
                            return;
                        }
                    }
                }
            }
            // Radar work is queued only while its progress is above zero.
            if (blueprint.functionRadar && (workplace as RadarBuilding).progress > 0f)
            {
                actions.Add(new ActionWork(this, workplace));
                return;
            }
            // A factory ready to produce is worked. Otherwise each missing material is tried in
            // turn: rags from houses within the marketplace's serviceReach, wood gathered from the
            // nearest resource, and finally a logistics run restricted to the missing materials.
            if (blueprint.functionFactory)
            {
                FactoryBuilding factory = workplace as FactoryBuilding;
                if (factory.ReadyToProduce())
                {
                    actions.Add(new ActionWork(this, workplace));
                    return;
                }
                Mats.Type[] missingMats = factory.MissingMats();
                if (missingMats.Length != 0)
                {
                    for (int i = 0; i < missingMats.Length; i++)
                    {
                        if (missingMats[i] == Mats.Type.rags && Tech.TechUnlocked(Tech.TechType.rags))
                        {
                            House ragHouse = SimManager.instance.sim.areas.FindHouseWithRag(factory.point, BuildingManager.instance.blueprints[(int)Building.Type.marketplace].serviceReach, this);
                            if (ragHouse != null)
                            {
                                actions.Add(new ActionCollectRag(this, ragHouse));
                                return;
                            }
                        }
                        if (missingMats[i] == Mats.Type.wood)
                        {
                            Point woodPoint = SimManager.instance.sim.areas.FindNearestResource(factory.point, Mats.Type.wood, MatManager.resourceSearchDistance);
                            if (woodPoint != null)
                            {
                                // The wood amount is limited by the factory's free wood storage
                                // and by the unit's free capacity. For example, 12 free in the
                                // factory and 5 free in the unit gives 5.
                                int amount = Mathf.Clamp(factory.storage.NumOfMats(Mats.Type.wood, MatContainer.MatAmountParam.freeStorage), 0, mats.TotalFreeCapacity());
                                actions.Add(new ActionGatherResourceFree(this, Mats.Type.wood, woodPoint, amount));
                                actions.Add(new ActionDeliverMats(this, factory, ActionDeliverMats.DeliverDirection.toBuilding, Mats.Type.wood, amount));
                                return;
                            }
                        }
                    }
                    LogisticTask task = DoLogistics(factory, missingMats);
                    if (task != null)
                    {
                        if (task.direction == ActionDeliverMats.DeliverDirection.fromBuilding)
                        {
                            // The inserts at 0 and 1 put the pickup ahead of the drop-off, and
                            // both run before anything already queued.
                            actions.Insert(0, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.fromBuilding, task.matType, task.amount));
                            actions.Insert(1, new ActionDeliverMats(this, factory, ActionDeliverMats.DeliverDirection.toBuilding, task.matType, task.amount));
                            return;
                        }
                        actions.Insert(0, new ActionDeliverMats(this, factory, ActionDeliverMats.DeliverDirection.fromBuilding, task.matType, task.amount));
                        actions.Insert(1, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.toBuilding, task.matType, task.amount));
                        return;
                    }
                }
            }
            if (blueprint.functionFirstAid)
            {
                // Healing duty needs some source of bandages: a stored bandageHeal value, a
                // carried bandage or bandages available at the station.
                if (bandageHeal > 0f || mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) > 0 || (workplace as StorageBuilding).storage.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.available) > 0)
                {
                    Unit patient = SimManager.instance.sim.areas.FindUnitToHeal(workplace.point, blueprint.serviceReach, this);
                    if (patient != null)
                    {
                        actions.Add(new ActionHeal(this, patient));
                        return;
                    }
                }
            }
            // Collecting only happens while the building's storage has room. Buildings with
            // infinite resources are simply worked, and the others send the unit out to gather.
            if (blueprint.functionResourceCollector && (workplace as StorageBuilding).storage.TotalFreeCapacity() > 0)
            {
                if (blueprint.infiniteResources)
                {
                    actions.Add(new ActionWork(this, workplace));
                    return;
                }
                actions.Add(new ActionGatherResource(this, workplace));
                return;
            }
            if (blueprint.functionFarm)
            {
                FarmBuilding farm = workplace as FarmBuilding;
                Building[] fields = farm.SupportBuildings();
                if (fields.Length != 0)
                {
                    foreach (Building building in fields)
                    {
                        FieldBuilding field = building as FieldBuilding;
                        // A field is watered when it is open, unclaimed (farmerID -1) and its
                        // growth equals minus the watering time. The unit uses carried water
                        // first. If its hands are full it disposes of goods, and otherwise it
                        // takes one water from the farm.
                        if (field.status == Building.Status.open && field.farmerID == -1 && field.growth == -ActionWaterField.wateringTime)
                        {
                            if (mats.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.stored) > 0)
                            {
                                actions.Add(new ActionWaterField(this, field));
                                return;
                            }
                            if (mats.TotalFreeCapacity() == 0)
                            {
                                DisposeOfMats();
                                return;
                            }
                            if (farm.storage.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.stored) > 0)
                            {
                                actions.Add(new ActionDeliverMats(this, workplace, ActionDeliverMats.DeliverDirection.fromBuilding, Mats.Type.water, 1));
                                actions.Add(new ActionWaterField(this, field));
                                return;
                            }
                        }
                        // A field is harvested when it is open, unclaimed, fully grown and the
                        // farm has room for food. A unit with full hands disposes of goods first.
                        if (field.status == Building.Status.open && field.farmerID == -1 && farm.storage.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.freeStorage) > 0 && field.growth >= FieldBuilding.growTime)
                        {
                            if (mats.TotalFreeCapacity() == 0)
                            {
                                DisposeOfMats();
                                return;
                            }
                            if (farm.storage.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.freeStorage) > 0)
                            {
                                actions.Add(new ActionHarvestField(this, field));
                                return;
                            }
                        }
                    }
                    // Fields under construction are built only while the farm holds water.
                    if (farm.storage.NumOfMats(Mats.Type.water, MatContainer.MatAmountParam.stored) > 0)
                    {
                        foreach (Building building in fields)
                        {
                            if (building.status == Building.Status.construction)
                            {
                                actions.Add(new ActionConstruct(this, building));
                                return;
                            }
                        }
                    }
                }
            }
            if (blueprint.functionCannon)
            {
                actions.Add(new ActionFireCannon(this, workplace));
                return;
            }
            if (blueprint.functionLogistics)
            {
                // An open depot first unloads what the unit carries: into the depot if it has
                // room, else to another storage in reach. If neither has room the carried amount
                // is removed outright. Only then does it plan a new run through DoLogistics.
                StorageBuilding depot = workplace as StorageBuilding;
                if (depot.status == Building.Status.open)
                {
                    for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
                    {
                        int carried = mats.NumOfMats(i, MatContainer.MatAmountParam.stored);
                        if (carried > 0)
                        {
                            if (depot.storage.NumOfMats(i, MatContainer.MatAmountParam.freeStorage) > 0)
                            {
                                actions.Insert(0, new ActionDeliverMats(this, depot, ActionDeliverMats.DeliverDirection.toBuilding, (Mats.Type)i, carried));
                                return;
                            }
                            StorageBuilding target = SimManager.instance.sim.areas.FindStorageToDeliverMat(depot, (Mats.Type)i, BuildingManager.routeReach);
                            if (target == null)
                            {
                                mats.RemoveMats((Mats.Type)i, carried);
                                return;
                            }
                            actions.Insert(0, new ActionDeliverMats(this, target, ActionDeliverMats.DeliverDirection.toBuilding, (Mats.Type)i, carried));
                            return;
                        }
                    }
                    LogisticTask task = DoLogistics(depot, null);
                    if (task != null)
                    {
                        if (task.isDepotTask)
                        {
                            if (task.direction == ActionDeliverMats.DeliverDirection.fromBuilding)
                            {
                                actions.Insert(0, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.fromBuilding, task.amounts));
                                actions.Insert(1, new ActionDeliverMats(this, depot, ActionDeliverMats.DeliverDirection.toBuilding, task.amounts));
                                return;
                            }
                            actions.Insert(0, new ActionDeliverMats(this, depot, ActionDeliverMats.DeliverDirection.fromBuilding, task.amounts));
                            actions.Insert(1, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.toBuilding, task.amounts));
                            return;
                        }
                        if (task.direction == ActionDeliverMats.DeliverDirection.fromBuilding)
                        {
                            actions.Insert(0, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.fromBuilding, task.matType, task.amount));
                            actions.Insert(1, new ActionDeliverMats(this, depot, ActionDeliverMats.DeliverDirection.toBuilding, task.matType, task.amount));
                            return;
                        }
                        actions.Insert(0, new ActionDeliverMats(this, depot, ActionDeliverMats.DeliverDirection.fromBuilding, task.matType, task.amount));
                        actions.Insert(1, new ActionDeliverMats(this, task.storageBuilding, ActionDeliverMats.DeliverDirection.toBuilding, task.matType, task.amount));
                        return;
                    }
                }
            }
            // The idle fallback: the unit goes to the building's move point for its movement type,
            // unless the player has it selected or the workplace is the city hall.
            if (!Select.instance.selectedUnits.Contains(this) && workplace.type != Building.Type.cityHall)
            {
                Point movePoint = workplace.MovePoint(GetBlueprint().movementType);
                if (movePoint != null && point != movePoint)
                {
                    MoveTo(movePoint, ActionMoveTo.MovePriority.low, null, true);
                }
            }
        }

        /// <summary>
        /// Depots first build tasks from their outgoing and incoming connections, one task per
        /// partner point, carrying several materials. If that yields nothing, or the building is
        /// not a depot, nearby storages are scanned per material through ProcessTask. The cheapest
        /// tasks come first, and a few of them may be skipped at random.
        /// </summary>
        private LogisticTask DoLogistics(StorageBuilding storage, Mats.Type[] onlyMats)
        {
            SimplePriorityQueue<LogisticTask, float> tasks = new SimplePriorityQueue<LogisticTask, float>();
            if (storage.GetBlueprint().functionDepot)
            {
                Dictionary<Point, LogisticTask> outTasks = new Dictionary<Point, LogisticTask>();
                int[] outLimits = new int[MatManager.NumOfMatTypes()];
                foreach (Connection connection in storage.connections)
                {
                    // Each outgoing connection is skipped when the depot holds none of that
                    // material, the target is missing, closed or has no room, or more is already
                    // on its way than the target has room for. Water units only serve ports.
                    int available = storage.storage.NumOfMats(connection.matType, MatContainer.MatAmountParam.stored);
                    if (available == 0) { continue; }
                    StorageBuilding target = BuildingManager.instance.GetBuilding(connection.toPoint, false) as StorageBuilding;
                    if (target == null || target.status != Building.Status.open) { continue; }
                    if (GetBlueprint().movementType == UnitBlueprint.MovementType.water && target.type != Building.Type.port) { continue; }
                    int free = target.storage.NumOfMats(connection.matType, MatContainer.MatAmountParam.freeStorage);
                    if (free == 0) { continue; }
                    int incoming = target.IncomingMats(connection.matType);
                    if (free < incoming) { continue; }
                    if (available > free)
                    {
                        available = free;
                    }
                    LogisticTask outTask;
                    if (!outTasks.ContainsKey(connection.toPoint))
                    {
                        outTask = new LogisticTask();
                        outTask.amounts = new int[MatManager.NumOfMatTypes()];
                        outTask.storageBuilding = target;
                        outTask.direction = ActionDeliverMats.DeliverDirection.toBuilding;
                        outTask.isDepotTask = true;
                        // Lower weight is taken first, so near targets with much room win. For
                        // example, a squared distance of 25 with 10 free gives 15.
                        outTask.weight = Point.SquareDist(storage.point, connection.toPoint) - free;
                        outTasks.Add(connection.toPoint, outTask);
                    }
                    else
                    {
                        outTask = outTasks[connection.toPoint];
                    }
                    // Records the depot's limit once per material. The total later caps a single
                    // load, so a free capacity of 20 with limits adding up to 12 carries 12.
                    if (outLimits[(int)connection.matType] == 0)
                    {
                        outLimits[(int)connection.matType] = storage.storage.GetLimit(connection.matType);
                    }
                    outTask.amounts[(int)connection.matType] = available;
                }
                int outLimitTotal = 0;
                foreach (int limit in outLimits)
                {
                    outLimitTotal += limit;
                }
                int outCarry = mats.TotalFreeCapacity();
                if (outLimitTotal < outCarry)
                {
                    outCarry = outLimitTotal;
                }
                foreach (LogisticTask outTask in outTasks.Values)
                {
                    int room = 0;
                    for (int i = 0; i < outTask.amounts.Length; i++)
                    {
                        if (outTask.amounts[i] > 0)
                        {
                            // Room is the target's free space summed over only the materials this
                            // task carries.
                            room += outTask.storageBuilding.storage.GetLimit((Mats.Type)i) - outTask.storageBuilding.storage.NumOfMats(i, MatContainer.MatAmountParam.stored);
                        }
                    }
                    int allAmounts = outTask.AllAmounts();
                    // A task is queued only if it fills a whole load or the target's whole room,
                    // which avoids small trips. Its amounts are then shared out to fit one load.
                    if (allAmounts >= outCarry || allAmounts >= room)
                    {
                        outTask.LevelAmounts(outCarry);
                        tasks.Enqueue(outTask, outTask.weight);
                    }
                }

                Dictionary<Point, LogisticTask> inTasks = new Dictionary<Point, LogisticTask>();
                int[] inLimits = new int[MatManager.NumOfMatTypes()];
                foreach (Connection connection in storage.inConnections)
                {
                    // Incoming connections mirror the outgoing ones. Here the depot is the
                    // receiver, so its own free space, incoming amount and room limit the pickup
                    // from the partner.
                    int free = storage.storage.NumOfMats(connection.matType, MatContainer.MatAmountParam.freeStorage);
                    if (free == 0 || connection.building.status != Building.Status.open) { continue; }
                    int incoming = storage.IncomingMats(connection.matType);
                    if (free < incoming) { continue; }
                    if (GetBlueprint().movementType == UnitBlueprint.MovementType.water && connection.building.type != Building.Type.port) { continue; }
                    int available = connection.building.storage.NumOfMats(connection.matType, MatContainer.MatAmountParam.stored);
                    if (available == 0) { continue; }
                    if (available > free)
                    {
                        available = free;
                    }
                    LogisticTask inTask;
                    if (!inTasks.ContainsKey(connection.building.point))
                    {
                        inTask = new LogisticTask();
                        inTask.amounts = new int[MatManager.NumOfMatTypes()];
                        inTask.storageBuilding = connection.building;
                        inTask.direction = ActionDeliverMats.DeliverDirection.fromBuilding;
                        inTask.isDepotTask = true;
                        inTask.weight = Point.SquareDist(storage.point, connection.building.point) - free;
                        inTasks.Add(connection.building.point, inTask);
                    }
                    else
                    {
                        inTask = inTasks[connection.building.point];
                    }
                    if (inLimits[(int)connection.matType] == 0)
                    {
                        inLimits[(int)connection.matType] = connection.building.storage.GetLimit(connection.matType);
                    }
                    inTask.amounts[(int)connection.matType] = available;
                }
                int inLimitTotal = 0;
                foreach (int limit in inLimits)
                {
                    inLimitTotal += limit;
                }
                int inCarry = mats.TotalFreeCapacity();
                if (inLimitTotal < inCarry)
                {
                    inCarry = inLimitTotal;
                }
                foreach (LogisticTask inTask in inTasks.Values)
                {
                    int room = 0;
                    for (int i = 0; i < inTask.amounts.Length; i++)
                    {
                        if (inTask.amounts[i] > 0)
                        {
                            room += storage.storage.GetLimit((Mats.Type)i) - storage.storage.NumOfMats(i, MatContainer.MatAmountParam.stored);
                        }
                    }
                    int allAmounts = inTask.AllAmounts();
                    if (allAmounts >= inCarry || allAmounts >= room)
                    {
                        inTask.LevelAmounts(inCarry);
                        tasks.Enqueue(inTask, inTask.weight);
                    }
                }
            }
            // The scan steps one area at a time over a square that reaches routeReach plus one
            // area beyond the building. It skips the building itself, depot-to-depot pairs,
            // non-ports when the building is a port, closed or destroyed buildings and anything
            // farther than routeReach.
            if (tasks.Count == 0)
            {
                for (int x = storage.point.x - BuildingManager.routeReach - Area.areaSize; x <= storage.point.x + BuildingManager.routeReach + Area.areaSize; x += Area.areaSize)
                {
                    for (int y = storage.point.y - BuildingManager.routeReach - Area.areaSize; y <= storage.point.y + BuildingManager.routeReach + Area.areaSize; y += Area.areaSize)
                    {
                        Area area = SimManager.instance.sim.areas.GetAreaFromWorldPoint(new Point(x, y));
                        if (area == null || area.buildings == null) { continue; }
                        for (int i = area.buildings.Count - 1; i >= 0; i--)
                        {
                            if (!(area.buildings[i] is StorageBuilding)) { continue; }
                            StorageBuilding candidate = area.buildings[i] as StorageBuilding;
                            if (candidate.point == storage.point) { continue; }
                            if (candidate.GetBlueprint().functionDepot && storage.GetBlueprint().functionDepot) { continue; }
                            if (storage.type == Building.Type.port && candidate.type != Building.Type.port) { continue; }
                            if (candidate.status != Building.Status.open || candidate.Health() == 0f) { continue; }
                            float dist = Point.Distance(storage.point, candidate.point);
                            if (dist > BuildingManager.routeReach) { continue; }
                            if (onlyMats == null)
                            {
                                // With no restriction every material index from 1 upward is tried,
                                // and index 0 is left out. A factory passes only its missing
                                // materials.
                                for (int m = 1; m < MatManager.NumOfMatTypes(); m++)
                                {
                                    ProcessTask(m, candidate, storage, dist, tasks);
                                }
                            }
                            else
                            {
                                for (int m = 0; m < onlyMats.Length; m++)
                                {
                                    ProcessTask((int)onlyMats[m], candidate, storage, dist, tasks);
                                }
                            }
                        }
                    }
                }
            }
            if (tasks.Count > 0)
            {
                if (tasks.Count == 1)
                {
                    return tasks.Dequeue();
                }
                // With more than one task, a random number of the cheapest tasks is dropped first.
                // The bound is clamped to at most 3 and at most count minus 1, so a task always
                // remains to be returned.
                int skip = SimRandom.Range(0, Mathf.Clamp(3, 0, tasks.Count - 1));
                for (int i = 0; i < skip; i++)
                {
                    tasks.Dequeue();
                }
                return tasks.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// When the building has disabled a material, any stock of it is pushed to the candidate
        /// using distance alone as the weight. Otherwise three rules may each queue a task: push to
        /// a consumer, pull from a producer, and even out fill levels between plain storages.
        /// </summary>
        private void ProcessTask(int ii, StorageBuilding candidate, StorageBuilding storage, float dist, SimplePriorityQueue<LogisticTask, float> tasks)
        {
            Mats.Type matType = (Mats.Type)ii;
            if (!candidate.GetBlueprint().storageDefaultValues[ii].allowed)
            {
                return;
            }
            if (!candidate.storage.enabled[ii])
            {
                return;
            }
            if (!storage.GetBlueprint().storageDefaultValues[ii].allowed)
            {
                return;
            }
            int storageStored = storage.storage.NumOfMats(ii, MatContainer.MatAmountParam.stored);
            int storageFree = storage.storage.NumOfMats(ii, MatContainer.MatAmountParam.freeStorage);
            // Fill is stored divided by limit for each side. The weights below use these fills so
            // that draining a full store into an emptier partner costs less.
            float storageFill = (float)storageStored / (float)storage.storage.NumOfMats(ii, MatContainer.MatAmountParam.limit);
            bool storageProduces = storage.ProducesMat(matType);
            bool storageConsumes = storage.ConsumesMat(matType);
            int candidateStored = candidate.storage.NumOfMats(ii, MatContainer.MatAmountParam.stored);
            int candidateFree = candidate.storage.NumOfMats(ii, MatContainer.MatAmountParam.freeStorage);
            float candidateFill = (float)candidateStored / (float)candidate.storage.NumOfMats(ii, MatContainer.MatAmountParam.limit);
            bool candidateProduces = candidate.ProducesMat(matType);
            bool candidateConsumes = candidate.ConsumesMat(matType);
            if (!storage.storage.enabled[ii])
            {
                if (storageStored > 0 && candidateFree > 0)
                {
                    LogisticTask task = new LogisticTask();
                    task.storageBuilding = candidate;
                    task.direction = ActionDeliverMats.DeliverDirection.toBuilding;
                    task.matType = matType;
                    task.amount = mats.TotalFreeCapacity();
                    task.weight = dist * taskDistReduction;
                    task.isDepotTask = false;
                    tasks.Enqueue(task, task.weight);
                }
                return;
            }
            if ((candidateConsumes || storageProduces) && candidateFree > 0 && storageStored > 0 && !storageConsumes && !candidateProduces)
            {
                LogisticTask task = new LogisticTask();
                task.storageBuilding = candidate;
                task.direction = ActionDeliverMats.DeliverDirection.toBuilding;
                task.matType = matType;
                task.amount = Mathf.Clamp(candidateFree, 0, storageStored);
                task.amount = Mathf.Clamp(task.amount, 0, mats.TotalFreeCapacity());
                task.isDepotTask = false;
                // For example, a distance of 10 adds 1.0, a building fill of 0.8 and a candidate
                // fill of 0.2 add 0.2 times 0.2, which is 0.04. An empty candidate subtracts 1,
                // and so does a stock larger than the unit can carry when capacity is above 3,
                // which favours those tasks.
                task.weight = dist * taskDistReduction + (1f - storageFill) * candidateFill;
                if (candidateStored == 0)
                {
                    task.weight -= 1;
                }
                if (mats.capacity > 3 && storageStored > mats.capacity)
                {
                    task.weight -= 1;
                }
                tasks.Enqueue(task, task.weight);
            }
            if ((candidateProduces || storageConsumes) && storageFree > 0 && candidateStored > 0 && !storageProduces && !candidateConsumes)
            {
                LogisticTask task = new LogisticTask();
                task.storageBuilding = candidate;
                task.direction = ActionDeliverMats.DeliverDirection.fromBuilding;
                task.matType = matType;
                task.amount = Mathf.Clamp(storageFree, 0, candidateStored);
                task.amount = Mathf.Clamp(task.amount, 0, mats.TotalFreeCapacity());
                task.isDepotTask = false;
                // Mirror of the push rule, with the two sides' fills swapped, the building's stock
                // checked for emptiness and the candidate's stock compared with capacity.
                task.weight = dist * taskDistReduction + (1f - candidateFill) * storageFill;
                if (storageStored == 0)
                {
                    task.weight -= 1;
                }
                if (mats.capacity > 3 && candidateStored > mats.capacity)
                {
                    task.weight -= 1;
                }
                tasks.Enqueue(task, task.weight);
            }
            if (candidate.GetBlueprint().functionStorage || storage.GetBlueprint().functionStorage)
            {
                if (candidateFree > 0 && storageStored > 0 && candidateFill < storageFill && !candidateProduces && !storageConsumes)
                {
                    // Half the difference between the two stocks. For example, 40 against 10 gives
                    // 15. Balancing happens only when this is at least half the unit's capacity,
                    // for example 5 for a capacity of 10, and the amount is clamped between 1 and
                    // the free capacity.
                    int half = (storageStored - candidateStored) / 2;
                    if (half >= mats.capacity / 2)
                    {
                        LogisticTask task = new LogisticTask();
                        task.storageBuilding = candidate;
                        task.direction = ActionDeliverMats.DeliverDirection.toBuilding;
                        task.matType = matType;
                        task.amount = Mathf.Clamp(half, 1, mats.TotalFreeCapacity());
                        task.isDepotTask = false;
                        task.weight = dist * taskDistReduction + (1f - storageFill) * candidateFill;
                        tasks.Enqueue(task, task.weight);
                    }
                }
                if (storageFree > 0 && candidateStored > 0 && storageFill < candidateFill && !candidateConsumes && !storageProduces)
                {
                    // The same balancing rule in the other direction, pulling from the fuller
                    // candidate into the emptier building.
                    int half = (candidateStored - storageStored) / 2;
                    if (half >= mats.capacity / 2)
                    {
                        LogisticTask task = new LogisticTask();
                        task.storageBuilding = candidate;
                        task.direction = ActionDeliverMats.DeliverDirection.fromBuilding;
                        task.matType = matType;
                        task.amount = Mathf.Clamp(half, 1, mats.TotalFreeCapacity());
                        task.isDepotTask = false;
                        task.weight = dist * taskDistReduction + (1f - candidateFill) * storageFill;
                        tasks.Enqueue(task, task.weight);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the live vehicle and crew references into IDs for saving, with -1 for no vehicle
        /// and an empty list for no crew, and lets each action prepare itself for saving.
        /// </summary>
        public void BeforeSave()
        {
            if (inVehicle != null)
            {
                _inVehicle = inVehicle.ID;
            }
            else
            {
                _inVehicle = -1;
            }
            _crew = new List<int>();
            if (crew != null)
            {
                foreach (Unit unit in crew)
                {
                    _crew.Add(unit.ID);
                }
            }
            foreach (Action action in actions)
            {
                action.BeforeSave();
            }
        }

        /// <summary>
        /// Clamps health to the blueprint maximum, registers the unit with the areas, drops null
        /// actions and relinks the rest to this unit. It then rejoins the workplace, rebuilds crew
        /// and vehicle links from IDs and resolves clashing weapons. Crew and vehicle lookups by ID
        /// need the other units to be loaded already, and missing ones are only logged.
        /// </summary>
        public void AfterLoad()
        {
            if (this.Health() > this.GetBlueprint().hitpoints)
            {
                _health = this.GetBlueprint().hitpoints;
            }
            SimManager.instance.sim.areas.RegisterUnit(this, null);
            mats.AfterLoad();
            for (int i = this.actions.Count - 1; i >= 0; i--)
            {
                if (this.actions[i] == null)
                {
                    this.actions.RemoveAt(i);
                }
                else
                {
                    this.actions[i].unit = this;
                    this.actions[i].AfterLoad();
                }
            }

            if (workPoint != null)
            {
                Building building = BuildingManager.instance.GetBuilding(workPoint, false); 
                if (building != null)
                {
                    // An over-full building is not rejoined. Because the workplace reference is
                    // empty after loading, SetWorkplace(null) then only clears workPoint and the
                    // queue.
                    if (building.workers.Count > building.GetBlueprint().workerCapacity)
                    {
                        SetWorkplace(null);
                    }
                    else
                    {
                        SetWorkplace(building);
                    }
                }
                
            }
            foreach (int unitID in _crew)
            {
                Unit unit = UnitManager.instance.GetUnit(unitID);
                if (unit == null)
                {
                    Debug.Log("no crew!");
                    continue;
                }
                AddCrew(unit);
            }
            if (_inVehicle > -1)
            {
                Unit vehicle = UnitManager.instance.GetUnit(_inVehicle);
                if (vehicle == null)
                {
                    Debug.Log("no vehicle!");
                }
                else
                {
                    this.inVehicle = vehicle;
                }
            }
            // The carry capacity is raised to at least the blueprint's basic capacity.
            if (mats.capacity < GetBlueprint().basicCapacity) { mats.capacity = GetBlueprint().basicCapacity; }
            // Ranged weapons are checked first, so a unit saved with both kinds keeps the ranged
            // weapon and loses the melee one, and the second check then finds nothing to remove.
            if (HasEquipment(Mats.Type.bow) || HasEquipment(Mats.Type.rifle) || HasEquipment(Mats.Type.granadeLauncher))
            {
                _equipment.Remove(Mats.Type.woodenBat);
                _equipment.Remove(Mats.Type.warhammer);
                _equipment.Remove(Mats.Type.shockBaton);
            }
            if (HasEquipment(Mats.Type.woodenBat) || HasEquipment(Mats.Type.warhammer) || HasEquipment(Mats.Type.shockBaton))
            {
                _equipment.Remove(Mats.Type.bow);
                _equipment.Remove(Mats.Type.rifle);
                _equipment.Remove(Mats.Type.granadeLauncher);
            }
        }

        /// <summary>
        /// Collects each material the building has available and that some other storage in route
        /// reach will take. One pair is picked at random, and a pickup from this building and a
        /// drop-off at the chosen target are queued ahead of everything else. Returns false when no
        /// material has a destination.
        /// </summary>
        public bool EmptyStorageBuilding(StorageBuilding storage)
        {
            List<StorageBuilding> targets = new List<StorageBuilding>();
            List<Mats.Type> mats = new List<Mats.Type>();
            
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                if (storage.storage.NumOfMats(i, MatContainer.MatAmountParam.available) == 0) { continue; }                
                StorageBuilding delivery = SimManager.instance.sim.areas.FindStorageToDeliverMat(storage, (Mats.Type) i, BuildingManager.routeReach);      
                if (delivery != null)
                {
                    targets.Add(delivery);
                    mats.Add((Mats.Type)i);
                }
            }

            if (targets.Count == 0)
            {
                return false;
            }            
            int randi = SimRandom.Range(0, targets.Count);
            actions.Insert(0, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.fromBuilding, mats[randi], this.mats.TotalFreeCapacity()));
            actions.Insert(1, new ActionDeliverMats(this, targets[randi], ActionDeliverMats.DeliverDirection.toBuilding, mats[randi], this.mats.TotalFreeCapacity()));
            return true;
        }

        /// <summary>
        /// Like EmptyStorageBuilding but inbound: only materials the building consumes and has room
        /// for are considered, and one of them is fetched from a supply source in reach.
        /// </summary>
        public bool SupplyStorage(StorageBuilding storage)
        {
            List<StorageBuilding> targets = new List<StorageBuilding>();
            List<Mats.Type> mats = new List<Mats.Type>();

            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                if (storage.storage.NumOfMats(i, MatContainer.MatAmountParam.freeStorage) == 0) { continue; }
                if (!storage.ConsumesMat((Mats.Type) i)) { continue; }
                StorageBuilding delivery = SimManager.instance.sim.areas.FindMaterialSupplySource(storage, (Mats.Type) i, BuildingManager.routeReach);
                if (delivery != null)
                {
                    targets.Add(delivery);
                    mats.Add((Mats.Type)i);
                }
            }

            if (targets.Count == 0)
            {
                return false;
            }
            int randi = SimRandom.Range(0, targets.Count);
            actions.Insert(0, new ActionDeliverMats(this, targets[randi], ActionDeliverMats.DeliverDirection.fromBuilding, mats[randi], this.mats.TotalFreeCapacity()));
            actions.Insert(1, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.toBuilding, mats[randi], this.mats.TotalFreeCapacity()));
            return true;
        }


        /// <summary>
        /// Adds up ushort values into an int, so the total is not limited to the ushort range.
        /// </summary>
        public static int IntArrayTotal(ushort[] array)
        {
            int total = 0;
            foreach (ushort i in array)
            {
                total += i;
            }
            return total;
        }

        /// <summary>
        /// Removes the given action from the queue, compared by reference. A null argument changes
        /// nothing.
        /// </summary>
        public void CompleteAction(Action action)
        {
            if (action != null)
            {
                actions.Remove(action);
            }
            action = null;
        }

        /// <summary>
        /// Dead units never move, and a vehicle without a seated driver ignores the order.
        /// Otherwise the queue is cleared first when asked, and the move is appended at the end.
        /// </summary>
        public void MoveTo(float destinationX, float destinationZ, ActionMoveTo.MovePriority priority, Action dependsOnIt, bool clearActions)
        {
            if (Health() == 0f)
            {
                return;
            }
            bool submitAction = true;
            if (!GetBlueprint().isPerson)
            {
                if (!HasDriver())
                {
                    submitAction = false;
                }
            }
            if (submitAction)
            {
                if (clearActions) { ClearActions(); }
                actions.Add(new ActionMoveTo(this, destinationX, destinationZ, priority, dependsOnIt));
            }
        }
        
        public void MoveTo(Point point, ActionMoveTo.MovePriority priority, Action dependsOnIt = null, bool clearActions = true)
        {
            // Adds SimRandom.Value01 to each cell coordinate, so repeated orders to one cell land
            // at slightly different spots.
            MoveTo(point.x + SimRandom.Value01(), point.y + SimRandom.Value01(), priority, dependsOnIt, clearActions);
        }

        public void MoveTo(Point point, ActionMoveTo.MovePriority priority, float randomSpread, Action dependsOnIt, bool clearActions)
        {
            // Aims at the cell centre and spreads by randomSpread. For example, a spread of 0.5
            // offsets each axis by the random value minus 0.5, times 0.5.
            MoveTo(point.x + 0.5f + (SimRandom.Value01() - 0.5f) * randomSpread, point.y + 0.5f + (SimRandom.Value01() - 0.5f) * randomSpread, priority, dependsOnIt, clearActions);
        }

        /// <summary>
        /// Same driver rule as MoveTo, but the move goes to the front, nothing is cleared and there
        /// is no health check.
        /// </summary>
        public void InsertMoveTo(float destinationX, float destinationZ, ActionMoveTo.MovePriority priority, Action dependsOnIt)
        {
            bool submitAction = true;
            if (!GetBlueprint().isPerson)
            {
                if (!HasDriver())
                {
                    submitAction = false;
                }
            }
            if (submitAction)
            {
                actions.Insert(0, new ActionMoveTo(this, destinationX, destinationZ, priority, dependsOnIt));
            }            
        }

        public void InsertMoveTo(Point point, ActionMoveTo.MovePriority priority, Action dependsOnIt = null)
        {
            bool submitAction = true;
            if (!GetBlueprint().isPerson)
            {
                if (!HasDriver())
                {
                    submitAction = false;
                }
            }
            if (submitAction)
            {
                actions.Insert(0, new ActionMoveTo(this, point.x + SimRandom.Value01(), point.y + SimRandom.Value01(), priority, dependsOnIt));
            }
            
        }

        public void InsertMoveTo(Point point, ActionMoveTo.MovePriority priority, float randomSpread, Action dependsOnIt)
        {
            bool submitAction = true;
            if (!GetBlueprint().isPerson)
            {
                if (!HasDriver())
                {
                    submitAction = false;
                }
            }
            if (submitAction)
            {
                actions.Insert(0, new ActionMoveTo(this, point.x + 0.5f + (SimRandom.Value01() - 0.5f) * randomSpread, point.y + 0.5f + (SimRandom.Value01() - 0.5f) * randomSpread, priority, dependsOnIt));
            }            
        }

        /// <summary>
        /// Moves next to toPoint rather than onto it, using a neighbour picked by the grid helper
        /// with fromPoint as the other reference. When no neighbour is found it falls back to
        /// toPoint itself.
        /// </summary>
        public void InsertMoveNextTo(Point fromPoint, Point toPoint, ActionMoveTo.MovePriority priority, float randomSpread, Action dependsOnIt)
        {
            bool submitAction = true;
            if (!GetBlueprint().isPerson)
            {
                if (!HasDriver())
                {
                    submitAction = false;
                }
            }
            if (submitAction)
            {
                Point special = Grid.Around8PointPreferNoBugs(toPoint, fromPoint, GetBlueprint().movementType);
                if (special == null) { special = toPoint; }
                actions.Insert(0, new ActionMoveTo(this, special.x + 0.5f + (SimRandom.Value01() - 0.5f) * randomSpread, special.y + 0.5f + (SimRandom.Value01() - 0.5f) * randomSpread, priority, dependsOnIt));
            }            
        }
        
        /// <summary>
        /// Picks a random neighbour cell the unit can move on and walks there with low priority.
        /// When no neighbour qualifies, nothing is queued.
        /// </summary>
        public void StepOut(bool clearActions = true)
        {
            Point around = Grid.Around8PointRandom(point, this.GetBlueprint().movementType);
            if (around != null)
            {
                Vector3 moveVec = Grid.PointToVec3(around) + SimRandom.RandomVec(0.25f) + Utils.halfVec;
                this.MoveTo(moveVec.x, moveVec.z, ActionMoveTo.MovePriority.low, null, clearActions);
            }
        }
        
        public Action CurrentAction()
        {            
            if (actions.Count == 0)
            {
                return null;
            }            
            return actions[0];
        }
        
        /// <summary>
        /// Any exception while reading the queue is reported as none, the same result as an empty
        /// queue.
        /// </summary>
        public Action.Type CurrentActionType()
        {
            try
            {
                if (actions.Count == 0)
                {
                    return Action.Type.none;
                }
                return actions[0].type;
            }
            catch (System.Exception)
            {
                return Action.Type.none;
            }
        }
        
        public bool ActionTypeScheduled(Action.Type type)
        {
            foreach (Action action in this.actions)
            {
                if (action.type == type)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Completes every queued action of the type, walking from the end. It does not remove them
        /// itself, so removal depends on what each action's Complete does.
        /// </summary>
        public void StopAllActionsOfType(Action.Type type)
        {
            for (int i = this.actions.Count - 1; i >= 0; i--)
            {
                if (this.actions[i].type == type) 
                {
                    this.actions[i].Complete();
                }
            }            
        }

        /// <summary>
        /// The hash uses only the ID, matching the == operator below, so units with equal IDs hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }
        
        public static bool operator ==(Unit left, Unit right)
        {
            // Pattern checks with is null do not call this operator again, which avoids recursion.
            // Two nulls are equal, and a null never equals a unit.
            if (left is null || right is null)
            {
                
                return left is null && right is null;
            }
            return left.ID == right.ID;
        }
        
        public static bool operator !=(Unit left, Unit right)
        {
            return !(left == right);
        }
        
        /// <summary>
        /// Lists the localized labels of all queued actions, separated by commas, or idle when the
        /// unit has neither actions nor a job. A second line shows the loaded rounds for each
        /// equipped ranged weapon.
        /// </summary>
        public string InfoText()
        {
            int num = Mathf.FloorToInt(this.Health());
            string info;
            if (CurrentAction() == null && GetWorkplace() == null)
            {
                info = Localize.Translate("Activity: idle");
            }
            else
            {
                info = Localize.Translate("Activity: ");
                for (int i = 0; i < actions.Count; i++)
                {
                    if (i == 0)
                    {
                        info += actions[i].InfoText();
                    }
                    else
                    {
                        info += "," + actions[i].InfoText();
                    }
                }
            }
            
            info += "\n";            
            if (HasEquipment(Mats.Type.bow))
            {
                info += string.Format("{0} {1} ", Localize.Translate("Arrows:"), this.arrows);
            }
            if (HasEquipment(Mats.Type.rifle))
            {
                info += string.Format("{0} {1} ", Localize.Translate("Bullets:"), this.bullets);
            }
            if (HasEquipment(Mats.Type.granadeLauncher))
            {
                info += string.Format("{0} {1} ", Localize.Translate("Granades:"), this.granades);
            }
            return info;
        }
        
        public Mats.Type[] EquipmentToArray()
        {
            return _equipment.ToArray();
        }
        
        public bool HasEquipment(Mats.Type equipment)
        {
            if (_equipment == null) { _equipment = new List<Mats.Type>(); }
            return _equipment.Contains(equipment);
        }
        
        /// <summary>
        /// Refuses an item that is already equipped or that the blueprint cannot equip. A backpack
        /// sets the carry capacity, elite armor replaces veteran armor, and a new melee weapon
        /// removes all ranged weapons and the reverse. Limits are then maxed and the spawner is
        /// told to update the unit's equipment.
        /// </summary>
        public bool AddEquipment(Mats.Type equipment)
        {
            if (HasEquipment(equipment))
            {
                return false;
            }
            if (!GetBlueprint().equipable.Contains(equipment))
            {
                return false;
            }
            _equipment.Add(equipment);
            if (equipment == Mats.Type.backpack)
            {
                mats.capacity = EquipmentManager.instance.blueprints[0].carryCapacity;
            }
            if (equipment == Mats.Type.eliteArmor)
            {
                if (_equipment.Contains(Mats.Type.veteranArmor))
                {
                    _equipment.Remove(Mats.Type.veteranArmor);
                }
            }
            switch (equipment)
            {
                case Mats.Type.woodenBat:
                case Mats.Type.warhammer:
                case Mats.Type.shockBaton:
                    {                        
                        _equipment.Remove(Mats.Type.bow);
                        _equipment.Remove(Mats.Type.rifle);
                        _equipment.Remove(Mats.Type.granadeLauncher);
                        break;
                    }
            }
            switch (equipment)
            {
                case Mats.Type.bow:
                case Mats.Type.rifle:
                case Mats.Type.granadeLauncher:
                    {
                        _equipment.Remove(Mats.Type.woodenBat);
                        _equipment.Remove(Mats.Type.warhammer);
                        _equipment.Remove(Mats.Type.shockBaton);
                        break;
                    }
            }
            mats.MaxAllLimits();
            Ground.instance.unitSpawner.UpdateEquipment(this);
            return true;
        }
        
        public void RemoveEquipment(Mats.Type equipment)
        {
            if (HasEquipment(equipment))
            {
                _equipment.Remove(equipment);
                Ground.instance.unitSpawner.UpdateEquipment(this);
            }
        }
        
        /// <summary>
        /// Allows any item the blueprint can equip that is not already held, whose tech is unlocked
        /// and that is not veteran armor over elite armor.
        /// </summary>
        public bool CanEquip(Mats.Type type)
        {
            if (!GetBlueprint().equipable.Contains(type))
            {
                return false;
            }
            if (_equipment.Contains(type))
            {
                return false;
            }
            if (MatManager.instance.blueprints[(int)type].dependsOnTech != Tech.TechType.none)
            {
                if (!Tech.instance.TechIsUnlocked(MatManager.instance.blueprints[(int)type].dependsOnTech))
                {
                    return false;
                }
            }
            if (type == Mats.Type.veteranArmor)
            {
                if (_equipment.Contains(Mats.Type.eliteArmor))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same checks as CanEquip, but it also refuses a weaker weapon of a kind already held. For
        /// example, no bat over a warhammer or shock baton, and no bow over a rifle or grenade
        /// launcher.
        /// </summary>
        public bool ShouldEquip(Mats.Type type)
        {
            if (!GetBlueprint().equipable.Contains(type))
            {
                return false;
            }
            if (_equipment.Contains(type))
            {
                return false;
            }
            if (MatManager.instance.blueprints[(int)type].dependsOnTech != Tech.TechType.none)
            {
                if (!Tech.instance.TechIsUnlocked(MatManager.instance.blueprints[(int)type].dependsOnTech))
                {
                    return false;
                }
            }
            if (type == Mats.Type.veteranArmor)
            {
                if (_equipment.Contains(Mats.Type.eliteArmor))
                {
                    return false;
                }
            }
            if (type == Mats.Type.woodenBat)
            {
                if (_equipment.Contains(Mats.Type.shockBaton) || _equipment.Contains(Mats.Type.warhammer))
                {
                    return false;
                }
            }
            if (type == Mats.Type.warhammer)
            {
                if (_equipment.Contains(Mats.Type.shockBaton))
                {
                    return false;
                }
            }
            if (type == Mats.Type.bow)
            {
                if (_equipment.Contains(Mats.Type.rifle) || _equipment.Contains(Mats.Type.granadeLauncher))
                {
                    return false;
                }
            }
            if (type == Mats.Type.rifle)
            {
                if (_equipment.Contains(Mats.Type.granadeLauncher))
                {
                    return false;
                }
            }
            return true;
        }
                
        public int EquipmentCount()
        {
            return _equipment.Count;
        }
        
        /// <summary>
        /// Returns 2 for elite armor, 1 for veteran armor and 0 for none, and elite wins when both
        /// are present.
        /// </summary>
        public int ArmorEquipmentIndex()
        {
            if (_equipment.Contains(Mats.Type.eliteArmor))
            {
                return 2;
            }
            if (_equipment.Contains(Mats.Type.veteranArmor))
            {
                return 1;
            }
            return 0;
        }
        
        /// <summary>
        /// Vehicles deal no melee damage. For persons, the blueprint's basic damage plus the bonus
        /// of the single best melee weapon is returned, with the shock baton first, then the
        /// warhammer, then the bat.
        /// </summary>
        public float MeleeDamage()
        {
            if (GetBlueprint().isVehicle)
            {
                return 0f;
            }
            float meleeDamage = GetBlueprint().basicDamage; 
            if (HasEquipment(Mats.Type.shockBaton))
            {
                return meleeDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.shockBaton).meleeDamage;
            }
            if (HasEquipment(Mats.Type.warhammer))
            {
                return meleeDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.warhammer).meleeDamage;
            }
            if (HasEquipment(Mats.Type.woodenBat))
            {
                return meleeDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.woodenBat).meleeDamage;
            }
            return meleeDamage;
        }
        
        /// <summary>
        /// A unit's own best ranged weapon gives basic damage plus that weapon's ranged damage.
        /// When ammo counts, an unloaded weapon is passed over for the next one. With no usable
        /// weapon, the crew's ranged damage is summed, so riders with 4 and 6 give 10.
        /// </summary>
        public float RangedDamage(bool considerAmmo = false)
        {
            if (considerAmmo)
            {
                if (HasEquipment(Mats.Type.granadeLauncher))
                {
                    if (granades > 0)
                        return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.granadeLauncher).rangedDamage;
                }
                if (HasEquipment(Mats.Type.rifle))
                {
                    if (bullets > 0)
                        return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.rifle).rangedDamage;
                }
                if (HasEquipment(Mats.Type.bow))
                {
                    if (arrows > 0)
                        return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.bow).rangedDamage;
                }
                if (crew != null)
                {
                    if (crew.Count > 0)
                    {
                        float rangedDamage = 0f;
                        foreach (Unit unit in crew)
                        {
                            float unitRanged = unit.RangedDamage(considerAmmo);
                            rangedDamage += unitRanged;                            
                        }
                        if (rangedDamage > 0f) { return rangedDamage; }
                    }
                }
            }
            else
            {
                if (HasEquipment(Mats.Type.granadeLauncher))
                    return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.granadeLauncher).rangedDamage;
                if (HasEquipment(Mats.Type.rifle))
                    return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.rifle).rangedDamage;
                if (HasEquipment(Mats.Type.bow))
                    return GetBlueprint().basicDamage + EquipmentManager.instance.GetBlueprint(Mats.Type.bow).rangedDamage;
                if (crew != null)
                {
                    if (crew.Count > 0)
                    {
                        float rangedDamage = 0f;
                        foreach (Unit unit in crew)
                        {
                            float unitRanged = unit.RangedDamage(considerAmmo);
                            rangedDamage += unitRanged;
                        }
                        if (rangedDamage > 0f) { return rangedDamage; }
                    }
                }
            }
            return 0f;
        }
        
        public bool MeleeOrRangedFighter(bool considerAmmo)
        {
            if (RangedDamage(considerAmmo) > 0f)
            {
                return true;
            }
            if (MeleeDamage() > 0f)
            {
                return true;
            }
            return false;
        }

        public bool IsRanged()
        {
            return HasEquipment(Mats.Type.bow) || HasEquipment(Mats.Type.rifle) || HasEquipment(Mats.Type.granadeLauncher);
        }

        public bool IsMelee()
        {
            return HasEquipment(Mats.Type.woodenBat) || HasEquipment(Mats.Type.warhammer) || HasEquipment(Mats.Type.shockBaton);
        }
        
        /// <summary>
        /// A wall workplace adds 3 to the best weapon's range. Without a ranged weapon, the unit
        /// takes the longest range among its crew, each computed with that member's own workplace
        /// bonus.
        /// </summary>
        public int RangedRange()
        {
            int increase = 0;
            Building workplace = GetWorkplace();
            if (workplace != null)
            {
                if (workplace.GetBlueprint().functionWall)
                {
                    increase = 3;
                }
            }
            if (HasEquipment(Mats.Type.granadeLauncher))
                return EquipmentManager.instance.GetBlueprint(Mats.Type.granadeLauncher).rangedRange + increase;
            if (HasEquipment(Mats.Type.rifle))
                return EquipmentManager.instance.GetBlueprint(Mats.Type.rifle).rangedRange + increase;
            if (HasEquipment(Mats.Type.bow))
                return EquipmentManager.instance.GetBlueprint(Mats.Type.bow).rangedRange + increase;
            if (crew != null)
            {
                if (crew.Count > 0)
                {
                    int crewRange = 0;
                    foreach (Unit unit in crew)
                    {
                        int range = unit.RangedRange();
                        if (range > crewRange)
                        {
                            crewRange = range;
                        }
                    }
                    if (crewRange > 0) { return crewRange; }
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Returns the best equipped ranged weapon whether or not it is loaded. LookForAmmo uses it
        /// to decide which ammo to request.
        /// </summary>
        public Mats.Type RangedWeapon()
        {
            if (HasEquipment(Mats.Type.granadeLauncher))
            {
                return Mats.Type.granadeLauncher;
            }
            if (HasEquipment(Mats.Type.rifle))
            {
                return Mats.Type.rifle;
            }
            if (HasEquipment(Mats.Type.bow))
            {
                return Mats.Type.bow;
            }
            return Mats.Type.none;
        }

        public Mats.Type RangedWeaponWithAmmo()
        {
            if (HasEquipment(Mats.Type.granadeLauncher))
            {
                if (granades > 0)
                {
                    return Mats.Type.granadeLauncher;
                }
            }
            if (HasEquipment(Mats.Type.rifle))
            {
                if (bullets > 0)
                {
                    return Mats.Type.rifle;
                }
            }
            if (HasEquipment(Mats.Type.bow))
            {
                if (arrows > 0)
                {
                    return Mats.Type.bow;
                }
            }
            return Mats.Type.none;
        }
        
        public Mats.Type MeleeWeapon()
        {
            if (HasEquipment(Mats.Type.shockBaton))
            {
                return Mats.Type.shockBaton;
            }
            if (HasEquipment(Mats.Type.warhammer))
            {
                return Mats.Type.warhammer;
            }
            if (HasEquipment(Mats.Type.woodenBat))
            {
                return Mats.Type.woodenBat;
            }
            return Mats.Type.none;
        }
        
        /// <summary>
        /// Adds the unit's base armor to the armor of the building on its tile, checking its own
        /// workplace first and otherwise any building at the point. It also adds the best armor
        /// piece, the best melee weapon's defense and, when seated, the vehicle's full Armor.
        /// </summary>
        public float Armor()
        {
            float armor = GetBlueprint().basicArmor;
            if (workplace != null && point == workplace.point)
            {                
                armor += workplace.GetBlueprint().armor;
            }
            else
            {
                Building building = BuildingManager.instance.GetBuilding(point);
                if (building != null)
                {
                    armor += building.GetBlueprint().armor;
                }
            }
            if (HasEquipment(Mats.Type.eliteArmor))
            {
                armor += EquipmentManager.instance.GetBlueprint(Mats.Type.eliteArmor).defense;
            }
            else if (HasEquipment(Mats.Type.veteranArmor))
            {
                armor += EquipmentManager.instance.GetBlueprint(Mats.Type.veteranArmor).defense;
            }
            if (HasEquipment(Mats.Type.shockBaton))
            {                
                armor += EquipmentManager.instance.GetBlueprint(Mats.Type.shockBaton).defense;
            }
            else if (HasEquipment(Mats.Type.warhammer))
            {
                armor += EquipmentManager.instance.GetBlueprint(Mats.Type.warhammer).defense;
            }
            else if (HasEquipment(Mats.Type.woodenBat))
            {
                armor += EquipmentManager.instance.GetBlueprint(Mats.Type.woodenBat).defense;
            }
            if (IsSeatedCrew())
            {
                armor += inVehicle.Armor();
            }
            return armor;
        }
        
        public float Speed()
        {
            return GetBlueprint().speed;
        }
        
        /// <summary>
        /// For each carried material a deposit within 20 cells is looked up, and the last one found
        /// receives all carried goods in a single delivery. If no deposit takes anything, all
        /// carried goods are destroyed.
        /// </summary>
        public void DisposeOfMats()
        {
            StorageBuilding storage = null;
            int[] mats = new int[MatManager.NumOfMatTypes()];
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                if (this.mats.NumOfMats(i, MatContainer.MatAmountParam.stored) > 0)
                {
                    StorageBuilding deposit = SimManager.instance.sim.areas.LookForMatDeposit(point, 20, (Mats.Type) i, this.mats.NumOfMats(i, MatContainer.MatAmountParam.stored));
                    if (deposit != null)
                    {
                        storage = deposit;
                    }
                }
                mats[i] = this.mats.NumOfMats(i, MatContainer.MatAmountParam.stored);
            }
            if (storage != null)
            { 
                actions.Insert(0, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.toBuilding, mats));
            }
            else
            {
                this.mats.DestroyAllMats();
            }
        }
        
        /// <summary>
        /// The single-material form delivers the whole carried amount of one type to a deposit
        /// within 20 cells, or destroys that type when none is found.
        /// </summary>
        public void DisposeOfMats(Mats.Type matType)
        {
            int total = this.mats.NumOfMats(matType, MatContainer.MatAmountParam.stored);
            if (total == 0)
            {
                return;
            }
            StorageBuilding storage = SimManager.instance.sim.areas.LookForMatDeposit(point, 20, matType, total);
            if (storage != null)
            {
                actions.Insert(0, new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.toBuilding, matType, total));
            }
            else
            {
                this.mats.DestroyMatsOfType(matType);
            }
        }
        
        /// <summary>
        /// The melee and ranged filters accept only persons. Melee also requires zero ranged
        /// damage, so a unit with a ranged weapon never passes it. considerAmmo decides whether
        /// empty ranged weapons still count.
        /// </summary>
        public bool Filter(UnitFilter filter, bool considerAmmo = false)
        {
            float rangedDamage = RangedDamage(considerAmmo);
            float meleeDamage = MeleeDamage();
            switch (filter)
            {
                case UnitFilter.military:
                    {
                        return !GetBlueprint().isNonMilitary;
                    }
                case UnitFilter.melee:
                    {
                        if (!GetBlueprint().isPerson)
                        {
                            return false;
                        }
                        return meleeDamage > 0f && rangedDamage == 0f; 
                    }
                case UnitFilter.ranged:
                    {
                        if (!GetBlueprint().isPerson)
                        {
                            return false;
                        }
                        return rangedDamage > 0f;
                    }
                case UnitFilter.nonMilitary:
                    {
                        return GetBlueprint().isNonMilitary;
                    }
                case UnitFilter.housekeeper:
                    {
                        return type == Type.housekeeper;
                    }
                case UnitFilter.soldier:
                    {
                        return type == Type.recruit || type == Type.veteran;
                    }
                case UnitFilter.vehicle:
                    {
                        return GetBlueprint().isVehicle;
                    }
                case UnitFilter.recruit:
                    {
                        return type == Type.recruit;
                    }
                case UnitFilter.veteran:
                    {
                        return type == Type.veteran;
                    }
                case UnitFilter.elite:
                    {
                        return type == Type.elite;
                    }
                default:
                    {
                        Debug.LogError("not implemented");
                        return false;
                    }
            }
        }
        
        /// <summary>
        /// Every filter must pass, and an empty array passes. All filters are evaluated, even after
        /// one has already failed.
        /// </summary>
        public bool Filter(UnitFilter[] filters, bool considerAmmo)
        {
            bool result = true;
            foreach (UnitFilter filter in filters)
            {
                if (!Filter(filter, considerAmmo))
                {
                    result = false;
                }
            }            
            return result;
        }
        
        /// <summary>
        /// Only the listed items add to the base of 1. For example, a veteran with veteran armor
        /// and a rifle scores 1 + 1 + 1 + 2 = 5, and a dead unit scores 0.
        /// </summary>
        public int GetMilitaryStrength()
        {
            if (Health() == 0f)
            {
                return 0;
            }
            int strength = 1;
            if (type == Unit.Type.veteran)
            {
                strength += 1;
            }
            if (HasEquipment(Mats.Type.veteranArmor))
            {
                strength += 1;
            }
            if (HasEquipment(Mats.Type.rifle))
            {
                strength += 2;
            }
            else if (HasEquipment(Mats.Type.bow))
            {
                strength += 1;
            }
            if (HasEquipment(Mats.Type.woodenBat))
            {
                strength += 1;
            }
            return strength;
        }
        
        /// <summary>
        /// Only the first equipped ranged weapon decides, in the order grenade launcher, rifle,
        /// bow. It is out of ammo when both its loaded rounds and its carried refills are zero.
        /// </summary>
        public bool OutOfAmmo()
        {
            if (RangedDamage(false) == 0f)
            {
                return false;
            }
            if (HasEquipment(Mats.Type.granadeLauncher))
            {
                if (granades == 0 && mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0)
                    return true;
                return false;
            }
            if (HasEquipment(Mats.Type.rifle))
            {
                if (bullets == 0 && mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0)
                    return true;
                return false;
            }
            if (HasEquipment(Mats.Type.bow))
            {
                if (arrows == 0 && mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0)
                    return true;
                return false;
            }
            return false;
        }
        
        /// <summary>
        /// True only when the blueprint lists ready supplies and the unit carries none of them. An
        /// empty list never counts as out of supplies.
        /// </summary>
        public bool NoSupplies()
        {
            UnitBlueprint blueprint = GetBlueprint();
            if (blueprint.readySupplies.Count == 0)
            {
                return false;
            }
            
            for (int i = 0; i < blueprint.readySupplies.Count; i++)
            {
                if (this.mats.NumOfMats(blueprint.readySupplies[i], MatContainer.MatAmountParam.stored) > 0)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Tries a fixed ladder of needs and stops at the first trip it manages to queue: elite or
        /// veteran upgrades, then a backpack, ammo and bandages for persons. After that come stock
        /// items for carts, trucks and balloons, and explosives for tanks. Ranged units are sent to
        /// firing ranges and melee units to fitting stations.
        /// </summary>
        public void Resupply()
        {            
            if (type == Unit.Type.elite)
            {
                if (!HasEquipment(Mats.Type.eliteArmor))
                {
                    if (IsRanged())
                    {
                        if (ResupplyRanged(Mats.Type.eliteArmor)) { 
                            return; 
                        }
                    }
                    if (IsMelee())
                    {   
                        if (ResupplyMelee(Mats.Type.eliteArmor)) { return; }
                    }
                }
                if (HasEquipment(Mats.Type.bow) || HasEquipment(Mats.Type.rifle))
                {
                    if (!HasEquipment(Mats.Type.granadeLauncher))
                    {
                        if (ResupplyRanged(Mats.Type.granadeLauncher)) { return; }
                    }
                }
                if (HasEquipment(Mats.Type.bow))
                {
                    if (!HasEquipment(Mats.Type.rifle))
                    {
                        if (ResupplyRanged(Mats.Type.rifle)) { return; }
                    }
                }
                if (HasEquipment(Mats.Type.woodenBat) || HasEquipment(Mats.Type.warhammer))
                {
                    if (!HasEquipment(Mats.Type.shockBaton))
                    {
                        if (ResupplyMelee(Mats.Type.shockBaton)) { return; }
                    }
                }
                if (HasEquipment(Mats.Type.woodenBat))
                {
                    if (!HasEquipment(Mats.Type.warhammer))
                    {
                        if (ResupplyMelee(Mats.Type.warhammer)) { return; }
                    }
                }                
            }
            if (type == Unit.Type.veteran)
            {
                if (!HasEquipment(Mats.Type.veteranArmor))
                {
                    if (IsRanged())
                    {                        
                        if (ResupplyRanged(Mats.Type.veteranArmor)) { return; }
                    }
                    if (IsMelee())
                    {
                        if (ResupplyMelee(Mats.Type.veteranArmor)) { return; }
                    }
                }
                if (HasEquipment(Mats.Type.bow))
                {
                    if (!HasEquipment(Mats.Type.rifle))
                    {
                        if (ResupplyRanged(Mats.Type.rifle)) { return; }
                    }
                }
                if (HasEquipment(Mats.Type.woodenBat))
                {
                    if (!HasEquipment(Mats.Type.warhammer))
                    {
                        if (ResupplyMelee(Mats.Type.warhammer)) { return; }
                    }
                }
            }
            if (GetBlueprint().isPerson)
            {
                if (!HasEquipment(Mats.Type.backpack))
                {
                    if (IsRanged())
                    {                        
                        if (ResupplyRanged(Mats.Type.backpack)) { return; }
                    }
                }
                if (!HasEquipment(Mats.Type.backpack))
                {
                    if (IsMelee())
                    {                        
                        if (ResupplyMelee(Mats.Type.backpack)) { return; }
                    }
                }
                if (HasEquipment(Mats.Type.granadeLauncher))
                {
                    // A refill trip is wanted when either the loaded rounds or the spare ammo
                    // carried for the weapon are at zero.
                    if (granades == 0 || mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0)
                    {
                        if (ResupplyRanged(Mats.Type.explosives)) { return; }
                    }
                }
                if (HasEquipment(Mats.Type.rifle))
                {
                    if (bullets == 0 || mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0)
                    {
                        if (ResupplyRanged(Mats.Type.ammoBox)) { return; }
                    }
                }
                if (HasEquipment(Mats.Type.bow))
                {
                    if (arrows == 0 || mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0)
                    {
                        if (ResupplyRanged(Mats.Type.quiver)) { return; }
                    }
                }
                if (mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0)
                {
                    if (IsRanged())
                    {                        
                        if (ResupplyRanged(Mats.Type.bandage)) { return; }
                    }
                    if (IsMelee())
                    {                        
                        if (ResupplyMelee(Mats.Type.bandage)) { return; }
                    }
                }
            }
            if (type == Type.cart || type == Type.truck || type == Type.baloon)
            {
                if (mats.TotalFreeCapacity() > 0)
                {
                    if (mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0)
                    {
                        if (Resupply(Mats.Type.bandage)) { return; }
                    }
                    if (mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0)
                    {
                        if (Resupply(Mats.Type.quiver)) { return; }
                    }
                    if (mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0)
                    {
                        if (Resupply(Mats.Type.ammoBox)) { return; }
                    }
                    if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0)
                    {
                        if (Resupply(Mats.Type.explosives)) { return; }
                    }
                }
            }
            if (type == Type.tank)
            {
                if (mats.TotalFreeCapacity() > 0)
                {
                    if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0)
                    {
                        // A tank returns here whether or not the explosives trip could be queued.
                        Resupply(Mats.Type.explosives);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Looks for a storage within 50 cells holding the material. The storage decides which
        /// ready supplies to hand over. The pickup is queued at the head and a move to a random
        /// neighbouring tile right after it.
        /// </summary>
        public bool Resupply(Mats.Type type)
        {
            StorageBuilding storage;
            if (SimManager.instance.sim.areas.LookForResourceInBuildings(point, 50, type, out storage))
            {
                int[] supplyMats = storage.ReadySupplyMats(this);
                ActionDeliverMats action = new ActionDeliverMats(this, storage, ActionDeliverMats.DeliverDirection.fromBuilding, supplyMats);                
                actions.Insert(0, action);
                Point point = Grid.Around8PointRandom(storage.point, GetBlueprint().movementType);
                if (point != null)
                {
                    actions.Insert(1, new ActionMoveTo(this, point, ActionMoveTo.MovePriority.low, null));
                }                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Goes through the firing ranges within 30 cells in the order they are returned, and
        /// queues an equip visit at the first one that has the item available. Returns false when
        /// none has it.
        /// </summary>
        public bool ResupplyRanged(Mats.Type type)
        {
            Building[] firingRanges = BuildingManager.instance.FindClosestBuildingsInRange(point, 30, Building.Type.firingRange);
            for (int i = 0; i < firingRanges.Length; i++)
            {
                Building firingRange = firingRanges[i];
                StorageBuilding supplier = firingRange as StorageBuilding;
                if (supplier.storage.NumOfMats(type, MatContainer.MatAmountParam.available) > 0)
                {                                        
                    actions.Insert(0, new ActionEquip(this, firingRange));
                    Point point = Grid.Around8PointRandom(firingRange.point, GetBlueprint().movementType);
                    if (point != null)
                    {
                        actions.Insert(1, new ActionMoveTo(this, point, ActionMoveTo.MovePriority.low, null));
                    }                    
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Same as ResupplyRanged but searches fitting stations, even though the local variable
        /// names still say firing range.
        /// </summary>
        public bool ResupplyMelee(Mats.Type type)
        {
            Building[] firingRanges = BuildingManager.instance.FindClosestBuildingsInRange(point, 30, Building.Type.fittingStation);
            for (int i = 0; i < firingRanges.Length; i++)
            {
                Building firingRange = firingRanges[i];
                StorageBuilding supplier = firingRange as StorageBuilding;
                if (supplier.storage.NumOfMats(type, MatContainer.MatAmountParam.available) > 0)
                {
                    actions.Insert(0, new ActionEquip(this, firingRange));
                    Point point = Grid.Around8PointRandom(firingRange.point, GetBlueprint().movementType);
                    if (point != null)
                    {
                        actions.Insert(1, new ActionMoveTo(this, point, ActionMoveTo.MovePriority.low, null));
                    }                    
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Mirrors the conditions in Resupply without looking for any building, so true means a
        /// need exists but does not guarantee that Resupply can queue a trip.
        /// </summary>
        public bool Resupplyable()
        {
            if (type == Unit.Type.elite)
            {
                if (!HasEquipment(Mats.Type.eliteArmor))
                {
                    if (IsRanged())
                    {
                        return true; 
                    }
                    if (IsMelee())
                    {
                        return true; 
                    }
                }
                if (HasEquipment(Mats.Type.bow) || HasEquipment(Mats.Type.rifle))
                {
                    if (!HasEquipment(Mats.Type.granadeLauncher))
                    {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.bow))
                {
                    if (!HasEquipment(Mats.Type.rifle))
                    {
                        return true; 
                    }
                }
                if (HasEquipment(Mats.Type.woodenBat) || HasEquipment(Mats.Type.warhammer))
                {
                    if (!HasEquipment(Mats.Type.shockBaton))
                    {
                        return true; 
                    }
                }
                if (HasEquipment(Mats.Type.woodenBat))
                {
                    if (!HasEquipment(Mats.Type.warhammer))
                    {
                        return true; 
                    }
                }
            }
            if (type == Unit.Type.veteran)
            {
                if (!HasEquipment(Mats.Type.veteranArmor))
                {
                    if (IsRanged())
                    {
                        return true;
                    }
                    if (IsMelee())
                    {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.bow))
                {
                    if (!HasEquipment(Mats.Type.rifle))
                    {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.woodenBat))
                {
                    if (!HasEquipment(Mats.Type.warhammer))
                    {
                        return true;
                    }
                }
            }
            if (GetBlueprint().isPerson)
            {
                if (!HasEquipment(Mats.Type.backpack))
                {
                    if (IsRanged())
                    {
                        return true; 
                    }
                }
                if (!HasEquipment(Mats.Type.backpack))
                {
                    if (IsMelee())
                    {

                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.granadeLauncher))
                {
                    if (granades == 0 || mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0)
                    {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.rifle))
                {
                    if (bullets == 0 || mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0)
                    {
                        return true;
                    }
                }
                if (HasEquipment(Mats.Type.bow))
                {
                    if (arrows == 0 || mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0)
                    {
                        return true;
                    }
                }
                if (mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0)
                {
                    if (IsRanged())
                    {
                        return true; 
                    }
                    if (IsMelee())
                    {
                        return true; 
                    }
                }
            }
            if (type == Type.cart || type == Type.truck || type == Type.baloon)
            {
                if (mats.TotalFreeCapacity() > 0)
                {
                    if (mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0)
                    {
                        return true; 
                    }
                    if (mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0)
                    {
                        return true; 
                    }
                    if (mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0)
                    {
                        return true; 
                    }
                    if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0)
                    {
                        return true; 
                    }
                }
            }
            if (type == Type.tank)
            {
                if (mats.TotalFreeCapacity() > 0)
                {
                    if (mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Follows the rally chain from the building at the point, stopping at a closed building or
        /// one already visited, which prevents endless loops. If no building is found the unit just
        /// moves to the point. Otherwise it visits each building in turn, with extra steps at
        /// fitting buildings, vehicle factories and ports.
        /// </summary>
        public void RallyTo(Point point, bool clearActions)
        {            
            List<Building> buildingPoints = new List<Building>();
            Building building = BuildingManager.instance.GetBuilding(point);
            while (building != null)
            {
                if ((building.status != Building.Status.open) || (buildingPoints.Contains(building)))
                {
                    break;
                }
                buildingPoints.Add(building);
                if (building.rallyPoint != building.point)
                {
                    building = BuildingManager.instance.GetBuilding(building.rallyPoint);
                }
                else
                {
                    building = null;
                }
            }
            if (buildingPoints.Count == 0)
            {
                MoveTo(point, ActionMoveTo.MovePriority.low, 1f, null, clearActions);
                return;
            }
            for (int i = 0; i < buildingPoints.Count; i++)
            {                
                actions.Add(new ActionMoveTo(this, buildingPoints[i].point.x + SimRandom.Value01(), buildingPoints[i].point.y + SimRandom.Value01(), ActionMoveTo.MovePriority.low, null));
                // At a fitting building, persons equip and vehicles that have ready supplies load
                // them.
                if (buildingPoints[i].GetBlueprint().functionFitting)
                {
                    if (GetBlueprint().isPerson)
                    {
                        actions.Add(new ActionEquip(this, buildingPoints[i]));
                    }
                    if (GetBlueprint().isVehicle)
                    {
                        if (GetBlueprint().readySupplies.Count > 0)
                        {
                            StorageBuilding storageTarget = buildingPoints[i] as StorageBuilding;
                            int[] suppliedMats = storageTarget.ReadySupplyMats(this);
                            actions.Add(new ActionDeliverMats(this, storageTarget, ActionDeliverMats.DeliverDirection.fromBuilding, suppliedMats));
                        }
                    }                    
                }
                // A person picks up a vehicle at a vehicle factory and stops following the chain
                // there.
                if (buildingPoints[i].GetBlueprint().functionVehicleFactory)
                {
                    if (GetBlueprint().isPerson)
                    {
                        actions.Add(new ActionPickupVehicle(this, buildingPoints[i]));
                        return;
                    }
                }
                // A transfer is queued only when this port's rally point is another port.
                if (buildingPoints[i].type == Building.Type.port)
                {
                    bool anotherPort = false;
                    Building rallyBuilding = BuildingManager.instance.GetBuilding(buildingPoints[i].rallyPoint, false);
                    if (rallyBuilding != null)
                    {
                        if (rallyBuilding.type == Building.Type.port)
                        {
                            anotherPort = true;
                        }
                    }
                    if (anotherPort)
                    {                        
                        actions.Add(new ActionTransfer(this, buildingPoints[i]));
                    }
                }
                // After the last building in the chain, the unit continues to that building's
                // rally point when it differs from the building's own position.
                if (i == buildingPoints.Count - 1)
                {
                    if (buildingPoints[i].point != buildingPoints[i].rallyPoint)
                    {
                        actions.Add(new ActionMoveTo(this, buildingPoints[i].rallyPoint.x + SimRandom.Value01(), buildingPoints[i].rallyPoint.y + SimRandom.Value01(), ActionMoveTo.MovePriority.low, null));
                    }
                }
            }
        }
        
        /// <summary>
        /// A vehicle counts as a housekeeper when its seated driver is one.
        /// </summary>
        public bool IsHousekeeper()
        {
            if (type == Type.housekeeper)
            {
                return true;
            }
            if (GetBlueprint().isVehicle)
            {
                if (HasDriver())
                {
                    if (crew[0].type == Type.housekeeper)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        public bool IsSoldier()
        {
            return type == Type.recruit || type == Type.veteran;
        }
        
        /// <summary>
        /// Gives the tile the current action is shooting at: a ranged fight target, a drive target
        /// or a giant fight's ranged target. On a drive action a giant target overrides a tile
        /// target. It returns null when nothing is aimed.
        /// </summary>
        public Point ShootTarget()
        {
            Point target = null;
            Action action = CurrentAction();
            if (action != null)
            {
                if (action.type == Action.Type.fightRanged)
                {
                    target = (action as ActionFightRanged).target;
                }
                if (action.type == Action.Type.drive)
                {
                    ActionDrive drive = (action as ActionDrive);
                    if (drive.rangedTarget != null)
                    {
                        target = drive.rangedTarget;
                    }
                    if (drive.giantTarget != null)
                    {
                        target = drive.giantTarget.point;
                    }
                }
                if (action.type == Action.Type.fightGiant)
                {
                    target = (action as ActionFightGiant).rangedTarget;
                }
            }
            return target;
        }
    }
}

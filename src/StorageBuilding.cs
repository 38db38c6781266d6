/*
 * Holds a building's material storage and the routes that link it to other storage buildings, and
 * answers supply questions from that stock. Each route is one Connection object listed twice: in
 * the source's connections and in the target's inConnections. AddConnection, RemoveConnection,
 * AfterLoad and RefreshConnections all keep both lists in step. After loading, inConnections is
 * rebuilt from the sources' outgoing lists, so route counts and incoming deliveries are only
 * complete once AfterLoad has run on every source. The transfer helpers and ReadySupplyMats return
 * amount arrays indexed by material type and sized by MatManager.NumOfMatTypes().
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class StorageBuilding : Building
    {
        /// <summary>
        /// Stock of this building, sized and configured from the blueprint that matches the
        /// building type in the constructor.
        /// </summary>
        public MatContainer storage;

        /// <summary>
        /// Outgoing routes, where this building is each connection's building (source) end.
        /// </summary>
        public List<Connection> connections;
        /// <summary>
        /// Incoming routes, the same objects that sit in the source buildings' connections lists;
        /// not serialized, so AfterLoad rebuilds it.
        /// </summary>
        [System.NonSerialized]
        public List<Connection> inConnections;
        [System.NonSerialized]
        public int nextLookupConnection;

        public int ammo;

        /// <summary>
        /// Depots keep no people as workers: while a depot is not closed, each worker whose
        /// blueprint is a person is released every step.
        /// </summary>
        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            if (GetBlueprint().functionDepot && status != Status.closed && workers != null)
            {
                // Iterates backwards because SetWorkplace(null) may take the worker out of this
                // list.
                for (int i = workers.Count - 1; i >= 0; i--)
                {
                    if (workers[i].GetBlueprint().isPerson)
                    {
                        workers[i].SetWorkplace(null);
                    }
                }
            }
        }

        public StorageBuilding(Point point, Type type) : base(point, type)
        {
            // The blueprint is looked up by casting the building type to an index into
            // BuildingManager's blueprint array.
            storage = new MatContainer(BuildingManager.instance.blueprints[(int)type]);
            connections = new List<Connection>();
            inConnections = new List<Connection>();
        }
        /// <summary>
        /// Creates a route carrying matType from this building to another one, or does nothing if
        /// the route is not allowed or already exists.
        /// </summary>
        public void AddConnection(StorageBuilding to, Mats.Type matType)
        {
            // Buildings are identified by point, so a route to the same point would be a route to
            // itself.
            if (to.point == point)
                return;
            // Both ends must allow the material in their blueprint's default storage values.
            if (!to.GetBlueprint().storageDefaultValues[(int)matType].allowed)
                return;
            if (!GetBlueprint().storageDefaultValues[(int)matType].allowed)
                return;

            // Rejects a second route for the same target and material.
            foreach (Connection connection in connections)
            {
                if (connection != null && connection.to != null && to.point == connection.to.point && connection.matType == matType)
                    return;
            }
            // Also rejects the opposite direction: if that building already sends this material
            // here, no route back is added.
            foreach (Connection connection in inConnections)
            {
                if (connection != null && connection.building != null && to.point == connection.building.point && connection.matType == matType)
                    return;
            }
            Connection connectionNew = new Connection(this, to, matType);
            connections.Add(connectionNew);
            // The new object goes into both lists so that either end can find and remove it.
            to.inConnections.Add(connectionNew);
            // Enabling the material at both ends lets their storage handle it, which ConsumesMat
            // and ProducesMat check first.
            to.storage.enabled[(int)matType] = true;
            storage.enabled[(int)matType] = true;
        }
        /// <summary>
        /// Takes the route out of the source's and the target's lists. Removing it from this
        /// building's lists as well means a call from either end works, and Remove leaves a list
        /// unchanged when the route is absent.
        /// </summary>
        public void RemoveConnection (Connection connection)
        {
            connection.to.inConnections.Remove(connection);
            connection.building.connections.Remove(connection);
            inConnections.Remove(connection);
            connections.Remove(connection);
        }
        /// <summary>
        /// Only depots check their routes here. Routes whose target point no longer holds a
        /// building are dropped, and missing end references are filled in again.
        /// </summary>
        public void RefreshConnections()
        {
            if (!GetBlueprint().functionDepot)
                return;
            // Backwards, because RemoveConnection shrinks this list.
            for (int i = connections.Count - 1; i >= 0; i--)
            {
                if (BuildingManager.instance.GetBuilding(connections[i].toPoint, false) == null)
                {
                    RemoveConnection(connections[i]);
                }
                else
                {
                    if (connections[i].building == null)
                    {
                        connections[i].building = this;
                    }
                    if (connections[i].to == null)
                    {
                        // The target is found again from the stored toPoint; the cast gives null
                        // if the building there is not a StorageBuilding.
                        connections[i].to = BuildingManager.instance.GetBuilding(connections[i].toPoint, false) as StorageBuilding;
                    }
                    // The check stops AfterLoad's earlier registration from being added a second
                    // time.
                    if (!connections[i].to.inConnections.Contains(connections[i]))
                        connections[i].to.inConnections.Add(connections[i]);
                }
            }
        }
        public override void AfterLoad()
        {
            base.AfterLoad();
            // Both lists may be null after loading; inConnections is created only when null, so
            // entries that sources added before this building's own AfterLoad are kept.
            if (inConnections == null)
            {
                inConnections = new List<Connection>();
            }
            if (connections == null)
            {
                connections = new List<Connection>();
            }
            foreach (Connection connection in connections)
            {
                // Neither end is serialized: this building is the source.
                connection.building = this;
                if (connection.to == null)
                {
                    // The stored point is the only way to find the target after loading.
                    connection.to = BuildingManager.instance.GetBuilding(connection.toPoint, false) as StorageBuilding;
                }
                // The target's list can still be null here, because it is not serialized and this
                // source may load before the target's own AfterLoad runs.
                if (connection.to.inConnections == null)
                {
                    connection.to.inConnections = new List<Connection>();
                }
                connection.to.inConnections.Add(connection);
            }
            // Runs after the links are rebuilt, so routes to vanished buildings are dropped and
            // the already registered ones are not added again.
            RefreshConnections();
            storage.AfterLoad();
            storage.AfterLoadBuildingCheck(this);
        }
        /// <summary>
        /// Removes every route at both ends before the base teardown, so no other building keeps a
        /// reference to this one.
        /// </summary>
        public override void BeforeDestroy()
        {
            // Both loops run backwards because RemoveConnection removes the entry from this
            // building's list.
            for (int i = connections.Count - 1; i >= 0; i--)
            {
                RemoveConnection(connections[i]);
            }
            for (int i = inConnections.Count - 1; i >= 0; i--)
            {
                RemoveConnection(inConnections[i]);
            }
            base.BeforeDestroy();
            // Nearby areas within route reach of this point are flagged for refresh once the
            // building is gone.
            SimManager.instance.sim.areas.AddRefreshArea(point, BuildingManager.routeReach);
        }
        public override void BeforeSave()
        {
            base.BeforeSave();
        }
        /// <summary>
        /// Removes every incoming and outgoing route that carries the given material, then lets
        /// RefreshConnections repair or drop the routes that are left.
        /// </summary>
        public void DeleteAllRoutesOf(Mats.Type mat)
        {
            for (int i = inConnections.Count - 1; i >= 0; i--)
            {
                if (inConnections[i].matType == mat)
                {
                    RemoveConnection(inConnections[i]);
                }
            }

            for (int i = connections.Count - 1; i >= 0; i--)
            {
                if (connections[i].matType == mat)
                {
                    RemoveConnection(connections[i]);
                }
            }
            RefreshConnections();
        }
        /// <summary>
        /// Removes the given route only when it carries the given material; otherwise nothing
        /// changes.
        /// </summary>
        public void DeleteRouteOf(Connection connection, Mats.Type mat)
        {
            if (connection.matType == mat)
            {
                RemoveConnection(connection);
            }
        }
        /// <summary>
        /// Counts routes for one material in both directions; a route is never both outgoing and
        /// incoming here, since AddConnection refuses routes to this building's own point.
        /// </summary>
        public int NumOfConnectionsOf(Mats.Type mat)
        {
            int num = 0;
            foreach (Connection connection in connections)
            {
                if (connection.matType == mat)
                    num++;
            }
            foreach (Connection connection in inConnections)
            {
                if (connection.matType == mat)
                    num++;
            }
            return num;
        }
        public int NumOfRoutes()
        {
            return connections.Count + inConnections.Count;
        }
        /// <summary>
        /// Counts routes whose other end is also a depot; buildings that are not depots always
        /// report 0.
        /// </summary>
        public int NumOfLongRoutes()
        {
            if (!GetBlueprint().functionDepot)
                return 0;
            int num = 0;
            foreach (Connection connection in connections)
            {
                if (connection.to.GetBlueprint().functionDepot)
                    num++;
            }
            foreach (Connection connection in inConnections)
            {
                if (connection.building.GetBlueprint().functionDepot)
                    num++;
            }
            return num;
        }
        /// <summary>
        /// Adds lines to the base warning text: a depot with no routes at all, and an open field
        /// hospital or first aid station with no stored bandages.
        /// </summary>
        public override string Warning()
        {
            StringBuilder stringBuilder = new StringBuilder(base.Warning());
            if (GetBlueprint().functionDepot && connections.Count == 0 && inConnections.Count == 0)
            {
                stringBuilder.AppendLine("\n" + Localize.Translate("No routes!"));
            }
            if (status == Status.open)
            {
                if (type == Type.fieldHospital || type == Type.firstAidStation)
                {
                    if (storage.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0)
                    {
                        stringBuilder.AppendLine("\n" + Localize.Translate("No bandages!"));
                    }
                }
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// The material must be enabled in this building's storage first, and the blueprint then
        /// decides whether it is consumed.
        /// </summary>
        public bool ConsumesMat(Mats.Type type)
        {
            if (!storage.enabled[(int)type])
                return false;
            return GetBlueprint().ConsumesMat(type);
        }
        public bool ProducesMat(Mats.Type type)
        {
            if (!storage.enabled[(int)type])
                return false;
            return GetBlueprint().ProducesMat(type);
        }
        /// <summary>
        /// A production recipe is enabled only if every input and output material is enabled in
        /// storage and any tech it depends on is unlocked. The tech check is skipped in the intro.
        /// A recipe with no inputs or outputs is enabled.
        /// </summary>
        public bool ProductionEnabled(int productionIndex)
        {
            BuildingBlueprint blueprint = GetBlueprint();
            for (int i = 0; i < blueprint.production[productionIndex].input.Length; i++)
            {
                int matType = (int)blueprint.production[productionIndex].input[i].matType;
                Tech.TechType tech = MatManager.instance.blueprints[matType].dependsOnTech;
                if (tech != Tech.TechType.none && !Tech.TechUnlocked(tech) && !SimManager.instance.sim.simData.isIntro)
                {
                    return false;
                }
                if (!storage.enabled[matType])
                {
                    return false;
                }
            }
            for (int i = 0; i < blueprint.production[productionIndex].output.Length; i++)
            {
                int matType = (int)blueprint.production[productionIndex].output[i].matType;
                Tech.TechType tech = MatManager.instance.blueprints[matType].dependsOnTech;
                if (tech != Tech.TechType.none && !Tech.TechUnlocked(tech) && !SimManager.instance.sim.simData.isIntro)
                {
                    return false;
                }
                if (!storage.enabled[matType])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Sums, over all materials that the target consumes, the smaller of the source's available
        /// amount and the target's free space. Example: 10 available and 4 free gives 4.
        /// </summary>
        public static int NumOfTransferableMats(StorageBuilding from, StorageBuilding to)
        {
            int num = 0;
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                int amountFrom = from.storage.NumOfMats(i, MatContainer.MatAmountParam.available);
                // Materials with nothing available or no free space are skipped before the consume
                // check.
                if (amountFrom == 0)
                    continue;
                int amountTo = to.storage.NumOfMats(i, MatContainer.MatAmountParam.freeStorage);
                if (amountTo == 0)
                    continue;
                if (!to.ConsumesMat((Mats.Type)i))
                    continue;
                if (amountFrom > amountTo)
                {
                    amountFrom = amountTo;
                }
                num += amountFrom;
            }
            return num;
        }
        /// <summary>
        /// Same rules as NumOfTransferableMats, but keeps each material's amount in its own slot
        /// instead of adding them up; skipped materials stay 0.
        /// </summary>
        public static int[] TransferableMats(StorageBuilding from, StorageBuilding to)
        {
            int[] transferable = new int[MatManager.NumOfMatTypes()];
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                int amountFrom = from.storage.NumOfMats(i, MatContainer.MatAmountParam.available);
                if (amountFrom == 0)
                    continue;
                int amountTo = to.storage.NumOfMats(i, MatContainer.MatAmountParam.freeStorage);
                if (amountTo == 0)
                    continue;
                if (!to.ConsumesMat((Mats.Type)i))
                    continue;
                if (amountFrom > amountTo)
                {
                    amountFrom = amountTo;
                }
                transferable[i] = amountFrom;
            }
            return transferable;
        }
        /// <summary>
        /// Scans material types from the highest index down and returns the vehicle of the first
        /// stored-vehicle material that has available stock and lists forUnit among its driver
        /// types; none otherwise.
        /// </summary>
        public Unit.Type VehicleStored(Unit.Type forUnit)
        {
            for (int i = MatManager.NumOfMatTypes() - 1; i >= 0; i--)
            {
                if (MatManager.instance.blueprints[i].isStoredVehicle == Unit.Type.none)
                    continue;
                if (storage.NumOfMats(i, MatContainer.MatAmountParam.available) <= 0)
                    continue;
                if (!UnitManager.instance.blueprints[(int)MatManager.instance.blueprints[i].isStoredVehicle].driverTypes.Contains(forUnit))
                    continue;
                return MatManager.instance.blueprints[i].isStoredVehicle;
            }
            return Unit.Type.none;

        }
        /// <summary>
        /// Lists the vehicle type of every stored-vehicle material with available stock, in
        /// ascending material order and with no driver filter.
        /// </summary>
        public Unit.Type[] VehiclesStored()
        {
            List<Unit.Type> vehicles = new List<Unit.Type>();
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                if (MatManager.instance.blueprints[i].isStoredVehicle == Unit.Type.none)
                    continue;
                if (storage.NumOfMats(i, MatContainer.MatAmountParam.available) <= 0)
                    continue;
                vehicles.Add(MatManager.instance.blueprints[i].isStoredVehicle);
            }
            return vehicles.ToArray();

        }
        /// <summary>
        /// True when the unit has free capacity and the building holds an available amount of any
        /// of the unit's ready supplies, or of the ammunition for a launcher, rifle or bow it
        /// carries.
        /// </summary>
        public bool HasReadySuplies(Unit forUnit)
        {
            if (forUnit.mats.TotalFreeCapacity() == 0)
                return false;
            for (int i = 0; i < forUnit.GetBlueprint().readySupplies.Count; i++)
            {
                if (storage.NumOfMats(forUnit.GetBlueprint().readySupplies[i], MatContainer.MatAmountParam.available) > 0)
                {
                    return true;
                }
            }
            if (forUnit.HasEquipment(Mats.Type.granadeLauncher))
            {
                int num = storage.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.available);
                if (num > 0)
                {
                    return true;
                }
            }
            if (forUnit.HasEquipment(Mats.Type.rifle))
            {
                int num = storage.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.available);
                if (num > 0)
                {
                    return true;
                }
            }
            if (forUnit.HasEquipment(Mats.Type.bow))
            {
                int num = storage.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.available);
                if (num > 0)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds the amount of each material to hand to a unit. People get one or two units of
        /// ammunition per weapon plus a bandage. Other units get explosives for a tank and their
        /// ready supplies spread over their free capacity.
        /// </summary>
        public int[] ReadySupplyMats(Unit forUnit)
        {
            int[] transferable = new int[MatManager.NumOfMatTypes()];
            if (forUnit.GetBlueprint().isPerson)
            {
                if (forUnit.HasEquipment(Mats.Type.granadeLauncher))
                {
                    int num = storage.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.available);
                    // One unit is offered when the unit has no grenades left and stock exists. A
                    // second is offered if the unit has more than one free slot and the stock is
                    // more than one. Example: no grenades, 3 explosives, 2 free slots gives 2.
                    if (forUnit.granades == 0)
                    {
                        if (num > 0)
                        {
                            transferable[(int)Mats.Type.explosives] += 1;
                        }
                    }
                    if (forUnit.mats.TotalFreeCapacity() > 1)
                    {
                        if (num > 1)
                        {
                            transferable[(int)Mats.Type.explosives] += 1;
                        }
                    }
                }
                if (forUnit.HasEquipment(Mats.Type.rifle))
                {
                    int num = storage.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.available);
                    if (forUnit.bullets == 0)
                    {
                        if (num > 0)
                        {
                            transferable[(int)Mats.Type.ammoBox] += 1;
                        }
                    }
                    if (forUnit.mats.TotalFreeCapacity() > 1)
                    {
                        if (num > 1)
                        {
                            transferable[(int)Mats.Type.ammoBox] += 1;
                        }
                    }
                }
                if (forUnit.HasEquipment(Mats.Type.bow))
                {
                    int num = storage.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.available);
                    if (forUnit.arrows == 0)
                    {
                        if (num > 0)
                        {
                            transferable[(int)Mats.Type.quiver] += 1;
                        }
                    }
                    if (forUnit.mats.TotalFreeCapacity() > 1)
                    {
                        if (num > 1)
                        {
                            transferable[(int)Mats.Type.quiver] += 1;
                        }
                    }
                }
                // A bandage needs more than one free slot, as for the second ammunition unit
                // above.
                if (forUnit.mats.TotalFreeCapacity() > 1)
                {
                    int num = storage.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.available);
                    if (num > 0)
                    {
                        transferable[(int)Mats.Type.bandage]++;
                    }
                }
                return transferable;
            }
            else //if not person
            {
                if (forUnit.type == Unit.Type.tank)
                {
                    int num = storage.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.available);
                    if (forUnit.mats.TotalFreeCapacity() > 1)
                    {
                        if (num > 1)
                        {
                            // A tank is offered explosives up to its whole free capacity, as many
                            // as the depot holds, but only when more than one slot is free and the
                            // depot holds more than one.
                            transferable[(int)Mats.Type.explosives] = System.Math.Min(num, forUnit.mats.TotalFreeCapacity());
                        }
                    }
                }
                // Capacity left after any explosives given to a tank; when nothing is left, only
                // the explosives are returned.
                int capacityTo = forUnit.mats.TotalFreeCapacity() - transferable[(int)Mats.Type.explosives];
                if (capacityTo <= 0)
                    return transferable;

                List<Mats.Type> matsTypeFrom = new List<Mats.Type>();
                List<int> matsAmountFrom = new List<int>();
                // Ready supplies are gathered using stored amounts, not the available amounts used
                // above, and types with none in stock are left out.
                for (int i = 0; i < forUnit.GetBlueprint().readySupplies.Count; i++)
                {
                    int amount = storage.NumOfMats(forUnit.GetBlueprint().readySupplies[i], MatContainer.MatAmountParam.stored);
                    if (amount > 0)
                    {
                        matsTypeFrom.Add(forUnit.GetBlueprint().readySupplies[i]);
                        matsAmountFrom.Add(amount);
                    }
                }
                if (matsTypeFrom.Count == 0)
                {
                    return transferable;
                }

                // First pass fills each supply type up to an equal share of the unit's total
                // capacity. Example: capacity 10 and 3 stocked types gives a share of 3. The unit
                // holds 1 of the first type, so it gets 2, limited by stock and remaining
                // capacity.
                int uniformDistribution = forUnit.mats.capacity / matsTypeFrom.Count;
                for (int i = 0; i < matsTypeFrom.Count; i++)
                {
                    int amountIn = forUnit.mats.NumOfMats(matsTypeFrom[i], MatContainer.MatAmountParam.stored);
                    if (amountIn < uniformDistribution)
                    {
                        int deltaAmount = uniformDistribution - amountIn;
                        if (deltaAmount > matsAmountFrom[i])
                            deltaAmount = matsAmountFrom[i];
                        if (capacityTo < deltaAmount)
                            deltaAmount = capacityTo;
                        transferable[(int)matsTypeFrom[i]] = deltaAmount;
                        matsAmountFrom[i] -= deltaAmount;
                        capacityTo -= deltaAmount;
                    }
                    if (capacityTo <= 0)
                        break;
                }
                // Second pass hands out one unit of each type with stock left per round. It stops
                // when capacity is used up, when no stock remains, or after 1000 rounds.
                int escape = 0;
                while (capacityTo > 0)
                {
                    bool exit = true;
                    for (int i = 0; i < matsAmountFrom.Count; i++)
                    {
                        if (matsAmountFrom[i] > 0)
                        {
                            transferable[(int)matsTypeFrom[i]] += 1;
                            matsAmountFrom[i] -= 1;
                            capacityTo -= 1;
                            exit = false;
                        }
                    }
                    if (exit)
                        break;
                    escape++;
                    if (escape > 1000)
                        break;
                }
                return transferable;
            }
        }
        /// <summary>
        /// Adds up pending deliveries to this building, both from its own workers and from workers
        /// of buildings with routes into it, each such building once.
        /// </summary>
        public int IncomingMats(Mats.Type mat)
        {
            int num = 0;
            // First counts this building's own workers' delivery actions that target this
            // building.
            for (int i = 0; i < workers.Count; i++)
            {
                for (int j = 0; j < workers[i].actions.Count; j++)
                {
                    if (workers[i].actions[j].type == Action.Type.deliverMats)
                    {
                        ActionDeliverMats action = workers[i].actions[j] as ActionDeliverMats;
                        // Only deliver actions toward a building with a nonzero amount of this
                        // material, whose target is this building, are counted.
                        if (action.amounts[(int)mat] != 0)
                        {
                            if (action.deliverDirection == ActionDeliverMats.DeliverDirection.toBuilding)
                            {
                                if (action.building == this)
                                {
                                    num += action.amounts[(int)mat];
                                }
                            }
                        }
                    }
                }
            }
            // Sources are taken from the incoming routes; Distinct stops a building with several
            // routes into this one from being counted more than once.
            foreach (StorageBuilding source in inConnections.Select(c => c.building).Distinct())
            {
                foreach (Unit unit in source.workers)
                {
                    for (int j = 0; j < unit.actions.Count; j++)
                    {
                        if (unit.actions[j].type == Action.Type.deliverMats)
                        {
                            ActionDeliverMats action = unit.actions[j] as ActionDeliverMats;
                            if (action.amounts[(int)mat] != 0)
                            {
                                if (action.deliverDirection == ActionDeliverMats.DeliverDirection.toBuilding)
                                {
                                    if (action.building == this)
                                    {
                                        num += action.amounts[(int)mat];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return num;
        }
    }
}

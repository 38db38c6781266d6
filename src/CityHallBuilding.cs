/*
 * Runs a city hall's mayor: every few simulated seconds, Advance walks the selected city plan in
 * order. It finds the first entry that the area lacks, that is unstaffed or that is unfinished,
 * and queues a found-building, construct or liberate action on the first worker. It then records a
 * numeric decision that Decision turns into status text. The same pass hands out backpacks and
 * carts, demolishes lumber buildings without wood, and raises zero worker targets on planned
 * buildings. A flood pathfinder, built lazily from the hall's point and reach, decides which
 * buildings count as reachable, both in Advance and in Completion, which reports plan progress to
 * the UI.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Brinetor
{
    [Serializable]
    public class CityHallBuilding : Building
    {
        /// <summary>
        /// Flood walk from the hall over its service reach; its costSoFar keys are the
        /// ground-reachable tiles used to filter buildings. It is not serialized, so it is built on
        /// first need in Advance or Completion.
        /// </summary>
        [NonSerialized] private FloodUnitWalkPathfinder acces;

        /// <summary>
        /// Simulated time between planning passes, shared by every city hall.
        /// </summary>
        [NonSerialized] static float decisionTime = 3;
        /// <summary>
        /// Accumulates stepTime and is reset to zero each time a planning pass runs.
        /// </summary>
        [NonSerialized] float timeToDecide;

        /// <summary>
        /// Index into CityPlans.instance.plans that chooses which plan Advance follows; it is kept
        /// in saves.
        /// </summary>
        public int planIndex;

        [NonSerialized] public Building.Type decisionBuilding;
        /// <summary>
        /// Status code read by Decision: -1 idle or just founded, 0 no worker, 1 to 4 mayor busy, 5
        /// waiting on construction, 6 lacking workers, 7 plan finished.
        /// </summary>
        [NonSerialized] public int decision = -1;
       
        public CityHallBuilding(Point point, Building.Type type) : base(point, type)
        {

        }


        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);

            // A hall that is not open neither plans nor updates its decision.
            if (status != Building.Status.open) return;

            // Without a worker there is no mayor; decision 0 is set on every step, before the
            // timer runs, so the status shows at once.
            if (workers.Count == 0)
            {
                decision = 0;
                return;
            }

            timeToDecide += stepTime;

            // Example: with decisionTime 3 and steps of 0.5, the pass runs on every sixth step;
            // any time past 3 is dropped by the reset below.
            if (timeToDecide < decisionTime) return;

            timeToDecide = 0;

           

            BuildingBlueprint blueprint = GetBlueprint();

            if (acces == null)
                acces = new FloodUnitWalkPathfinder(point, blueprint.serviceReach, blueprint.serviceReach, UnitBlueprint.MovementType.ground);


            // All buildings in reach, whether walkable or not; later loops filter them through
            // acces.
            Building[] buildings = SimManager.instance.sim.areas.GetBuildings(point, GetBlueprint().serviceReach);



            // Backpack source: a fitting station in reach if it holds stored backpacks, otherwise
            // a firing range; both are cast to StorageBuilding.
            StorageBuilding sb = (StorageBuilding)BuildingManager.instance.FindBuildingInRange(point, blueprint.serviceReach, Building.Type.fittingStation);
            if (sb == null || sb.storage.NumOfMats(Mats.Type.backpack, MatContainer.MatAmountParam.stored) == 0)
                sb = (StorageBuilding)BuildingManager.instance.FindBuildingInRange(point, blueprint.serviceReach, Building.Type.firingRange);


            if(sb != null && sb.storage.NumOfMats(Mats.Type.backpack, MatContainer.MatAmountParam.stored) > 0)
            {
                // Hands out at most one backpack per pass: the first person worker in a reachable
                // building who has no backpack and no queued equip gets ActionEquip at the front
                // of its queue, and then both loops stop.
                for (int i = 0; i < buildings.Length; i++)
                {
                    bool foundOne = false;
                    if (buildings[i].workers != null && acces.costSoFar.ContainsKey(buildings[i].point))
                    {
                        for (int j = 0; j < buildings[i].workers.Count; j++)
                        {
                            if (buildings[i].workers[j].GetBlueprint().isPerson && !buildings[i].workers[j].HasEquipment(Mats.Type.backpack) && !buildings[i].workers[j].ActionTypeScheduled(Action.Type.equip))
                            {
                                buildings[i].workers[j].actions.Insert(0, new ActionEquip(buildings[i].workers[j], sb));
                                foundOne = true;
                                break;
                            }
                        }
                    }
                    if (foundOne) break;
                }
            }

       

            // A busy mayor does no planning; the decision mirrors what is queued, checking
            // construct, then foundBuilding, then liberate, and reports the building type of the
            // first matching action.
            if (workers[0].CurrentActionType() != Action.Type.none)
            {
                if (workers[0].ActionTypeScheduled(Action.Type.construct))
                {
                    foreach (Action action in workers[0].actions)
                    {
                        if (action.type == Action.Type.construct)
                        {
                            ActionConstruct actionConstruct = (ActionConstruct)action;
                            decision = 1;
                            decisionBuilding = actionConstruct.building.type;
                            break;
                        }
                    }
                }
                else if(workers[0].ActionTypeScheduled(Action.Type.foundBuilding))
                {
                    foreach (Action action in workers[0].actions)
                    {
                        if (action.type == Action.Type.foundBuilding)
                        {
                            ActionFoundBuilding actionFindBuilding = (ActionFoundBuilding)action;
                            decision = 2;
                            decisionBuilding = actionFindBuilding.buildingType;
                            break;
                        }
                    }
                }
                else if (workers[0].ActionTypeScheduled(Action.Type.liberate))
                {
                    decision = 3;
                } else
                {

                    decision = 4;
                }               
                return;
            }

            // At most one of buildThis, replenish and buildNew ends up set, because the plan loop
            // breaks as soon as it assigns one.
            Building.Type buildThis = Building.Type.none;
            Building toBuild = null;
            Building.Type replenish = Building.Type.none;
            Building.Type buildNew = Building.Type.none;
            Building.Type camp = Building.Type.none;

            // camp becomes the highest of the three camp or storage types present, by enum order,
            // so one larger storage satisfies smaller camp entries in the plan.
            foreach (Building building in buildings)
                if (building.type == Building.Type.smallCamp || building.type == Building.Type.mediumStorage || building.type == Building.Type.largeStorage)
                    if (building.type > camp)
                        camp = building.type;
          

          

            // Walks the plan in order; the first entry whose tech is locked ends the walk, so no
            // later entry is considered.
            for (int i = 0; i < CityPlans.instance.plans[planIndex].planOrder.Length; i++)
            {
                Tech.TechType tech = BuildingManager.instance.blueprints[(int) CityPlans.instance.plans[planIndex].planOrder[i]].dependentTech;
                if (tech != Tech.TechType.none && !Tech.TechUnlocked(tech))
                    break;

                Building[] matchingBuildings = SimManager.instance.sim.areas.GetBuildings(point, CityPlans.instance.plans[planIndex].planOrder[i], blueprint.serviceReach);

                // Only the open buildings of this entry's type; their count is compared with
                // earlier duplicate entries below.
                Building[] openBuildings = SimManager.instance.sim.areas.GetBuildings(point, CityPlans.instance.plans[planIndex].planOrder[i], blueprint.serviceReach, Building.Status.open);

                // These flags collect over all reachable matches of this entry; with no reachable
                // match all three stay false, so the entry becomes buildThis.
                bool hasWorkers = false;
                bool canConstruct = false;
                bool differentT = false;
                for (int j = 0; j < matchingBuildings.Length; j++)
                {
                    if (acces.costSoFar.ContainsKey(matchingBuildings[j].point))
                    {
                        if ((matchingBuildings[j].type == Building.Type.mediumStorage || matchingBuildings[j].type == Building.Type.largeStorage))
                        {
                            // In a reachable medium or large storage, the first non-cart worker is
                            // sent to pick up a cart, if a cart maker in reach holds one.
                            for (int k = 0; k < matchingBuildings[j].workers.Count; k++)
                            {
                                if (matchingBuildings[j].workers[k].type != Unit.Type.cart)
                                {
                                    //Search for Cartmaker ware there is a cart
                                    StorageBuilding cartMaker = (StorageBuilding)BuildingManager.instance.FindBuildingInRange(point, blueprint.serviceReach, Building.Type.cartMaker);
                                    if(cartMaker != null && cartMaker.storage.NumOfMats(Mats.Type.cart, MatContainer.MatAmountParam.stored) > 0)
                                    {
                                        matchingBuildings[j].workers[k].actions.Insert(0, new ActionPickupVehicle(matchingBuildings[j].workers[k], cartMaker));
                                        break;
                                    }
                                }
                            }
                        }
                        
                        // Counts earlier plan entries of the same type, which claim existing
                        // buildings first. Example: for the plan house, farm, house at i 2 this
                        // gives 1, so two houses must exist for differentT to be true.
                        int toManyBuildings = 0;
                        for (int j1 = 0; j1 < i; j1++)
                            if (CityPlans.instance.plans[planIndex].planOrder[j1] == matchingBuildings[j].type)
                                toManyBuildings++;

                        
                        // True when more buildings of this type exist than earlier entries claim,
                        // meaning this entry is covered.
                        differentT = matchingBuildings.Length > toManyBuildings;
                        if (matchingBuildings[j].status == Building.Status.open)
                        {
                            canConstruct = true;
                        } else
                        {
                            // Remembers the last reachable unfinished building; buildNew later
                            // sends the mayor to construct it.
                            toBuild = matchingBuildings[j];
                        }
                        if (openBuildings.Length < toManyBuildings)
                            canConstruct = true;


                        // A building whose blueprint takes no workers counts as staffed.
                        if (matchingBuildings[j].GetBlueprint().workerCapacity == 0 || matchingBuildings[j].workers.Count > 0)
                            hasWorkers = true;
                    }

                    // Every lumber camp or lumberyard of this entry, reachable or not, is
                    // demolished when no wood lies within its own reach.
                    if ((matchingBuildings[j].type == Building.Type.lumberCamp || matchingBuildings[j].type == Building.Type.lumberyard))
                        if (SimManager.instance.sim.areas.FindNearestResource(matchingBuildings[j].point, Mats.Type.wood, matchingBuildings[j].GetBlueprint().serviceReach) == null)
                        {
                            BuildingManager.instance.Demolish(matchingBuildings[j].point);
                        }


                    // Planned buildings that take workers but have a desired count of zero are
                    // raised to one.
                    if (matchingBuildings[j].desiredWorkers == 0 && matchingBuildings[j].GetBlueprint().workerCapacity > 0)
                    {
                        matchingBuildings[j].desiredWorkers = 1;
                    }
                }

                // A camp or storage entry is skipped once camp is at least that tier; the
                // per-building work above has already run for it.
                switch (CityPlans.instance.plans[planIndex].planOrder[i])
                {
                    case Building.Type.smallCamp:
                    case Building.Type.mediumStorage:
                    case Building.Type.largeStorage:
                        if (camp >= CityPlans.instance.plans[planIndex].planOrder[i])
                            continue;
                        break;
                }      

                // Priority per entry is a missing building, then missing workers, then no open
                // building. Example: for the plan house, house with one reachable, open, staffed
                // house, entry 0 passes and entry 1 sets buildThis to house.
                if (differentT == false)
                {
                    buildThis = CityPlans.instance.plans[planIndex].planOrder[i];
                    break;
                } else if (hasWorkers == false)
                {
                    replenish =  CityPlans.instance.plans[planIndex].planOrder[i];
                    break;
                }
                else if (canConstruct == false)
                {
                    buildNew = CityPlans.instance.plans[planIndex].planOrder[i];
                    break;
                }
            }

            // toBuild is set here, because buildNew needs differentT, which means a reachable
            // match existed, and no reachable match was open, so one was stored in toBuild.
            if (buildNew != Building.Type.none)
            {
                workers[0].actions.Add(new ActionConstruct(workers[0], toBuild));

                decision = 5;
                return;
            }            

            // For a staffed type with no workers for its blueprint within
            // Construction.searchForWorkersDistance, the mayor is sent to liberate a ruined house
            // in reach if one is found, and decision 6 is set either way. If workers are near,
            // control falls through, buildThis is none and decision becomes 7.
            if(replenish != Building.Type.none
                && BuildingManager.instance.blueprints[(int)replenish].workerCapacity > 0
                && SimManager.instance.sim.areas.NumOfWorkersInRange(point, Construction.searchForWorkersDistance, BuildingManager.instance.blueprints[(int)replenish]) == 0)
            {
                House ruinedHouse = SimManager.instance.sim.areas.FindRuinedHouse(point , blueprint.serviceReach, workers[0]);
                if (ruinedHouse != null)
                    workers[0].actions.Add(new ActionLiberate(workers[0], ruinedHouse.point));
                decision = 6;
                return;
            }

            // No plan entry needs anything, so the plan counts as finished.
            if(buildThis == Building.Type.none)
            {
                decision = 7;
                return;
            }

            // The same worker check runs before founding a new staffed building.
            if (BuildingManager.instance.blueprints[(int)buildThis].workerCapacity > 0 && SimManager.instance.sim.areas.NumOfWorkersInRange(point, Construction.searchForWorkersDistance, BuildingManager.instance.blueprints[(int)buildThis]) == 0)
            {
                House ruinedHouse = SimManager.instance.sim.areas.FindRuinedHouse(point, blueprint.serviceReach, workers[0]);
                if (ruinedHouse != null)
                    workers[0].actions.Add(new ActionLiberate(workers[0], ruinedHouse.point));
                decision = 6;
                return;
            }

            // Placement anchor per type: a marketplace goes near the centre of uncovered houses, a
            // well near the first market, a waste plant near the first junkyard and a farm near
            // the first well; other types go around the hall. With no anchor building, actionPoint
            // stays null and nothing is queued.
            Point actionPoint = null;
            if (buildThis == Building.Type.lumberCamp)
            {
                actionPoint = FindLocation(point, buildThis);
            } else if (buildThis == Building.Type.lumberyard)
            {
                actionPoint = FindLocation(point, buildThis);
            } else if (buildThis == Building.Type.marketplace)
            {
                Point p = CenterOfHouses();
                actionPoint = FindLocation(p, buildThis);
            }else if(buildThis == Building.Type.well)
            {
                Building[] marketBuildings =  BuildingManager.instance.FindBuildingsInRange(point, blueprint.serviceReach, Building.Type.marketplace);
                if(marketBuildings.Length > 0)
                    actionPoint = FindLocation(marketBuildings[0].point, buildThis);
            } else if (buildThis == Building.Type.wastePlant)
            {
                Building[] junkyardBuildings = BuildingManager.instance.FindBuildingsInRange(point, blueprint.serviceReach, Building.Type.junkyard);
                if (junkyardBuildings.Length > 0)
                    actionPoint = FindLocation(junkyardBuildings[0].point, buildThis);
            } else if (buildThis == Building.Type.farm)
            {
                Building[] wells = BuildingManager.instance.FindBuildingsInRange(point, blueprint.serviceReach, Building.Type.well);
                if (wells.Length > 0)
                    actionPoint = FindLocation(wells[0].point, buildThis);
            }
            else
            {
                actionPoint = FindLocation(point, buildThis);
            }


            if(actionPoint != null)
                workers[0].actions.Add(new ActionFoundBuilding(workers[0], actionPoint, buildThis));

            // Set to -1 after a founding attempt, so Decision then checks for stone and waste
            // deposits.
            decision = -1;
        }


        /// <summary>
        /// Flags which biome groups appear in the rings of Onions.onions around point, up to the
        /// city hall blueprint's reach: index 0 grass, 1 tree or forest, 2 hill, 3 waste. Tiles
        /// with no biome are skipped.
        /// </summary>
        public static bool[] AvailableResources(Point point)
        {
            bool[] availableResources = new bool[4];

            for (int i = 0; i < BuildingManager.instance.blueprints[(int) Building.Type.cityHall].serviceReach; i++)
            {
                for(int j = 0; j < Onions.onions[i].Length; j++)
                {
                    Point aroundPoint = point + Onions.onions[i][j];
                    Biome b = Grid.instance.GetBiome(aroundPoint);

                    if(b != null)
                    {
                        if (b.type == Biome.BiomeType.grass)
                            availableResources[0] = true;
                        if (b.type == Biome.BiomeType.tree || b.type == Biome.BiomeType.forest)
                            availableResources[1] = true;
                        if (b.type == Biome.BiomeType.hill)
                            availableResources[2] = true;
                        if (b.type == Biome.BiomeType.waste)
                            availableResources[3] = true;
                    }
                }
            }

            return availableResources;
        }



        /// <summary>
        /// Returns a free tile that allows the building's terrain and passes its type check. It
        /// searches rings outward from aroundPoint and, within a ring, draws tiles in SimRandom
        /// order without repeats, so a fit in a nearer ring always wins. The ring count comes from
        /// the city hall blueprint whatever the building; the result is null when no ring has a
        /// fit.
        /// </summary>
        Point FindLocation(Point aroundPoint, Building.Type forBuilding)
        {
           
            for (int i = BuildingManager.instance.blueprints[(int)Building.Type.cityHall].serviceReach, k = 0; k < i ; k++)
            {
                List<Point> possibleLocations = new List<Point>(Onions.onions[k]);

                // A rejected tile is removed at the bottom of the loop, so each ring ends once
                // every offset has been tried once.
                while (possibleLocations.Count > 0)
                {
                    int r = SimRandom.Range(0, possibleLocations.Count);
                    Point p = aroundPoint + possibleLocations[r];


                    Biome b = Grid.instance.GetBiome(p);
                    if (b != null)
                    {
                        if (BuildingManager.instance.blueprints[(int)forBuilding].allowedTerrain.Contains(b.type))
                            if (!BuildingManager.instance.BuildingOnLoaction(p))
                            {
                                if(forBuilding == Building.Type.lumberyard || forBuilding == Building.Type.lumberCamp)
                                {
                                    // The tile is accepted if either resource check returns true;
                                    // both checks return the same p.
                                    if(Grid.instance.Surrounded4ByRasourceAny(p, 8))
                                        return p;
                                    if (Grid.instance.Surrounded4ByRasourceAny(p, 4))
                                        return p;
                                } else if(forBuilding == Building.Type.well || forBuilding == Building.Type.shipyard || forBuilding == Building.Type.port)
                                {
                                    // Well, shipyard and port test the point shifted by the grid
                                    // offset instead of p itself.
                                    if (Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, 0))
                                        return p;
                                } else if (forBuilding == Building.Type.mine)
                                {
                                    if (Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, 7))
                                        return p;
                                } else if (forBuilding == Building.Type.junkyard)
                                {
                                    if (Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, 12))
                                        return p;
                                }
                                else if (forBuilding == Building.Type.marketplace)
                                {
                                    if (Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, 9))
                                        return p;
                                }
                                else if (forBuilding == Building.Type.farm)
                                {
                                    // Example: 4 of the 8 neighbours being empty grass passes; 3
                                    // fails.
                                    Point[] around8 = Grid.Around8Points(p);
                                    int numOfGrassTiles = 0;
                                    for(int j = 0; j < around8.Length; j++)
                                        if(BuildingManager.instance.GetBuilding(around8[j]) == null && Grid.instance.GetBiome(around8[j]) != null && Grid.instance.GetBiome(around8[j]).type == Biome.BiomeType.grass)
                                            numOfGrassTiles++;
                                    if (numOfGrassTiles > 3)
                                        return p;
                                }
                                else if (forBuilding == Building.Type.fieldHospital)
                                {
                                    // Needs a marketplace within 3 of the tile.
                                    if (BuildingManager.instance.FindBuildingsInRange(p, 3, Building.Type.marketplace).Length > 0)
                                        return p;
                                }
                                else
                                {
                                    // Other types take the first legal tile drawn.
                                    return p;
                                }


                            }
                    }

                    possibleLocations.RemoveAt(r);
                }
            }


            return null;
        }

        /// <summary>
        /// Averages the city-biome tiles in the hall's reach with integer division; when markets
        /// exist, only tiles not closer than marketplace reach to any market count. Example: tiles
        /// (2,3) and (5,4) give (3,3). With no tile counted, it returns the hall's own point.
        /// </summary>
        Point CenterOfHouses()
        {
            int num = 0;
            Point c = new Point(0, 0);

            int serviceDist = BuildingManager.instance.blueprints[(int)Building.Type.cityHall].serviceReach;
            int marketDist = BuildingManager.instance.blueprints[(int)Building.Type.marketplace].serviceReach;

            Building[] markets = BuildingManager.instance.FindBuildingsInRange(point, serviceDist, Building.Type.marketplace);

            for (int i = 0; i < serviceDist; i++)
            {
                for (int j = 0; j < Onions.onions[i].Length; j++)
                {
                    Point aroundPoint = point + Onions.onions[i][j];
                    Biome b = Grid.instance.GetBiome(aroundPoint);

                    if (b != null)
                    {
                        if (b.type == Biome.BiomeType.city)
                        {
                            if (markets.Length > 0)
                            {

                                bool closeToMarket = false;

                                foreach (Building market in markets)
                                {
                                    // A tile strictly closer than the market's reach counts as
                                    // covered.
                                    if (Point.Distance(aroundPoint, market.point) < marketDist)
                                    {
                                        closeToMarket = true;
                                        break;
                                    }

                                }

                                if (!closeToMarket)
                                {
                                    num++;
                                    c.x += aroundPoint.x;
                                    c.y += aroundPoint.y;
                                }
                            }
                            else
                            {
                                num++;
                                c.x += aroundPoint.x;
                                c.y += aroundPoint.y;
                            }

                        }
                    }

                }
            }

            if (num == 0)
                return point;

            return new Point(c.x / num, c.y / num);
        }

        /// <summary>
        /// Averages tree and forest tiles in the first maxDist rings around the hall with integer
        /// division, falling back to the hall's point when there are none.
        /// </summary>
        Point CenterOfTrees(int maxDist)
        {
            int num = 0;
            Point c = new Point(0, 0);

            for (int i = 0; i < maxDist; i++)
            {
                for (int j = 0; j < Onions.onions[i].Length; j++)
                {
                    Point aroundPoint = point + Onions.onions[i][j];
                    Biome b = Grid.instance.GetBiome(aroundPoint);

                    if (b != null)
                    {
                        if (b.type == Biome.BiomeType.forest || b.type == Biome.BiomeType.tree)
                        {
                            num++;
                            c.x += aroundPoint.x;
                            c.y += aroundPoint.y;
                        }
                    }

                }
            }

            if (num == 0)
                return point;

            return new Point(c.x / num, c.y / num);
        }

        /// <summary>
        /// Like CenterOfTrees, but counts forest tiles only.
        /// </summary>
        Point CenterOfForest(int maxDist)
        {
            int num = 0;
            Point c = new Point(0, 0);

            for (int i = 0; i < maxDist; i++)
            {
                for (int j = 0; j < Onions.onions[i].Length; j++)
                {
                    Point aroundPoint = point + Onions.onions[i][j];
                    Biome b = Grid.instance.GetBiome(aroundPoint);

                    if (b != null)
                    {
                        if (b.type == Biome.BiomeType.forest)
                        {
                            num++;
                            c.x += aroundPoint.x;
                            c.y += aroundPoint.y;
                        }
                    }

                }
            }

            if (num == 0)
                return point;

            return new Point(c.x / num, c.y / num);
        }

        public override void AfterLoad()
        {
            base.AfterLoad();
         
        }

        public override void BeforeDestroy()
        {
            base.BeforeDestroy();
            
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
        }

        public override string Warning()
        {
            return base.Warning();
        }

        /// <summary>
        /// Maps decision to translated status text for display.
        /// </summary>
        public string Decision()
        {
            // When idle, it warns if no mine site or no junkyard site can be found around the
            // hall; each call runs FindLocation and so draws SimRandom values.
            if (decision == -1)
            {
                if (FindLocation(point, Building.Type.mine) == null)
                    return Localize.Translate("Can not enter Stone Age! No stone deposits in the area!");
                if (FindLocation(point, Building.Type.junkyard) == null)
                    return Localize.Translate("Can not enter Iron Age! No waste in the area!");
                return "";
            }
            if (decision == 0) return Localize.Translate("No mayor!");
            if (decision == 1) return Localize.Translate("Mayor is helping with construction of {0}", BuildingManager.instance.blueprints[(int)decisionBuilding].TranslatedNameSingular());
            if (decision == 2) return Localize.Translate("Mayor is going to found {0}", BuildingManager.instance.blueprints[(int)decisionBuilding].TranslatedNameSingular());
            if (decision == 3) return Localize.Translate("Mayor is repairing a house.");
            if (decision == 4) return Localize.Translate("Mayor is busy.");
            if (decision == 5) return Localize.Translate("Waiting to finish construction");
            if (decision == 6) return Localize.Translate("Not enough workers!" );
            if (decision == 7) return Localize.Translate("Finished!");
            // Codes outside 0 to 7 give an empty string.
            return "";
        }

        /// <summary>
        /// Returns the index of the last plan entry reached before the first entry that lacks
        /// enough open buildings, ignoring tech; it returns -1 when the first entry has none.
        /// Example: plan house, house, farm with two open reachable houses and no farm returns 1.
        /// An entry whose open matches are all unreachable keeps the earlier index but does not
        /// stop the walk.
        /// </summary>
        public int Completion(int inPlanIndex)
        {
            if (acces == null)
                acces = new FloodUnitWalkPathfinder(point, GetBlueprint().serviceReach, GetBlueprint().serviceReach, UnitBlueprint.MovementType.ground);

            int doneUntil = -1;
            for (int i = 0; i < CityPlans.instance.plans[inPlanIndex].planOrder.Length; i++)
            {
                Building[] matchingBuildings = SimManager.instance.sim.areas.GetBuildings(point, CityPlans.instance.plans[inPlanIndex].planOrder[i], GetBlueprint().serviceReach, Building.Status.open);

                if (matchingBuildings.Length == 0)
                    break;

                //If to many
                int toManyBuildings = 0;
                for (int j = 0; j < i; j++)
                    if (CityPlans.instance.plans[inPlanIndex].planOrder[j] == CityPlans.instance.plans[inPlanIndex].planOrder[i])
                        toManyBuildings++;
                // Same duplicate rule as Advance: the nth entry of a type needs n open buildings
                // of that type.
                if (matchingBuildings.Length <= toManyBuildings)
                    break;

                for (int j = 0; j < matchingBuildings.Length; j++)
                {
                    if (acces.costSoFar.ContainsKey(matchingBuildings[j].point))
                    {
                        doneUntil = i;

                        break;
                    }
                }
            }
            return doneUntil;
        }
    }
}

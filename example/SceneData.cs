/*
 * Builds the data objects that the game's managers read as prefab settings: one blueprint per
 * value of the material, biome, building, unit, enemy and giant enums, plus equipment, spawn
 * templates, hive nests and city pools. BuildData runs each part under a Data object in the scene
 * root. The managers are made with Add, so Wiring shares them; each blueprint is made with One, so
 * none of them is shared. Biome bytes match the tile bytes MapMaker writes, and hive nests come
 * from MapMaker.Nests. Materials, buildings, units, enemies and giants are stored at the index of
 * their enum value, which holds only while those enums run from zero without gaps.
 */
using System;
using System.Collections.Generic;
using Brinetor;
using UnityEngine;
using BT = Brinetor.Building.Type;
using MT = Brinetor.Mats.Type;
using UT = Brinetor.Unit.Type;
using Biome = Brinetor.Biome;
using BiomeType = Brinetor.Biome.BiomeType;

namespace Example
{
    /// <summary>
    /// The game data that lives on prefabs in the engine: biomes, blueprints of buildings, units,
    /// materials, equipment, enemies and giants, hive nests, city plans. Art is left blank; the values
    /// are the plainest that let each job work.
    /// </summary>
    public static partial class Scene
    {
        public static MatManager matManager;
        public static BuildingManager buildingManager;
        public static UnitManager unitManager;
        public static EquipmentManager equipmentManager;
        public static EnemyManager enemyManager;
        public static Transform biomesMaster;

        /// <summary>
        /// The land biomes: the base set that building terrain, ground movement, construction flood
        /// movement and enemy ranges start from. Water, shallow water and mountain are not in it;
        /// each list adds them back where it needs them.
        /// </summary>
        static readonly BiomeType[] land = { BiomeType.desert, BiomeType.arid, BiomeType.grass, BiomeType.tree, BiomeType.snow, BiomeType.hill, BiomeType.forest, BiomeType.city, BiomeType.waste };

        static void BuildData()
        {
            // Each part fills its own manager and reads only enum counts, the land list and
            // MapMaker.Nests, not another part's objects. Their order here matters only because
            // Scene.Build ties creation order to the order Start runs in.
            Transform data = Go("Data", root.transform).transform;
            Add<Onions>("Onions", data).onionLayers = 40;
            BuildMats(data);
            BuildBiomes(data);
            BuildBuildings(data);
            BuildUnits(data);
            BuildEquipment(data);
            BuildEnemies(data);
            BuildCity(data);
        }

        static void BuildMats(Transform data)
        {
            matManager = Add<MatManager>("MatManager", data);
            // n is the number of declared material values. The loop casts each index back to the
            // type, so blueprint i describes the material whose value is i.
            int n = Count<MT>();
            matManager.blueprints = new MatBlueprint[n];
            matManager.matOrder = new MT[n];
            for (int i = 0; i < n; i++)
            {
                MT type = (MT)i;
                MatBlueprint bp = One<MatBlueprint>("Mat " + type, matManager.transform);
                bp.type = type;
                bp.isInDemo = true;
                bp.dependsOnTech = Tech.TechType.none;
                bp.nameSingular = type.ToString();
                bp.namePlural = type.ToString() + "s";
                bp.madeFrom = "";
                bp.icon = Sprite();
                bp.iconMesh = new Mesh();
                bp.isStoredVehicle = Mats.MatToVehicle(type);
                // Six consumables count as supplies and seven raw materials as gather resources;
                // water is in both lists.
                bp.isSupply = type == MT.water || type == MT.food || type == MT.bandage || type == MT.quiver || type == MT.ammoBox || type == MT.explosives;
                bp.isGatherResource = type == MT.wood || type == MT.water || type == MT.stone || type == MT.metalScrap || type == MT.plasticScrap || type == MT.electronicScrap || type == MT.rags;
                // Quiver, ammo box and explosives hold 20 rounds each, which is the 20 shots per
                // quiver the towers' comment relies on; every other material holds none.
                bp.ammo = type == MT.quiver || type == MT.ammoBox || type == MT.explosives ? 20 : 0;
                bp.projectileColor = Color.white;
                matManager.blueprints[i] = bp;
                // matOrder is plain enum order, the same order as blueprints.
                matManager.matOrder[i] = type;
            }
            // A box of a material: the box itself, then the material's icon on it (child 1).
            GameObject box = PoolablePrefab("MatBox");
            // Box is created before Icon so that Icon lands at child index 1 of the box prefab.
            One<MeshRenderer>("Box", box.transform);
            One<SpriteRenderer>("Icon", box.transform);
            // The pool hands out copies of this one box prefab. The pool object is made with One,
            // so Wiring does not share it.
            matManager.matBoxPool = Pool("MatBoxPool", matManager.transform, box);
        }

        static void BuildBiomes(Transform data)
        {
            biomesMaster = Go("Biomes", data).transform;
            // A biome object for every BiomeType value, none included. Each is made with One, so
            // none is shared with Wiring.
            foreach (BiomeType type in Enum.GetValues(typeof(BiomeType)))
            {
                Biome b = One<Biome>("Biome " + type, biomesMaster);
                b.name = type.ToString();
                b.description = "";
                b.icon = Sprite();
                b.type = type;
                // Both data bytes equal the enum value, the same byte MapMaker.Tiles stores for a
                // tile of that biome, so the map file and these biomes agree byte for byte.
                b.dataByte = (byte)type;
                b.loadDataByte = (byte)type;
                // Only red varies, as the enum value over 16: a biome of value 4 gets red 0.25,
                // and value 8 gets 0.5.
                b.dataColor = new Color((byte)type / 16f, 0, 0, 1);
                b.groundTextureMatRGB = new Material();
                // Scenery: trees, forest and shallow water are resources to pick; city tiles are houses.
                GameObject scenery = type == BiomeType.city ? Prefab("House", typeof(HouseObject))
                    : type == BiomeType.tree || type == BiomeType.forest || type == BiomeType.shallowWater ? Prefab("Resource " + type, typeof(PoolableObject), typeof(ResourceObject))
                    : PoolablePrefab("Scenery " + type);
                // A single pool with probability 1 means every scenery object a biome places comes
                // from that one prefab.
                b.objectPools = new ObjectPool[] { Pool("EnvironPool " + type, b.transform, scenery) };
                b.poolProbabilities = new float[] { 1 };
                b.minElevation = 0;
                // Every biome's elevation range is 0 to 0, except hill (up to 1) and mountain (up
                // to 2).
                b.maxElevation = type == BiomeType.mountain ? 2 : type == BiomeType.hill ? 1 : 0;
                b.flyoverHeight = 1;
                // Water and shallow water hold 1000 water each. Forest doubles a tree tile's wood
                // (100 against 50), mountain doubles a hill's stone (200 against 100), and city
                // tiles give metal scrap. Snow costs 2 to cross but sets no resource. Every biome
                // not listed costs 1 and sets no resource.
                switch (type)
                {
                    case BiomeType.tree: b.moveCost = 1.5f; b.isResource = true; b.resource = MT.wood; b.resourceAmount = 50; break;
                    case BiomeType.forest: b.moveCost = 2; b.isResource = true; b.resource = MT.wood; b.resourceAmount = 100; break;
                    case BiomeType.hill: b.moveCost = 2; b.isResource = true; b.resource = MT.stone; b.resourceAmount = 100; break;
                    case BiomeType.mountain: b.moveCost = 4; b.isResource = true; b.resource = MT.stone; b.resourceAmount = 200; break;
                    case BiomeType.city: b.moveCost = 1; b.isResource = true; b.resource = MT.metalScrap; b.resourceAmount = 50; break;
                    case BiomeType.water:
                    case BiomeType.shallowWater: b.moveCost = 1; b.isResource = true; b.resource = MT.water; b.resourceAmount = 1000; break;
                    case BiomeType.snow: b.moveCost = 2; break;
                    default: b.moveCost = 1; break;
                }
            }
        }

        /// <summary>What each building does: (type, functions, workers, materials to build it).</summary>
        static void BuildBuildings(Transform data)
        {
            buildingManager = Add<BuildingManager>("BuildingManager", data);
            int n = Count<BT>();
            // mats sizes the per-material arrays below, so constructionMaterials and
            // storageDefaultValues are indexed by material value.
            int mats = Count<MT>();
            buildingManager.blueprints = new BuildingBlueprint[n];
            for (int i = 0; i < n; i++)
            {
                BT type = (BT)i;
                BuildingBlueprint bp = One<BuildingBlueprint>("Building " + type, buildingManager.transform);
                bp.type = type;
                // The demo stops short of the concrete age.
                bp.isInDemo = type < BT.concreteWall;
                bp.dependentTech = DependentTech(type);
                bp.nameSingular = type.ToString();
                bp.namePlural = type.ToString() + "s";
                bp.description = "";
                bp.icon = Sprite();
                bp.mesh = new Mesh();
                bp.constrMesh = new Mesh();
                bp.buildingMat = new Material();
                bp.constrMat = new Material();
                bp.satMat = new Material();
                // Each building type gets its own pool, whose prefab carries a BuildingObject. For
                // line buildings, star objects are added to this same prefab once Design has run.
                bp.objectPool = Pool("BuildingPool " + type, bp.transform, BuildingPrefab(type));
                bp.hitpoints = 100;
                // The default cost is 5 wood and nothing else. Design sets it to 0 for smallCamp,
                // road and lumberCamp, and to 1 wood plus 1 stone for gravelRoad.
                bp.constructionMaterials = new int[mats];
                bp.constructionMaterials[(int)MT.wood] = 5;
                bp.storageDefaultValues = new BuildingBlueprint.MatStorageValues[mats];
                for (int m = 0; m < mats; m++)
                {
                    // Every material starts allowed and enabled with a limit of 100; only the
                    // fitting station narrows what is allowed.
                    bp.storageDefaultValues[m] = new BuildingBlueprint.MatStorageValues { allowed = true, enabled = true, limit = 100 };
                }
                // No recipes by default. The well, the factories and the field hospital replace
                // this empty array.
                bp.production = new BuildingBlueprint.Cookbook[0];
                bp.allowedTerrain = new List<BiomeType>(land);
                // The default terrain is land without city tiles. Only the small camp adds city
                // back, the mine adds mountain, and the bridge swaps the whole list for water.
                bp.allowedTerrain.Remove(BiomeType.city);
                bp.buildOnEdge = BiomeType.none;
                bp.buildOnlyInRangeOf = BT.none;
                // Recruits and housekeepers are the default workers; only depots, ports and
                // airfields change this list.
                bp.allowedWorkers = new List<UT> { UT.recruit, UT.housekeeper };
                bp.factorySound = Sound.SoundType.none;
                bp.serviceReach = 20;
                bp.gatherResource = MT.none;
                bp.usingAmmo = MT.none;
                bp.constructionCategory = Construction.ConstructionCategory.production;
                buildingManager.blueprints[i] = bp;
                // Design runs after the defaults because it edits them in place, adding to
                // allowedTerrain and writing into constructionMaterials and storageDefaultValues.
                // It also sets constructInLine, which the star check below reads.
                Design(bp);
                // A line building's model joins its neighbours: a star object toward each compass direction.
                if (bp.constructInLine)
                {
                    BuildingObject model = bp.objectPool.prefabs[0].GetComponent<BuildingObject>();
                    model.starObjects = Gos(8, "Star", model.transform);
                    foreach (GameObject star in model.starObjects) star.AddComponent<MeshRenderer>();
                }
            }
            // The order lists are built after the loop because Category reads every blueprint.
            buildingManager.orderOfStorages = Category(Construction.ConstructionCategory.storage);
            buildingManager.orderOfRoad = Category(Construction.ConstructionCategory.road);
            buildingManager.orderOfWalls = Category(Construction.ConstructionCategory.wall);
            buildingManager.orderOfProduction = Category(Construction.ConstructionCategory.production);
            buildingManager.orderOfCivic = Category(Construction.ConstructionCategory.civic);
            // groudFloorPool gets a generated poolable prefab with no other scripts, as the city
            // pools do.
            buildingManager.groudFloorPool = Pool("GroundFloorPool", buildingManager.transform);
            buildingManager.constrSitePool = Pool("ConstrSitePool", buildingManager.transform, Prefab("ConstrSite", typeof(PoolableObject), typeof(ConstructionSiteObject)));
            // A worker's tent picks one of its looks as it appears.
            GameObject tent = Prefab("Tent", typeof(PoolableObject), typeof(RefugeeTentObject), typeof(MeshFilter));
            // The tent script's meshFilter points at the MeshFilter on its own prefab, and two
            // empty meshes serve as its variants.
            tent.GetComponent<RefugeeTentObject>().meshFilter = tent.GetComponent<MeshFilter>();
            tent.GetComponent<RefugeeTentObject>().variants = Meshes(2);
            buildingManager.tentPool = Pool("TentPool", buildingManager.transform, tent);
            buildingManager.demolishPool = Pool("DemolishPool", buildingManager.transform, Prefab("Demolish", typeof(PoolableObject), typeof(DemolishObject)));
            buildingManager.demolitionsMaster = Go("Demolitions", buildingManager.transform).transform;
        }

        static List<BT> Category(Construction.ConstructionCategory category)
        {
            // Collects the building types of one category in blueprint index order, so each list
            // follows enum order. none is skipped: it still gets the production category from
            // Design's default and would otherwise land in that list.
            List<BT> list = new List<BT>();
            foreach (BuildingBlueprint bp in buildingManager.blueprints)
            {
                if (bp.type != BT.none && bp.constructionCategory == category) list.Add(bp.type);
            }
            return list;
        }

        /// <summary>
        /// The tech that opens a building: the one of its name (roads for road, ports for port),
        /// else the one it belongs to; refugee camps and tents need none.
        /// </summary>
        static Tech.TechType DependentTech(BT type)
        {
            // Types whose tech name differs from their own are mapped by hand first.
            switch (type)
            {
                case BT.gravelRoad: return Tech.TechType.roads;
                case BT.palisadeGate: return Tech.TechType.palisade;
                case BT.concreteGate:
                case BT.concreteTower: return Tech.TechType.concreteWalls;
                case BT.woodenBridge: return Tech.TechType.bridges;
                case BT.cartMaker: return Tech.TechType.cart;
                case BT.fieldHospital: return Tech.TechType.medicine;
                case BT.farm:
                case BT.field: return Tech.TechType.agriculture;
            }
            Tech.TechType tech;
            // Otherwise the type name is matched against tech names, ignoring case: first as it
            // stands, then with an s added. A building named X matches a tech named X, else one
            // named Xs; a type that matches neither gets none.
            if (Enum.TryParse(type.ToString(), true, out tech) || Enum.TryParse(type + "s", true, out tech)) return tech;
            return Tech.TechType.none;
        }

        static GameObject BuildingPrefab(BT type)
        {
            GameObject go = Prefab("Building " + type, typeof(BuildingObject));
            BuildingObject bo = go.GetComponent<BuildingObject>();
            // The mesh renderer sits on a child object, not on the prefab root.
            bo.meshRenderer = One<MeshRenderer>("Mesh", go.transform);
            // A spot for each worker's tent, as many as a building holds.
            bo.tentPositions = new Transform[8];
            // Eight tent spots, the same count as the worker slots of the building panel. The
            // largest workerCapacity Design sets is 6.
            for (int i = 0; i < bo.tentPositions.Length; i++) bo.tentPositions[i] = Go("Tent" + i, go.transform).transform;
            go.AddComponent<BoxCollider>();
            return go;
        }

        static BuildingBlueprint.Cookbook Recipe(float time, MT inType, int inAmount, MT outType, int outAmount)
        {
            BuildingBlueprint.Cookbook c = new BuildingBlueprint.Cookbook();
            // The recipe is named after its output. An input type of none gives an empty input
            // list, so Recipe(10, MT.none, 0, MT.water, 1) makes one water per production time of
            // 10 from nothing.
            c.name = outType.ToString();
            c.productionTime = time;
            c.input = inType == MT.none ? new BuildingBlueprint.Cookbook.MatAndAmount[0]
                : new[] { new BuildingBlueprint.Cookbook.MatAndAmount { matType = inType, amount = inAmount } };
            c.output = new[] { new BuildingBlueprint.Cookbook.MatAndAmount { matType = outType, amount = outAmount } };
            return c;
        }

        static void Design(BuildingBlueprint bp)
        {
            // C starts as production. Each case that belongs elsewhere overwrites it, and the
            // category is written once at the end.
            var C = Construction.ConstructionCategory.production;
            switch (bp.type)
            {
                // none keeps every default and the production category; Category leaves it out.
                case BT.none:
                    break;
                case BT.smallCamp:
                    bp.functionLogistics = true; bp.functionStorage = true; bp.functionConstructionOffice = true;
                    // The construction camp also combines storage with a construction office.
                    // Among the storages, only the small camp adds a rally point and city terrain.
                    bp.storageCapacity = 200; bp.workerCapacity = 4; bp.defaultDesiredworkers = 2; bp.rallyPointAllowed = true;
                    bp.allowedTerrain.Add(BiomeType.city);
                    // The first camp needs no materials: there is no store to bring them from.
                    bp.constructionMaterials[(int)MT.wood] = 0;
                    C = Construction.ConstructionCategory.storage; break;
                case BT.mediumStorage:
                case BT.largeStorage:
                    // largeStorage holds 2000 and mediumStorage 1000. Neither sets desired
                    // workers, so both keep the blueprint's default.
                    bp.functionLogistics = true; bp.functionStorage = true; bp.storageCapacity = bp.type == BT.largeStorage ? 2000 : 1000;
                    bp.workerCapacity = 4; C = Construction.ConstructionCategory.storage; break;
                case BT.constructionCamp:
                    bp.functionLogistics = true; bp.functionStorage = true; bp.functionConstructionOffice = true;
                    bp.workerCapacity = 6; bp.defaultDesiredworkers = 2; C = Construction.ConstructionCategory.storage; break;
                case BT.depot:
                case BT.port:
                case BT.airfield:
                    bp.functionLogistics = true; bp.functionStorage = true; bp.functionDepot = true; bp.workerCapacity = 2;
                    // A depot's workers are vehicles driven by a housekeeper (Areas.FindWorkers), of its ground, water or air.
                    bp.allowedWorkers = bp.type == BT.port ? new List<UT> { UT.housekeeper, UT.raft, UT.barge } : bp.type == BT.airfield ? new List<UT> { UT.housekeeper, UT.baloon, UT.zeppelin } : new List<UT> { UT.housekeeper, UT.cart, UT.truck };
                    // Depot point movement follows the vehicles allowed: water for port, air for
                    // airfield, ground for depot.
                    bp.depotPointMove = bp.type == BT.port ? UnitBlueprint.MovementType.water : bp.type == BT.airfield ? UnitBlueprint.MovementType.air : UnitBlueprint.MovementType.ground;
                    C = Construction.ConstructionCategory.storage; break;
                case BT.road:
                case BT.gravelRoad:
                    // Road costs nothing; gravel road costs 1 wood and 1 stone instead of the
                    // default 5 wood.
                    bp.functionRoad = true; bp.constructInLine = true; bp.moveHendicap = 0.5f; bp.constructionMaterials[(int)MT.wood] = bp.type == BT.road ? 0 : 1;
                    bp.constructionMaterials[(int)MT.stone] = bp.type == BT.gravelRoad ? 1 : 0; bp.showInfoBox = false;
                    // A road drawn across a wall leaves a gate in it; gravel paves over a road.
                    bp.canReplace = new List<BT> { BT.palisade, BT.concreteWall };
                    if (bp.type == BT.gravelRoad) bp.canReplace.Add(BT.road);
                    C = Construction.ConstructionCategory.road; break;
                case BT.woodenBridge:
                    bp.functionBridge = true; bp.constructInLine = true; bp.buildInRiver = true; bp.showInfoBox = false;
                    bp.allowedTerrain = new List<BiomeType> { BiomeType.shallowWater, BiomeType.water };
                    C = Construction.ConstructionCategory.road; break;
                case BT.barbedWire:
                case BT.palisade:
                case BT.palisadeGate:
                case BT.concreteWall:
                case BT.concreteGate:
                    bp.functionWall = true; bp.constructInLine = true; bp.bugsAtack = true; bp.showInfoBox = false;
                    // Hit points follow enum order: wall types at or after concreteWall get 400,
                    // those before it 150, against the default 100.
                    bp.hitpoints = bp.type >= BT.concreteWall ? 400 : 150;
                    // A wall drawn across a road leaves a gate in it; concrete takes over palisade.
                    if (bp.type == BT.palisade || bp.type == BT.concreteWall) bp.canReplace = new List<BT> { BT.road, BT.gravelRoad };
                    // This adds to the list set on the line above, so that line has to stay first.
                    // A concrete wall ends up able to replace road, gravel road and palisade.
                    if (bp.type == BT.concreteWall) bp.canReplace.Add(BT.palisade);
                    // A gate takes the place of what Construction turns into one: a wall that a road crosses,
                    // a road that a wall crosses, and a palisade or its gate under a concrete one.
                    if (bp.type == BT.palisadeGate) bp.canReplace = new List<BT> { BT.palisade, BT.road, BT.gravelRoad };
                    // A concrete gate can replace a palisade gate, a palisade, a concrete wall and
                    // both kinds of road; barbed wire is not in its list.
                    if (bp.type == BT.concreteGate) bp.canReplace = new List<BT> { BT.palisadeGate, BT.palisade, BT.concreteWall, BT.road, BT.gravelRoad };
                    C = Construction.ConstructionCategory.wall; break;
                case BT.palisadeTower:
                case BT.concreteTower:
                case BT.ballista:
                case BT.machinegun:
                case BT.cannon:
                case BT.catapult:
                    bp.functionLogistics = true; bp.functionCannon = true; bp.bugsAtack = true; bp.hitpoints = 300;
                    // The machine gun uses ammo boxes, cannon and catapult use explosives, and the
                    // other towers and the ballista use quivers.
                    bp.usingAmmo = bp.type == BT.machinegun ? MT.ammoBox : bp.type == BT.cannon || bp.type == BT.catapult ? MT.explosives : MT.quiver;
                    bp.rangedDamage = 10; bp.rangedRange = 8; bp.workerCapacity = 2; bp.storageCapacity = 50;
                    // A shot spends a round of the loaded ammunition (a quiver holds 20).
                    bp.roundsPerShot = 1;
                    // Only a concrete tower may replace a palisade tower.
                    if (bp.type == BT.concreteTower) bp.canReplace = new List<BT> { BT.palisadeTower };
                    C = Construction.ConstructionCategory.wall; break;
                case BT.lumberCamp:
                    bp.functionLogistics = true; bp.functionResourceCollector = true; bp.gatherResource = MT.wood;
                    bp.workerCapacity = 4; bp.defaultDesiredworkers = 2; bp.serviceReach = 10;
                    // Like the small camp, a lumber camp costs no materials at all.
                    bp.constructionMaterials[(int)MT.wood] = 0; break;
                case BT.well:
                    bp.functionLogistics = true; bp.functionResourceCollector = true; bp.gatherResource = MT.water; bp.infiniteResources = true;
                    bp.workerCapacity = 2; bp.defaultDesiredworkers = 1; bp.serviceReach = 10;
                    // A collector of endless water pumps it by its one recipe.
                    bp.production = new[] { Recipe(10, MT.none, 0, MT.water, 1) }; break;
                case BT.mine:
                    bp.functionLogistics = true; bp.functionResourceCollector = true; bp.gatherResource = MT.stone;
                    // The mine is the only building allowed on mountain tiles, which hold 200
                    // stone against a hill's 100.
                    bp.workerCapacity = 4; bp.serviceReach = 10; bp.allowedTerrain.Add(BiomeType.mountain); break;
                case BT.junkyard:
                    bp.functionLogistics = true; bp.functionResourceCollector = true; bp.gatherResource = MT.metalScrap;
                    bp.workerCapacity = 4; bp.serviceReach = 10; break;
                case BT.carpentersShop:
                    bp.functionLogistics = true; bp.functionFactory = true; bp.workerCapacity = 2; bp.defaultDesiredworkers = 1; bp.factorySound = Sound.SoundType.saw;
                    bp.production = new[] { Recipe(10, MT.wood, 2, MT.woodenBat, 1), Recipe(10, MT.wood, 2, MT.backpack, 1), Recipe(10, MT.wood, 3, MT.bow, 1) }; break;
                case BT.lumberyard:
                    bp.functionLogistics = true; bp.functionFactory = true; bp.workerCapacity = 2;
                    // Lumberyard and archery both turn wood into quivers, at one wood a quiver
                    // here against two at the archery.
                    bp.production = new[] { Recipe(10, MT.wood, 1, MT.quiver, 1) }; break;
                case BT.archery:
                    bp.functionLogistics = true; bp.functionFactory = true; bp.workerCapacity = 2;
                    bp.production = new[] { Recipe(10, MT.wood, 2, MT.quiver, 1) }; break;
                case BT.wastePlant:
                    bp.functionLogistics = true; bp.functionFactory = true; bp.workerCapacity = 2;
                    bp.production = new[] { Recipe(10, MT.waste, 2, MT.plasticScrap, 1) }; break;
                case BT.armory:
                    bp.functionLogistics = true; bp.functionFactory = true; bp.workerCapacity = 2;
                    bp.production = new[] { Recipe(15, MT.metalScrap, 3, MT.veteranArmor, 1), Recipe(15, MT.metalScrap, 3, MT.warhammer, 1) }; break;
                case BT.advancedArmory:
                    bp.functionLogistics = true; bp.functionFactory = true; bp.workerCapacity = 2;
                    bp.production = new[] { Recipe(20, MT.plasticScrap, 3, MT.eliteArmor, 1), Recipe(20, MT.metalScrap, 4, MT.rifle, 1), Recipe(20, MT.electronicScrap, 2, MT.shockBaton, 1),
                        Recipe(25, MT.metalScrap, 6, MT.granadeLauncher, 1) }; break;
                case BT.ammoFactory:
                    bp.functionLogistics = true; bp.functionFactory = true; bp.workerCapacity = 2;
                    bp.production = new[] { Recipe(10, MT.metalScrap, 1, MT.ammoBox, 1), Recipe(10, MT.plasticScrap, 1, MT.explosives, 1) }; break;
                case BT.cartMaker:
                    // Vehicle factories output the vehicle materials, which unit blueprints point
                    // back to through matType: cart here, raft and barge at the shipyard, truck
                    // and tank at the garage, balloon and zeppelin at the hangar.
                    bp.functionLogistics = true; bp.functionFactory = true; bp.functionVehicleFactory = true; bp.workerCapacity = 2;
                    bp.production = new[] { Recipe(20, MT.wood, 10, MT.cart, 1) }; break;
                case BT.shipyard:
                    bp.functionLogistics = true; bp.functionFactory = true; bp.functionVehicleFactory = true; bp.workerCapacity = 2;
                    bp.production = new[] { Recipe(20, MT.wood, 10, MT.raft, 1), Recipe(30, MT.metalScrap, 10, MT.barge, 1) };
                    // The shipyard is the only building with an edge rule; every other building
                    // keeps buildOnEdge at none.
                    bp.buildOnEdge = BiomeType.water; break;
                case BT.garage:
                    bp.functionLogistics = true; bp.functionFactory = true; bp.functionVehicleFactory = true; bp.workerCapacity = 2;
                    bp.production = new[] { Recipe(30, MT.metalScrap, 10, MT.truck, 1), Recipe(40, MT.metalScrap, 20, MT.tank, 1) }; break;
                case BT.hangar:
                    bp.functionLogistics = true; bp.functionFactory = true; bp.functionVehicleFactory = true; bp.workerCapacity = 2;
                    bp.production = new[] { Recipe(30, MT.rags, 10, MT.baloon, 1), Recipe(40, MT.plasticScrap, 20, MT.zeppelin, 1) }; break;
                case BT.fittingStation:
                    bp.functionLogistics = true; bp.functionFitting = true; bp.workerCapacity = 1; bp.rallyPointAllowed = true;
                    // The fitting station allows only the nine equipment materials plus quivers
                    // and bandages. Every other material stays enabled with a limit of 100 but is
                    // not allowed.
                    for (int m = 0; m < bp.storageDefaultValues.Length; m++)
                    {
                        bp.storageDefaultValues[m].allowed = EquipmentMat((MT)m) || (MT)m == MT.quiver || (MT)m == MT.bandage;
                    }
                    break;
                case BT.marketplace:
                    bp.functionLogistics = true; bp.functionMarketplace = true; bp.workerCapacity = 2; bp.serviceReach = 20; bp.rallyPointAllowed = true;
                    C = Construction.ConstructionCategory.civic; break;
                case BT.fieldHospital:
                    bp.functionLogistics = true; bp.functionFactory = true; bp.functionHospital = true; bp.workerCapacity = 2;
                    bp.production = new[] { Recipe(10, MT.rags, 1, MT.bandage, 1) };
                    C = Construction.ConstructionCategory.civic; break;
                case BT.firstAidStation:
                    bp.functionLogistics = true; bp.functionFirstAid = true; bp.workerCapacity = 1; bp.serviceReach = 10;
                    C = Construction.ConstructionCategory.civic; break;
                case BT.farm:
                    bp.functionLogistics = true; bp.functionFarm = true; bp.workerCapacity = 4; bp.serviceReach = 6; break;
                case BT.field:
                    // A field sets no worker capacity and can only go in range of a farm.
                    bp.functionField = true; bp.buildOnlyInRangeOf = BT.farm; bp.showInfoBox = false; break;
                case BT.radar:
                    bp.functionLogistics = true; bp.functionRadar = true; bp.workerCapacity = 1;
                    C = Construction.ConstructionCategory.civic; break;
                case BT.silo:
                    bp.functionLogistics = true; bp.functionStorage = true; C = Construction.ConstructionCategory.civic; break;
                case BT.launchPad:
                case BT.spaceShuttleRamp:
                    // A launch pad keeps no store (LaunchPadBuilding is not a StorageBuilding).
                    bp.functionLaunchPad = true; bp.workerCapacity = 1;
                    C = Construction.ConstructionCategory.civic; break;
                case BT.cityHall:
                    // A city hall keeps no store (CityHallBuilding is not a StorageBuilding).
                    bp.functionCityHall = true; bp.workerCapacity = 2; bp.serviceReach = 30;
                    C = Construction.ConstructionCategory.civic; break;
                case BT.firingRange:
                    bp.functionLogistics = true; bp.workerCapacity = 2; C = Construction.ConstructionCategory.civic; break;
                case BT.repairStation:
                    bp.functionLogistics = true; bp.functionRepairStation = true; bp.workerCapacity = 2; bp.serviceReach = 10;
                    C = Construction.ConstructionCategory.civic; break;
                case BT.refugeeCamp:
                    // The refugee camp sets no worker capacity here and keeps the blueprint's
                    // default.
                    bp.functionLogistics = true; bp.functionRefugeeCamp = true; bp.serviceReach = 15;
                    C = Construction.ConstructionCategory.civic; break;
                case BT.refugeeTent:
                    bp.functionRefugeeTent = true; bp.showInfoBox = false;
                    C = Construction.ConstructionCategory.civic; break;
            }
            // Written once after the switch, so a case only has to assign C.
            bp.constructionCategory = C;
        }

        static bool EquipmentMat(MT m)
        {
            // The same nine materials as the equipment blueprints' order list and a soldier's
            // equipable list, so the three lists have to be kept in step.
            return m == MT.backpack || m == MT.woodenBat || m == MT.bow || m == MT.veteranArmor || m == MT.rifle || m == MT.eliteArmor
                || m == MT.granadeLauncher || m == MT.warhammer || m == MT.shockBaton;
        }

        static void BuildUnits(Transform data)
        {
            unitManager = Add<UnitManager>("UnitManager", data);
            // One blueprint per unit type, at the index of its value, with defaults that the
            // switch overrides.
            int n = Count<UT>();
            unitManager.blueprints = new UnitBlueprint[n];
            for (int i = 0; i < n; i++)
            {
                UT type = (UT)i;
                UnitBlueprint bp = One<UnitBlueprint>("Unit " + type, unitManager.transform);
                bp.type = type;
                bp.unitName = type.ToString();
                bp.namePlural = type.ToString() + "s";
                bp.description = "";
                bp.driversName = "driver";
                bp.icons = Sprites(3);
                bp.iconWidth = 64;
                bp.speed = 1;
                bp.hitpoints = 100;
                bp.basicDamage = 5;
                // Damage is divided by armour: 1 takes hits at their face value.
                bp.basicArmor = 1;
                bp.basicCapacity = 10;
                bp.jobApplicationWeight = 1;
                bp.gimmeSpace = 0.5f;
                bp.nextXPlevel = 0;
                bp.gainXpTech = Tech.TechType.none;
                // Each unit type has one armour pool holding its own model prefab; the seat setup
                // below reaches that prefab through this pool.
                bp.armorPools = new ObjectPool[] { Pool("ArmorPool " + type, bp.transform, UnitPrefab(type)) };
                // The lists start empty so that every type has non-null lists; the switch replaces
                // only the ones that differ.
                bp.equipable = new List<MT>();
                bp.driverTypes = new List<UT>();
                bp.passangerTypes = new List<UT>();
                bp.readySupplies = new List<MT>();
                bp.matType = MT.none;
                switch (type)
                {
                    case UT.recruit:
                    case UT.veteran:
                    case UT.elite:
                        bp.isPerson = true; bp.canWorkInStorage = true;
                        bp.equipable = new List<MT> { MT.backpack, MT.woodenBat, MT.bow, MT.warhammer, MT.rifle, MT.granadeLauncher, MT.shockBaton, MT.veteranArmor, MT.eliteArmor };
                        bp.readySupplies = new List<MT> { MT.quiver, MT.bandage };
                        // Hit points run 100, 150 and 200 from recruit to elite. Elites have no
                        // next level (0); the other two need 10.
                        bp.hitpoints = type == UT.recruit ? 100 : type == UT.veteran ? 150 : 200;
                        bp.nextXPlevel = type == UT.elite ? 0 : 10;
                        // Experience counts once veterans (for recruits) or elites (for veterans) are known.
                        bp.gainXpTech = type == UT.recruit ? Tech.TechType.vetrans : type == UT.veteran ? Tech.TechType.elites : Tech.TechType.none;
                        break;
                    case UT.housekeeper:
                        bp.isPerson = true; bp.isNonMilitary = true; bp.canWorkInStorage = true; bp.basicDamage = 1;
                        bp.equipable = new List<MT> { MT.backpack };
                        break;
                    case UT.cart:
                    case UT.truck:
                    case UT.tank:
                        // Land vehicles take a crew of 2 from soldiers or housekeepers;
                        // housekeepers cannot ride as passengers. Capacity is 40 for carts and 100
                        // for trucks and tanks. Speed is 1.2 for carts and 2 for the others,
                        // against the default of 1.
                        bp.isVehicle = true; bp.crewCount = 2; bp.basicCapacity = type == UT.cart ? 40 : 100;
                        bp.driverTypes = new List<UT> { UT.recruit, UT.housekeeper, UT.veteran, UT.elite };
                        bp.passangerTypes = new List<UT> { UT.recruit, UT.veteran, UT.elite };
                        bp.matType = type == UT.cart ? MT.cart : type == UT.truck ? MT.truck : MT.tank;
                        // A truck carries a nuke from its silo to a launch pad.
                        if (type == UT.truck) bp.passangerTypes.Add(UT.nuke);
                        // Carts and trucks carry supplies for the troops they follow.
                        if (type != UT.tank) bp.readySupplies = new List<MT> { MT.bandage, MT.quiver, MT.ammoBox };
                        bp.speed = type == UT.cart ? 1.2f : 2;
                        break;
                    case UT.raft:
                    case UT.barge:
                        // Boats take a crew of 4 and can carry carts and trucks as well as people.
                        bp.isVehicle = true; bp.crewCount = 4; bp.basicCapacity = 80; bp.movementType = UnitBlueprint.MovementType.water;
                        bp.driverTypes = new List<UT> { UT.recruit, UT.housekeeper, UT.veteran, UT.elite };
                        bp.passangerTypes = new List<UT> { UT.recruit, UT.housekeeper, UT.veteran, UT.elite, UT.cart, UT.truck };
                        bp.matType = type == UT.raft ? MT.raft : MT.barge;
                        break;
                    case UT.baloon:
                    case UT.zeppelin:
                        bp.isVehicle = true; bp.crewCount = 4; bp.basicCapacity = 80; bp.movementType = UnitBlueprint.MovementType.air;
                        bp.driverTypes = new List<UT> { UT.recruit, UT.housekeeper, UT.veteran, UT.elite };
                        // Air vehicles can carry tanks and trucks but no housekeepers.
                        bp.passangerTypes = new List<UT> { UT.recruit, UT.veteran, UT.elite, UT.tank, UT.truck };
                        bp.matType = type == UT.baloon ? MT.baloon : MT.zeppelin;
                        break;
                    case UT.nuke:
                    case UT.rocket:
                    case UT.spaceShuttle:
                        // Nuke, rocket and shuttle are air units with speed 5 and 1000 basic
                        // damage. Only the shuttle gets crew, driver and passenger lists; the
                        // other two keep the defaults.
                        bp.isVehicle = true; bp.isNonMilitary = true; bp.movementType = UnitBlueprint.MovementType.air; bp.speed = 5; bp.basicDamage = 1000;
                        if (type == UT.spaceShuttle)
                        {
                            // The shuttle takes the people who boarded at its ramp.
                            bp.crewCount = 50;
                            bp.driverTypes = new List<UT> { UT.recruit, UT.housekeeper, UT.veteran, UT.elite };
                            bp.passangerTypes = new List<UT> { UT.recruit, UT.housekeeper, UT.veteran, UT.elite };
                        }
                        break;
                }
                // A vehicle's model has a seat for each of its crew.
                UnitObject model = bp.armorPools[0].prefabs[0].GetComponent<UnitObject>();
                // The seat count equals crewCount, so a cart's model gets 2 seats, a raft's 4 and
                // the shuttle's 50. Types that set no crew count get as many seats as the default
                // count.
                model.driverSeats = new Transform[bp.crewCount];
                for (int c = 0; c < bp.crewCount; c++) model.driverSeats[c] = Go("Seat" + c, model.transform).transform;
                unitManager.blueprints[i] = bp;
            }
            unitManager.noWorkerIcon = Sprite();
            unitManager.blockedWorkerIcon = Sprite();
            // Both three-entry tables start at 0 and rise to 3.
            unitManager.unitMoveCatchUp = new float[] { 0, 1, 3 };
            unitManager.acceleration = new float[] { 0, 1, 3 };
            // Ground units can cross land plus shallow water and mountain. Construction flood
            // movement covers the same set, built in one initializer instead of two steps.
            unitManager.groundMovement = new List<BiomeType>(land) { BiomeType.shallowWater };
            unitManager.groundMovement.Add(BiomeType.mountain);
            unitManager.waterMovement = new List<BiomeType> { BiomeType.water, BiomeType.shallowWater };
            // Air units can cross every biome, none included.
            unitManager.airMovement = new List<BiomeType>((BiomeType[])Enum.GetValues(typeof(BiomeType)));
            unitManager.constructionFloodMovement = new List<BiomeType>(land) { BiomeType.shallowWater, BiomeType.mountain };
            unitManager.hideBoxActivities = new List<Brinetor.Action.Type>();
            unitManager.noWeaponSelectors = Meshes(4);
            unitManager.meleeSelectors = Meshes(4);
            unitManager.rangedSelectors = Meshes(4);
        }

        static GameObject UnitPrefab(UT type)
        {
            GameObject go = Prefab("Unit " + type, typeof(PoolableObject), typeof(UnitObject), typeof(UnitObjectMove), typeof(UnitObjectAction));
            return go;
        }

        static void BuildEquipment(Transform data)
        {
            equipmentManager = Add<EquipmentManager>("EquipmentManager", data);
            // Equipment blueprints follow this list, not the material enum, so blueprint i is
            // order[i].
            MT[] order = { MT.backpack, MT.woodenBat, MT.bow, MT.veteranArmor, MT.rifle, MT.eliteArmor, MT.granadeLauncher, MT.warhammer, MT.shockBaton };
            equipmentManager.blueprints = new EquipmentBlueprint[order.Length];
            for (int i = 0; i < order.Length; i++)
            {
                EquipmentBlueprint bp = One<EquipmentBlueprint>("Equipment " + order[i], equipmentManager.transform);
                bp.type = order[i];
                bp.pool = Pool("EquipmentPool " + order[i], bp.transform, Prefab("Equipment " + order[i], typeof(PoolableObject), typeof(EquipmentObject)));
                bp.equipedRot = Quaternion.identity;
                bp.stowedRot = Quaternion.identity;
                // Each item sets only its own stat. The backpack carries 20. Melee damage is 10,
                // 20 and 30 for bat, warhammer and baton. Ranged damage is 8, 15 and 30, with
                // range 6 for the bow and 8 for the others. Armour gives 20 and 40.
                switch (order[i])
                {
                    case MT.backpack: bp.carryCapacity = 20; break;
                    case MT.woodenBat: bp.meleeDamage = 10; break;
                    case MT.warhammer: bp.meleeDamage = 20; break;
                    case MT.shockBaton: bp.meleeDamage = 30; break;
                    case MT.bow: bp.rangedDamage = 8; bp.rangedRange = 6; break;
                    case MT.rifle: bp.rangedDamage = 15; bp.rangedRange = 8; break;
                    case MT.granadeLauncher: bp.rangedDamage = 30; bp.rangedRange = 8; break;
                    case MT.veteranArmor: bp.defense = 20; break;
                    case MT.eliteArmor: bp.defense = 40; break;
                }
                equipmentManager.blueprints[i] = bp;
            }
        }

        static void BuildEnemies(Transform data)
        {
            enemyManager = Add<EnemyManager>("EnemyManager", data);
            // Bug kinds and giant kinds each get a blueprint array indexed by enum value, and
            // Enemy receives that same index.
            int kinds = Count<Horde.EnemyType>();
            enemyManager.blueprints = new EnemyBlueprint[kinds];
            for (int i = 0; i < kinds; i++)
            {
                enemyManager.blueprints[i] = Enemy(((Horde.EnemyType)i).ToString(), false, i);
            }
            int giants = Count<Giant.Type>();
            enemyManager.giantsBlueprints = new EnemyBlueprint[giants];
            for (int i = 0; i < giants; i++)
            {
                enemyManager.giantsBlueprints[i] = Enemy(((Giant.Type)i).ToString(), true, i);
            }
            // Spawn templates: how many of each bug a spawn point makes per second, for a while.
            enemyManager.spawnTemplates = new BugSpawnPoint[3];
            // Template i spawns bug kind 0 at 0.02*(i+1) per second for 60*(i+1): 0.02 for 60,
            // 0.04 for 120, then 0.06 for 180. Kind 1 joins from the second template at 0.005*i,
            // that is 0.005 and then 0.01.
            for (int i = 0; i < enemyManager.spawnTemplates.Length; i++)
            {
                BugSpawnPoint t = new BugSpawnPoint();
                t.spawnRates = new float[kinds];
                t.spawnRates[0] = 0.02f * (i + 1);
                // Writing index 1 needs at least two bug kinds.
                if (i > 0) t.spawnRates[1] = 0.005f * i;
                t.duration = 60 * (i + 1);
                enemyManager.spawnTemplates[i] = t;
            }
            enemyManager.bugsDontAttackBuildings = new List<BT> { BT.road, BT.gravelRoad, BT.field };
            enemyManager.maxRenderedPerTile = new[] { 5, 10, 20 };
            // The nests are copied from MapMaker.Nests, whose points lie inside the oval continent
            // MapMaker draws. Point.y becomes the Vector2's y, which is the map's z row.
            enemyManager.hiveNests = new Vector2[MapMaker.Nests.Length];
            for (int i = 0; i < MapMaker.Nests.Length; i++)
            {
                enemyManager.hiveNests[i] = new Vector2(MapMaker.Nests[i].x, MapMaker.Nests[i].y);
            }
            enemyManager.hivePool = Pool("HivePool", enemyManager.transform, Prefab("Hive", typeof(PoolableObject), typeof(HiveObject)));
            enemyManager.hiveMesh = new Mesh();
            enemyManager.hiveMat = new Material();
            enemyManager.bugPool = Pool("BugPool", enemyManager.transform, Prefab("Bug", typeof(PoolableObject), typeof(BugObject)));
            enemyManager.houseDamageModifiers = new[] { 0.5f, 1f, 1.5f };
            enemyManager.atenuationLow = new[] { 0.5f, 0.3f, 0.1f };
            // Bugs a hive tile makes a second, per kind. Houses (and the bugs they spawn) stand only
            // in the landing city here, so the thousand bugs an area needs for a giant of the horde
            // (Areas.Area.CanSpawnNewGiant) come from a hive: at the hardest difficulty in about two
            // hours.
            enemyManager.hiveSpawnRates = new[] { 0.001f, 0.002f, 0.02f };
            enemyManager.maxHiveHealths = new[] { 500f, 1000f, 2000f };
        }

        static EnemyBlueprint Enemy(string name, bool giant, int index)
        {
            // Bugs and giants share this builder, and index is the kind's value in its own enum.
            // The index rules below for ranged and explosion damage therefore apply to the giant
            // of index 1 or 2 as much as to the bug of that index.
            EnemyBlueprint bp = One<EnemyBlueprint>("Enemy " + name, enemyManager.transform);
            bp.nameSingular = name;
            bp.description = "";
            bp.isGiant = giant;
            // Bugs get 10, 20 and 30 hit points by index; every giant gets 2000.
            bp.hitpoints = giant ? 2000 : 10 + 10 * index;
            // Giants hit twenty times as hard in melee as bugs: 20, 40 and 60 against 1, 2 and 3.
            bp.damagesMelee = giant ? new[] { 20f, 40f, 60f } : new[] { 1f, 2f, 3f };
            // Only index 1 deals ranged damage (with fire range 4), and only index 2 deals
            // explosion damage.
            bp.damagesRanged = index == 1 ? new[] { 1f, 2f, 3f } : new[] { 0f, 0f, 0f };
            bp.damagesExplosion = index == 2 ? new[] { 10f, 20f, 30f } : new[] { 0f, 0f, 0f };
            bp.fireRange = index == 1 ? 4 : 0;
            bp.sprite = Sprite();
            // Enemies may move over land and mountain; only the floater giant adds water.
            bp.allowed = new List<BiomeType>(land) { BiomeType.mountain };
            if (giant && name == Giant.Type.floater.ToString()) bp.allowed.Add(BiomeType.water);
            // A bug tile sends count * speed * step away each step (Horde.AdvanceEnemy), and sends
            // nothing when that is its whole count: at a fast step of 3 a speed of 1 would hold every
            // tile still.
            bp.speed = giant ? 0.5f : 0.2f;
            // Crawlers from the start, spitters and bugmines once the player has an army.
            bp.minMilitaryStrengthToSpawn = giant ? 0 : 100 * index;
            // Groups of twenty or more follow a bug attack onto open ground (Horde.minEnemyMoveThreshold),
            // so a tile holds more than that.
            bp.maxEnemiesOnTile = 40;
            // The spawn rate range and the initial spawn count of 1 to 5 apply alike to bugs and
            // giants.
            bp.minSpawnRate = 0.002f;
            bp.maxSpawnRate = 0.01f;
            bp.minInitSpawnCount = 1;
            bp.maxInitSpawnCount = 5;
            bp.maxInArea = new[] { 10f, 20f, 40f };
            // The pool's prefab carries a GiantObject for giants and a BugObject for bugs. The
            // animation names below are set on that prefab.
            bp.pool = Pool("EnemyPool " + name, bp.transform, Prefab("Enemy " + name, typeof(PoolableObject), giant ? typeof(GiantObject) : typeof(BugObject)));
            if (giant)
            {
                // The clips of a giant's model: idle, attack and death; a floater's idle and death.
                bp.pool.prefabs[0].GetComponent<GiantObject>().animNames = index == (int)Giant.Type.floater ? new[] { "idle", "die" } : new[] { "idle", "attack", "die" };
            }
            // The horde's own moving attacks start once the player has an army (crawlers), and
            // grow with the ages; giants come whenever a swarm is big enough.
            bp.techUnlockAttacks = giant ? Tech.TechType.none : new[] { Tech.TechType.militaryStoneAge, Tech.TechType.ironAge, Tech.TechType.plasticAge }[index];
            return bp;
        }

        /// <summary>City plans for city halls, and the house parts that CityPools hand out.</summary>
        static void BuildCity(Transform data)
        {
            // City pools for house floors and ruined tents. Each pool built by Pool(name, parent)
            // gets a generated poolable prefab. There are two first-floor pools and two ground
            // meshes.
            CityPools pools = Add<CityPools>("CityPools", data);
            pools.firstFloors = new[] { Pool("FirstFloors", pools.transform), Pool("FirstFloors2", pools.transform) };
            pools.secondFloors = Pool("SecondFloors", pools.transform);
            pools.thirdFloors = Pool("ThirdFloors", pools.transform);
            pools.ruinedTents = Pool("RuinedTents", pools.transform);
            pools.grounds = Meshes(2);
        }
    }
}

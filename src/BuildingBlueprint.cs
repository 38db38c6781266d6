/*
 * Holds one building type's settings as set in the inspector: description, combat, logistics,
 * production recipes and construction rules, and answers queries about them. ConsumesMat and
 * ProducesMat first scan the production recipes and then apply fixed rules tied to the function
 * flags. ProducesMatIndex finds the recipe that outputs a material, but only once the material's
 * tech, looked up through MatManager, is unlocked. ConstructionMaterials gives the build cost per
 * material type, and AmountOfConstructionMats and ListOfConstrMatTypes are built on it. For
 * refugee tents that cost is computed from nearby open tents, so it depends on the build point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
	public class BuildingBlueprint : MonoBehaviour
	{
		[Header("Description")]
		public Building.Type type;
		public bool isInDemo = false;
		[EnumGrid(3)]
			public Tech.TechType dependentTech;
		public string nameSingular;
		public string namePlural;
		[TextArea]
		public string description;
		public float armor = 100f;
		public bool functionLogistics = false;
		public bool functionStorage = false;
		public bool functionDepot = false;
		public bool functionConstructionOffice = false;
		public bool functionResourceCollector = false;
		public bool functionFactory = false;
		public bool functionVehicleFactory = false;
		public bool functionRoad = false;
		public bool functionBridge = false;
		public bool functionFitting = false;
		public bool functionMarketplace = false;
		public bool functionWall = false;
		public bool functionHospital = false;
		public bool functionFirstAid = false;
		public bool functionFarm = false;
		public bool functionField = false;
		public bool functionRadar = false;
		public bool functionCannon = false;
		public bool functionCityHall = false;
		public bool functionRepairStation = false;
		public bool functionRefugeeCamp = false;
		public bool functionRefugeeTent = false;
		public bool functionLaunchPad = false;
		public bool rallyPointAllowed = false;
		public Sprite icon;
		public ObjectPool objectPool;
		public Mesh mesh;
		public Material buildingMat;
		public Material constrMat;
		public float moveHendicap = 1.0f;
		public float hitpoints = 100;
		public bool bugsAtack = false;
		public Mats.Type usingAmmo;
		public float rangedDamage = 0f;
		public int rangedRange = 0;
		public int roundsPerShot = 1;

		[Header("Logistics")]
		public int storageCapacity = 500;
		public int minLimit = 0;
		public enum StorageType { onlyInside, onlyOutside, inAndOutside, none };
		public StorageType storageType = StorageType.inAndOutside;
		/// <summary>
		/// Indexed by material type cast to int, as ConsumesMat does for fitting buildings, so it
		/// needs an entry for each material type that is looked up.
		/// </summary>
		public MatStorageValues[] storageDefaultValues;
		public UnitBlueprint.MovementType rallyPointMove;
		public UnitBlueprint.MovementType depotPointMove;
		public bool showInfoBox = true;
		public Material satMat;

		[Header("Production")]
		public int workerCapacity = 0;
		public List<Unit.Type> allowedWorkers = new List<Unit.Type>();
		public int defaultDesiredworkers = 0;
		public Sound.SoundType factorySound;
		public int serviceReach = 0;
		public Mats.Type gatherResource;
		public string workerHeading = "";
		[Serializable]
		public struct Cookbook
		{ 
			public string name;
			public float productionTime;
			[Serializable]
			public struct MatAndAmount
			{
				public override int GetHashCode()
				{
					// Combines a seed of 17*23 with the material's enum value and the amount, and
					// unchecked lets overflow wrap. For example, material value 2 with amount 5
					// gives (391 + 2) * 23 + 5 = 9044.
					return (unchecked(((17 * 23) + (int)(matType)) * 23 + amount));
				}

				public Mats.Type matType;
				public int amount;

			}
			public MatAndAmount[] input;
			public MatAndAmount[] output;

			public override int GetHashCode()
			{
				int hash = 17; // Start with a prime number
				// Each step multiplies by 23 before adding, so the same materials in a different
				// order give a different hash. A null name adds 0, and null input or output arrays
				// are skipped.
				hash = hash * 23 + (name != null ? name.GetHashCode() : 0);
				hash = hash * 23 + productionTime.GetHashCode();
				if (input != null)
					foreach (MatAndAmount maa in input)
						hash = hash * 23 + (maa.GetHashCode());
				if (output != null)
					foreach (MatAndAmount maa in output)
						hash = hash * 23 + (maa.GetHashCode());
				return hash;
			}
			/// <summary>
			/// Unlike GetHashCode, this does not check for null, so input must be set. Duplicate
			/// entries are all counted: inputs of wood 2 and stone 3 total 5.
			/// </summary>
			public int TotalInputMats()
			{ 
				int total = 0;
				foreach (MatAndAmount maa in input)
				{
					total += maa.amount;
				}
				return total;
			}
			public int TotalOutputMats()
			{
				int total = 0;
				foreach (MatAndAmount maa in output)
				{
					total += maa.amount;
				}
				return total;
			}
		}
		public Cookbook[] production;
		public bool infiniteResources = false;

		[Header("Construction")]
		public List<Biome.BiomeType> allowedTerrain = new List<Biome.BiomeType>();
		public Construction.ConstructionCategory constructionCategory;
		public Biome.BiomeType buildOnEdge = Biome.BiomeType.none;
		public bool buildInRiver = false;
		public bool constructInLine = false;
		public Mesh constrMesh;
		public List<Building.Type> starObjectConnections = new List<Building.Type>();
		public List<Building.Type> canReplace = new List<Building.Type>();
		public List<Building.Type> continueConstruction = new List<Building.Type>();
		public bool leaveTreeStanding = false;
		public bool dontLimitConstructTime = false;
		public Building.Type buildOnlyInRangeOf = Building.Type.none;
		public bool buildOnlyInRangeOfMustBeOpen = false;
		public int[] constructionMaterials;

		public string TranslatedNameSingular()
		{
			return Localize.Translate(nameSingular);
		}
		public string TranslatedNameSingularCapital()
		{
			string toTranslate = TranslatedNameSingular();
			// Uppercases only the first character of the translation and keeps the rest, so the
			// translation must not be empty or the index throws.
			string toBeCapitalized = toTranslate[0].ToString().ToUpper() + toTranslate.Substring(1);
			return toBeCapitalized;
		}
		public string TranslatedNamePlural()
		{
			return Localize.Translate(namePlural);
		}
		public string TranslatedNamePluralCapital()
		{
			string toTranslate = TranslatedNamePlural();
			string toBeCapitalized = toTranslate[0].ToString().ToUpper() + toTranslate.Substring(1);
			return toBeCapitalized;
		}
		public string NamePluralCapital()
		{
			// Works on the untranslated plural name, so namePlural must be non-empty.
			return string.Concat(char.ToUpper(namePlural[0]), namePlural.Substring(1));
		}
		public bool ConsumesMat(Mats.Type type)
		{
			// Recipes are checked before the flag rules, and each recipe's input array must be
			// non-null. A match in either place returns true at once.
			for (int c = 0; c < production.Length; c++)	// in each cook book
			{
				for (int i = 0; i < production[c].input.Length; i++)	// for each input mat
				{
					if (production[c].input[i].matType == type)	// consumes it
					{
						return true;
					}
				}
			}
			if (functionFirstAid)
			{
				if (type == Mats.Type.bandage)	// consumes it
				{
					return true;
				}
			}
			if (functionMarketplace)
			{
				if (type == Mats.Type.water)
				{
					return true;
				}
				if (type == Mats.Type.food)
				{
					return true;
				}
			}
			if (functionFarm)
			{
				if (type == Mats.Type.water)
				{
					return true;
				}
			}
			if (functionFitting)
			{
				// Fitting buildings count any material whose default storage entry is marked
				// allowed, whatever their recipes say.
				if (storageDefaultValues[(int)type].allowed == true)
				{
					return true;
				}
			}
			if (functionCannon)
			{
				if (type == usingAmmo)
				{
					return true;
				}
			}
			if (functionRadar)
			{
				if (type == Mats.Type.food || type == Mats.Type.electronicScrap)
				{
					return true;
				}
			}
			return false;
		}
		public bool ProducesMat(Mats.Type matType)
		{
			for (int c = 0; c < production.Length; c++)	// in each cook book
			{
				for (int i = 0; i < production[c].output.Length; i++)	// for each output mat
				{
					if (production[c].output[i].matType == matType)	// it produces it
					{
						return true;
					}
				}
			}
			// Resource collectors count as producers of whatever gatherResource holds, checked
			// directly against the field.
			if (gatherResource == matType)
			{
				return true;
			}
			if (functionMarketplace && matType == Mats.Type.rags)
			{
				return true;
			}
			if (functionFarm && matType == Mats.Type.food)
			{
				return true;
			}
			if (functionField && matType == Mats.Type.food)
			{
				return true;
			}
			return false;
		}
		public int ProducesMatIndex(Mats.Type matType)
		{
			// Reads the material's blueprint by enum index. A material whose tech is still locked
			// gives -1 even if a recipe outputs it.
			Tech.TechType dependsOnTech = MatManager.instance.blueprints[(int)matType].dependsOnTech;
			if (dependsOnTech != Tech.TechType.none && Tech.TechUnlocked(dependsOnTech) == false)
			{
				return -1;
			}
			// Returns the index of the first recipe that outputs the material. Unlike ProducesMat,
			// gathering and the flag rules are not considered here, so those buildings give -1.
			for (int c = 0; c < production.Length; c++)	// in each cook book
			{
				for (int i = 0; i < production[c].output.Length; i++)	// for each output mat
				{
					if (production[c].output[i].matType == matType)	// it produces it
					{
						return c;
					}
				}
			}
			return -1;
		}
		public int[] ConstructionMaterials(Point point = null)
		{
			if (type == Building.Type.refugeeTent)
			{
				// Sized to every material type and indexed by the enum, with zero for every
				// material except wood.
				int[] mats = new int[MatManager.NumOfMatTypes()];
				// Base wood cost is three times House.ResourceNeed(). If that returns 4, the base
				// is 12.
				mats[(int)Mats.Type.wood] = House.ResourceNeed() * 3;
				if (point != null)
				{
					// Adds one wood for each open refugee tent within range 30 of the point. In
					// the example above, two such tents raise the cost to 14. Without a point the
					// base cost alone is used.
					Building[] refugeeTents = BuildingManager.instance.FindBuildingsInRange(point, 30, Building.Type.refugeeTent, Building.Status.open);
					mats[(int)Mats.Type.wood] += refugeeTents.Length;
				}
				return mats;
			}
			else
			{
				// Returns the field's own array reference, so a caller that writes into it changes
				// this blueprint's cost.
				return constructionMaterials;
			}
		}

		public bool BiomeIsAllowed(Biome.BiomeType biomeType)
		{
			return allowedTerrain.Contains(biomeType);
		}
		public int AmountOfConstructionMats(Point point)
		{
			int sum = 0;
			// Adds up all per-type amounts. For refugee tents this total depends on the point
			// passed in.
			foreach (int i in ConstructionMaterials(point))
			{
				sum += i;
			}
			return sum;
		}
		public List<Mats.Type> ListOfConstrMatTypes(Point point)
		{
			List<Mats.Type> list = new List<Mats.Type>();
			// ConstructionMaterials is called again on every pass, and for refugee tents each call
			// searches for nearby buildings anew. The list gets the types with a positive amount,
			// in enum order.
			for (int i = 0; i < ConstructionMaterials(point).Length; i++)
			{
				if (ConstructionMaterials(point)[i] > 0)
				{
					list.Add((Mats.Type)i);
				}
			}
			return list;
		}
		[Serializable]
		public struct MatStorageValues
		{
			public bool allowed;
			public bool enabled;
			public int limit;
		}
	}
}

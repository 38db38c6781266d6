/*
 * Runs a factory's production cycle on each simulation step. It selects a recipe from the
 * blueprint's production list whose outputs are enabled, have room and are tech-allowed, and whose
 * inputs are usable. When a batch starts it removes the inputs, then adds present-worker time
 * until the recipe's production time is passed and the outputs are stored. The fields production
 * and lastProductionIndex carry the running batch and the selected recipe between steps. Recipe
 * choice prefers enabled outputs with no stock, then any recipe that fits. Query methods report
 * readiness, missing inputs, full outputs and vehicle products, and Warning explains disabled
 * materials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class FactoryBuilding : StorageBuilding
    {
        /// <summary>
        /// Work done on the current batch, in worker-seconds; 0 means no batch is running, and a
        /// new batch starts at 0.01 so it already counts as running.
        /// </summary>
        public float production = 0f;
        /// <summary>
        /// Index into blueprint.production of the selected recipe; it moves forward in a ring after
        /// each batch and can also be set from the candidate list in Advance.
        /// </summary>
        public int lastProductionIndex = 0;
        /// <summary>
        /// Position within the latest candidate array from ZerosInOutput or PossibleProductions;
        /// unlike the two fields above it is not serialized.
        /// </summary>
        [NonSerialized] public int lastpossibleIndex = 0;
        public FactoryBuilding(Point point, Type type) : base(point, type)
        {

        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);

            // Status
            if (status != Status.open) return;
        
            // Production
            var blueprint = GetBlueprint();
            // When the selected recipe is no longer valid, a running batch whose outputs don't fit
            // is held as it is; otherwise its progress is dropped and the next valid recipe is
            // searched for.
            if (!ProductionIndexValid())
            {
                // A started batch waits while its output has no room, rather than losing its inputs.
                if (production > 0f && blueprint.production[lastProductionIndex].output.Any(item => storage.NumOfMats(item.matType, MatContainer.MatAmountParam.freeStorage) < item.amount)) return;
                // Reaching here means either no batch is running or its outputs fit, so the recipe
                // failed for another reason, such as a disabled or tech-locked material.
                production = 0f;
                // Find next index
                var safeIndex = 0;
                // Walks the recipes in a ring from the current index. With 3 recipes, safeIndex
                // reaches 1, 2 and 3 on the indices it tries, and on the fourth step it is 4 > 3,
                // so the step returns without producing.
                while (!ProductionIndexValid())
                {
                    lastProductionIndex++;
                    if (lastProductionIndex >= blueprint.production.Length)
                        lastProductionIndex = 0;
                    safeIndex++;
                    if (safeIndex > blueprint.production.Length)
                        return; // Sins nav iespejama razosana neko prosesot
                }
            }
            // The worker count both gates production and scales its speed below.
            var workers = NumOfPresentWorkers();            
            if (workers == 0) return; // se produce only if is someone to do it
            if (production <= 0f)
            {
                // ZerosInOutput lists the recipes with an enabled, tech-allowed output that has
                // none in stock; only when there are none is the broader PossibleProductions list
                // used.
                var zerosInOutput = ZerosInOutput(); // Do file these materials regardless of material input
                if (zerosInOutput.Length == 0) zerosInOutput = PossibleProductions();                
                    
                // With no candidates at all, no batch starts on this step.
                if (zerosInOutput.Length != 0)
                {
                    // Zeros in input
                    var inputOK = true;
                    // Inputs are checked against the currently selected recipe; the candidate list
                    // is only used to pick another index when those inputs are short.
                    foreach (var item in blueprint.production[lastProductionIndex].input)
                    {
                        if (storage.NumOfMats(item.matType, MatContainer.MatAmountParam.stored) < item.amount)
                        {
                            inputOK = false;
                            break;
                        }
                    }

                    // Inputs are removed only after every one was found in full, so a batch never
                    // takes part of its inputs.
                    if (inputOK)
                    {
                        // Take input
                        foreach (var item in blueprint.production[lastProductionIndex].input)
                        {
                            storage.RemoveMats(item.matType, item.amount);
                        }
                        // Start production
                        production = 0.01f;
                    }
                    else
                    {
                        // Looking for anothe productionIndex
                        lastpossibleIndex++;
                        // Rotates through the candidates for the next step. For example, with
                        // candidates [2, 5] and lastpossibleIndex going from 1 to 2, it wraps to 0
                        // and recipe 2 is selected.
                        if (lastpossibleIndex >= zerosInOutput.Length) lastpossibleIndex = 0;
                        lastProductionIndex = zerosInOutput[lastpossibleIndex];                        
                    }

                }
            }
            else
            {
                // Progress grows by step time times present workers, so 2 workers over a 0.5 s
                // step add 1.0.
                production += stepTime * workers;

                // The comparison is strict. With productionTime 10 and 1.0 added per step from
                // 0.01, production is 10.01 on the tenth step and the batch completes then.
                if (production > blueprint.production[lastProductionIndex].productionTime)
                {
                    // Output
                    foreach (var item in blueprint.production[lastProductionIndex].output)
                    {
                        // Each output had at least its amount of free storage when
                        // ProductionIndexValid was checked at the start of this step.
                        storage.AddMats(item.matType, item.amount);
                    }
                    // Stop                        
                    production = 0f;

                    // Jump to next production line
                    lastProductionIndex++;
                    // After a completed batch the selection moves to the next recipe, so several
                    // recipes take turns.
                    if (lastProductionIndex >= blueprint.production.Length)
                        lastProductionIndex = 0;
                }
            }

        }

        /// <summary>
        /// Fails on an out-of-range index, or on any output that is disabled, lacks free storage or
        /// is tech-locked outside the intro. Each input must be enabled or already stocked in full,
        /// and tech-allowed. Input stock is not required, so a valid recipe may still be unable to
        /// start.
        /// </summary>
        private bool ProductionIndexValid()
        {
            var blueprint = GetBlueprint();
            // Out of range            
            if (lastProductionIndex >= blueprint.production.Length) return false;
            // OUTPUT
            foreach (var item in blueprint.production[lastProductionIndex].output)
            {
                // Enabled
                if (!storage.enabled[(int)item.matType]) return false;
                // Has a place to store a product
                if (storage.NumOfMats(item.matType, MatContainer.MatAmountParam.freeStorage) < item.amount) return false;
                // Technology
                if (!MatManager.instance.MatAllowedInTechTree(item.matType) && !SimManager.instance.sim.simData.isIntro) return false; //Obsolete OUTPUT
            }
            // INPUT
            foreach (var item in blueprint.production[lastProductionIndex].input)
            {                
                // Must be enabled or in storage
                if (!storage.enabled[(int)item.matType] && storage.NumOfMats(item.matType, MatContainer.MatAmountParam.stored) < item.amount) return false;
                // Technology
                if (!MatManager.instance.MatAllowedInTechTree(item.matType) && !SimManager.instance.sim.simData.isIntro) return false; //Obsolete INPUT
            }            
            return true;               
            
            
        }

        /// <summary>
        /// Like ProductionIndexValid, but over every recipe and with a looser input rule. Each
        /// input needs only some stock, and its enabled state is ignored. For example, an input
        /// needing 4 with 1 stored still qualifies.
        /// </summary>
        private int[] PossibleProductions()
        {
            var productions = new List<int>();
            var blueprint = GetBlueprint();
            for (int i = 0; i < blueprint.production.Length; i++)
            {
                var productionPossible = true;
                foreach (var item in blueprint.production[i].output)
                {
                    // Enabled
                    if (!storage.enabled[(int)item.matType])
                    {
                        productionPossible = false;
                        break;
                    }
                    // Has a place to store the product
                    if (storage.NumOfMats(item.matType, MatContainer.MatAmountParam.freeStorage) < item.amount)
                    {                        
                        productionPossible = false;
                        break;
                    }
                    // Technology
                    if (!MatManager.instance.MatAllowedInTechTree(item.matType) && !SimManager.instance.sim.simData.isIntro)
                    {
                        productionPossible = false;
                        break; //Obsolete OUTPUT
                    }
                }
                if (productionPossible)
                {

                    // Material to produce is in the storage - INPUT
                    foreach (var item in blueprint.production[i].input)
                    {
                        if (storage.NumOfMats(item.matType, MatContainer.MatAmountParam.stored) == 0)
                        {
                            productionPossible = false;
                            break;
                        }
                        // Technology
                        if (!MatManager.instance.MatAllowedInTechTree(item.matType) && !SimManager.instance.sim.simData.isIntro)
                        {
                            productionPossible = false;
                            break; //Obsolete INPUT
                        }
                    }
                    // Each recipe index is added at most once.
                    if (productionPossible) productions.Add(i);

                }
            }
            return productions.ToArray();
        }

        /// <summary>
        /// An index is added once per qualifying output, so a recipe with two empty outputs appears
        /// twice and gets twice the share in the rotation in Advance.
        /// </summary>
        private int[] ZerosInOutput()
        {
            var zeros = new List<int>();
            var blueprint = GetBlueprint();
            for (int i = 0; i < blueprint.production.Length; i++)
            {                
                foreach (var item in blueprint.production[i].output)
                {
                    // Enabled                    
                    if (storage.enabled[(int)item.matType])
                    {
                        // Technology
                        if (MatManager.instance.MatAllowedInTechTree(item.matType) || SimManager.instance.sim.simData.isIntro)
                        {
                            if (storage.NumOfMats(item.matType, MatContainer.MatAmountParam.stored) == 0)  //OUTPUT
                            {
                                zeros.Add(i);
                            }
                        }
                    }
                }
            }
            return zeros.ToArray();
        }

        
        /// <summary>
        /// Checks whether the selected recipe could start now: ProductionEnabled must pass, every
        /// input must be stocked in full and every output must have room; nothing is changed.
        /// </summary>
        public bool ReadyToProduce()
        {
            var blueprint = GetBlueprint();
            if (!ProductionEnabled(lastProductionIndex)) return false;
            BuildingBlueprint.Cookbook cookbook = blueprint.production[lastProductionIndex];            
            bool result = true;
            // Input
            foreach (var item in cookbook.input)
            {
                if (storage.NumOfMats(item.matType, MatContainer.MatAmountParam.stored) < item.amount)
                {                    
                    result = false;
                    break;
                }
            }
            if (result == true)
            {
                // Output
                foreach (var item in cookbook.output)
                {
                    var freeStorage = storage.NumOfMats(item.matType, MatContainer.MatAmountParam.freeStorage);
                    if (freeStorage < item.amount)
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Adds one entry per short input of each enabled recipe, so a material short in two
        /// recipes appears twice; the array is empty when nothing is short.
        /// </summary>
        public Mats.Type[] MissingMats()
        {
            // Lists materials that are need to run all enabled production
            var missingMats = new List<Mats.Type>();
            var blueprint = GetBlueprint();
            for (int i = 0; i < blueprint.production.Length; i++)
            {
                if (ProductionEnabled(i))
                {
                    foreach (var item in blueprint.production[i].input)
                    {
                        if (storage.NumOfMats(item.matType, MatContainer.MatAmountParam.stored) < item.amount)
                        {                            
                            missingMats.Add(item.matType);
                        }
                    }
                }
            }
            return missingMats.ToArray();
        }

        /// <summary>
        /// Lists outputs of enabled recipes with exactly zero free storage, so outputs that are
        /// only partly full are not included.
        /// </summary>
        public Mats.Type[] FullExports()
        {
            // Lists materials that need to be exported ASAP
            var exports = new List<Mats.Type>();
            var blueprint = GetBlueprint();
            for (int i = 0; i < blueprint.production.Length; i++)
            {
                if (ProductionEnabled(i))
                {
                    foreach (var item in blueprint.production[i].output)
                    {
                        if (storage.NumOfMats(item.matType, MatContainer.MatAmountParam.freeStorage) == 0)
                        {                            
                            exports.Add(item.matType);
                        }
                    }
                }
            }
            // Returns null rather than an empty array when nothing is full, so callers must test
            // for null.
            if (exports.Count == 0) return null;
            return exports.ToArray();
        }

        /// <summary>
        /// True when any output of any recipe, enabled or not, has a material blueprint whose
        /// isStoredVehicle equals unitType.
        /// </summary>
        public bool ProducesVehicle(Unit.Type unitType)
        {
            var cookbook = GetBlueprint().production;
            for (int i = 0; i < cookbook.Length; i++)
            {
                foreach (var item in cookbook[i].output)
                {
                    if (MatManager.instance.blueprints[(int)item.matType].isStoredVehicle == unitType) return true;
                }
            }
            return false;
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

        /// <summary>
        /// Appends at most one message to the base warning: first for every output of every recipe
        /// being disabled, otherwise for the first recipe with an enabled first output that has a
        /// disabled input.
        /// </summary>
        public override string Warning()
        {
            string warning = base.Warning();
            var blueprint = GetBlueprint();
            var allDisabled = true;
            foreach (var item in blueprint.production)
            {
                foreach (var item2 in item.output)
                {
                    if (storage.enabled[(int)item2.matType])
                    {
                        allDisabled = false;
                        // This break leaves only the inner loop; the outer loop keeps going, but
                        // the flag is already false.
                        break;
                    }
                }
            }
            if (allDisabled)
            {
                warning += "\n" + Localize.Translate("All production materials are disabled. Click the small icons below the line in the storage panel to enable production.");
                return warning;
            }
            foreach (var item in blueprint.production)
            {
                // A recipe counts as enabled here by its first output only.
                if (storage.enabled[(int)item.output[0].matType])
                {
                    foreach (var item2 in item.input)
                    {
                        if (!storage.enabled[(int)item2.matType])
                        {
                            warning += "\n" + 
                                Localize.Translate("Production of {0} is not possible. {1} is disabled. Click the small icon below the line in the storage panel to enable it.", 
                                MatManager.instance.blueprints[(int)item.output[0].matType].TranslatedNameSingular(),
                                MatManager.instance.blueprints[(int)item2.matType].TranslatedNameSingular());                            
                            return warning;
                        }
                    }
                }
            }
            return warning;
        }

    }
}

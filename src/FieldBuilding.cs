/*
 * A crop field that grows while it is open. growth counts seconds upward toward the shared
 * growTime of 60 s and is clamped there. A negative value does not advance in this class, and the
 * constructor starts it below zero. Warning adds its own message when no farm lies within the farm
 * blueprint's service reach.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class FieldBuilding : Building
    {
        /// <summary>
        /// Static, so every field shares the same full-growth time.
        /// </summary>
        [NonSerialized] public static float growTime = 1f * 60f;
        public float growth;
        public int farmerID;
        public FieldBuilding(Point point, Type type) : base(point, type)
        {
            // Starts at minus ActionWaterField.wateringTime, so Advance leaves it unchanged until
            // it is set to zero or more.
            growth = -ActionWaterField.wateringTime; // Tiek uzskatits, ka lauks jau ir aplaistits vai netika aplaistits, lai agreak sakt augt / OBSOLET
            // Starts at -1.
            farmerID = -1;
            
        }
        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);

            // Status
            if (status != Status.open) return;            

            // Clamps overshoot: growth 59.5 with a 1 s step becomes 60.5, which is cut back to 60.
            if (growth >= 0 && growth < growTime)
            {
                growth += stepTime;
                if (growth > growTime)                
                    growth = growTime;                    
            }
        }

        public override void AfterLoad()
        {
            // Clamps a loaded value that is above growTime.
            if (growth > growTime) growth = growTime;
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
            var buildings = BuildingManager.instance.FindBuildingsInRange(point, BuildingManager.instance.blueprints[(int)Type.farm].serviceReach, Type.farm);
            string warning = "";
            // This class's message comes before the base warnings.
            if (buildings == null || buildings.Length == 0) warning = "\n" + Localize.Translate("No farms around!");            
            return warning + base.Warning();
        }
    }
}

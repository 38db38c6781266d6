/*
 * A launch pad that receives a nuke unit brought by a vehicle and keeps a passenger list. On each
 * open step, when the nuke being delivered is in a vehicle at the pad's point, it leaves the
 * vehicle, loses its actions and is queued for removal. The pad then marks itself loaded and the
 * carrier steps out. NukeStatus derives a display state from these fields and the rally point. The
 * nuke and passengers are stored as IDs for saving and resolved from the sim's unit table on load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class LaunchPadBuilding : Building
    {
        public enum NukeInstalation { none, coming, instaled, targetLocked}
        [NonSerialized] public Unit nukeOnThaWay;
        public int nukeID;
        public bool nukeLoaded;
        [NonSerialized] public List<Unit> passengers;
        public List<int> passengerIDs;
        /// <summary>
        /// Static and not read in this class.
        /// </summary>
        public static int passangerCapacity = 50;        
        public LaunchPadBuilding(Point point, Type type) : base(point, type)
        {
            nukeID = -1;
            nukeLoaded = false;            
            passengers = new List<Unit>();
            passengerIDs = new List<int>();
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);

            // Status
            if (status != Status.open) return;

            // Only the launchPad type takes delivery, although other types can share this class.
            if (type == Type.launchPad)
            {
                if (nukeOnThaWay != null && nukeOnThaWay.inVehicle != null && nukeOnThaWay.point == point)
                {                    
                    // The carrier is kept in a local so it can still step out after the nuke has
                    // left it.
                    var transporter = nukeOnThaWay.inVehicle;                    
                    nukeOnThaWay.ExitVehicle();
                    nukeOnThaWay.ClearActions();
                    // The nuke unit is removed through the sim's unitsToKill list rather than
                    // directly.
                    SimManager.instance.sim.unitsToKill.Add(nukeOnThaWay);                    
                    nukeLoaded = true;
                    // Cleared so a later save and load will not resolve a nuke that is already
                    // loaded.
                    nukeID = -1;
                    nukeOnThaWay = null;
                    transporter.StepOut();
                }
            }
        }
        /// <summary>
        /// Loaded with the rally point on the pad gives instaled, and loaded with it elsewhere
        /// gives targetLocked. Not loaded but with the nuke inside a vehicle gives coming;
        /// otherwise the result is none.
        /// </summary>
        public NukeInstalation NukeStatus()
        {
            if(nukeLoaded)
            {
                if (rallyPoint == point)
                {
                    return NukeInstalation.instaled;
                }
                else
                {
                    return NukeInstalation.targetLocked;
                }                
            }
            if(nukeOnThaWay != null && nukeOnThaWay.inVehicle != null)
            {
                return NukeInstalation.coming;
            }
            else
            {
                return NukeInstalation.none;
            }
        }

        public override void AfterLoad()
        {
            // TryGetValue leaves nukeOnThaWay null when the ID is not in the unit table.
            if (nukeID > -1) SimManager.instance.sim.simData.units.TryGetValue(nukeID, out nukeOnThaWay);
            passengers = new List<Unit>();
            // IDs with no matching unit are dropped; a null list is replaced with an empty one so
            // BeforeSave can clear it.
            if (passengerIDs != null)
            {
                foreach (var item in passengerIDs)
                {
                    Unit unit;
                    if (SimManager.instance.sim.simData.units.TryGetValue(item, out unit))
                        passengers.Add(unit);
                }
            }
            else
            {
                passengerIDs = new List<int>();
            }

            base.AfterLoad();
        }

        public override void BeforeDestroy()
        {
            base.BeforeDestroy();
        }

        public override void BeforeSave()
        {
            // nukeID is only refreshed while a nuke is on its way; otherwise it keeps its value,
            // which is -1 after loading.
            if (nukeOnThaWay != null) nukeID = nukeOnThaWay.ID;
            passengerIDs.Clear();
            foreach (var item in passengers)
            {
                passengerIDs.Add(item.ID);
            }
            base.BeforeSave();
        }


        public int OcupiedSpace()
        {
            int occupied_space = 0;
            foreach (var item in passengers)
            {
                occupied_space += SpaceOfUnit(item);
            }
            return occupied_space;
        }
        public int SpaceOfUnit(Unit unit)
        {
            // Floors gimmeSpace and then halves it with integer division: 5.7 gives 5, then 2.
            return Mathf.FloorToInt(unit.GetBlueprint().gimmeSpace) / 2;
        }

    }
}

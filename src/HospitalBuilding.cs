/*
 * A factory that also heals up to patientCapacity units kept in bed slots. On each open step it
 * either takes one bandage to refill a healing pool, or spends that pool healing patients who
 * stand at its point. It frees beds whose unit no longer has an inHospital action scheduled or has
 * full health. Patients are Unit references at runtime and IDs for saving: BeforeSave writes the
 * IDs and AfterLoad resolves them through UnitManager.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class HospitalBuilding : FactoryBuilding
    {
        /// <summary>
        /// Static bed count; both arrays are sized from it at construction and the patient array
        /// again on load.
        /// </summary>
        [NonSerialized] public static int patientCapacity = 6;
        [NonSerialized] public Unit[] patients = null;
        public int[] patientIDs = null;
        public float bandageHeal;
        /// <summary>
        /// Remaining heal points from the last bandage, shared by all patients.
        /// </summary>
        public HospitalBuilding(Point point, Type type) : base(point, type)
        {
            patients = new Unit[patientCapacity];
            patientIDs = new int[patientCapacity];
            for (int i = 0; i < patientCapacity; i++)
            {
                patients[i] = null;
                patientIDs[i] = -1;
            }                                    
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);

            // Status
            if (status != Status.open) return;

            var blueprint = GetBlueprint();
            // Refilling and healing are separate branches, so healing begins on the step after a
            // bandage is taken; the pool refills only when RemoveMats reports exactly one bandage
            // removed.
            if(bandageHeal <= 0)
            {
                if(storage.RemoveMats(Mats.Type.bandage, 1) == 1)
                {
                    bandageHeal = ActionHeal.bandageHealPoints;
                }
            }
            else
            {
                // Each healed patient takes the same amount from the shared pool, so more patients
                // empty it faster, and it can drop below zero by up to one patient's share.
                var healPoints = ActionHeal.healingRate * stepTime;
                for (int i = 0; i < patientCapacity; i++)
                {                    
                    if (patients[i] != null)
                    {                                                
                        // A unit without an inHospital action gives up both its bed reference and
                        // its saved ID.
                        if (!patients[i].ActionTypeScheduled(Action.Type.inHospital))
                        {
                            // is not in hospital 
                            patients[i] = null;
                            patientIDs[i] = -1;                            
                        }                                               
                        else if(bandageHeal > 0 && patients[i].point == point)
                        {                         
                            patients[i].Heal(healPoints);
                            bandageHeal -= healPoints;
                            if(patients[i].FullHealth())
                            {
                                // Only the reference is cleared; patientIDs keeps the ID until
                                // BeforeSave rebuilds the array.
                                patients[i] = null;                            
                            }
                        }
                    }
                }
            }
        }

        public override void AfterLoad()
        {            
            base.AfterLoad();
            // patients is not serialized, so it is rebuilt here from patientIDs, where -1 marks an
            // empty bed.
            patients = new Unit[patientCapacity];
            for (int i = 0; i < patientCapacity; i++)
            {
                if (patientIDs[i] == -1)
                {
                    patients[i] = null;
                }
                else
                {                    
                    Unit unit = UnitManager.instance.GetUnit(patientIDs[i]);
                    patients[i] = unit;
                }
            }
        }

        public override void BeforeDestroy()
        {
            base.BeforeDestroy();
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
            patientIDs = new int[patientCapacity];
            for (int i = 0; i < patientCapacity; i++)
            {
                if (patients[i] == null)
                {
                    patientIDs[i] = -1;
                }
                else
                {
                    patientIDs[i] = patients[i].ID;
                }
            }
        }

        /// <summary>
        /// Counts null slots in patients.
        /// </summary>
        public int FreeBeds()
        {
            int freeBeds = 0;
            foreach (var item in patients)
            {
                if (item == null) freeBeds++;
            }
            return freeBeds;
        }

        /// <summary>
        /// Searches patientIDs rather than patients and returns -1 when the unit has no bed.
        /// </summary>
        public int BedNumber(Unit patient)
        {
            for (int i = 0; i < patientIDs.Length; i++)
            {
                if (patientIDs[i] == patient.ID) return i;
            }
            return -1;
        }


    }
}

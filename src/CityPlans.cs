/*
 * Keeps the scene's city plans as a singleton, creates one UI line per plan at start, and
 * refreshes checkboxes and the selection mark from the selected city hall.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;

namespace Brinetor
{
    public class CityPlans : MonoBehaviour
    {
        public static CityPlans instance;

        public CityPlan[] plans;


        public GameObject planLinePrefab;


        private void Start()
        {
            // Assigned in Start, so CityPlans.instance is null for any code that runs earlier.
            instance = this;

            for (int i = 0; i < plans.Length; i++)
            {
                // Clones the prefab under its own parent, fills it from the plan and links the
                // line back to the plan for later updates.
                GameObject go = Instantiate(planLinePrefab, planLinePrefab.transform.parent);
                CityPlanLine planLine = go.GetComponent<CityPlanLine>();
                planLine.Fill(plans[i]);
                plans[i].planLine = planLine;
                go.SetActive(true);
            }

        }

        //Checkboxes which building in City Plans are done
        public void UpdateCheckboxes()
        {
            // Only a selected city hall has plan progress to show.
            if (Select.instance.selectedBuilding == null) return;
            if (Select.instance.selectedBuilding.type != Building.Type.cityHall) return;

            CityHallBuilding cityHall = (CityHallBuilding)Select.instance.selectedBuilding;

            for (int i = 0; i < plans.Length; i++)
            {
                if (plans[i].planLine.popup.gameObject.activeSelf)
                {
                    // Popup child j, from 1 on, stands for plan entry j-1, and its child 6 is the
                    // check mark. Example: doneUntil 1 checks children 1 and 2, and -1 clears them
                    // all.
                    int doneUntil = cityHall.Completion(i);
                    
                    //directly the child i - 0 is text 
                    for (int j = 1; j < plans[i].planLine.popup.childCount; j++)
                        plans[i].planLine.popup.GetChild(j).GetChild(6).gameObject.SetActive((j-1) <= doneUntil);

                }
            }
        }

        public void SetIndex(int index)
        {
            // Only the plan at index shows its selection image; an index outside the array clears
            // them all.
            for (int i = 0; i < plans.Length; i++)
                plans[i].planLine.selectedImg.SetActive(index == i);
        }
    }
}

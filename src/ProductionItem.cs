/*
 * Shows one production recipe: its localized name, its time, and the input and output materials
 * with their amounts. Material widgets are built on the first Fill, one per material type for the
 * inputs and again for the outputs. Each Fill hides them all and shows again only those the
 * cookbook lists, so slot i always stands for material type i.
 */
using TMPro;
using UnityEngine;

namespace Brinetor
{
    public class ProductionItem : MonoBehaviour
    {
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI timeText;
        private MatItemMenu[] inputs;
        public GameObject separator;
        private MatItemMenu[] outputs;
        public GameObject matItemPrefab;
        public Transform matMaster;

        /// <summary>
        /// Instantiation order sets the layout. After each input the separator moves to the end, so
        /// it sits after all inputs, and the outputs created later follow it.
        /// </summary>
        private void Init()
        {
            int amount = MatManager.NumOfMatTypes();
            inputs = new MatItemMenu[amount];

            for (int i = 0; i < amount; i++)
            {
                MatItemMenu newMat = Instantiate(matItemPrefab, matMaster).GetComponent<MatItemMenu>();
                newMat.Init((Mats.Type)i);
                this.inputs[i] = newMat;
                separator.transform.SetAsLastSibling();
            }

            outputs = new MatItemMenu[amount];

            for (int i = 0; i < amount; i++)
            {
                MatItemMenu newMat = Instantiate(matItemPrefab, matMaster).GetComponent<MatItemMenu>();
                newMat.Init((Mats.Type)i);
                this.outputs[i] = newMat;
            }
        }

        public void Fill(BuildingBlueprint.Cookbook cookbook)
        {
            if (inputs == null)
                Init();

            nameText.text = Localize.Translate(cookbook.name);
            timeText.text = Localize.Translate("{0} sec", cookbook.productionTime);

            foreach (var mat in inputs)
                mat.gameObject.SetActive(false);

            foreach (var mat in outputs)
                mat.gameObject.SetActive(false);

            // The separator shows only when the recipe has inputs.
            if (cookbook.input.Length > 0)
                separator.SetActive(true);
            else
                separator.SetActive(false);

            int amount = MatManager.NumOfMatTypes();
            // Materials appear in material-type order, not cookbook order. A material listed twice
            // on one side fills its slot twice, in list order.
            for (int i = 0; i < amount; i++)
            {
                for (int j = 0; j < cookbook.input.Length; j++)
                {
                    if (i == (int)cookbook.input[j].matType)
                    {
                        inputs[i].gameObject.SetActive(true);
                        inputs[i].Fill(cookbook.input[j].amount);
                    }
                }
                for (int j = 0; j < cookbook.output.Length; j++)
                {
                    if (i == (int)cookbook.output[j].matType)
                    {
                        outputs[i].gameObject.SetActive(true);
                        outputs[i].Fill(cookbook.output[j].amount);
                    }
                }
            }
        }
    }
}

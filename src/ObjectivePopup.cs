/*
 * Shows the translated long objective text, looked up under the key tech_<type>_ObjectiveLong.
 */
using UnityEngine;
using TMPro;

namespace Brinetor
{
    public class ObjectivePopup : MonoBehaviour
    {
        public TextMeshProUGUI text;

        public void Fill(TechObjective objective)
        {
            text.text = Localize.Translate("tech_" + objective.tech.type.ToString() + "_ObjectiveLong");
        }
    }
}

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Brinetor.Biome;
using static Brinetor.Localize;
using static Brinetor.MouseOverUI;
using static Brinetor.Select;

namespace Brinetor
{
    /// <summary>
    /// Behaviour of the resource panel that shows when a resource is selected by player.
    /// </summary>
    public class ResourceInfoPanel : MonoBehaviour
    {
        /// <summary>
        /// Header text
        /// </summary>
        public TextMeshProUGUI header;
        /// <summary>
        /// Description text
        /// </summary>
        public TextMeshProUGUI description;
        /// <summary>
        /// Description element height
        /// </summary>
        public LayoutElement descrElement;
        /// <summary>
        /// Description element rect transform
        /// </summary>
        public RectTransform descrRect;
        /// <summary>
        /// Fills the panel with data from it's resource
        /// </summary>
        /// <param name="biomeType">Biome type of the resource</param>
        public void Fill(BiomeType biomeType)
        {
            // The biome enum value is used directly as the index into Grid.instance.biomes.
            header.text = Grid.instance.biomes[(int)biomeType].name;
            description.text = Grid.instance.biomes[(int)biomeType].description;
            // Clipping is recalculated after the text changes, before preferredHeight is read for
            // the layout.
            description.RecalculateClipping();
            //Set description height to it's text height dynamically
            descrRect.sizeDelta = new(380, description.preferredHeight);
            descrElement.preferredHeight = description.preferredHeight;
        }
    }
}

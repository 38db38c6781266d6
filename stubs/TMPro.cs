// Stand-in for TextMeshPro (TMPro): text components hold their text; sizes are a plain estimate
// (10 units per character, 20 per line), nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        public string text { get; set; } = "";

        public float preferredWidth => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).x;
        public float preferredHeight => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity).y;

        public void ForceMeshUpdate() { }

        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string[] lines = (text ?? "").Split('\n');
            float longest = 0;
            int rows = 0;
            foreach (string line in lines)
            {
                float w = line.Length * 10f;
                longest = Math.Max(longest, w);
                // Lines wider than the given width wrap onto further rows.
                rows += (width > 0 && !float.IsInfinity(width) && w > width) ? (int)Math.Ceiling(w / width) : 1;
            }
            return new Vector2(Math.Min(longest, width), rows * 20f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        public int value { get; set; }
    }

    public class TMP_InputField : Selectable
    {
        public string text { get; set; } = "";
    }
}

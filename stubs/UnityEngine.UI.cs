// Stand-in for the Unity engine's UI (UnityEngine.UI): the widgets keep the values set on them and draw nothing.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : EventSystems.UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic
    {
        public void RecalculateClipping() { }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public void SetNativeSize() { }
    }

    public class RawImage : MaskableGraphic { }

    public class Text : MaskableGraphic { }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : EventSystems.UIBehaviour { }

    public class Selectable : EventSystems.UIBehaviour { }

    public class Slider : Selectable
    {
        public float value { get; set; }
        /// <summary>
        /// The input is stored unclamped here, whereas Unity's Slider first clamps it to its
        /// minimum and maximum.
        /// </summary>
        public void SetValueWithoutNotify(float input) { value = input; }
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : EventSystems.UIBehaviour
    {
        public RectTransform content { get; set; }
        public float verticalNormalizedPosition { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutGroup : EventSystems.UIBehaviour { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : EventSystems.UIBehaviour
    {
        public float preferredHeight { get; set; } = -1;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// This does nothing in the stub, whereas Unity recomputes the layout of layoutRoot and its
        /// children at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

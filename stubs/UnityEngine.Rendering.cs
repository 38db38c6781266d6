// Stand-in for the Unity engine's render pipeline types (UnityEngine.Rendering and
// UnityEngine.Rendering.Universal): volumes, their components and light data keep the values set on
// them and render nothing.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
    }

    public class RenderPipelineAsset : ScriptableObject { }

    public class VolumeParameter<T>
    {
        public T value { get; set; }
    }

    public class FloatParameter : VolumeParameter<float> { }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>() where T : VolumeComponent, new()
        {
            T component = new T();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
            {
                if (c is T found)
                {
                    component = found;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        private VolumeProfile instance;

        public VolumeProfile sharedProfile { get; set; }

        // Without an own instance the shared profile is handed out; nothing here is copied.
        public VolumeProfile profile
        {
            get => instance ?? sharedProfile;
            set => instance = value;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter();
    }

    public class UniversalAdditionalLightData : MonoBehaviour
    {
        public Vector2 lightCookieOffset { get; set; }
    }
}

/*
 * Wraps a Unity UI slider so settings can set its value without firing onValueChanged, and can
 * read the value back.
 */
namespace Brinetor
{
    public class Slider : UnityEngine.MonoBehaviour
    {
        public UnityEngine.UI.Slider slider;

        public void SetValue(float value)
        {
            slider.SetValueWithoutNotify(value);
        }

        public float ReadValue()
        {
            return slider.value;
        }
    }
}

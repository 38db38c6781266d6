using System;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// A button of the scene: what its On Click list calls, in order. The game's scripts never read
    /// buttons themselves, so the stand-in has none; the scene keeps the calls here.
    /// </summary>
    public class SceneButton : MonoBehaviour
    {
        public Action onClick;

        public void Click()
        {
            if (gameObject.activeInHierarchy) onClick?.Invoke();
            else Debug.LogError("button " + name + " is not shown");
        }
    }
}

/*
 * Contract holding last health, a smoke fade time and a VisualEffect, plus an OnSmoke hook.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Brinetor
{
    public interface ISmokable
    {
        float lastHealth { get; set; }
        float smokeFadeTime { get; set; }
        VisualEffect smoke { get; set; }

        void OnSmoke();
    }
}

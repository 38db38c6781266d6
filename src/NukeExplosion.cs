using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// The explosion of a detonated nuke.
    /// </summary>
    public class NukeExplosion : MonoBehaviour
    {
        /// <summary>
        /// Ground zero of the last nuke detonated; set by Sim.DetonateNuke before the blast
        /// damage is dealt.
        /// </summary>
        public static Point nukePoint;
    }
}

/*
 * Upserts the change recorded for a map point in the sim's diffs dictionary: an existing Diff has
 * its type and value overwritten in place, otherwise a new Diff is added.
 */
using UnityEngine;

namespace Brinetor
{
    public class Diffs : MonoBehaviour
    {
        public static void Diff(Point point, Biome.BiomeType type, int value)
        {
            if (SimManager.instance.sim.simData.diffs.TryGetValue(point, out Diff d))
            {
                d.SetType(type);
                d.SetValue(value);
            }
            else
            {
                SimManager.instance.sim.simData.diffs.Add(point, new Diff(type, value));
            }
        }
    }
}

/*
 * Declares a component with no members, so attaching it adds no behaviour.
 */
using UnityEngine;

namespace Brinetor
{
    public class EarthEnvironment : MonoBehaviour
    {
    }
}

/*
 * Component holding a grid Point and nothing else.
 */
using UnityEngine;

namespace Brinetor
{
    public class SatBugAttack : MonoBehaviour
    {
        public Point point;
    }
}

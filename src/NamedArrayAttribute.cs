/*
 * Attribute carrying a list of display names for a serialized array field.
 */
using UnityEngine;

namespace Brinetor
{
    public class NamedArrayAttribute : PropertyAttribute
    {
        public readonly string[] names;
        public NamedArrayAttribute(string[] names) {
            // Keeps the given array reference itself, so later changes to that array show through.
            this.names = names;
        }
    }
}

/*
 * Property attribute holding a column count, four unless given.
 */
using UnityEngine;

public class EnumGridAttribute : PropertyAttribute
{
    public int Columns;

    public EnumGridAttribute(int columns = 4)
    {
        this.Columns = columns;
    }
}

using Brinetor;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>The unit panel's parts that the prefab holds: what the selected unit panel reads.</summary>
    public static partial class Scene
    {
        static void BuildUnitPanel(SelectedUnitMenu unitMenu)
        {
            // The crew icons carry a popup over their picture.
            unitMenu.crewIconDriver = CrewIcon("CrewDriver", unitMenu.transform);
            unitMenu.crewIconPasengers = CrewIcon("CrewPassengers", unitMenu.transform);
        }

        static UnitIcon CrewIcon(string name, Transform parent)
        {
            UnitIcon icon = One<UnitIcon>(name, parent);
            icon.icon = One<Image>("Icon", icon.transform);
            icon.icon.gameObject.AddComponent<MenuPopup>();
            // A slot for each ready supply a person carries (quiver, bandage).
            icon.readySupplies = Many<Image>(2, "Supply", icon.transform);
            return icon;
        }
    }
}

/*
 * Holds the Inspector-edited settings for one kind of unit as a Unity component, covering stats,
 * crew and passenger rules, equipment and supply lists, and icons. Its methods build display
 * names, translated through Localize or taken raw with the first letter upper-cased, and pick an
 * icon by armor tier.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Brinetor
{
    public class UnitBlueprint : MonoBehaviour
    {
        public bool isPerson = false;
        public bool isVehicle = false;
        public bool canWorkInStorage = false;

        public bool isNonMilitary = false;

        public string unitName;

        public string namePlural;


        [TextArea] public string description;

        public Unit.Type type;

        public Mats.Type matType;

        public ObjectPool[] armorPools;

        public float speed;

        public MovementType movementType = MovementType.ground;

        public Sprite[] icons;

        public int iconWidth;

        public float hitpoints, basicDamage, basicArmor;
        public int basicCapacity;

        public List<Mats.Type> equipable;

        public int crewCount;

        public string driversName;

        public List<Unit.Type> driverTypes;
        public List<Unit.Type> passangerTypes;

        public List<Mats.Type> readySupplies;

        public int jobApplicationWeight;
        public float gimmeSpace;
        public int nextXPlevel;

        [EnumGrid(3)]
        public Tech.TechType gainXpTech;

        public enum MovementType
        {
            ground, water, air, constructionFlood
        }

        public string TranslatedNameSingular()
        {
            return Localize.Translate(unitName);
        }

        public string TranslatedNameSingularCapital()
        {
            string text = Localize.Translate(unitName);
            // Needs a non-empty translation, since text[0] throws on an empty string; for example
            // "rifleman" becomes "Rifleman".
            return text[0].ToString().ToUpper() + text.Substring(1);
        }

        public string NamePluralCapital()
        {
            // Unlike the Translated variants, this capitalizes the untranslated namePlural and
            // uses char.ToUpper rather than string ToUpper.
            return char.ToUpper(namePlural[0]) + namePlural.Substring(1);
        }

        public string TranslatedNamePlural()
        {
            return Localize.Translate(namePlural);
        }

        public string TranslatedNamePluralCapital()
        {
            string text = Localize.Translate(namePlural);
            return text[0].ToString().ToUpper() + text.Substring(1);
        }

        /// <summary>
        /// Maps armor tiers to icon slots: eliteArmor uses index 2, veteranArmor uses 1, and
        /// anything else uses 0, so icons needs three entries once elite armor occurs.
        /// </summary>
        public Sprite Icon(Mats.Type armor)
        {
            if (armor == Mats.Type.eliteArmor)
                return icons[2];
            if (armor == Mats.Type.veteranArmor)
                return icons[1];
            return icons[0];
        }
        public Sprite Icon(Unit unit)
        {
            // Elite is checked first, so a unit holding both armors gets the elite icon.
            if (unit.HasEquipment(Mats.Type.eliteArmor))
                return icons[2];
            if (unit.HasEquipment(Mats.Type.veteranArmor))
                return icons[1];
            return icons[0];
        }
    }
}

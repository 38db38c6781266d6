/*
 * Per-material settings: names, icon and mesh, ammo value, tech and demo gating, and flags for
 * vehicles, supplies and gather resources, plus helpers for translated and capitalized names.
 */
using System;
using UnityEngine;

namespace Brinetor
{
	public class MatBlueprint : MonoBehaviour
	{
		public Mats.Type type;
		public bool isInDemo;
		[EnumGrid(3)]
		public Tech.TechType dependsOnTech;
		public string nameSingular;
		public string namePlural;
		public string madeFrom;
		public Sprite icon;
		public Mesh iconMesh;
		public int ammo = 0;
		public Unit.Type isStoredVehicle;
		public bool isSupply;
		public bool isGatherResource;
		public Color projectileColor;

		public string TranslatedNameSingular()
		{
			return Localize.Translate(nameSingular);
		}

		public string TranslatedNamePlural()
		{
			return Localize.Translate(namePlural);
		}

		public string NamePluralCapital()
		{
			var text = namePlural;
			// Uppercases only the first character of the untranslated plural, e.g. "plates"
			// becomes "Plates".
			return char.ToUpper(text[0]) + text.Substring(1);
		}
	}
}

/*
 * Serves as the base for tech objectives: it holds generic parameters that each subclass reads as
 * needed, and a virtual Evaluate that returns progress, where 1 or more counts as complete;
 * onlyPeek is true while the tech is still locked.
 */
using UnityEngine;
namespace Brinetor
{
	public class TechObjective : MonoBehaviour
	{
		public TechItem tech;
		public float floatValue;
		public int intValue;
		public int pointX;
		public int pointZ;
		public Building.Type buildingType;
		public Unit.Type unitType;
		public Mats.Type matType;
		public string shortDesc;
		[TextArea(5, 10)]
		public string longDesc;
		public bool hidePercentage;
		public bool dontAutocomplete;
		public int viewPointX;
		public int viewPointZ;
		public virtual float Evaluate(bool onlyPeek)
		{
			// Without an override, an objective stays at 0 and never completes.
			return 0f;
		}
	}
}

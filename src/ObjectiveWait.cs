/*
 * Counts up time scaled by the current game speed on each real evaluation and reports the elapsed
 * fraction of floatValue.
 */
using UnityEngine;
namespace Brinetor
{
	public class ObjectiveWait : TechObjective
	{
		public float timer;
		public override float Evaluate(bool onlyPeek)
		{
			// Peeks leave the timer untouched, so time only accumulates for unlocked techs.
			if (onlyPeek)
			{
				return 0f;
			}
			timer = timer + SimManager.instance.gameSpeeds[(int)SimManager.instance.gameSpeed];
			if (timer >= floatValue)
			{
				return 1f;
			}
			// For example, floatValue 10 with a speed step of 2 gives 6/10 = 0.6 after three
			// calls.
			return timer / floatValue;
		}
	}
}

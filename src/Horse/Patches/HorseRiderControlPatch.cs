/*
 * Handles a ridden, tamed horse that is standing still. It stops the AI, turns running off and
 * lets the horse eat food within reach. Alerting is disabled while the horse is ridden and enabled
 * again when the rider is gone. Any movement input runs the original riding update.
 */
using HarmonyLib;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Sadle), "UpdateRiding")]
internal static class HorseRiderControlPatch
{
	private static bool Prefix(Sadle __instance, float dt, ref bool __result)
	{
		MonsterAI monsterAI = __instance.m_monsterAI;
		Character character = __instance.m_character;
		if (!__instance.isActiveAndEnabled || !__instance.HaveValidUser() || !character.IsTamed())
		{
			// Without a valid rider, alerting is switched back on for horses only. The original
			// method then runs as usual.
			if (monsterAI != null && !monsterAI.m_canBeAlerted && HorseLookup.IsHorse(character))
			{
				monsterAI.m_canBeAlerted = true;
			}
			return true;
		}
		if (!HorseLookup.IsHorse(character))
		{
			return true;
		}
		if (monsterAI.m_canBeAlerted)
		{
			monsterAI.SetAlerted(false);
			monsterAI.m_canBeAlerted = false;
		}
		// Only the Stop setting with zero control input is handled here. Any other speed or
		// direction goes to the original update.
		if (__instance.m_speed != Sadle.Speed.Stop || __instance.m_controlDir.magnitude != 0f)
		{
			return true;
		}
		monsterAI.StopMoving();
		character.SetRun(false);
		monsterAI.ResetRandomMovement();
		EatInReach(monsterAI, character, dt);
		__result = true;
		return false;
	}

	/// <summary>
	/// Clears a food target that is already out of reach. It then runs the AI's consume update with
	/// its search range shrunk to the eating range, so the horse picks up only food it can reach
	/// without walking. The original range is restored afterwards.
	/// </summary>
	private static void EatInReach(MonsterAI ai, Character horse, float dt)
	{
		ItemDrop consumeTarget = ai.m_consumeTarget;
		if (consumeTarget != null && Utils.DistanceXZ(consumeTarget.transform.position, horse.transform.position) >= ai.m_consumeRange)
		{
			ai.m_consumeTarget = null;
		}
		float consumeSearchRange = ai.m_consumeSearchRange;
		ai.m_consumeSearchRange = ai.m_consumeRange;
		ai.UpdateConsumeItem(horse as Humanoid, dt);
		ai.m_consumeSearchRange = consumeSearchRange;
	}
}

/*
 * For any character with a hitched cart, stops its AI movement instead of running idle wandering.
 * Other characters keep the original idle behavior.
 */
using UnityEngine;

namespace PelleTo.Horse.Patches;

[HarmonyLib.HarmonyPatch(typeof(BaseAI), "IdleMovement")]
internal static class HorseCartIdlePatch
{
	private static bool Prefix(BaseAI __instance)
	{
		Character character = __instance.m_character;
		if ((Object)(object)Cart.HorseCart.CartOf(character) == (Object)null)
		{
			return true;
		}
		__instance.StopMoving();
		return false;
	}
}

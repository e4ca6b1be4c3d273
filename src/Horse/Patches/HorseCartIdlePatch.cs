/*
 * For any character with a hitched cart, stops its AI movement instead of running idle wandering.
 * Other characters keep the original idle behavior.
 */

namespace PelleTo.Horse.Patches;

[HarmonyLib.HarmonyPatch(typeof(BaseAI), "IdleMovement")]
internal static class HorseCartIdlePatch
{
	private static bool Prefix(BaseAI __instance)
	{
		if (Cart.HorseCart.CartOf(__instance.m_character) == null)
		{
			return true;
		}
		__instance.StopMoving();
		return false;
	}
}

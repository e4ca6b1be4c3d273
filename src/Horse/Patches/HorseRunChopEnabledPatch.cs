/*
 * A horse's movement-damage update runs only when run damage is enabled and the horse is ridden.
 * Otherwise the run-damage object is turned off and the update is skipped. Non-horses are
 * unaffected.
 */
using HarmonyLib;
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyLib.HarmonyPatch(typeof(MovementDamage), "Update")]
internal static class HorseRunChopEnabledPatch
{
	private static bool Prefix(MovementDamage __instance, Character ___m_character)
	{
		if (!HorseLookup.IsHorse(___m_character))
		{
			return true;
		}
		if (Plugin.EnableRunChopDamage.Value && HorseCart.IsRidden(___m_character))
		{
			return true;
		}
		if (__instance.m_runDamageObject.activeSelf)
		{
			__instance.m_runDamageObject.SetActive(false);
		}
		return false;
	}
}

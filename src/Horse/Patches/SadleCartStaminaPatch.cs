/*
 * Raises saddle stamina use by half while running with a cart hitched. For example, a cost of 2
 * becomes 3.
 */
using HarmonyLib;
using PelleTo.Core;
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Sadle), "UseStamina")]
internal static class SadleCartStaminaPatch
{
	private static void Prefix(Sadle __instance, ref float v)
	{
		if (__instance.m_speed == Sadle.Speed.Run && HorseCart.CartOf(__instance.GetCharacter()) != null)
		{
			v *= CartRules.HitchedGallopStaminaFactor;
		}
	}
}

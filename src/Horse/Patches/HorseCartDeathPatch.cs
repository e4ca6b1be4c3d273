/*
 * When any character dies, unhitches its cart if one is hitched and this peer owns it.
 */
using HarmonyLib;
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Character), "OnDeath")]
internal static class HorseCartDeathPatch
{
	private static void Postfix(Character __instance)
	{
		HorseCartAnchors.UnhitchIfOwner(__instance);
	}
}

/*
 * When a ridden horse is hit, sets the hit's backstab bonus to 1 before the damage is handled.
 */
using HarmonyLib;
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Character), "RPC_Damage")]
internal static class HorseBackstabPatch
{
	private static void Prefix(Character __instance, HitData hit)
	{
		if (hit != null && HorseLookup.IsHorse(__instance) && HorseCart.IsRidden(__instance))
		{
			hit.m_backstabBonus = 1f;
		}
	}
}

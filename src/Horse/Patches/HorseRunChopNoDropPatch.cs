/*
 * Around a destructible's destruction, raises a shared flag when the setting is on and the hit
 * came from a horse. The drop patch reads that flag, and the postfix clears it so it doesn't carry
 * into later destructions.
 */
using HarmonyLib;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Destructible), "Destroy")]
internal static class HorseRunChopNoDropPatch
{
	internal static bool s_suppressDrop;

	private static void Prefix(HitData hit)
	{
		s_suppressDrop = false;
		if (!Plugin.SuppressRunChopWood.Value)
		{
			return;
		}
		s_suppressDrop = hit != null && HorseLookup.IsHorse(hit.GetAttacker());
	}

	private static void Postfix()
	{
		s_suppressDrop = false;
	}
}

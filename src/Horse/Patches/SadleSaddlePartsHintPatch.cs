/*
 * Adds a line to the saddle's hover text showing the configured key and the localized label for
 * cycling saddle parts. It appears only on the horse prefab, only when a local player exists, and
 * only within the saddle's use range measured from the saddle itself.
 */
using HarmonyLib;
using PelleTo.Horse.Cart;
using UnityEngine;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Sadle), "GetHoverText")]
internal static class SadleSaddlePartsHintPatch
{
	private const string PrefabName = "PelleTo";

	private static void Postfix(Sadle __instance, ref string __result)
	{
		if (Utils.GetPrefabName(__instance.transform.root.gameObject) == PrefabName && Player.m_localPlayer != null && Vector3.Distance(__instance.transform.position, Player.m_localPlayer.transform.position) <= __instance.m_maxUseRange)
		{
			string key = Plugin.FormatCycleSaddlePartsKey();
			__result += Localization.instance.Localize("\n[<color=yellow><b>" + key + "</b></color>] $pelleto_cyclesaddleparts");
		}
	}
}

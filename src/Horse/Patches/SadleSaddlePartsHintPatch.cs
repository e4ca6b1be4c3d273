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
		if (!(Utils.GetPrefabName(((Component)((Component)__instance).transform.root).gameObject) != "PelleTo") && !((Object)(object)Player.m_localPlayer == (Object)null) && !(Vector3.Distance(((Component)__instance).transform.position, ((Component)Player.m_localPlayer).transform.position) > __instance.m_maxUseRange))
		{
			string text = Plugin.FormatCycleSaddlePartsKey();
			__result += Localization.instance.Localize("\n[<color=yellow><b>" + text + "</b></color>] $pelleto_cyclesaddleparts");
		}
	}
}

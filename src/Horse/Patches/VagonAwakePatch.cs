/*
 * Gives every cart that wakes with a network view and a ZDO a HorseCartLink component, which the
 * cart patches look up through HorseCartLink.Of.
 */
using HarmonyLib;
using PelleTo.Core;
using PelleTo.Horse;
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Vagon), "Awake")]
internal static class VagonAwakePatch
{
	private static void Postfix(Vagon __instance)
	{
		if (__instance.m_nview != null && __instance.m_nview.GetZDO() != null)
		{
			__instance.gameObject.AddComponent<HorseCartLink>();
		}
	}
}

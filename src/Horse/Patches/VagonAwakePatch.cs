/*
 * Gives every cart that wakes with a network view and a ZDO a HorseCartLink component, which the
 * cart patches look up through HorseCartLink.Of.
 */
using HarmonyLib;
using PelleTo.Core;
using PelleTo.Horse;
using PelleTo.Horse.Cart;
using UnityEngine;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Vagon), "Awake")]
internal static class VagonAwakePatch
{
	private static void Postfix(Vagon __instance)
	{
		if ((Object)(object)__instance.m_nview != (Object)null && __instance.m_nview.GetZDO() != null)
		{
			((Component)__instance).gameObject.AddComponent<HorseCartLink>();
		}
	}
}

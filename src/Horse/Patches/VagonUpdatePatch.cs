/*
 * Lets the link drive a cart each frame. When Tick returns true, only audio and snow are updated
 * and the original update is skipped. An invalid view, a missing link or a false Tick leaves the
 * original update in charge.
 */
using PelleTo.Horse.Cart;
using UnityEngine;

namespace PelleTo.Horse.Patches;

[HarmonyLib.HarmonyPatch(typeof(Vagon), "Update")]
internal static class VagonUpdatePatch
{
	private static bool Prefix(Vagon __instance)
	{
		if (!__instance.m_nview.IsValid())
		{
			return true;
		}
		HorseCartLink horseCartLink = HorseCartLink.Of(__instance);
		if (horseCartLink == null || !horseCartLink.Tick(Time.deltaTime))
		{
			return true;
		}
		__instance.UpdateAudio(Time.deltaTime);
		__instance.UpdateSnow();
		return false;
	}
}

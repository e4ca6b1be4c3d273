/*
 * When the local player attaches to a point whose root is a horse, ship-style camera tilt is
 * switched off and the reins line is set up.
 */
using HarmonyLib;
using PelleTo.Shared;
using UnityEngine;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Player), "AttachStart")]
internal static class HorseAttachStartPatch
{
	private static void Postfix(Player __instance, Transform attachPoint)
	{
		if (!((Object)(object)__instance != (Object)(object)Player.m_localPlayer) && !((Object)(object)attachPoint == (Object)null))
		{
			Transform root = attachPoint.root;
			if (HorseLookup.IsHorse(((Component)root).GetComponent<Character>()))
			{
				GameCamera instance = GameCamera.instance;
				// The flag guards the save, so a second attach before detaching cannot overwrite
				// the saved tilt with false. AttachStop restores it.
				if ((Object)(object)instance != (Object)null && !HorseRidingShared.s_tiltChanged)
				{
					HorseRidingShared.s_originalCameraTilt = instance.m_shipCameraTilt;
					instance.m_shipCameraTilt = false;
					HorseRidingShared.s_tiltChanged = true;
				}
				HorseReinsLine.Setup(__instance, root);
			}
		}
	}
}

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
		if (__instance == Player.m_localPlayer && attachPoint != null)
		{
			Transform root = attachPoint.root;
			if (HorseLookup.IsHorse(root.GetComponent<Character>()))
			{
				GameCamera camera = GameCamera.instance;
				// The flag guards the save, so a second attach before detaching cannot overwrite
				// the saved tilt with false. AttachStop restores it.
				if (camera != null && !HorseRidingShared.s_tiltChanged)
				{
					HorseRidingShared.s_originalCameraTilt = camera.m_shipCameraTilt;
					camera.m_shipCameraTilt = false;
					HorseRidingShared.s_tiltChanged = true;
				}
				HorseReinsLine.Setup(__instance, root);
			}
		}
	}
}

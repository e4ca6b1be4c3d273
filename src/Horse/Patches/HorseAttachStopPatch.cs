/*
 * When the local player detaches, restores the camera tilt saved on attach and clears the flag. It
 * then removes the reins component, whose OnDestroy frees the line and material.
 */
using HarmonyLib;
using PelleTo.Shared;
using UnityEngine;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Player), "AttachStop")]
internal static class HorseAttachStopPatch
{
	private static void Postfix(Player __instance)
	{
		if (__instance != Player.m_localPlayer)
		{
			return;
		}
		if (HorseRidingShared.s_tiltChanged)
		{
			if (GameCamera.instance != null)
			{
				GameCamera.instance.m_shipCameraTilt = HorseRidingShared.s_originalCameraTilt;
			}
			HorseRidingShared.s_tiltChanged = false;
		}
		HorseReinsLine reins = __instance.GetComponent<HorseReinsLine>();
		if (reins != null)
		{
			Object.Destroy(reins);
		}
	}
}

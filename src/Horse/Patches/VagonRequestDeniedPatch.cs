/*
 * When a cart's ownership request is denied, shows the pending alt requester a centered in-use
 * message and clears the request, so the message appears once.
 */
using HarmonyLib;
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Vagon), "RPC_RequestDenied")]
internal static class VagonRequestDeniedPatch
{
	private static void Postfix(Vagon __instance)
	{
		HorseCartLink horseCartLink = HorseCartLink.Of(__instance);
		if (horseCartLink != null && horseCartLink.PendingAltRequester != null)
		{
			horseCartLink.PendingAltRequester.Message(MessageHud.MessageType.Center, __instance.m_name + " is in use by someone else", 0, null, false);
			horseCartLink.PendingAltRequester = null;
		}
	}
}

/*
 * Routes the alt interaction on a cart to horse hitching. Held presses, carts without a link and
 * siege machines go to the original interaction. A plain press on a hitched cart is swallowed.
 */
using HarmonyLib;
using PelleTo.Core;
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Vagon), "Interact")]
internal static class VagonInteractPatch
{
	private static bool Prefix(Vagon __instance, Humanoid character, bool hold, bool alt, ref bool __result)
	{
		if (hold)
		{
			return true;
		}
		HorseCartLink horseCartLink = HorseCartLink.Of(__instance);
		if (horseCartLink == null)
		{
			return true;
		}
		if (HorseCart.IsSiegeMachine(__instance))
		{
			return true;
		}
		bool onHorse = HorseCart.IsOnHorse(__instance);
		// Alt only starts a request when the cart is already hitched or a hitchable horse is
		// found. Otherwise it falls through to the original interaction.
		if (alt && (onHorse || HorseCart.FindHitchableHorse(__instance, out CartRules.HitchBlock _) != null))
		{
			// The denied-request patch reads this requester, tells them the cart is busy and
			// clears the field. Ownership is requested only when this peer doesn't already hold
			// it.
			horseCartLink.PendingAltRequester = character;
			if (!__instance.m_nview.IsOwner())
			{
				__instance.m_nview.InvokeRPC("RPC_RequestOwn");
			}
			__result = false;
			return false;
		}
		if (onHorse)
		{
			__result = false;
			return false;
		}
		return true;
	}
}

/*
 * Adds the hitch line to a cart's hover text when a hitchable horse is near, and shows the
 * unhitch line in place of the cart's own lines while it is hitched. CartRules.ChooseHover
 * decides which line applies.
 */
using HarmonyLib;
using PelleTo.Core;
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Vagon), "GetHoverText")]
internal static class VagonHoverTextPatch
{
	private static void Postfix(Vagon __instance, ref string __result)
	{
		HorseCartLink link = HorseCartLink.Of(__instance);
		if (link == null || HorseCart.IsSiegeMachine(__instance))
		{
			return;
		}
		bool onHorse = HorseCart.IsOnHorse(__instance);
		bool ridden = onHorse && HorseCart.IsRidden(link.Horse);
		bool canHitch = !onHorse && HorseCart.FindHitchableHorse(__instance, out CartRules.HitchBlock _) != null;
		// Hitch appends a line, Unhitch replaces the whole text with the name plus that line, and
		// any other hitched case shows only the name.
		switch (CartRules.ChooseHover(false, onHorse, ridden, canHitch))
		{
			case CartRules.HoverLine.Hitch:
				__result += AltUseLine("$pelleto_cart_hitch");
				break;
			case CartRules.HoverLine.Unhitch:
				__result = Localization.instance.Localize(__instance.m_name) + AltUseLine("$pelleto_cart_unhitch");
				break;
			default:
				if (onHorse)
				{
					__result = Localization.instance.Localize(__instance.m_name);
				}
				break;
		}
	}

	private static string AltUseLine(string textKey)
	{
		// Gamepads in non-classic mode use a different key pair for the alt-use prompt.
		string keys = ZInput.IsNonClassicFunctionality() && ZInput.IsGamepadActive() ? "$KEY_AltKeys + $KEY_Use" : "$KEY_AltPlace + $KEY_Use";
		return Localization.instance.Localize("\n[<color=yellow><b>" + keys + "</b></color>] " + textKey);
	}
}

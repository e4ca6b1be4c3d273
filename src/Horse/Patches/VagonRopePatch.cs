/*
 * While a cart is linked to a horse, draws the cart's rope line each frame: from attach point 0
 * to the horse's harness point, then to attach point 1.
 */
using HarmonyLib;
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Vagon), "LateUpdate")]
internal static class VagonRopePatch
{
	private static void Postfix(Vagon __instance)
	{
		HorseCartLink link = HorseCartLink.Of(__instance);
		if (link == null || link.Horse == null || __instance.m_lineRenderer == null)
		{
			return;
		}
		// The line is re-enabled every frame, since the cart's own update hides it when no player
		// pulls the cart.
		__instance.m_lineRenderer.enabled = true;
		__instance.m_lineRenderer.SetPosition(0, __instance.m_lineAttachPoints0.position);
		__instance.m_lineRenderer.SetPosition(1, HorseCart.HarnessPoint(link.Horse));
		__instance.m_lineRenderer.SetPosition(2, __instance.m_lineAttachPoints1.position);
	}
}

/*
 * On the saddle owner's peer, a control request is denied while the horse's hitched cart has its
 * container open: a false response goes to the sender and the original is skipped.
 */

namespace PelleTo.Horse.Patches;

[HarmonyLib.HarmonyPatch(typeof(Sadle), "RPC_RequestControl")]
internal static class SadleCartInUsePatch
{
	private static bool Prefix(Sadle __instance, long sender)
	{
		if (!__instance.m_nview.IsOwner())
		{
			return true;
		}
		Vagon cart = Cart.HorseCart.CartOf(__instance.GetCharacter());
		if (cart == null || !Cart.HorseCart.ContainerOpen(cart))
		{
			return true;
		}
		__instance.m_nview.InvokeRPC(sender, "RequestRespons", false);
		return false;
	}
}

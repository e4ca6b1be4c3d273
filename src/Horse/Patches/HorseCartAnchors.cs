/*
 * Unhitches a horse's cart, but only on the peer that owns the cart's network object.
 */
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

internal static class HorseCartAnchors
{
	internal static void UnhitchIfOwner(Character horse)
	{
		Vagon cart = HorseCart.CartOf(horse);
		if (cart != null && cart.m_nview.IsOwner())
		{
			HorseCart.Unhitch(cart, null);
		}
	}
}

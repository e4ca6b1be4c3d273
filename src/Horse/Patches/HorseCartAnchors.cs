/*
 * Unhitches a horse's cart, but only on the peer that owns the cart's network object.
 */
using PelleTo.Horse.Cart;
using UnityEngine;

namespace PelleTo.Horse.Patches;

internal static class HorseCartAnchors
{
	internal static void UnhitchIfOwner(Character horse)
	{
		Vagon val = HorseCart.CartOf(horse);
		if ((Object)(object)val != (Object)null && val.m_nview.IsOwner())
		{
			HorseCart.Unhitch(val, null);
		}
	}
}

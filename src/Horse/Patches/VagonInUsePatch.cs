/*
 * For a cart hitched to a horse, in-use is decided by CartRules.InUse from the container state and
 * whether the linked horse is ridden. A missing link passes a null horse.
 */
using PelleTo.Core;
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyLib.HarmonyPatch(typeof(Vagon), "InUse")]
internal static class VagonInUsePatch
{
	private static bool Prefix(Vagon __instance, ref bool __result)
	{
		if (!HorseCart.IsOnHorse(__instance))
		{
			return true;
		}
		HorseCartLink horseCartLink = HorseCartLink.Of(__instance);
		__result = CartRules.InUse(onHorse: true, HorseCart.ContainerOpen(__instance), HorseCart.IsRidden(horseCartLink != null ? horseCartLink.Horse : null), false);
		return false;
	}
}

/*
 * Skips the cart's own mass update while it is hitched to a horse.
 */
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyLib.HarmonyPatch(typeof(Vagon), "UpdateMass")]
internal static class VagonMassPatch
{
	private static bool Prefix(Vagon __instance)
	{
		return !HorseCart.IsOnHorse(__instance);
	}
}

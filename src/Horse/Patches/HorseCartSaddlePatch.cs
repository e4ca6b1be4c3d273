/*
 * After a saddle is actually dropped from a tamed creature, unhitches that creature's cart on the
 * owner's peer.
 */
using HarmonyLib;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Tameable), "DropSaddle")]
internal static class HorseCartSaddlePatch
{
	private static void Postfix(Tameable __instance, bool __result)
	{
		if (__result)
		{
			HorseCartAnchors.UnhitchIfOwner(__instance.GetComponent<Character>());
		}
	}
}

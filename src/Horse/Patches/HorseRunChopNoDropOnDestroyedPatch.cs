/*
 * Skips a destroyed object's drops while the horse-destruction flag is raised.
 */
using HarmonyLib;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(DropOnDestroyed), "OnDestroyed")]
internal static class HorseRunChopNoDropOnDestroyedPatch
{
	private static bool Prefix()
	{
		return !HorseRunChopNoDropPatch.s_suppressDrop;
	}
}

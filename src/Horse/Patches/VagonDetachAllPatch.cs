/*
 * Replaces detach-all so that it detaches every cart except those hitched to a horse.
 */
using PelleTo.Horse.Cart;

namespace PelleTo.Horse.Patches;

[HarmonyLib.HarmonyPatch(typeof(Vagon), "DetachAll")]
internal static class VagonDetachAllPatch
{
	private static bool Prefix()
	{
		foreach (Vagon instance in Vagon.m_instances)
		{
			if (!HorseCart.IsOnHorse(instance))
			{
				instance.Detach();
			}
		}
		return false;
	}
}

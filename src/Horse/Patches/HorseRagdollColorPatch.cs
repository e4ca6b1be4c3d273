/*
 * Carries a horse's coat index onto its ragdoll. When an effect list spawns the ragdoll under a
 * horse, the index is copied from the horse's ZDO to the ragdoll's ZDO and applied. The Awake
 * patch applies an index already stored on a ragdoll's own ZDO.
 */
using HarmonyLib;
using PelleTo.Shared;
using UnityEngine;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(EffectList), "Create")]
internal static class HorseRagdollColorPatch
{
	private const string PrefabName = "PelleTo_Ragdoll";

	private static void Postfix(GameObject[] __result, Transform baseParent)
	{
		if (baseParent == null || __result == null)
		{
			return;
		}
		// Only spawned objects that have a Ragdoll component and the horse ragdoll prefab name are
		// handled. Other effects are passed over.
		foreach (GameObject spawned in __result)
		{
			Ragdoll ragdoll = spawned.GetComponent<Ragdoll>();
			if (ragdoll == null || Utils.GetPrefabName(spawned) != PrefabName)
			{
				continue;
			}
			ZDO sourceZdo = baseParent.GetComponent<ZNetView>()?.GetZDO();
			// If the source horse has no stored coat index, the ragdoll is left with its default
			// look.
			int? index = HorseCoatVariants.GetIndex(sourceZdo);
			if (!index.HasValue)
			{
				continue;
			}
			ZDO ragdollZdo = ragdoll.GetComponent<ZNetView>()?.GetZDO();
			HorseCoatVariants.SetIndex(ragdollZdo, index.Value);
			HorseCoatVariants.ApplyToRagdoll(ragdoll, index.Value);
		}
	}
}

[HarmonyPatch(typeof(Ragdoll), "Awake")]
internal static class HorseRagdollColorAwakePatch
{
	private const string PrefabName = "PelleTo_Ragdoll";

	/// <summary>
	/// On the spawning peer, Awake can run before the Create postfix writes the index, so nothing
	/// is applied here and the postfix applies it. A ragdoll whose ZDO already holds an index is
	/// colored directly.
	/// </summary>
	private static void Postfix(Ragdoll __instance)
	{
		if (Utils.GetPrefabName(__instance.gameObject) != PrefabName)
		{
			return;
		}
		ZDO zdo = __instance.GetComponent<ZNetView>()?.GetZDO();
		int? index = HorseCoatVariants.GetIndex(zdo);
		if (index.HasValue)
		{
			HorseCoatVariants.ApplyToRagdoll(__instance, index.Value);
		}
	}
}

/*
 * Runs after every character's Awake, but acts only on the horse prefab. It applies the coat,
 * registers the saddle-variant RPCs and shows the stored saddle parts.
 */
using HarmonyLib;
using PelleTo.Shared;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Character), "Awake")]
internal static class HorseCoatVariantsPatch
{
	private const string PrefabName = "PelleTo";

	private const string RequestCycleSaddleVariantRpc = "PelleTo_RequestCycleSaddleVariant";

	private const string SetSaddleVariantRpc = "PelleTo_SetSaddleVariant";

	private static void Postfix(Character __instance)
	{
		if (Utils.GetPrefabName(__instance.gameObject) == PrefabName)
		{
			HorseCoatVariants.Apply(__instance);
			RegisterSaddleVariantRpcs(__instance);
			HorseSaddleVariant.Apply(__instance);
		}
	}

	/// <summary>
	/// Any peer can send the request RPC. Only the owner advances the stored index in the ZDO, and
	/// it then broadcasts the new index so every peer, owner included, applies it at once.
	/// </summary>
	private static void RegisterSaddleVariantRpcs(Character character)
	{
		ZNetView netView = character.GetComponent<ZNetView>();
		// If the request handler's hash is already present on this view, registration is skipped,
		// so neither handler is registered twice.
		if (netView != null && netView.IsValid() && !netView.m_functions.ContainsKey(RequestCycleSaddleVariantRpc.GetStableHashCode()))
		{
			netView.Register(RequestCycleSaddleVariantRpc, sender =>
			{
				if (netView.IsOwner())
				{
					ZDO zdo = netView.GetZDO();
					int next = HorseSaddleVariant.NextVariant(zdo);
					HorseSaddleVariant.SetVariant(zdo, next);
					netView.InvokeRPC(ZNetView.Everybody, SetSaddleVariantRpc, next);
				}
			});
			// This handler only changes the visuals. The persistent index is the one the owner
			// wrote to the ZDO, which HorseSaddleVariant.Apply reads on later Awakes.
			netView.Register<int>(SetSaddleVariantRpc, (sender, variant) =>
			{
				HorseSaddleVariant.ApplyVariant(character.transform, variant);
			});
		}
	}
}

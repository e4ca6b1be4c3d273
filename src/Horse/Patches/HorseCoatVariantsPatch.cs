/*
 * Runs after every character's Awake, but acts only on the horse prefab. It applies the coat,
 * registers the saddle-variant RPCs and shows the stored saddle parts.
 */
using HarmonyLib;
using PelleTo.Shared;
using UnityEngine;

namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof(Character), "Awake")]
internal static class HorseCoatVariantsPatch
{
	private const string PrefabName = "PelleTo";

	private const string RequestCycleSaddleVariantRpc = "PelleTo_RequestCycleSaddleVariant";

	private const string SetSaddleVariantRpc = "PelleTo_SetSaddleVariant";

	private static void Postfix(Character __instance)
	{
		if (!(Utils.GetPrefabName(((Component)__instance).gameObject) != "PelleTo"))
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
		ZNetView component = ((Component)character).GetComponent<ZNetView>();
		// If the request handler's hash is already present on this view, registration is skipped,
		// so neither handler is registered twice.
		if (!((Object)(object)component == (Object)null) && component.IsValid() && !component.m_functions.ContainsKey("PelleTo_RequestCycleSaddleVariant".GetStableHashCode()))
		{
			component.Register("PelleTo_RequestCycleSaddleVariant", (System.Action<long>)delegate
			{
				if (component.IsOwner())
				{
					ZDO zDO = component.GetZDO();
					int num = HorseSaddleVariant.NextVariant(zDO);
					HorseSaddleVariant.SetVariant(zDO, num);
					component.InvokeRPC(ZNetView.Everybody, "PelleTo_SetSaddleVariant", new object[1] { num });
				}
			});
			// This handler only changes the visuals. The persistent index is the one the owner
			// wrote to the ZDO, which HorseSaddleVariant.Apply reads on later Awakes.
			component.Register<int>("PelleTo_SetSaddleVariant", (System.Action<long, int>)delegate(long sender, int variant)
			{
				HorseSaddleVariant.ApplyVariant(((Component)character).transform, variant);
			});
		}
	}
}

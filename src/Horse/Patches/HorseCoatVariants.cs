/*
 * Harmony postfixes for the horse prefab and its ragdoll. On Character.Awake they apply the coat,
 * register two saddle RPCs and apply the saddle variant. When a ragdoll effect is created, the
 * coat index is copied from the parent's ZDO to the ragdoll's ZDO. When the local player mounts,
 * ship camera tilt is turned off and the reins line is created; on dismount the saved tilt is
 * restored and the line destroyed. HorseRidingShared holds the saved tilt between those two calls.
 * The saddle hover text gets a key hint for cycling saddle parts.
 */
using System;
using HarmonyLib;
using PelleTo.Horse.Cart;
using UnityEngine;

#nullable disable
namespace PelleTo.Horse.Patches;

[HarmonyPatch(typeof (Character), "Awake")]
internal static class HorseCoatVariantsPatch
{
  private const string PrefabName = "PelleTo";
  private const string RequestCycleSaddleVariantRpc = "PelleTo_RequestCycleSaddleVariant";
  private const string SetSaddleVariantRpc = "PelleTo_SetSaddleVariant";

  private static void Postfix(Character __instance)
  {
    if (Utils.GetPrefabName(((Component) __instance).gameObject) != PrefabName)
      return;
    HorseCoatVariants.Apply(__instance);
    HorseCoatVariantsPatch.RegisterSaddleVariantRpcs(__instance);
    HorseSaddleVariant.Apply(__instance);
  }

  // Registriert zwei eigene RPCs auf der NetView des Tiers: die Anfrage wird
  // vom Owner bearbeitet, der den ZDO-Wert weiterschaltet und alle informiert.
  private static void RegisterSaddleVariantRpcs(Character character)
  {
    ZNetView nview = ((Component) character).GetComponent<ZNetView>();
    if ((UnityEngine.Object) nview == (UnityEngine.Object) null || !nview.IsValid())
      return;
    // Skips registration if the request RPC's hash is already in the view's function table, so a
    // repeated call does not register the handlers twice.
    if (nview.m_functions.ContainsKey(StringExtensionMethods.GetStableHashCode(HorseCoatVariantsPatch.RequestCycleSaddleVariantRpc)))
      return;
    nview.Register(HorseCoatVariantsPatch.RequestCycleSaddleVariantRpc, (Action<long>) (sender =>
    {
      // Only the owner writes the ZDO. It advances the variant modulo 4 (3 becomes 0), stores it
      // and broadcasts the new value. Every receiver, including the owner, applies it through the
      // set RPC.
      if (!nview.IsOwner())
        return;
      ZDO zdo = nview.GetZDO();
      int num = HorseSaddleVariant.NextVariant(zdo);
      HorseSaddleVariant.SetVariant(zdo, num);
      nview.InvokeRPC(ZNetView.Everybody, HorseCoatVariantsPatch.SetSaddleVariantRpc, (object) num);
    }));
    nview.Register<int>(HorseCoatVariantsPatch.SetSaddleVariantRpc, (Action<long, int>) ((sender, variant) => HorseSaddleVariant.ApplyVariant(((Component) character).transform, variant)));
  }
}

[HarmonyPatch(typeof (EffectList), "Create")]
internal static class HorseRagdollColorPatch
{
  private const string PrefabName = "PelleTo_Ragdoll";

  private static void Postfix(
    GameObject[] __result,
    Transform baseParent)
  {
    if ((UnityEngine.Object) baseParent == (UnityEngine.Object) null || __result == null)
      return;
    foreach (GameObject gameObject in __result)
    {
      Ragdoll component = gameObject.GetComponent<Ragdoll>();
      if (!((UnityEngine.Object) component == (UnityEngine.Object) null) && !(Utils.GetPrefabName(gameObject) != PrefabName))
      {
        // baseParent is the object the effect was created for. Its coat index is written into the
        // ragdoll's ZDO and applied at once. Nothing changes when the parent has no stored index.
        ZDO zdo1 = ((Component) baseParent).GetComponent<ZNetView>()?.GetZDO();
        int? index = HorseCoatVariants.GetIndex(zdo1);
        if (index.HasValue)
        {
          ZDO zdo2 = ((Component) component).GetComponent<ZNetView>()?.GetZDO();
          HorseCoatVariants.SetIndex(zdo2, index.Value);
          HorseCoatVariants.ApplyToRagdoll(component, index.Value);
        }
      }
    }
  }
}

[HarmonyPatch(typeof (Ragdoll), "Awake")]
internal static class HorseRagdollColorAwakePatch
{
  private const string PrefabName = "PelleTo_Ragdoll";

  private static void Postfix(Ragdoll __instance)
  {
    if (Utils.GetPrefabName(((Component) __instance).gameObject) != PrefabName)
      return;
    ZDO zdo = ((Component) __instance).GetComponent<ZNetView>()?.GetZDO();
    int? index = HorseCoatVariants.GetIndex(zdo);
    // If the ragdoll's own ZDO holds no coat index, the ragdoll is left unchanged.
    if (!index.HasValue)
      return;
    HorseCoatVariants.ApplyToRagdoll(__instance, index.Value);
  }
}

/// <summary>
/// Lokaler Spieler sitzt auf einem Reittier: Kameraneigung im Sattel ausschalten,
/// Zuegel als LineRenderer von den Haenden zu den Bit-Knochen ziehen.
/// </summary>
[HarmonyPatch(typeof (Player), "AttachStart")]
internal static class HorseAttachStartPatch
{
  private static void Postfix(Player __instance, Transform attachPoint)
  {
    if ((UnityEngine.Object) __instance != (UnityEngine.Object) Player.m_localPlayer || (UnityEngine.Object) attachPoint == (UnityEngine.Object) null)
      return;
    Transform root = attachPoint.root;
    // The root of the attach point must be a horse; other mounts keep vanilla behavior.
    if (!HorseCart.IsHorse(((Component) root).GetComponent<Character>()))
      return;
    GameCamera instance = GameCamera.instance;
    // The tilt is saved only while no change is recorded, so attaching again before a stop cannot
    // overwrite the saved original with false.
    if ((UnityEngine.Object) instance != (UnityEngine.Object) null && !HorseRidingShared.s_tiltChanged)
    {
      HorseRidingShared.s_originalCameraTilt = instance.m_shipCameraTilt;
      instance.m_shipCameraTilt = false;
      HorseRidingShared.s_tiltChanged = true;
    }
    VisEquipment component = ((Component) __instance).GetComponent<VisEquipment>();
    // The reins need both hand transforms from the player's VisEquipment. Without that component,
    // no line is created.
    if (!((UnityEngine.Object) component != (UnityEngine.Object) null))
      return;
    HorseReinsLine.Setup(((Component) __instance).gameObject, root, component.m_leftHand, component.m_rightHand);
  }
}

/// <summary>
/// Absteigen: Kameraneigung wiederherstellen und Zuegel entfernen.
/// </summary>
[HarmonyPatch(typeof (Player), "AttachStop")]
internal static class HorseAttachStopPatch
{
  private static void Postfix(Player __instance)
  {
    if ((UnityEngine.Object) __instance != (UnityEngine.Object) Player.m_localPlayer)
      return;
    // The saved tilt is restored once and the flag cleared, so a stop without a matching start
    // leaves the camera alone.
    if (HorseRidingShared.s_tiltChanged)
    {
      if ((UnityEngine.Object) GameCamera.instance != (UnityEngine.Object) null)
        GameCamera.instance.m_shipCameraTilt = HorseRidingShared.s_originalCameraTilt;
      HorseRidingShared.s_tiltChanged = false;
    }
    HorseReinsLine reins = ((Component) __instance).GetComponent<HorseReinsLine>();
    if (!((UnityEngine.Object) reins != (UnityEngine.Object) null))
      return;
    // Destroying the component runs its OnDestroy, which removes the line object and its material.
    UnityEngine.Object.Destroy((UnityEngine.Object) reins);
  }
}

/// <summary>
/// Hover-Hinweis am Sattel: Taste zum Durchschalten der Sattelteile.
/// </summary>
[HarmonyPatch(typeof (Sadle), "GetHoverText")]
internal static class SadleSaddlePartsHintPatch
{
  private const string PrefabName = "PelleTo";

  private static void Postfix(Sadle __instance, ref string __result)
  {
    if (Utils.GetPrefabName(((Component) __instance).transform.root.gameObject) != PrefabName)
      return;
    if ((UnityEngine.Object) Player.m_localPlayer == (UnityEngine.Object) null)
      return;
    // The hint appears only on the horse's saddle, and only while the local player is within the
    // saddle's use range.
    if (Vector3.Distance(((Component) __instance).transform.position, ((Component) Player.m_localPlayer).transform.position) > __instance.m_maxUseRange)
      return;
    string key = Plugin.FormatCycleSaddlePartsKey();
    __result += Localization.instance.Localize("\n[<color=yellow><b>" + key + "</b></color>] $pelleto_cyclesaddleparts");
  }
}

/*
 * Hands control of a cart to a HorseCartLink component while the cart is hitched to a horse. Awake
 * adds the link. Update, InUse, UpdateMass and DetachAll step aside for hitched carts, and
 * Interact and the hover text add alt-use hitch and unhitch actions. The rope is redrawn to the
 * horse's harness point. An alt-use on a cart owned by another client first requests ownership and
 * stores the requester on the link; if the request is denied, that player is told once.
 */
using HarmonyLib;
using PelleTo.Core;
using PelleTo.Horse.Cart;
using UnityEngine;

#nullable disable
namespace PelleTo.Horse.Patches;

// ---------------------------------------------------------------------------
// Vagon: der Karren haengt per HorseCartLink am Pferd.
// ---------------------------------------------------------------------------
[HarmonyPatch(typeof (Vagon), "Awake")]
internal static class VagonAwakePatch
{
  private static void Postfix(Vagon __instance)
  {
    // Only networked carts with a ZDO get a link. Carts without one fall through to vanilla in the
    // Update, Interact, hover and rope patches.
    if ((UnityEngine.Object) __instance.m_nview != (UnityEngine.Object) null && __instance.m_nview.GetZDO() != null)
      ((Component) __instance).gameObject.AddComponent<HorseCartLink>();
  }
}

[HarmonyPatch(typeof (Vagon), "Update")]
internal static class VagonUpdatePatch
{
  // Prefix-false: das Vanilla-Update entfaellt, solange der HorseCartLink den Karren fuehrt.
  // Die Seilpositionen setzt VagonRopePatch.
  private static bool Prefix(Vagon __instance)
  {
    if (!__instance.m_nview.IsValid())
      return true;
    HorseCartLink link = HorseCartLink.Of(__instance);
    // Tick returns true when the link moved the cart this frame. Only then is the vanilla Update
    // skipped; otherwise the vanilla cart logic runs as usual.
    if ((UnityEngine.Object) link == (UnityEngine.Object) null || !link.Tick(Time.deltaTime))
      return true;
    // Audio und Schnee laufen nach dem Pferdeziel-Tick weiter.
    __instance.UpdateAudio(Time.deltaTime);
    __instance.UpdateSnow();
    return false;
  }
}

[HarmonyPatch(typeof (Vagon), "InUse")]
internal static class VagonInUsePatch
{
  private static bool Prefix(Vagon __instance, ref bool __result)
  {
    if (!HorseCart.IsOnHorse(__instance))
      return true;
    HorseCartLink link = HorseCartLink.Of(__instance);
    // For a hitched cart, CartRules decides whether it is in use, based on the open container and
    // whether the horse is ridden. A null link passes a null horse.
    __result = CartRules.InUse(true, HorseCart.ContainerOpen(__instance), HorseCart.IsRidden(link != null ? link.Horse : (Character) null), false);
    return false;
  }
}

[HarmonyPatch(typeof (Vagon), "UpdateMass")]
internal static class VagonMassPatch
{
  /// <summary>
  /// Mass updates are skipped entirely while the cart is on a horse.
  /// </summary>
  private static bool Prefix(Vagon __instance) => !HorseCart.IsOnHorse(__instance);
}

[HarmonyPatch(typeof (Vagon), "DetachAll")]
internal static class VagonDetachAllPatch
{
  private static bool Prefix()
  {
    // Replaces the vanilla method: every cart that is not on a horse is detached, and hitched
    // carts are left alone.
    foreach (Vagon instance in Vagon.m_instances)
    {
      if (!HorseCart.IsOnHorse(instance))
        instance.Detach();
    }
    return false;
  }
}

[HarmonyPatch(typeof (Vagon), "Interact")]
internal static class VagonInteractPatch
{
  private static bool Prefix(Vagon __instance, Humanoid character, bool hold, bool alt, ref bool __result)
  {
    // Hold interactions always use vanilla handling.
    if (hold)
      return true;
    HorseCartLink link = HorseCartLink.Of(__instance);
    if ((UnityEngine.Object) link == (UnityEngine.Object) null || HorseCart.IsSiegeMachine(__instance))
      return true;
    bool onHorse = HorseCart.IsOnHorse(__instance);
    // Alt-use takes this path when the cart is hitched or a hitchable horse is nearby. Here it
    // only records the requester, asks for ownership if needed and reports no interaction; no
    // hitching or unhitching happens in this prefix.
    if (alt && (onHorse || (UnityEngine.Object) HorseCart.FindHitchableHorse(__instance, out CartRules.HitchBlock _) != (UnityEngine.Object) null))
    {
      // Fremder ZDO: erst die Ownership anfragen; der Anfragende wird vorgemerkt.
      link.PendingAltRequester = character;
      if (!__instance.m_nview.IsOwner())
        __instance.m_nview.InvokeRPC("RPC_RequestOwn");
      __result = false;
      return false;
    }
    // A plain use on a hitched cart is swallowed, so the player cannot attach to it by hand.
    if (onHorse)
    {
      __result = false;
      return false;
    }
    return true;
  }
}

// Ownership-Anfrage abgelehnt: dem vorgemerkten Spieler melden. Marker wird einmalig konsumiert.
[HarmonyPatch(typeof (Vagon), "RPC_RequestDenied")]
internal static class VagonRequestDeniedPatch
{
  private static void Postfix(Vagon __instance)
  {
    HorseCartLink link = HorseCartLink.Of(__instance);
    if ((UnityEngine.Object) link == (UnityEngine.Object) null || (UnityEngine.Object) link.PendingAltRequester == (UnityEngine.Object) null)
      return;
    ((Character) link.PendingAltRequester).Message(MessageHud.MessageType.Center, __instance.m_name + " is in use by someone else");
    // Cleared after one message, so a later denial without a new request shows nothing.
    link.PendingAltRequester = null;
  }
}

[HarmonyPatch(typeof (Vagon), "GetHoverText")]
internal static class VagonHoverTextPatch
{
  private static void Postfix(Vagon __instance, ref string __result)
  {
    HorseCartLink link = HorseCartLink.Of(__instance);
    if ((UnityEngine.Object) link == (UnityEngine.Object) null || HorseCart.IsSiegeMachine(__instance))
      return;
    // Welche Hover-Zeile gilt, entscheidet CartRules.ChooseHover.
    bool onHorse = HorseCart.IsOnHorse(__instance);
    bool ridden = onHorse && HorseCart.IsRidden(link.Horse);
    bool canHitch = !onHorse && (UnityEngine.Object) HorseCart.FindHitchableHorse(__instance, out CartRules.HitchBlock _) != (UnityEngine.Object) null;
    // Hitch adds a line to the vanilla text. Unhitch and any other on-horse case replace the text
    // with the cart name, so vanilla prompts are dropped.
    switch (CartRules.ChooseHover(false, onHorse, ridden, canHitch))
    {
      case CartRules.HoverLine.Hitch:
        __result += VagonHoverTextPatch.AltUseLine("$pelleto_cart_hitch");
        break;
      case CartRules.HoverLine.Unhitch:
        __result = Localization.instance.Localize(__instance.m_name) + VagonHoverTextPatch.AltUseLine("$pelleto_cart_unhitch");
        break;
      default:
        if (onHorse)
        {
          __result = Localization.instance.Localize(__instance.m_name);
          break;
        }
        break;
    }
  }

  private static string AltUseLine(string textKey)
  {
    // The key label depends on input: a gamepad with non-classic controls shows the alt-keys
    // binding; anything else shows the alt-place binding.
    string str = ZInput.IsNonClassicFunctionality() && ZInput.IsGamepadActive() ? "$KEY_AltKeys + $KEY_Use" : "$KEY_AltPlace + $KEY_Use";
    return Localization.instance.Localize("\n[<color=yellow><b>" + str + "</b></color>] " + textKey);
  }
}

[HarmonyPatch(typeof (Vagon), "LateUpdate")]
internal static class VagonRopePatch
{
  private static void Postfix(Vagon __instance)
  {
    HorseCartLink link = HorseCartLink.Of(__instance);
    if ((UnityEngine.Object) link == (UnityEngine.Object) null || (UnityEngine.Object) link.Horse == (UnityEngine.Object) null || (UnityEngine.Object) __instance.m_lineRenderer == (UnityEngine.Object) null)
      return;
    // Runs after the vanilla LateUpdate. It forces the rope visible and routes its middle point to
    // the horse's harness point, between the cart's two attach points.
    __instance.m_lineRenderer.enabled = true;
    __instance.m_lineRenderer.SetPosition(0, __instance.m_lineAttachPoints0.position);
    __instance.m_lineRenderer.SetPosition(1, HorseCart.HarnessPoint(link.Horse));
    __instance.m_lineRenderer.SetPosition(2, __instance.m_lineAttachPoints1.position);
  }
}

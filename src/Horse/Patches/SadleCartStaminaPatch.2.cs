/*
 * Changes saddle and AI behavior for a horse with a cart hitched. Running costs more stamina, an
 * unridden hitched horse stands still, and mounting is refused while the cart's container is open.
 * The cart is unhitched when the horse dies or its saddle is dropped.
 */
using HarmonyLib;
using PelleTo.Horse.Cart;
using UnityEngine;

#nullable disable
namespace PelleTo.Horse.Patches;

// Run: +50 % Sattelausdauer bei gezogenem Karren.
[HarmonyPatch(typeof (Sadle), "UseStamina")]
internal static class SadleCartStaminaPatch
{
  private static void Prefix(Sadle __instance, ref float v)
  {
    if (__instance.m_speed != Sadle.Speed.Run || !((UnityEngine.Object) HorseCart.CartOf(__instance.GetCharacter()) != (UnityEngine.Object) null))
      return;
    // For example, a run drain of 2 becomes 3.
    v *= 1.5f;
  }
}

// Angespanntes, unberittenes Pferd bleibt stehen statt herumzulaufen.
[HarmonyPatch(typeof (BaseAI), "IdleMovement")]
internal static class HorseCartIdlePatch
{
  private static bool Prefix(BaseAI __instance)
  {
    Character horse = __instance.m_character;
    if ((UnityEngine.Object) HorseCart.CartOf(horse) == (UnityEngine.Object) null || HorseCart.IsRidden(horse))
      return true;
    __instance.StopMoving();
    return false;
  }
}

// Solange der Karren-Container offen ist, wird das Reiten abgelehnt.
[HarmonyPatch(typeof (Sadle), "RPC_RequestControl")]
internal static class SadleCartInUsePatch
{
  private static bool Prefix(Sadle __instance, long sender)
  {
    // Only the owner answers control requests; on other clients the vanilla handling runs
    // unchanged.
    if (!__instance.m_nview.IsOwner())
      return true;
    Vagon cart = HorseCart.CartOf(__instance.GetCharacter());
    if ((UnityEngine.Object) cart == (UnityEngine.Object) null || !HorseCart.ContainerOpen(cart))
      return true;
    // Sends the vanilla refusal reply to the requester and skips granting control.
    __instance.m_nview.InvokeRPC(sender, "RequestRespons", (object) false);
    return false;
  }
}

[HarmonyPatch(typeof (Character), "OnDeath")]
internal static class HorseCartDeathPatch
{
  private static void Postfix(Character __instance) => HorseCartAnchors.UnhitchIfOwner(__instance);
}

[HarmonyPatch(typeof (Tameable), "DropSaddle")]
internal static class HorseCartSaddlePatch
{
  private static void Postfix(Tameable __instance, bool __result)
  {
    // Unhitches only if the saddle was actually dropped.
    if (!__result)
      return;
    HorseCartAnchors.UnhitchIfOwner(((Component) __instance).GetComponent<Character>());
  }
}

internal static class HorseCartAnchors
{
  internal static void UnhitchIfOwner(Character horse)
  {
    Vagon cart = HorseCart.CartOf(horse);
    // Only the client that owns the cart writes the unhitch.
    if (!((UnityEngine.Object) cart != (UnityEngine.Object) null) || !cart.m_nview.IsOwner())
      return;
    HorseCart.Unhitch(cart, null);
  }
}

/*
 * Stops drops from objects a horse destroys while charging. Also turns off the horse's run-damage
 * object when the config disables that damage, and sets the horse's spawn distance. The drop rule
 * uses a static flag: the Destructible.Destroy prefix sets it, the DropOnDestroyed prefix reads it
 * during that same call, and the Destroy postfix clears it.
 */
using HarmonyLib;
using UnityEngine;

#nullable disable
namespace PelleTo.Horse.Patches;

/// <summary>
/// Zerstoert ein Pferd ein Objekt im Ansturm, entstehen keine Drops
/// (abschaltbar per Config).
/// </summary>
[HarmonyPatch(typeof (Destructible), "Destroy")]
internal static class HorseRunChopNoDropPatch
{
  private const string HorsePrefabNamePrefix = "PelleTo";
  internal static bool s_suppressDrop;

  private static void Prefix(HitData hit)
  {
    // Cleared first, so a flag left by an earlier call cannot suppress drops here.
    s_suppressDrop = false;
    if (!Plugin.SuppressRunChopWood.Value)
      return;
    Character attacker = hit?.GetAttacker();
    s_suppressDrop = (UnityEngine.Object) attacker != (UnityEngine.Object) null && attacker.name.StartsWith(HorsePrefabNamePrefix);
  }

  private static void Postfix() => s_suppressDrop = false;
}

[HarmonyPatch(typeof (DropOnDestroyed), "OnDestroyed")]
internal static class HorseRunChopNoDropOnDestroyedPatch
{
  private static bool Prefix() => !HorseRunChopNoDropPatch.s_suppressDrop;
}

/// <summary>
/// Das Run-Damage-Objekt der Pferde bleibt deaktiviert, solange die lokale Config
/// den Ansturm-Schaden ausschaltet.
/// </summary>
[HarmonyPatch(typeof (MovementDamage), "Update")]
internal static class HorseRunChopEnabledPatch
{
  private const string HorsePrefabNamePrefix = "PelleTo";

  private static void Postfix(MovementDamage __instance)
  {
    // Runs after every vanilla Update, so the run-damage object is turned off again each frame
    // while the config keeps it off.
    if (Plugin.EnableRunChopDamage.Value || !((UnityEngine.Object) ((Component) __instance).gameObject).name.StartsWith(HorsePrefabNamePrefix))
      return;
    if ((UnityEngine.Object) __instance.m_runDamageObject != (UnityEngine.Object) null)
      __instance.m_runDamageObject.SetActive(false);
  }
}

[HarmonyPatch(typeof (SpawnSystem), "Awake")]
internal static class HorseSpawnDistancePatch
{
  /// <summary>
  /// Low priority makes this postfix run after higher-priority ones, so the spawn distance of 30
  /// set for horse spawners comes after theirs.
  /// </summary>
  [HarmonyPriority(Priority.Low)]
  private static void Postfix(SpawnSystem __instance)
  {
    if ((UnityEngine.Object) HorseCreature.Prefab == (UnityEngine.Object) null)
      return;
    foreach (SpawnSystemList spawnList in __instance.m_spawnLists)
    {
      foreach (SpawnSystem.SpawnData spawner in spawnList.m_spawners)
      {
        if ((UnityEngine.Object) spawner.m_prefab == (UnityEngine.Object) HorseCreature.Prefab)
          spawner.m_spawnDistance = 30f;
      }
    }
  }
}

/*
 * After a spawn system wakes, sets a spawn distance of 30 on each spawner entry, across all its
 * lists, whose prefab is the horse. Nothing changes while the horse prefab is unset.
 */
using System.Linq;

namespace PelleTo.Horse.Patches;

[HarmonyLib.HarmonyPatch(typeof(SpawnSystem), "Awake")]
internal static class HorseSpawnDistancePatch
{
	/// <summary>
	/// Priority 200 is below Harmony's normal 400, so this postfix runs after normal-priority
	/// postfixes and its value is the one kept.
	/// </summary>
	[HarmonyLib.HarmonyPriority(200)]
	private static void Postfix(SpawnSystem __instance)
	{
		if (HorseCreature.Prefab != null)
		{
			foreach (SpawnSystem.SpawnData item in from l in __instance.m_spawnLists
				from d in l.m_spawners
				where d.m_prefab == HorseCreature.Prefab
				select d)
			{
				item.m_spawnDistance = HorseCreature.SpawnDistance;
			}
		}
	}
}

using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace M2Core.Content
{
    public static class Prefabs
    {
        private static readonly List<GameObject> s_prefabs = new List<GameObject>();

        // Adds the prefab to the game's scene prefabs each time the scene wakes, so the game can
        // spawn it by name.
        public static void Register(GameObject prefab)
        {
            if (!s_prefabs.Contains(prefab))
                s_prefabs.Add(prefab);
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static class ZNetSceneAwakePatch
        {
            private static void Prefix(ZNetScene __instance)
            {
                foreach (GameObject prefab in s_prefabs)
                    if (!__instance.m_prefabs.Contains(prefab))
                        __instance.m_prefabs.Add(prefab);
            }
        }
    }
}

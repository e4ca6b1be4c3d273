using System;
using HarmonyLib;

namespace M2Core.Content
{
    public static class GameData
    {
        // Raised each time the game's item database has woken, on every world load.
        public static event Action ObjectDbReady;

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDbAwakePatch
        {
            private static void Postfix() => ObjectDbReady?.Invoke();
        }
    }
}

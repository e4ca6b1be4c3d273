using System.Linq;
using UnityEngine;

namespace M2Core.Assets
{
    public static class AssetLookup
    {
        // The game's own asset of that name: a prefab from the scene's or the item database's
        // lists, anything else from all loaded objects. Null when the game has none.
        public static T Find<T>(string name) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
                if (prefab == null && ObjectDB.instance != null)
                    prefab = ObjectDB.instance.GetItemPrefab(name);
                if (prefab != null)
                    return prefab as T;
            }
            return Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(o => o.name == name);
        }
    }
}

using System.Linq;
using PelleTo;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelleTo.Tests
{
    // The host's part, once for all tests: the loader creates the plug-in (Awake), then the game
    // wakes its network, scene and item database with a few vanilla assets.
    public sealed class World
    {
        public readonly Plugin Plugin;

        public World()
        {
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            new GameObject("ZNet").AddComponent<ZNet>();
            new GameObject("MessageHud").AddComponent<MessageHud>();
            new GameObject("GameCamera").AddComponent<GameCamera>();
            var db = new GameObject("ObjectDB");
            db.SetActive(false);
            db.AddComponent<ObjectDB>();
            foreach (string item in new[] { "DeerMeat", "DeerHide", "LeatherScraps", "Bronze", "Dandelion" })
                Item(db, item);
            db.SetActive(true);
            new GameObject("_GameMain").AddComponent<ZNetScene>();
            new GameObject("SpawnSystem").AddComponent<SpawnSystem>();
        }

        private static void Item(GameObject db, string name)
        {
            var prefab = new GameObject(name);
            prefab.AddComponent<ItemDrop>();
            prefab.SetActive(false);
            db.GetComponent<ObjectDB>().m_items.Add(prefab);
        }

        public static GameObject Spawn(string prefab, Vector3 at) =>
            Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), at, Quaternion.identity);
    }

    [CollectionDefinition("World")]
    public sealed class WorldCollection : ICollectionFixture<World> { }
}

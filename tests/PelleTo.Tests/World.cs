/*
 * Builds the game scene once and shares it, through WorldCollection, with every test class marked
 * Collection("World"). The assembly attribute turns off parallel test runs, so tests that change
 * static state such as World.Player, ZInput or plug-in config never overlap. Horse and Cart build
 * tamed horses and carts on top of this scene for the tests.
 */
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
        /// <summary>
        /// A static field lets the static helpers in the test classes reach the local player
        /// without the fixture instance.
        /// </summary>
        public static Player Player;

        public World()
        {
            Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            new GameObject("ZNet").AddComponent<ZNet>();
            new GameObject("MessageHud").AddComponent<MessageHud>();
            new GameObject("GameCamera").AddComponent<GameCamera>();
            var db = new GameObject("ObjectDB");
            // The object stays inactive while items are added, so ObjectDB wakes only once its
            // item list is filled.
            db.SetActive(false);
            db.AddComponent<ObjectDB>();
            foreach (string item in new[] { "DeerMeat", "DeerHide", "LeatherScraps", "Bronze", "Dandelion" })
                Item(db, item);
            db.SetActive(true);
            new GameObject("_GameMain").AddComponent<ZNetScene>();
            new GameObject("SpawnSystem").AddComponent<SpawnSystem>();
            var player = new GameObject("Player");
            // The player stays inactive until its hands are attached, so Player wakes with them in
            // place.
            player.SetActive(false);
            player.AddComponent<ZNetView>();
            player.AddComponent<Animator>();
            Child(player, "LeftHand", new Vector3(-0.3f, 1.2f, 0.4f));
            Child(player, "RightHand", new Vector3(0.3f, 1.2f, 0.4f));
            Player = player.AddComponent<Player>();
            player.SetActive(true);
            // global:: names the game's Player type directly, not this class's static field of the
            // same name.
            global::Player.m_localPlayer = Player;
        }

        private static void Item(GameObject db, string name)
        {
            var prefab = new GameObject(name);
            prefab.AddComponent<ItemDrop>();
            db.GetComponent<ObjectDB>().m_items.Add(prefab);
        }

        public static GameObject Spawn(string prefab, Vector3 at) =>
            Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), at, Quaternion.identity);

        // A tamed horse, saddled or not.
        public static Character Horse(Vector3 at, bool saddled = true)
        {
            var horse = Spawn("PelleTo", at).GetComponent<Character>();
            // The horse is tamed first, and then its saddle is set.
            horse.SetTamed(true);
            horse.GetComponent<Tameable>().SetSaddle(saddled);
            return horse;
        }

        // A cart whose shafts reach the given point.
        public static Vagon Cart(Vector3 shafts)
        {
            var go = new GameObject("Cart");
            go.SetActive(false);
            // The cart is placed so that its attach point at local (0, 0.8, 1.5) lands on shafts.
            // For example, shafts (10, 1, 5) put the cart at (10, 0.2, 3.5).
            go.transform.position = shafts - new Vector3(0f, 0.8f, 1.5f);
            go.AddComponent<ZNetView>();
            go.AddComponent<Rigidbody>();
            var cart = go.AddComponent<Vagon>();
            cart.m_attachPoint = Child(go, "AttachPoint", new Vector3(0f, 0.8f, 1.5f));
            // The rope ends sit 0.5 to either side of the attach point.
            cart.m_lineAttachPoints0 = Child(go, "LineAttach0", new Vector3(-0.5f, 0.8f, 1.5f));
            cart.m_lineAttachPoints1 = Child(go, "LineAttach1", new Vector3(0.5f, 0.8f, 1.5f));
            cart.m_lineRenderer = Child(go, "Rope", Vector3.zero).gameObject.AddComponent<LineRenderer>();
            cart.m_lineRenderer.positionCount = 3;
            // The cart wakes only now, with its attach points and 3-point rope already set.
            go.SetActive(true);
            return cart;
        }

        private static Transform Child(GameObject parent, string name, Vector3 local)
        {
            var child = new GameObject(name).transform;
            // Parenting with worldPositionStays false, then setting localPosition, places the
            // child relative to its parent.
            child.SetParent(parent.transform, false);
            child.localPosition = local;
            return child;
        }
    }

    /// <summary>
    /// This definition ties the "World" collection name to one World instance that all its classes
    /// share.
    /// </summary>
    [CollectionDefinition("World")]
    public sealed class WorldCollection : ICollectionFixture<World> { }
}

// Stand-in for the game's world classes (Vagon, Container, SiegeMachine, Catapult, Destructible,
// DropOnDestroyed, HitData, EffectList, SpawnSystem, Heightmap, ItemDrop, ObjectDB, Recipe,
// CraftingStation). The game itself is not rebuilt: the methods that the mod patches have plain
// bodies that do the obvious state change, so the patched call runs.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Vagon : MonoBehaviour
{
    public static readonly List<Vagon> m_instances = new List<Vagon>();

    public string m_name = "$tool_cart";
    public Transform m_attachPoint;
    public Vector3 m_attachOffset = new Vector3(0f, 0.8f, -1f);
    public Container m_container;
    public LineRenderer m_lineRenderer;
    public Transform m_lineAttachPoints0;
    public Transform m_lineAttachPoints1;
    public float m_baseMass = 20f;
    public Rigidbody[] m_bodies;
    public ZNetView m_nview;
    public ConfigurableJoint m_attachJoin;
    public GameObject m_attachedObject;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_bodies = GetComponentsInChildren<Rigidbody>();
        m_instances.Add(this);
        m_nview.Register("RPC_RequestOwn", RPC_RequestOwn);
        m_nview.Register("RPC_RequestDenied", RPC_RequestDenied);
    }

    private void OnDestroy() => m_instances.Remove(this);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() => UpdateMass();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LateUpdate()
    {
        if (m_lineRenderer != null) m_lineRenderer.enabled = m_attachJoin != null;
    }

    public bool IsAttached() => m_attachJoin != null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool InUse() => (m_container != null && m_container.IsInUse()) || IsAttached();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold) return false;
        m_nview.InvokeRPC("RPC_RequestOwn");
        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() =>
        Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_cart_attach");

    public void RPC_RequestOwn(long sender)
    {
        if (!m_nview.IsOwner()) return;
        if (InUse()) m_nview.InvokeRPC(sender, "RPC_RequestDenied");
        else m_nview.GetZDO().SetOwner(sender);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_RequestDenied(long sender) { }

    public void Detach()
    {
        if (m_attachJoin != null) Destroy(m_attachJoin);
        m_attachJoin = null;
        m_attachedObject = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void DetachAll()
    {
        foreach (Vagon v in m_instances) v.Detach();
    }

    // The load of the container adds to the base mass.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMass() => SetMass(m_baseMass + (m_container != null ? m_container.m_weight : 0f));

    public void SetMass(float mass)
    {
        foreach (Rigidbody body in m_bodies) body.mass = mass / m_bodies.Length;
    }

    public void UpdateAudio(float dt) { }
    public void UpdateSnow() { }
}

public class Container : MonoBehaviour
{
    public float m_weight;
    private ZNetView m_nview;

    private void Awake() => m_nview = GetComponentInParent<ZNetView>();

    public bool IsInUse() => m_nview.GetZDO().GetInt(ZDOVars.s_inUse) == 1;
    public void SetInUse(bool inUse) => m_nview.GetZDO().Set(ZDOVars.s_inUse, inUse ? 1 : 0);
}

public class SiegeMachine : MonoBehaviour { }

public class Catapult : MonoBehaviour
{
    public bool m_lockedLegs;
}

public class HitData
{
    public float m_damage = 1f;
    public float m_backstabBonus;
    public Character m_attacker;

    public Character GetAttacker() => m_attacker;
}

public class Destructible : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Destroy(HitData hit = null)
    {
        GetComponent<DropOnDestroyed>()?.OnDestroyed();
        ZNetScene.instance?.Destroy(gameObject);
    }
}

public class DropOnDestroyed : MonoBehaviour
{
    public List<GameObject> m_dropWhenDestroyed = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroyed()
    {
        foreach (GameObject drop in m_dropWhenDestroyed)
            Object.Instantiate(drop, transform.position + Vector3.up, Quaternion.identity);
    }
}

public class EffectList
{
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1) =>
        m_effectPrefabs.Where(e => e.m_enabled && e.m_prefab != null)
            .Select(e => Object.Instantiate(e.m_prefab, basePos, baseRot)).ToArray();
}

public class SpawnSystemList : MonoBehaviour
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class SpawnSystem : MonoBehaviour
{
    public class SpawnData
    {
        public string m_name = "";
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
        public float m_spawnChance = 100f;
        public float m_spawnInterval = 4f;
        public float m_spawnDistance = 10f;
        public int m_maxSpawned = 1;
        public float m_minAltitude = -1000f;
        public float m_maxAltitude = 1000f;
    }

    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => m_spawnLists = m_spawnLists.Where(l => l != null).ToList();
}

public class Heightmap
{
    [System.Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
        }

        public SharedData m_shared = new SharedData();
    }

    public ItemData m_itemData = new ItemData();
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class Piece
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class Recipe
{
    public string name;
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i != null && i.name == name);
}

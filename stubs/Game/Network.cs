// Stand-in for the game's networking (ZNetView, ZDO, ZDOMan, ZRoutedRpc, ZNet, ZNetScene,
// ZoneSystem). The game's server and peers are not rebuilt: this process is one peer with its
// own session id. Every networked object gets a ZDO that this peer owns; a test may hand the
// ownership to another session id. An RPC addressed to this peer or to everybody runs its
// handler here; one addressed to another peer is only logged in ZRoutedRpc.s_sent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class StringExtensionMethods
{
    // A hash that is the same in every process and session (FNV-1a), unlike string.GetHashCode.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return (int)hash;
        }
    }
}

public struct ZDOID
{
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public long UserID { get; }
    public uint ID { get; }
}

public class ZDO
{
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    private readonly int m_prefab;
    private long m_owner;

    public ZDO(ZDOID uid, int prefab, long owner) { m_uid = uid; m_prefab = prefab; m_owner = owner; }

    public ZDOID m_uid;
    public int GetPrefab() => m_prefab;
    public long GetOwner() => m_owner;
    public void SetOwner(long owner) => m_owner = owner;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();

    private T Get<T>(int hash, T defaultValue) => m_values.TryGetValue(hash, out object v) ? (T)v : defaultValue;

    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);

    public void Set(int hash, int value, bool okForNotOwner = false) => m_values[hash] = value;
    public void Set(int hash, long value) => m_values[hash] = value;
    public void Set(int hash, bool value) => m_values[hash] = value;
}

public static class ZDOVars
{
    public static readonly int s_user = "user".GetStableHashCode();
    public static readonly int s_inUse = "InUse".GetStableHashCode();
    public static readonly int s_attachJointHash = "attachJoint".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
    public static readonly int s_haveSaddleHash = "HaveSaddle".GetStableHashCode();
}

public class ZDOMan
{
    public static long s_sessionID = 1L;
    private static uint s_nextId = 1;

    public static long GetSessionID() => s_sessionID;

    internal static ZDO CreateNewZDO(int prefab) => new ZDO(new ZDOID(s_sessionID, s_nextId++), prefab, s_sessionID);
}

public class ZRoutedRpc
{
    // Every RPC sent: the target peer, the object's ZDO and the method.
    public static readonly List<(long target, ZDO zdo, string method)> s_sent = new List<(long, ZDO, string)>();
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    // The handlers by the stable hash of their name, as the game keys them.
    public Dictionary<int, Delegate> m_functions;
    private ZDO m_zdo;

    private void Awake()
    {
        m_functions = new Dictionary<int, Delegate>();
        m_zdo = ZDOMan.CreateNewZDO(Utils.GetPrefabName(gameObject).GetStableHashCode());
    }

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();

    public void Register(string name, Action<long> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = f;

    // Sent to the object's owner.
    public void InvokeRPC(string method, params object[] parameters) =>
        InvokeRPC(m_zdo.GetOwner(), method, parameters);

    public void InvokeRPC(long target, string method, params object[] parameters)
    {
        ZRoutedRpc.s_sent.Add((target, m_zdo, method));
        if (target == Everybody || target == ZDOMan.GetSessionID())
            Receive(ZDOMan.GetSessionID(), method, parameters);
    }

    // The network's delivery of an RPC from a peer to this object.
    public void Receive(long sender, string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method.GetStableHashCode(), out Delegate f))
            f.DynamicInvoke(new object[] { sender }.Concat(parameters).ToArray());
    }
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public Vector3 m_referencePosition;

    private void Awake() => instance = this;

    public Vector3 GetReferencePosition() => m_referencePosition;
}

public struct Vector2s
{
    public Vector2s(int x, int y) { this.x = (short)x; this.y = (short)y; }
    public short x, y;
}

public class ZoneSystem
{
    public const float c_ZoneSize = 64f;
    public static int s_activeArea = 2;

    public static Vector2s GetZone(Vector3 point) =>
        new Vector2s((int)Math.Floor((point.x + c_ZoneSize / 2f) / c_ZoneSize),
            (int)Math.Floor((point.z + c_ZoneSize / 2f) / c_ZoneSize));
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
    }

    public GameObject GetPrefab(string name) =>
        m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out GameObject prefab) ? prefab : null;

    public void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);

    // Whether the zone of the point lies within the active area around the given zone.
    public static bool InActiveArea(Vector3 point, Vector2s zone)
    {
        Vector2s z = ZoneSystem.GetZone(point);
        return Math.Abs(z.x - zone.x) <= ZoneSystem.s_activeArea && Math.Abs(z.y - zone.y) <= ZoneSystem.s_activeArea;
    }
}

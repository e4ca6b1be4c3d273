// Stand-in for the game's creatures and riding classes (Character, Humanoid, Player, Tameable,
// Sadle, BaseAI, MonsterAI, Ragdoll, MovementDamage, VisEquipment, GameCamera, Game). The game
// itself is not rebuilt: each method that the mod patches or calls has a plain body that does
// the obvious state change, so the patched call runs.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss, MistlandsMonsters, Dverger, PlayerSpawned, TrainingDummy, Passive }

    private static readonly List<Character> s_characters = new List<Character>();

    public string m_name = "";
    public Faction m_faction;
    public float m_runSpeed = 7f;
    public EffectList m_deathEffects = new EffectList();
    public ZNetView m_nview;
    public Rigidbody m_body;
    public Animator m_animator;
    public float m_health = 10f;
    public bool m_swimming;
    public bool m_running;
    public float m_extraMass;
    // The velocity the game's movement update keeps; a patch reads it (still here: standing).
    private Vector3 m_currentVel;

    public static List<Character> GetAllCharacters() => s_characters;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_animator = GetComponentInChildren<Animator>(true);
        s_characters.Add(this);
    }

    protected virtual void OnDestroy() => s_characters.Remove(this);

    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : default;
    public bool IsTamed() => m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_tamed);
    public void SetTamed(bool tamed) => m_nview.GetZDO().Set(ZDOVars.s_tamed, tamed);
    public bool IsDead() => m_health <= 0f;
    public bool IsSwimming() => m_swimming;
    public void SetRun(bool run) => m_running = run;
    public void SetExtraMass(float mass) => m_extraMass = mass;

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool localize = true) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Damage(long sender, HitData hit)
    {
        if (!m_nview.IsOwner() || IsDead()) return;
        // Damage here is the hit's value times one plus the backstab bonus, with none of the
        // resistances or armour the game applies.
        float damage = hit.m_damage * (1f + hit.m_backstabBonus);
        m_health -= damage;
        if (IsDead()) OnDeath();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath()
    {
        m_deathEffects.Create(transform.position, transform.rotation, transform);
        ZNetScene.instance?.Destroy(gameObject);
    }

    // Turns toward the look direction by turnSpeed degrees a second.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRotation(float turnSpeed, float dt)
    {
        m_lastTurnSpeed = turnSpeed;
        // Adds turnSpeed times dt to the heading on every call, whatever the look direction, where
        // the game turns only until the character faces that direction.
        transform.rotation = Quaternion.Euler(0f, transform.eulerAngles.y + turnSpeed * dt, 0f);
    }

    public float m_lastTurnSpeed;
}

public class Humanoid : Character { }

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();

    public GameObject m_hovering;
    public Transform m_attachPoint;
    public readonly List<string> m_messages = new List<string>();

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
    }

    public static List<Player> GetAllPlayers() => s_players;

    /// <summary>
    /// Always true in this stub, while the game returns false when menus or death stop the player's
    /// input.
    /// </summary>
    public bool TakeInput() => true;
    public GameObject GetHoverObject() => m_hovering;

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool localize = true)
    {
        if (this == m_localPlayer) MessageHud.instance?.ShowMessage(type, localize ? Localization.instance.Localize(msg) : msg);
        m_messages.Add(msg);
    }

    public static void MessageAllInRange(Vector3 point, float range, MessageHud.MessageType type, string msg, Sprite icon = null)
    {
        foreach (Player p in s_players.ToArray())
            if (Vector3.Distance(p.transform.position, point) < range) p.Message(type, msg, 0, icon);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AttachStart(Transform attachPoint, GameObject colliderRoot, bool hideWeapons, bool isBed, bool onShip,
        string attachAnimation, Vector3 detachOffset, Transform cameraPos = null)
    {
        // Only the attach point and position are taken here; the other arguments, which the game
        // uses for animation, camera and colliders, are ignored.
        m_attachPoint = attachPoint;
        transform.position = attachPoint.position;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AttachStop() => m_attachPoint = null;
}

public class Tameable : MonoBehaviour
{
    public Sadle m_saddle;
    public GameObject m_saddleItem;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_saddle == null) m_saddle = GetComponentInChildren<Sadle>(true);
    }

    public bool HaveSaddle() => m_saddle != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_haveSaddleHash);

    public void SetSaddle(bool enabled)
    {
        m_nview.GetZDO().Set(ZDOVars.s_haveSaddleHash, enabled);
        if (m_saddle != null) m_saddle.gameObject.SetActive(enabled);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool DropSaddle(Vector3 userPoint)
    {
        if (!HaveSaddle()) return false;
        SetSaddle(false);
        if (m_saddleItem != null) Object.Instantiate(m_saddleItem, userPoint, Quaternion.identity);
        return true;
    }
}

public class Sadle : MonoBehaviour
{
    public enum Speed { Stop, Walk, Run, Turn, NoChange }

    public float m_maxUseRange = 10f;
    public Speed m_speed;
    public Vector3 m_controlDir;
    public Character m_character;
    public ZNetView m_nview;
    public MonsterAI m_monsterAI;
    public float m_stamina = 100f;

    private void Awake()
    {
        m_character = GetComponentInParent<Character>();
        m_nview = m_character.GetComponent<ZNetView>();
        m_monsterAI = m_character.GetComponent<MonsterAI>();
        m_nview.Register<long>("RequestControl", RPC_RequestControl);
    }

    public Character GetCharacter() => m_character;
    public bool HaveValidUser() => m_nview.IsValid() && m_nview.GetZDO().GetLong(ZDOVars.s_user) != 0L;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() =>
        Localization.instance.Localize(m_character.m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $hud_ride");

    // Hands the horse to the asking player unless someone else rides it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_RequestControl(long sender, long playerID)
    {
        if (!m_nview.IsOwner()) return;
        long user = m_nview.GetZDO().GetLong(ZDOVars.s_user);
        bool granted = user == 0L || user == playerID;
        if (granted) m_nview.GetZDO().Set(ZDOVars.s_user, playerID);
        m_nview.InvokeRPC(sender, "RequestRespons", granted);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UpdateRiding(float dt)
    {
        if (!HaveValidUser()) return false;
        m_character.SetRun(m_speed == Speed.Run);
        if (m_speed == Speed.Run) UseStamina(m_character.m_runSpeed * dt);
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UseStamina(float v) => m_stamina = Mathf.Max(0f, m_stamina - v);
}

public class BaseAI : MonoBehaviour
{
    public Character m_character;
    public bool m_canBeAlerted = true;
    public bool m_alerted;
    public Vector3 m_moveDir;
    public Vector3 m_randomMoveTarget;

    protected virtual void Awake() => m_character = GetComponent<Character>();

    public void StopMoving() => m_moveDir = Vector3.zero;
    public void SetAlerted(bool alert) => m_alerted = alert;
    public void ResetRandomMovement() => m_randomMoveTarget = Vector3.zero;

    // Wanders toward a point near where it stands.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void IdleMovement(float dt)
    {
        m_randomMoveTarget = transform.position + new Vector3(Random.Range(-10f, 10f), 0f, Random.Range(-10f, 10f));
        m_moveDir = (m_randomMoveTarget - transform.position).normalized;
    }
}

public class MonsterAI : BaseAI
{
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
    public ItemDrop m_consumeTarget;
    public float m_consumeRange = 2f;
    public float m_consumeSearchRange = 5f;
    public List<ItemDrop> m_consumed = new List<ItemDrop>();

    // Picks the nearest item within the search range, and eats it once within the eating range.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool UpdateConsumeItem(Humanoid humanoid, float dt)
    {
        // Any ItemDrop in range is taken, without the game's check against m_consumeItems, and the
        // humanoid argument is not used.
        if (m_consumeTarget == null)
            m_consumeTarget = Object.FindObjectsOfType<ItemDrop>()
                .Where(i => Utils.DistanceXZ(i.transform.position, transform.position) < m_consumeSearchRange)
                .OrderBy(i => Utils.DistanceXZ(i.transform.position, transform.position)).FirstOrDefault();
        if (m_consumeTarget == null) return false;
        if (Utils.DistanceXZ(m_consumeTarget.transform.position, transform.position) < m_consumeRange)
        {
            m_consumed.Add(m_consumeTarget);
            Object.Destroy(m_consumeTarget.gameObject);
            m_consumeTarget = null;
        }
        return true;
    }
}

public class CharacterDrop : MonoBehaviour
{
    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin = 1;
        public int m_amountMax = 1;
        public float m_chance = 1f;
        public bool m_levelMultiplier = true;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class Ragdoll : MonoBehaviour
{
    /// <summary>
    /// Empty in this stub, where the game's ragdoll sets up its bodies and timed removal when it
    /// wakes.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

public class MovementDamage : MonoBehaviour
{
    public GameObject m_runDamageObject;
    private Character m_character;

    private void Awake() => m_character = GetComponent<Character>();

    // The run damage is on while the character runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() => m_runDamageObject.SetActive(m_character.m_running);
}

public class VisEquipment : MonoBehaviour
{
    public Transform m_leftHand;
    public Transform m_rightHand;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public bool m_shipCameraTilt = true;

    private void Awake() => instance = this;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public GameObject m_playerPrefab;

    private void Awake() => instance = this;
}

// Stand-in for Unity's rendering, physics, animation and input classes: plain data holders with
// the members the mod calls. Nothing is drawn or simulated; a LineRenderer keeps its points, a
// joint its settings, Physics the collider pairs it was told to ignore.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            foreach (var kv in source.m_floats) m_floats[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        // The standard shader's properties, the ones the mod asks for.
        public bool HasProperty(string property) =>
            property == "_Color" || property == "_Glossiness" || m_floats.ContainsKey(property);
        public void SetFloat(string property, float value) => m_floats[property] = value;
    }

    public class Renderer : Component
    {
        private Material[] m_materials = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }

        // A copy of the array, as in Unity, so a caller's edits need assigning back.
        public Material[] sharedMaterials
        {
            get => (Material[])m_materials.Clone();
            set => m_materials = (Material[])value.Clone();
        }

        public Material sharedMaterial
        {
            get => m_materials.Length > 0 ? m_materials[0] : null;
            set => m_materials = new[] { value };
        }

        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public enum LineAlignment { View, TransformZ }
    public enum LineTextureMode { Stretch, Tile }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[0];

        public bool useWorldSpace { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public bool generateLightingData { get; set; }

        public int positionCount
        {
            get => m_positions.Length;
            set => System.Array.Resize(ref m_positions, value);
        }

        public void SetPosition(int index, Vector3 position) => m_positions[index] = position;
        public Vector3 GetPosition(int index) => m_positions[index];
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
    }

    public static class Physics
    {
        // Each ignored pair, as the engine's collision matrix would keep it.
        public static readonly HashSet<(Collider, Collider)> s_ignored = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { s_ignored.Add((a, b)); s_ignored.Add((b, a)); }
            else { s_ignored.Remove((a, b)); s_ignored.Remove((b, a)); }
        }

        public static void SyncTransforms() { }
    }

    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public struct SoftJointLimit
    {
        public float limit;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public float breakForce { get; set; } = Mathf.Infinity;
        public float breakTorque { get; set; } = Mathf.Infinity;
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion, yMotion, zMotion;
        public ConfigurableJointMotion angularXMotion, angularYMotion, angularZMotion;
        public SoftJointLimit lowAngularXLimit, highAngularXLimit, angularYLimit, angularZLimit;
    }

    public enum HumanBodyBones { Hips, LeftHand, RightHand }

    public class Animator : Behaviour
    {
        // The bone transforms by humanoid bone, found by name under the animator's object.
        public Transform GetBoneTransform(HumanBodyBones bone) =>
            Utils.FindChild(transform, bone.ToString(), Utils.IterativeSearchType.DepthFirst);
    }

    public enum KeyCode
    {
        None = 0, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    // The keyboard: Press starts a frame's key-down, Release lets go; Frame.Run ends the frame.
    public static class Input
    {
        internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        // Gamepad buttons by the game's input names ("JoyHide", ...), read through ZInput.
        internal static readonly HashSet<string> s_buttonsHeld = new HashSet<string>();
        internal static readonly HashSet<string> s_buttonsDown = new HashSet<string>();

        public static void Press(KeyCode key) { s_held.Add(key); s_down.Add(key); }
        public static void Release(KeyCode key) { s_held.Remove(key); s_down.Remove(key); }
        public static void PressButton(string name) { s_buttonsHeld.Add(name); s_buttonsDown.Add(name); }
        public static void ReleaseButton(string name) { s_buttonsHeld.Remove(name); s_buttonsDown.Remove(name); }
        public static void EndFrame() { s_down.Clear(); s_buttonsDown.Clear(); }

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
    }
}

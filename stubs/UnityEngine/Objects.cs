// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Transform, MonoBehaviour), which can't be had here. Plain C#: a scene of game objects with
// components and a transform tree, Unity's "destroyed reads as null" rule, Instantiate as a
// deep copy, and the Awake / OnEnable / Update / LateUpdate / OnDestroy messages, sent by
// AddComponent, Destroy and Frame.Run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> s_all = new List<Object>();
        internal bool m_destroyed;
        private string m_objectName;

        public Object() { s_all.Add(this); }

        public virtual string name { get => m_objectName; set => m_objectName = value; }

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;

        public static bool operator ==(Object a, Object b) =>
            Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => m_objectName;

        internal static readonly List<Object> s_pendingDestroy = new List<Object>();

        // As in Unity, the object goes at the end of the frame (Frame.Run, or Frame.EndOfFrame).
        public static void Destroy(Object obj, float t = 0f)
        {
            // The delay t is ignored and the object always goes at the next end of frame. Unity
            // waits t seconds.
            if (Alive(obj)) s_pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!Alive(obj)) return;
            if (obj is GameObject go)
            {
                go.m_destroyed = true;
                foreach (Transform child in go.transform.Children.ToArray()) DestroyImmediate(child.gameObject);
                foreach (Component c in go.m_components.ToArray()) DestroyImmediate(c);
                go.transform.SetParent(null);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform here destroys its whole game object. Unity refuses to
                // destroy a Transform component and logs an error instead.
                if (c is Transform && Alive(c.gameObject)) { DestroyImmediate(c.gameObject); return; }
                if (c is MonoBehaviour mb && c.gameObject.activeInHierarchy && mb.enabled) mb.SendMessage("OnDisable");
                if (c is MonoBehaviour mb2 && c.gameObject.m_awoken.Contains(mb2)) mb2.SendMessage("OnDestroy");
                if (!(c is Transform)) c.gameObject.m_components.Remove(c);
            }
            obj.m_destroyed = true;
            s_all.Remove(obj);
        }

        // The live scene objects of the type, not the assets.
        public static T[] FindObjectsOfType<T>() where T : Component =>
            s_all.OfType<T>().Where(c => c.gameObject.activeInHierarchy).ToArray();

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // worldPositionStays is ignored: the copy is always parented with its local values
            // kept. Unity keeps the world position when the flag is true.
            GameObject copy = Cloner.Clone(source, parent);
            if (original is GameObject) return (T)(Object)copy;
            return (T)(Object)Cloner.Counterpart(source, copy, (Component)(Object)original);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Cloner.Clone(original, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        // Part of a loaded asset (a prefab): never active in the scene, gets no messages.
        internal bool m_asset;
        internal readonly HashSet<MonoBehaviour> m_awoken = new HashSet<MonoBehaviour>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.m_gameObject = this;
            m_components.Add(t);
        }

        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy =>
            m_activeSelf && !m_asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool before = activeInHierarchy;
            m_activeSelf = value;
            if (before != activeInHierarchy)
                foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>(true))
                    if (value) mb.Wake();
                    else if (mb.enabled && mb.gameObject.m_awoken.Contains(mb)) mb.SendMessage("OnDisable");
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) mb.Wake();
            return c;
        }

        public T GetComponent<T>() => (T)(object)m_components.FirstOrDefault(c => c is T);
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeSelf) return;
            found.AddRange(t.gameObject.m_components.OfType<T>());
            foreach (Transform child in t.Children) Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy) mb.SendMessage(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => m_enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // Awake once, the first time the object is active; then OnEnable.
        internal void Wake()
        {
            if (!gameObject.activeInHierarchy) return;
            if (gameObject.m_awoken.Add(this)) SendMessage("Awake");
            if (Alive(this) && enabled) SendMessage("OnEnable");
        }

        // Calls the Unity message of that name when the class (or a base) declares it.
        public void SendMessage(string message)
        {
            // Only this behaviour is called. Unity's SendMessage calls the method on every
            // MonoBehaviour of the game object.
            for (Type t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }
        public int order { get; }
    }

    // The frame loop of the engine: Update on every live, enabled behaviour, then LateUpdate, in
    // the order of their DefaultExecutionOrder.
    public static class Frame
    {
        public static void Run(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime;
            MonoBehaviour[] live = Object.s_all.OfType<MonoBehaviour>()
                .OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToArray();
            // No Start message is ever sent in this stub. Unity calls Start once, before a
            // behaviour's first Update.
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (MonoBehaviour b in live)
                    if (Object.Alive(b) && b.isActiveAndEnabled) b.SendMessage(message);
            Time.time += deltaTime;
            EndOfFrame();
        }

        public static void EndOfFrame()
        {
            while (Object.s_pendingDestroy.Count > 0)
            {
                Object[] pending = Object.s_pendingDestroy.ToArray();
                Object.s_pendingDestroy.Clear();
                foreach (Object o in pending) Object.DestroyImmediate(o);
            }
            Input.EndFrame();
        }
    }

    public static class Time
    {
        public static float deltaTime = 0.02f;
        public static float time;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.s_all.OfType<T>().ToArray();
    }

    // Instantiate's deep copy: the game objects and components of the tree, with every field that
    // points into the source tree pointed at the copy's counterpart.
    internal static class Cloner
    {
        public static GameObject Clone(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            foreach (Object o in map.Values)
                if (o is Component c && !(c is Transform)) Remap(c, map);
            foreach (MonoBehaviour mb in copy.GetComponentsInChildren<MonoBehaviour>(true).ToArray())
                if (Object.Alive(mb)) mb.Wake();
            return copy;
        }

        public static Component Counterpart(GameObject source, GameObject copy, Component original)
        {
            Component[] from = source.GetComponentsInChildren<Component>(true);
            return copy.GetComponentsInChildren<Component>(true)[Array.IndexOf(from, original)];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer };
            copy.m_activeSelf = source.m_activeSelf;
            map[source] = copy;
            Transform st = source.transform, ct = copy.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            map[st] = ct;
            foreach (Component c in source.m_components.Skip(1))
            {
                var cc = (Component)CloneFields(c);
                cc.m_gameObject = copy;
                copy.m_components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in st.Children)
                CopyTree(child.gameObject, map).transform.SetParent(ct, false);
            return copy;
        }

        private static object CloneFields(object o)
        {
            // MemberwiseClone copies every field, unserialized ones included, and leaves lists and
            // other non-engine references shared with the source. Unity's Instantiate copies only
            // serialized fields and gives the copy its own lists.
            object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
            if (copy is Object uo) { Object.s_all.Add(uo); }
            return copy;
        }

        private static void Remap(object target, Dictionary<Object, Object> map)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public
                    | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly) continue;
                    object value = f.GetValue(target);
                    if (value is Object uo && map.TryGetValue(uo, out Object mapped)) f.SetValue(target, mapped);
                    else if (value is Array array && array.Length > 0 && !f.FieldType.GetElementType().IsPrimitive)
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object m)) copy.SetValue(m, i);
                        f.SetValue(target, copy);
                    }
                }
        }
    }
}

// Stand-in for Unity's engine core (UnityEngine): objects with Unity's fake null, the hierarchy,
// Instantiate, the MonoBehaviour life cycle and the frame loop that a host drives with Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;
        private string _name = "";

        public virtual string name { get => _name; set => _name = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        /// <summary>Clones a whole hierarchy at the root and wakes it.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var map = Clone(original, null);
            var go = ((GameObject)map[GameObjectOf(original)]);
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.name += "(Clone)";
            Engine.Wake(go);
            return (T)map[original];
        }

        /// <summary>Clones a whole hierarchy under a parent; it wakes only if the parent is active.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = Clone(original, parent);
            Engine.Wake((GameObject)map[GameObjectOf(original)]);
            return (T)map[original];
        }

        private static GameObject GameObjectOf(Object o) => o as GameObject ?? ((Component)o).gameObject;

        private static Dictionary<Object, Object> Clone(Object original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            CloneTree(GameObjectOf(original), parent, map, pairs);
            foreach (var pair in pairs)
            {
                // Only public instance fields are copied, whereas Unity also copies private
                // [SerializeField] fields, so a clone's private fields keep the values its
                // constructor gives them.
                foreach (var f in pair.Key.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), map));
                }
            }
            return map;
        }

        private static void CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map,
            List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform) { layer = src.layer };
            dst._active = src.activeSelf;
            if (parent != null) dst.transform.Attach(parent);
            map[src] = dst;
            map[src.transform] = dst.transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, dst.transform));
            foreach (var c in src._components.Where(c => !(c is Transform)))
            {
                var copy = dst.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform)
                CloneTree(child.gameObject, dst.transform, map, pairs);
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out var copy)) return copy;
            // Only arrays get a fresh copy with remapped elements; a List or other collection
            // field is the same instance in original and clone, whereas Unity copies serialized
            // lists.
            if (!(value is Array array)) return value;
            var arrayCopy = (Array)array.Clone();
            for (int i = 0; i < arrayCopy.Length; i++)
                arrayCopy.SetValue(Remap(arrayCopy.GetValue(i), map), i);
            return arrayCopy;
        }

        /// <summary>Destroys the object after this frame's updates.</summary>
        public static void Destroy(Object obj) => Engine.Pending.Add(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                foreach (Transform child in go.transform) DestroyImmediate(child.gameObject);
                foreach (var c in go._components.ToArray().Reverse()) Engine.Retire(c, active);
                go.transform.Detach();
                Engine.Objects.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                Engine.Retire(c, c.gameObject.activeInHierarchy);
                c.gameObject._components.Remove(c);
            }
            obj._destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g._components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _active = true;
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (var type in components.Where(t => t != typeof(RectTransform)))
                AddComponent(type);
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = (Transform)Attach(rect ? new RectTransform() : new Transform());
            Engine.Objects.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == _active) return;
            bool was = activeInHierarchy;
            _active = value;
            Engine.Changed(this, was);
        }

        internal Component Attach(Component c)
        {
            c._go = this;
            _components.Add(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            if (c is MonoBehaviour mb && activeInHierarchy) Engine.Wake(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go._components.OfType<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>
        /// Walks this object and its ancestors whether or not they are active, whereas Unity's
        /// GetComponentInParent skips inactive objects by default.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject _go;

        public GameObject gameObject => _go;
        public Transform transform => _go.transform;
        public override string name { get => _go.name; set => _go.name = value; }
        public T GetComponent<T>() => _go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        private readonly List<Transform> _children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public Vector3 position
        {
            // World position is the sum of the parents' local positions, ignoring their rotation
            // and scale, which Unity applies.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        /// <summary>
        /// The local rotation stands in for the world rotation; Unity composes the rotations of all
        /// parents.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }

        public Transform Find(string path)
        {
            var found = this;
            foreach (var part in path.Split('/'))
            {
                found = found._children.FirstOrDefault(c => c.gameObject.name == part);
                if (found == null) return null;
            }
            return found;
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            bool was = gameObject.activeInHierarchy;
            var world = position;
            Detach();
            if (p != null) Attach(p);
            if (worldPositionStays) position = world;
            Engine.Changed(gameObject, was);
        }

        internal void Attach(Transform p)
        {
            _parent = p;
            p._children.Add(this);
        }

        internal void Detach()
        {
            _parent?._children.Remove(this);
            _parent = null;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, anchoredPosition, sizeDelta;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started;

        internal void Send(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Advances only by the dt passed to Engine.Frame, not by real time, and is a writable
        /// field, unlike Unity's read-only clock.
        /// </summary>
        public static float unscaledTime;
    }

    /// <summary>The frame loop, driven by the host.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> Pending = new List<Object>();

        /// <summary>Runs one frame: Start and Update, LateUpdate, deferred destroys, then the frame's input ends.</summary>
        public static void Frame(float dt)
        {
            Time.unscaledTime += dt;
            // Each behaviour's Start runs just before its own first Update in the same pass, so
            // one behaviour can Update before another's Start, whereas Unity runs all pending
            // Starts before any Update.
            foreach (var b in Behaviours.ToArray().Where(Live))
            {
                if (!b._started)
                {
                    b._started = true;
                    b.Send("Start");
                }
                if (Live(b)) b.Send("Update");
            }
            foreach (var b in Behaviours.ToArray().Where(Live)) b.Send("LateUpdate");
            var pending = Pending.ToArray();
            Pending.Clear();
            foreach (var obj in pending) Object.DestroyImmediate(obj);
            Input.EndFrame();
        }

        private static bool Live(MonoBehaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;

        internal static void Wake(GameObject go)
        {
            if (go.activeInHierarchy) Propagate(go, true, true);
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b._awoken)
            {
                b._awoken = true;
                Behaviours.Add(b);
                b.Send("Awake");
            }
            if (b && b.enabled) b.Send("OnEnable");
        }

        internal static void Changed(GameObject go, bool was)
        {
            if (go.activeInHierarchy != was) Propagate(go, !was, true);
        }

        private static void Propagate(GameObject go, bool on, bool root)
        {
            if (!root && !go._active) return;
            foreach (var b in go._components.OfType<MonoBehaviour>().ToArray())
            {
                if (on) Wake(b);
                else if (b._awoken && b.enabled) b.Send("OnDisable");
            }
            foreach (Transform child in go.transform) Propagate(child.gameObject, on, false);
        }

        internal static void Retire(Component c, bool active)
        {
            if (c is MonoBehaviour b && b._awoken)
            {
                if (active && b.enabled) b.Send("OnDisable");
                b.Send("OnDestroy");
                Behaviours.Remove(b);
            }
            c._destroyed = true;
        }
    }
}

// Stand-in for the engine's object model (UnityEngine: Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour and the attributes the scripts carry) and for the engine's frame loop
// (Engine: not an engine type, it is what the host calls to load a scene and step frames).
// The engine itself cannot be had here; this does the work the game relies on.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Imitates the engine's object model and frame loop for the game's scripts. The tooltip text
    /// is dropped here, unlike the engine, whose attribute keeps it in its tooltip field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    /// <summary>
    /// The required type is ignored here, so adding a script never adds the component it names,
    /// unlike the engine, which adds that component.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }

    public class Object {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objectName;
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return (an || bn) ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object o) { if (o) Engine.destroyQueue.Add(o); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Copy(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object =>
            Copy(original, null, false, Vector3.zero, Quaternion.identity);
        static T Copy<T>(T original, Transform parent, bool place, Vector3 position, Quaternion rotation) where T : Object {
            GameObject src = original is Component c ? c.gameObject : (GameObject)(Object)original;
            GameObject go = Engine.Clone(src, parent, place, position, rotation);
            return original is Component oc ? (T)(Object)go.GetComponent(oc.GetType()) : (T)(Object)go;
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool self = true;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name) {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.objects.Add(this);
        }
        internal void Attach(Component c) {
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour b) Engine.behaviours.Add(b);
            if (c is Collider col) Engine.colliders.Add(col);
            if (c is ITicked) Engine.ticked.Add(c);
        }
        public bool activeSelf => self;
        public bool activeInHierarchy => self && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) {
            if (self == value) return;
            bool was = activeInHierarchy;
            self = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
        }
        public T AddComponent<T>() where T : Component, new() {
            T c = new T();
            Attach(c);
            if (activeInHierarchy && !Engine.loading) Engine.Wake(c);
            return c;
        }
        public Component GetComponent(Type t) {
            foreach (Component c in components) if (t.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T GetComponentInChildren<T>() {
            if (activeInHierarchy) {
                object c = GetComponent(typeof(T));
                if (c != null) return (T)c;
            }
            foreach (Transform child in transform.children) {
                T r = child.gameObject.GetComponentInChildren<T>();
                if (r != null) return r;
            }
            return default;
        }
        public void BroadcastMessage(string methodName) {
            if (!activeInHierarchy) return;
            // A message that no script answers passes silently here, while the engine's default
            // BroadcastMessage logs an error for the missing receiver.
            foreach (Component c in components.ToArray()) if (c is MonoBehaviour m && m.enabled) m.Send(methodName);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.BroadcastMessage(methodName);
        }
        /// <summary>
        /// Only a whole name matches here, while the engine also takes a path with slashes, such as
        /// a/b, and finds the child b under a.
        /// </summary>
        public static GameObject Find(string name) {
            foreach (GameObject g in Engine.objects) if (g.name == name && !g.destroyed && g.activeInHierarchy) return g;
            return null;
        }
        /// <summary>
        /// A tag that is not defined gives null here, unlike the engine, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) {
            foreach (GameObject g in Engine.objects) if (g.tag == tag && !g.destroyed && g.activeInHierarchy) return g;
            return null;
        }
    }

    public class Component : Object {
        [NonSerialized] GameObject owner;
        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
    }

    public class Behaviour : Component {
        bool isEnabled = true;
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] Dictionary<string, Action> messages;
        public bool enabled {
            get => isEnabled;
            set {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awoken && gameObject.activeInHierarchy) Send(value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;

        // Calls the named parameterless method of this script, if it has one, as the engine does.
        internal bool Send(string method) {
            if (messages == null) messages = new Dictionary<string, Action>();
            if (!messages.TryGetValue(method, out Action a)) {
                MethodInfo mi = null;
                for (Type t = GetType(); t != null && mi == null && t != typeof(Behaviour); t = t.BaseType)
                    mi = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                a = mi == null ? null : (Action)Delegate.CreateDelegate(typeof(Action), this, mi);
                messages[method] = a;
            }
            if (a == null) return false;
            try {
                a();
            } catch (Exception e) {
                Engine.exceptions.Add(e);
                Debug.LogError(e.ToString());
            }
            return true;
        }
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        [NonSerialized] Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
        public Vector3 position {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value.x, value.y, value.z); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 s = lossyScale;
            Vector3 l = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }
        public void SetPositionAndRotation(Vector3 p, Quaternion q) { position = p; rotation = q; }
        public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
        public void LookAt(Vector3 target) {
            Vector3 d = target - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d);
        }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays) {
            if (p == parentTransform) return;
            bool was = gameObject.activeInHierarchy;
            Vector3 wp = position;
            Quaternion wr = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = wp; rotation = wr; }
            if (was != gameObject.activeInHierarchy) Engine.ActivationChanged(gameObject, !was);
        }
        public Transform Find(string path) {
            Transform t = this;
            foreach (string part in path.Split('/')) {
                Transform next = null;
                foreach (Transform c in t.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
    }

    public static class Engine {
        public static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Component> ticked = new List<Component>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        public static readonly List<Exception> exceptions = new List<Exception>();
        public static bool loading;
        public static bool quit;
        public static Action<string> log = Console.WriteLine;

        // Clears everything and starts a scene: objects made until EndLoad wake together.
        public static void BeginLoad() {
            foreach (GameObject g in objects) g.destroyed = true;
            objects.Clear(); behaviours.Clear(); colliders.Clear(); ticked.Clear(); destroyQueue.Clear(); exceptions.Clear();
            quit = false;
            loading = true;
            Time.Reset();
            Input.Reset();
        }
        public static void EndLoad() {
            loading = false;
            foreach (GameObject g in objects.ToArray()) if (g.activeInHierarchy) foreach (Component c in g.components.ToArray()) Wake(c);
        }
        internal static void Wake(Component c) {
            if (!(c is Behaviour b) || c.destroyed) return;
            if (!b.awoken) { b.awoken = true; b.Send("Awake"); }
            if (b.enabled) b.Send("OnEnable");
        }
        internal static void ActivationChanged(GameObject g, bool nowActive) {
            if (loading) return;
            foreach (Component c in g.components.ToArray()) {
                if (nowActive) Wake(c);
                else if (c is Behaviour b && b.awoken && b.enabled) b.Send("OnDisable");
            }
            foreach (Transform t in g.transform.children.ToArray()) if (t.gameObject.self) ActivationChanged(t.gameObject, nowActive);
        }

        // Copies a hierarchy with its components; references into the original point into the copy.
        internal static GameObject Clone(GameObject src, Transform parent, bool place, Vector3 pos, Quaternion rot) {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject root = CloneTree(src, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            if (parent != null) root.transform.SetParent(parent, false);
            if (place) root.transform.SetPositionAndRotation(pos, rot);
            if (root.activeInHierarchy && !loading) ActivationChanged(root, true);
            return root;
        }
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs) {
            GameObject dst = new GameObject(src.name) { tag = src.tag, layer = src.layer, self = src.self };
            map[src] = dst;
            map[src.transform] = dst.transform;
            pairs.Add((src.transform, dst.transform));
            foreach (Component c in src.components) {
                if (c is Transform || c.destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType());
                dst.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in src.transform.children) {
                GameObject cc = CloneTree(child.gameObject, map, pairs);
                cc.transform.SetParent(dst.transform, false);
            }
            return dst;
        }
        static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType) {
                bool engineType = t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }
        /// <summary>
        /// Values that are neither engine objects nor arrays, such as lists and instances of
        /// serializable classes like Theme, are shared between original and clone here, and so are
        /// such instances held in a cloned array. The engine's Instantiate gives the clone its own
        /// copies.
        /// </summary>
        static object Remap(object v, Dictionary<Object, Object> map) {
            if (v is Object o) return map.TryGetValue(o, out Object n) ? n : o;
            if (v is Array a) {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) if (copy.GetValue(i) is Object e) copy.SetValue(Remap(e, map), i);
                return copy;
            }
            return v;
        }

        // One frame: Start for new scripts, fixed steps, Update, effects, OnGUI, then destruction.
        public static void Step(float dt) {
            Time.Advance(dt);
            foreach (Behaviour b in behaviours.ToArray())
                if (!b.started && !b.destroyed && b.isActiveAndEnabled) { b.started = true; b.Send("Start"); }
            // Nothing caps this loop, so after a long dt every pending fixed step runs, while the
            // engine limits them per frame by its maximum allowed timestep.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time) {
                Time.fixedTime += Time.fixedDeltaTime;
                Run("FixedUpdate");
            }
            // LateUpdate is never sent here, unlike the engine, which calls it after every Update.
            Run("Update");
            foreach (Component c in ticked.ToArray())
                if (!c.destroyed && c.gameObject.activeInHierarchy && !(c is Behaviour b && !b.enabled)) ((ITicked)c).Tick();
            GUI.BeginFrame();
            // OnGUI is sent once a frame here, while the engine sends it several times a frame,
            // once for each GUI event such as layout and repaint.
            Run("OnGUI");
            foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
            Input.EndFrame();
        }
        static void Run(string message) {
            foreach (Behaviour b in behaviours.ToArray())
                if (b.started && !b.destroyed && b.isActiveAndEnabled) b.Send(message);
        }
        /// <summary>
        /// OnDestroy is never sent here, unlike the engine, which calls it on destroyed scripts
        /// that had been active.
        /// </summary>
        static void DestroyNow(Object o) {
            if (o.destroyed) return;
            if (o is GameObject g) {
                if (g.activeInHierarchy) ActivationChanged(g, false);
                foreach (Transform t in g.transform.children.ToArray()) DestroyNow(t.gameObject);
                g.transform.parent?.children.Remove(g.transform);
                foreach (Component c in g.components) Forget(c);
                g.destroyed = true;
                objects.Remove(g);
            } else if (o is Component c) {
                if (c is Behaviour b && b.awoken && b.isActiveAndEnabled) b.Send("OnDisable");
                c.gameObject.components.Remove(c);
                Forget(c);
            }
        }
        static void Forget(Component c) {
            c.destroyed = true;
            if (c is Behaviour b) behaviours.Remove(b);
            if (c is Collider col) colliders.Remove(col);
            ticked.Remove(c);
        }
    }

    // Engine-side components that advance each frame (audio, particles).
    internal interface ITicked { void Tick(); }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
}

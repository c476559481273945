// Stand-in for the game engine's object model: objects, components, transforms, messages, the frame step,
// coroutines, Invoke, Destroy and Instantiate. Written for this project's builds and tests; no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        DontUnloadUnusedAsset = 32
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName;
    }

    public class Object
    {
        internal bool destroyed;
        internal bool pendingDestroy;
        private string objectName;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public HideFlags hideFlags;

        private static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool da = Dead(a), db = Dead(b);
            if (da || db)
                return da && db;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !Dead(o);

        public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj) => Engine.Destroy(obj, false);

        /// <summary>
        /// The delay t is ignored in this stub: the object is queued like a plain Destroy and goes
        /// at the end of the current Step. Unity waits t seconds before destroying it.
        /// </summary>
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, false);

        public static void DestroyImmediate(Object obj) => Engine.Destroy(obj, true);

        /// <summary>
        /// A child object, or a component on one, moves its whole root into the kept scene in this
        /// stub. Unity accepts only root objects, or components on them, and otherwise logs a
        /// warning and does nothing.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go)
                go.transform.root.gameObject.sceneHandle = Engine.DontDestroyHandle;
        }

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Clone(original, null, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Engine.Clone(original, parent, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindAll<T>(false);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal int sceneHandle;

        public Transform transform { get; internal set; }
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Engine.ActiveHandle)
        {
        }

        internal GameObject(string name, int sceneHandle)
        {
            this.name = name;
            this.sceneHandle = sceneHandle;
            transform = new Transform { go = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        /// <summary>
        /// Stand-in only: an object outside every scene, as a prefab asset is; it gets no messages until instantiated.
        /// </summary>
        public static GameObject Prefab(string name) => new GameObject(name, Engine.AssetHandle);

        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy => activeSelfField && (transform.parentField == null || transform.parentField.gameObject.activeInHierarchy);

        internal bool IsAsset => transform.root.gameObject.sceneHandle == Engine.AssetHandle;

        public Scene scene => Engine.SceneOf(transform.root.gameObject.sceneHandle);

        public GameObject gameObject => this;

        public void SetActive(bool value)
        {
            if (value == activeSelfField)
                return;
            Engine.ChangeActivation(this, () => activeSelfField = value);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // RequireComponent and DisallowMultipleComponent are not checked in this stub. Unity
            // adds the required components first and refuses a second copy of a disallowed one.
            Component c = (Component)Activator.CreateInstance(type, true);
            Engine.Attach(this, c);
            if (!IsAsset && activeInHierarchy && !Engine.deferAwake)
                Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Engine.Walk(transform, t =>
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                    found.AddRange(t.gameObject.components.OfType<T>());
            });
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parentField)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default;
        }

        /// <summary>
        /// Only the object's own name is compared. Unity also accepts a path with '/' and walks the
        /// hierarchy, so "A/B" finds nothing in this stub.
        /// </summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => !g.destroyed && g.name == name && !g.IsAsset && g.activeInHierarchy);
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        public override string name
        {
            get => go.name;
            set => go.name = value;
        }

        public string tag
        {
            get => go.tag;
            set => go.tag = value;
        }

        public bool CompareTag(string t) => go.tag == t;

        public T GetComponent<T>() => go.GetComponent<T>();

        public Component GetComponent(Type type) => go.GetComponent(type);

        public T[] GetComponents<T>() => go.GetComponents<T>();

        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);

        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool awoken;
        internal bool started;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (value == enabledField)
                    return;
                enabledField = value;
                if (awoken && !destroyed && go.activeInHierarchy)
                    Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> routine = new Stack<IEnumerator>();
        internal int frame;
        internal float until;
        internal bool endOfFrame;
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// This stub starts the coroutine even on an inactive object: its first step runs at once,
        /// and the next coroutine pass drops it. Unity refuses to start a coroutine on an inactive
        /// object and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                Engine.coroutines.Remove(routine);
        }

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));

        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);

        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.owner == this);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentField;
            set => SetParent(value, true);
        }

        public Transform root => parentField == null ? this : parentField.root;

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= children.Count)
                throw new UnityException("Transform child out of bounds");
            return children[index];
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t?.children.FirstOrDefault(c => c.name == part);
            }
            return t;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            int oldScene = root.gameObject.sceneHandle;
            Engine.ChangeActivation(gameObject, () =>
            {
                parentField?.children.Remove(this);
                parentField = p;
                p?.children.Add(this);
            });
            if (p == null)
                gameObject.sceneHandle = oldScene;
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        private static float Div(float a, float b) => b == 0 ? a : a / b;

        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }

        public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float fixedDeltaTime = 0.02f;
        public static float time;
        public static int frameCount;
    }

    public static class Debug
    {
        /// <summary>
        /// In this stub, messages of every kind go to standard output, not to the engine's log.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public static class Resources
    {
        /// <summary>
        /// This stub leaves out assets, such as objects made by GameObject.Prefab. Unity's
        /// FindObjectsOfTypeAll also returns loaded assets and prefabs.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindAll<T>(true);
    }

    /// <summary>
    /// Stand-in only: the engine's loop and bookkeeping. The host's part calls Step once a frame.
    /// </summary>
    public static class Engine
    {
        internal const int AssetHandle = 0;
        internal const int DontDestroyHandle = -1;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<Object> pending = new List<Object>();
        internal static readonly Dictionary<int, Scene> scenes = new Dictionary<int, Scene>
        {
            { AssetHandle, new Scene(null, -1, AssetHandle) },
            { DontDestroyHandle, new Scene("DontDestroyOnLoad", -1, DontDestroyHandle) },
            { 1, new Scene("", -1, 1) }
        };
        internal static int ActiveHandle = 1;
        internal static bool deferAwake;
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static Scene SceneOf(int handle) => scenes[handle];

        /// <summary>
        /// One frame: Start, FixedUpdate, Update, due Invokes, coroutines, end-of-frame coroutines, then pending destroys.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (Behaviour b in Running(false))
            {
                if (!b.started && Alive(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            // This stub sends FixedUpdate exactly once per Step, whatever deltaTime is, and never
            // sends LateUpdate. Unity runs FixedUpdate zero or more times a frame at the
            // fixedDeltaTime rate and sends LateUpdate after Update.
            foreach (Behaviour b in Running(true))
            {
                if (Alive(b))
                    Send(b, "FixedUpdate");
            }
            foreach (Behaviour b in Running(true))
            {
                if (Alive(b))
                    Send(b, "Update");
            }
            foreach (var call in invokes.Where(i => i.due <= Time.time).ToList())
            {
                invokes.Remove(call);
                if (call.owner)
                    Call(call.owner, call.method);
            }
            RunCoroutines(false);
            RunCoroutines(true);
            foreach (Object o in pending.ToList())
            {
                pending.Remove(o);
                Destroy(o, true);
            }
        }

        private static bool Alive(Behaviour b) => !b.destroyed && b.enabledField && b.go.activeInHierarchy;

        private static List<Behaviour> Running(bool startedOnly) => objects
            .Where(g => !g.destroyed && !g.IsAsset && g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<Behaviour>())
            .Where(b => b.enabledField && b.awoken && (!startedOnly || b.started))
            .ToList();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            co.routine.Push(routine);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            while (co.routine.Count > 0)
            {
                IEnumerator top = co.routine.Peek();
                if (!top.MoveNext())
                {
                    co.routine.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.routine.Push(nested);
                    continue;
                }
                co.endOfFrame = y is WaitForEndOfFrame;
                co.until = y is WaitForSeconds w ? Time.time + w.seconds : 0f;
                co.frame = co.endOfFrame && !inEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                if (!coroutines.Contains(co))
                    coroutines.Add(co);
                return;
            }
            coroutines.Remove(co);
        }

        private static bool inEndOfFrame;

        private static void RunCoroutines(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (Coroutine co in coroutines.ToList())
            {
                if (!co.owner || !co.owner.go.activeInHierarchy)
                {
                    coroutines.Remove(co);
                    continue;
                }
                if (co.endOfFrame == endOfFrame && co.frame <= Time.frameCount && co.until <= Time.time && coroutines.Contains(co))
                    Advance(co);
            }
            inEndOfFrame = false;
        }

        internal static MethodInfo Message(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out MethodInfo m))
                return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messageCache[(type, name)] = m;
        }

        internal static void Send(Component c, string name)
        {
            MethodInfo m = Message(c.GetType(), name);
            if (m != null)
                Invoke(c, m, null);
        }

        internal static void Call(Component c, string name) => Send(c, name);

        internal static void Invoke(Component c, MethodInfo m, object[] args)
        {
            try
            {
                m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.go = go;
            if (c is UI.Graphic && !(go.transform is RectTransform))
                ToRect(go);
            go.components.Add(c);
        }

        private static void ToRect(GameObject go)
        {
            Transform old = go.transform;
            RectTransform rt = new RectTransform { go = go, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale, parentField = old.parentField };
            rt.children.AddRange(old.children);
            foreach (Transform child in old.children)
                child.parentField = rt;
            if (old.parentField != null)
                old.parentField.children[old.parentField.children.IndexOf(old)] = rt;
            go.components[0] = rt;
            go.transform = rt;
        }

        internal static void Wake(Component c)
        {
            if (c is Behaviour b)
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                }
                if (b.enabledField && !b.destroyed && b.go.activeInHierarchy)
                    Send(b, "OnEnable");
            }
        }

        internal static void Walk(Transform t, Action<Transform> action)
        {
            action(t);
            foreach (Transform child in t.children.ToList())
                Walk(child, action);
        }

        /// <summary>
        /// Runs a change and sends Awake/OnEnable or OnDisable to the components whose object became active or inactive.
        /// </summary>
        internal static void ChangeActivation(GameObject go, Action change)
        {
            Dictionary<GameObject, bool> before = new Dictionary<GameObject, bool>();
            Walk(go.transform, t => before[t.gameObject] = t.gameObject.activeInHierarchy);
            change();
            if (go.IsAsset || deferAwake)
                return;
            Walk(go.transform, t =>
            {
                GameObject g = t.gameObject;
                bool now = g.activeInHierarchy;
                if (!before.TryGetValue(g, out bool was) || now == was)
                    return;
                foreach (Component c in g.components.ToList())
                {
                    if (now)
                        Wake(c);
                    else if (c is Behaviour b && b.awoken && b.enabledField)
                        Send(b, "OnDisable");
                }
            });
        }

        internal static void WakeAll()
        {
            foreach (GameObject g in objects.ToList())
            {
                if (!g.destroyed && !g.IsAsset && g.activeInHierarchy)
                {
                    foreach (Component c in g.components.ToList())
                    {
                        if (c is Behaviour b && !b.awoken)
                            Wake(c);
                    }
                }
            }
        }

        internal static void Destroy(Object obj, bool now)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
                return;
            if (!now)
            {
                if (!obj.pendingDestroy)
                {
                    obj.pendingDestroy = true;
                    pending.Add(obj);
                }
                return;
            }
            pending.Remove(obj);
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                List<GameObject> all = new List<GameObject>();
                Walk(go.transform, t => all.Add(t.gameObject));
                foreach (GameObject g in all)
                {
                    bool wasActive = g.activeInHierarchy;
                    foreach (Component c in g.components.ToList())
                        DestroyComponent(c, wasActive);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentField?.children.Remove(go.transform);
                go.transform.parentField = null;
            }
            else if (obj is Component c)
            {
                // A Transform is removed here like any other component. Unity refuses to destroy a
                // Transform and logs an error pointing to destroying the GameObject instead.
                DestroyComponent(c, c.go.activeInHierarchy);
                c.go.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed)
                return;
            if (c is Behaviour b && b.awoken)
            {
                if (active && b.enabledField)
                    Send(b, "OnDisable");
                Send(b, "OnDestroy");
            }
            c.destroyed = true;
            coroutines.RemoveAll(co => co.owner == c);
        }

        internal static T[] FindAll<T>(bool includeInactive) where T : Object
        {
            IEnumerable<GameObject> live = objects.Where(g => !g.destroyed && !g.IsAsset && (includeInactive || g.activeInHierarchy)).ToList();
            if (typeof(T) == typeof(GameObject))
                return live.Cast<T>().ToArray();
            return live.SelectMany(g => g.components.OfType<T>()).Where(c => !c.destroyed).ToArray();
        }

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            // Unity can also instantiate other Objects, such as ScriptableObject assets. In this
            // stub anything that is neither a GameObject nor a component throws.
            if (source == null)
                throw new ArgumentException("Only objects and components can be instantiated here.");
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            int handle = parent != null ? parent.root.gameObject.sceneHandle : ActiveHandle;
            GameObject root = CloneTree(source, null, map, handle);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, pair.Value, map, 0);
            }
            Transform rt = root.transform;
            if (parent != null)
            {
                rt.parentField = parent;
                parent.children.Add(rt);
            }
            rt.position = position ?? (parent != null ? parent.TransformPoint(source.transform.localPosition) : source.transform.position);
            rt.rotation = rotation ?? (parent != null ? parent.rotation * source.transform.localRotation : source.transform.rotation);
            if (!root.IsAsset && root.activeInHierarchy && !deferAwake)
            {
                Walk(rt, t =>
                {
                    if (t.gameObject.activeInHierarchy)
                    {
                        foreach (Component c in t.gameObject.components.ToList())
                            Wake(c);
                    }
                });
            }
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, int handle)
        {
            GameObject copy = new GameObject(source.name, handle) { tag = source.tag, layer = source.layer, activeSelfField = source.activeSelfField };
            map[source] = copy;
            foreach (Component c in source.components)
            {
                Component cc;
                if (c is Transform)
                {
                    if (c is RectTransform srt)
                    {
                        ToRect(copy);
                        ((RectTransform)copy.transform).sizeDelta = srt.sizeDelta;
                    }
                    cc = copy.transform;
                    cc.transform.localPosition = source.transform.localPosition;
                    cc.transform.localRotation = source.transform.localRotation;
                    cc.transform.localScale = source.transform.localScale;
                }
                else
                {
                    cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc.go = copy;
                    copy.components.Add(cc);
                    if (c is Behaviour b)
                        ((Behaviour)cc).enabledField = b.enabledField;
                }
                map[c] = cc;
            }
            if (parent != null)
            {
                copy.transform.parentField = parent;
                parent.children.Add(copy.transform);
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, copy.transform, map, handle);
            return copy;
        }

        private static readonly object Skip = new object();

        /// <summary>
        /// Copies the serialized fields (public or [SerializeField], not [NonSerialized]); the rest keep the constructor's values.
        /// </summary>
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        continue;
                    object value = CopyValue(f.GetValue(from), map, depth);
                    if (value != Skip)
                        f.SetValue(to, value);
                }
            }
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null)
                return null;
            if (v is Object u)
                return map.TryGetValue(u, out Object m) ? m : u;
            Type type = v.GetType();
            if (type.IsValueType || v is string)
                return v;
            if (depth > 8 || v is Delegate)
                return Skip;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), map, depth + 1);
                    copy.SetValue(e == Skip ? null : e, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object e in (IList)v)
                {
                    object c = CopyValue(e, map, depth + 1);
                    copy.Add(c == Skip ? null : c);
                }
                return copy;
            }
            if (type.IsSerializable)
            {
                // A class without a parameterless constructor (AnimationCurve) is made blank, then its fields copied.
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }

        internal static void LoadScene(Scene scene, Action build)
        {
            Scene old = scenes[ActiveHandle];
            SceneManager.RaiseUnloaded(old);
            foreach (GameObject g in objects.ToList())
            {
                if (!g.destroyed && g.transform.parentField == null && g.sceneHandle != DontDestroyHandle && g.sceneHandle != AssetHandle)
                    Destroy(g, true);
            }
            scenes.Remove(ActiveHandle);
            scenes[scene.handle] = scene;
            ActiveHandle = scene.handle;
            deferAwake = true;
            try
            {
                build?.Invoke();
            }
            finally
            {
                deferAwake = false;
            }
            WakeAll();
            SceneManager.RaiseLoaded(scene);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly int handle;

        internal Scene(string name, int buildIndex, int handle)
        {
            this.name = name;
            this.buildIndex = buildIndex;
            this.handle = handle;
        }

        public string name { get; }

        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, (int buildIndex, Action build)> registered = new Dictionary<string, (int, Action)>();
        private static int nextHandle = 2;

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;

        /// <summary>
        /// Stand-in only: the host's part registers a scene by name (or path), with its build index and what builds its objects.
        /// </summary>
        public static void Register(string name, int buildIndex, Action build) => registered[name] = (buildIndex, build);

        public static Scene GetActiveScene() => Engine.SceneOf(Engine.ActiveHandle);

        public static void LoadScene(string sceneName)
        {
            if (!registered.TryGetValue(sceneName, out var entry))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            // The scene is swapped at once, inside this call, so code after the call already sees
            // the new scene. Unity's LoadScene takes effect on the next frame.
            Engine.LoadScene(new Scene(sceneName, entry.buildIndex, nextHandle++), entry.build);
        }

        internal static void RaiseUnloaded(Scene scene) => sceneUnloaded?.Invoke(scene);

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
}

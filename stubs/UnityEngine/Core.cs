// Stand-in for the Unity engine (object model): only the types and members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextInstanceId;
        // Objects that are neither GameObjects nor Components (textures, materials, fonts...), held weakly.
        static readonly List<WeakReference> looseObjects = new List<WeakReference>();
        static int loosePruneAt = 1024;

        internal int instanceId;
        internal bool destroyed;
        string objectName = "";

        public Object()
        {
            instanceId = ++nextInstanceId;
            if (!(this is GameObject) && !(this is Component)) TrackLoose(this);
        }

        static void TrackLoose(Object o)
        {
            lock (looseObjects)
            {
                if (looseObjects.Count >= loosePruneAt)
                {
                    looseObjects.RemoveAll(w => !w.IsAlive);
                    loosePruneAt = Math.Max(1024, looseObjects.Count * 2);
                }
                looseObjects.Add(new WeakReference(o));
            }
        }

        /// <summary>Every live object: GameObjects, their components, and other objects still referenced.</summary>
        internal static IEnumerable<Object> LiveObjects()
        {
            foreach (var go in GameObject.all.ToArray())
            {
                if (go.destroyed) continue;
                yield return go;
                foreach (var c in go.components.ToArray()) if (!c.destroyed) yield return c;
            }
            Object[] loose;
            lock (looseObjects) loose = looseObjects.Select(w => w.Target as Object).Where(o => o != null && !o.destroyed).ToArray();
            foreach (var o in loose) yield return o;
        }

        internal static void ClearLoose()
        {
            lock (looseObjects) looseObjects.Clear();
        }

        public string name
        {
            get => this is Component c && (object)c.gameObject != null ? c.gameObject.name : objectName;
            set { if (this is Component c && (object)c.gameObject != null) c.gameObject.name = value; else objectName = value; }
        }

        public int GetInstanceID() => instanceId;

        static bool IsNull(Object o) => (object)o == null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other)
        {
            if (other == null) return destroyed;
            return other is Object o && this == o;
        }

        public override int GetHashCode() => instanceId;

        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            EngineHost.QueueDestroy(obj, t);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored here, so any object is destroyed at once, whereas Unity
        /// refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj)) return;
            DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Transform t:
                    Debug.LogError("Can't destroy Transform component of '" + t.name + "'. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if ((object)c.gameObject != null) c.gameObject.RemoveComponent(c);
                    else c.destroyed = true;
                    break;
                default: obj.destroyed = true; break;
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            // For a child object the whole root hierarchy is moved to the don't-destroy scene
            // here, whereas Unity only warns for an object that is not a root and does not keep
            // it.
            go.transform.root.gameObject.sceneIndex = SceneManagement.SceneManager.DontDestroyOnLoadIndex;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            var type = typeof(T);
            if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
            {
                foreach (var go in GameObject.all.ToArray())
                {
                    if (go.destroyed || !go.activeInHierarchy) continue;
                    if (go is T g) found.Add(g);
                    foreach (var c in go.components) if (c is T tc && !c.destroyed) found.Add(tc);
                }
            }
            else
            {
                foreach (var o in LiveObjects()) if (o is T t && !(o is GameObject) && !(o is Component)) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        [ThreadStatic] internal static GameObject constructingFor;

        public Component() { gameObject = constructingFor; }

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;

        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb) mb.RefreshState();
            }
        }

        public bool isActiveAndEnabled => enabledFlag && (object)gameObject != null && gameObject.activeInHierarchy;
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        /// <summary>Every live GameObject, in creation order.</summary>
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal int sceneIndex;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneIndex = SceneManagement.SceneManager.CurrentSceneIndex;
            all.Add(this);
            transform = (Transform)CreateComponentFor(typeof(Transform));
            this.components.Add(transform);
            if (components != null) foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is taken as the layer here, whereas Unity logs an error for a layer outside 0 to
        /// 31.
        /// </summary>
        public int layer { get; set; }
        public SceneManagement.Scene scene => new SceneManagement.Scene(sceneIndex);
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && ((object)transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            if (was != activeInHierarchy) PropagateActivation();
        }

        /// <summary>Sends Awake/OnEnable/OnDisable to the behaviours of this hierarchy whose state changed.</summary>
        internal void PropagateActivation()
        {
            var list = new List<GameObject>();
            CollectTree(list);
            foreach (var go in list)
            {
                if (go.destroyed) continue;
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed) mb.RefreshState();
            }
        }

        internal void CollectTree(List<GameObject> list)
        {
            list.Add(this);
            foreach (var child in transform.children.ToArray()) child.gameObject.CollectTree(list);
        }

        Component CreateComponentFor(Type type)
        {
            var previous = Component.constructingFor;
            Component.constructingFor = this;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.gameObject = this;
                FillSerializedFields(c, type, 0);
                return c;
            }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
            finally { Component.constructingFor = previous; }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (destroyed) return null;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: '" + componentType.Name + "' is not a component type that can be added.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(transform) && transform.GetType() != typeof(Transform)) return null;
                if (componentType == typeof(Transform)) return null;
                var replacement = (Transform)CreateComponentFor(componentType);
                transform.ReplaceWith(replacement);
                return replacement;
            }
            foreach (var required in RequiredComponents(componentType))
                if (GetComponent(required) == null) AddComponent(required);
            var c = CreateComponentFor(componentType);
            components.Add(c);
            if (c is MonoBehaviour mb) mb.Register();
            return c;
        }

        static IEnumerable<Type> RequiredComponents(Type type)
        {
            foreach (RequireComponent attr in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (attr.m_Type0 != null) yield return attr.m_Type0;
        }

        internal void RemoveComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb) mb.Teardown();
            components.Remove(c);
            c.destroyed = true;
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            if (activeSelfFlag && activeInHierarchy)
            {
                // OnDisable for the whole hierarchy first, as the objects go away.
                activeSelfFlag = false;
                PropagateActivation();
            }
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (var c in components.ToArray()) if (c is MonoBehaviour mb) mb.Teardown();
            if ((object)transform.parentT != null) transform.parentT.children.Remove(transform);
            transform.parentT = null;
            all.Remove(this);
            foreach (var c in components) c.destroyed = true;
            destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in components)
                for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                    if (t.Name == type && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components) if (c is T t && !c.destroyed) result.Add(t);
            foreach (var child in transform.children) child.gameObject.CollectInChildren(result, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; (object)t != null; t = t.parentT)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>Calls the named method (no parameters, any access) on every script of this active object and its active children.</summary>
        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            bool received = false;
            foreach (var mb in GetComponentsInChildren<MonoBehaviour>())
                if (EngineHost.Method(mb.GetType(), methodName) != null) { received = true; EngineHost.Send(mb, methodName); }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                bool fromRoot = name.StartsWith("/");
                var parts = name.Trim('/').Split(new[] { '/' }, 2);
                foreach (var go in all.ToArray())
                {
                    if (go.destroyed || go.name != parts[0]) continue;
                    if (fromRoot && (object)go.transform.parentT != null) continue;
                    var t = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
                    if ((object)t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var go in all.ToArray())
                if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws a
        /// UnityException for a tag missing from the tag manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in all.ToArray())
                if (!go.destroyed && go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }
    }
}

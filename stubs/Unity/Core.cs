// Stand-in for the Unity engine (UnityEngine): objects, components, the scene, frames and coroutines.
// A plain replacement written from the plugin's calls, so that the plugin runs outside the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public enum FindObjectsSortMode { None, InstanceID }

    /// <summary>Base of every engine object; a destroyed object compares equal to null.</summary>
    public class Object
    {
        private static int s_nextId = 1;
        private readonly int m_id = s_nextId++;
        internal bool m_destroyed;
        [SerializeField] private string m_name = "";

        public virtual string name { get => m_name; set => m_name = value; }

        private static bool Dead(Object o) => (object)o == null || o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (Dead(a) || Dead(b)) return Dead(a) && Dead(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && Dead(this);
        public override int GetHashCode() => m_id;
        public override string ToString() => name;

        /// <summary>
        /// The delay t is ignored, so any destroy waits only for the end of the current Host.Step,
        /// whereas Unity destroys the object after t seconds.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f) { if (!Dead(obj)) Host.DestroyLater(obj); }
        public static void DestroyImmediate(Object obj) { if (!Dead(obj)) Host.DestroyNow(obj); }

        public static T Instantiate<T>(T original) where T : Object => Host.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Clone(original, parent, null, null);
        /// <summary>
        /// worldPositionStays is ignored and the clone is always placed by its local values under
        /// parent, whereas Unity keeps the original's world position when it is true.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Host.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Host.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Host.Clone(original, parent, position, rotation);

        /// <summary>
        /// The sort mode is ignored, so InstanceID gives scene-list order rather than the
        /// instance-ID order Unity returns.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object =>
            Host.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.m_components).OfType<T>().ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isPrefab;

        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            Host.Register(this);
            foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        internal void Attach(Component c) { c.m_gameObject = this; m_components.Add(c); }

        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsPrefab => m_isPrefab || (transform.parent != null && transform.parent.gameObject.IsPrefab);

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (!was && activeInHierarchy) Host.Activate(this);
            else if (was && !activeInHierarchy) Host.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform rt) return rt;
                Transform old = transform;
                var r = new RectTransform();
                r.CopyFrom(old);
                r.m_gameObject = this;
                // The hierarchy stays: the parent and the children now point at the new transform.
                r.m_parent = old.m_parent;
                if (old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = r;
                foreach (Transform child in old.m_children) { child.m_parent = r; r.m_children.Add(child); }
                m_components[0] = r;
                return r;
            }
            // A UI graphic (Image, TextMeshPro...) needs a RectTransform, as Unity's RequireComponent does.
            if (typeof(UI.Graphic).IsAssignableFrom(type)) AddComponent(typeof(RectTransform));
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy && !IsPrefab) Host.Wake(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)m_components.FirstOrDefault(c => c is T);
        public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }
        private static void Collect<T>(Transform t, bool inactive, List<T> list)
        {
            if (!inactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.m_components.OfType<T>());
            foreach (Transform c in t.m_children.ToList()) Collect(c, inactive, list);
        }
        /// <summary>
        /// includeInactive is ignored here and inactive parents are searched too, while Unity skips
        /// inactive objects unless it is true.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        /// <summary>
        /// As above, includeInactive has no effect, and components on inactive parents are always
        /// returned.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }
        /// <summary>
        /// Inactive objects are found here too, and the name is matched whole; Unity's Find returns
        /// only active objects and reads a '/' as a path.
        /// </summary>
        public static GameObject Find(string name) => Host.Live().FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awake;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => m_gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_gameObject != null && m_gameObject.activeInHierarchy && !m_gameObject.IsPrefab) Host.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => m_Enabled && m_gameObject.activeInHierarchy;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal float m_resumeAt;
        internal bool m_done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_routine = routine; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;
        /// <summary>
        /// The coroutine starts even on an inactive object, where Unity logs an error and starts
        /// nothing; as in Unity, the first step runs at once.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Host.Advance(c);
            if (!c.m_done) Host.s_coroutines.Add(c);
            return c;
        }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime = 0.02f;
        public static int frameCount;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size stays at these values unless code assigns them, whereas Unity reports
        /// the current window size.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class Application
    {
        /// <summary>
        /// This points at the system temp folder, not the per-application folder Unity uses, so
        /// data saved there, such as PlayerPrefs, lands in temp.
        /// </summary>
        public static string persistentDataPath = System.IO.Path.GetTempPath();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            Host.s_assets.OfType<T>().Concat(Host.s_all.SelectMany(g => g.m_components).OfType<T>()).ToArray();
    }

    /// <summary>Keeps its values in a text file in Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> s_values;
        private static string s_loadedFrom;
        private static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, "playerprefs.txt");
        private static Dictionary<string, string> Values
        {
            get
            {
                if (s_values != null && s_loadedFrom == FilePath) return s_values;
                s_loadedFrom = FilePath;
                s_values = new Dictionary<string, string>();
                if (System.IO.File.Exists(FilePath))
                    foreach (string line in System.IO.File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('=');
                        if (i > 0) s_values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                    }
                return s_values;
            }
        }
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Each SetString rewrites the whole file at once, while Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static void Save() =>
            System.IO.File.WriteAllLines(FilePath, Values.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
    }

    /// <summary>
    /// The host's side of the engine: the scene list, prefabs, frames, coroutines and destruction.
    /// Only the host (the example and the tests) calls it.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal static readonly List<Object> s_assets = new List<Object>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_toDestroy = new List<Object>();

        internal static IEnumerable<GameObject> Live() => s_all.Where(g => !g.m_destroyed && !g.IsPrefab).ToList();
        internal static void Register(GameObject go) => s_all.Add(go);

        /// <summary>A prefab: an object outside the scene whose components do not wake until cloned.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.m_isPrefab = true;
            s_all.Remove(go);
            s_assets.Add(go);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>Runs one frame: Start, Update, coroutines, OnGUI, then destruction.</summary>
        public static void Step(float dt = 0.02f)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            // Only Start, Update and OnGUI are sent; FixedUpdate and LateUpdate, which Unity also
            // calls, never run here.
            foreach (var b in Behaviours()) if (!b.m_started && b.isActiveAndEnabled) { b.m_started = true; Send(b, "Start"); }
            foreach (var b in Behaviours()) if (b.isActiveAndEnabled) Send(b, "Update");
            foreach (var c in s_coroutines.ToList())
            {
                if (c.m_done || !c.m_owner || !c.m_owner.gameObject.activeInHierarchy) { c.m_done = true; continue; }
                if (Time.time >= c.m_resumeAt) Advance(c);
            }
            s_coroutines.RemoveAll(c => c.m_done);
            GUI.BeginFrame();
            foreach (var b in Behaviours()) if (b.isActiveAndEnabled) Send(b, "OnGUI");
            GUI.EndFrame();
            foreach (var o in s_toDestroy.ToList()) DestroyNow(o);
            s_toDestroy.Clear();
            Input.EndFrame();
        }

        public static void Steps(int frames, float dt = 0.02f) { for (int i = 0; i < frames; i++) Step(dt); }

        /// <summary>A child object: parented first, so that under a prefab its components stay asleep.</summary>
        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new[] { typeof(RectTransform) } : new Type[0]);
            go.transform.SetParent(parent.transform, false);
            foreach (Type t in components) if (t != typeof(RectTransform)) go.AddComponent(t);
            return go;
        }

        /// <summary>Destroys every scene object but those kept, and forgets prefabs and other coroutines.</summary>
        public static void Clear(params GameObject[] keep)
        {
            foreach (var g in s_all.ToList()) if (g.transform.parent == null && Array.IndexOf(keep, g) < 0) DestroyNow(g);
            s_assets.Clear();
            s_coroutines.RemoveAll(c => Array.IndexOf(keep, c.m_owner.gameObject) < 0);
            s_toDestroy.Clear();
        }

        private static List<MonoBehaviour> Behaviours() => Live().SelectMany(g => g.m_components).OfType<MonoBehaviour>().ToList();

        internal static void Advance(Coroutine c)
        {
            if (!c.m_routine.MoveNext()) { c.m_done = true; return; }
            // Only WaitForSeconds delays the coroutine; any other yielded value, including a
            // Coroutine from StartCoroutine, resumes on the next Step, whereas Unity waits for a
            // nested coroutine to finish.
            c.m_resumeAt = c.m_routine.Current is WaitForSeconds w ? Time.time + w.m_seconds : 0f;
        }

        internal static void Send(Component c, string message)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(c, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }

        internal static void Wake(Component c)
        {
            if (c.m_awake) return;
            c.m_awake = true;
            Send(c, "Awake");
            if (c is Behaviour b && b.enabled) Send(c, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            if (go.IsPrefab) return;
            foreach (var c in go.GetComponentsInChildren<Component>(false))
            {
                if (!c.m_awake) Wake(c);
                else if (c is Behaviour b && b.enabled) Send(c, "OnEnable");
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.GetComponentsInChildren<Behaviour>(true)) if (c.enabled) Send(c, "OnDisable");
        }

        internal static void DestroyLater(Object o) { if (!s_toDestroy.Contains(o)) s_toDestroy.Add(o); }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToList()) DestroyNow(child.gameObject);
                // Only OnDestroy is sent here; when it destroys an active object, Unity first
                // sends OnDisable to its enabled behaviours.
                foreach (var c in go.m_components.ToList()) if (c is MonoBehaviour) Send(c, "OnDestroy");
                go.transform.SetParent(null, false);
                foreach (var c in go.m_components) c.m_destroyed = true;
                go.m_destroyed = true;
                s_all.Remove(go);
            }
            else if (o is Component c && !(c is Transform))
            {
                // As for whole objects, OnDisable is not sent before OnDestroy.
                if (c is MonoBehaviour) Send(c, "OnDestroy");
                c.m_gameObject.m_components.Remove(c);
                c.m_destroyed = true;
            }
            else o.m_destroyed = true;
        }

        // ---- Instantiate: copies a GameObject with its children and its components' serialized fields ----

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original is Component comp)
            {
                GameObject cloneGo = Clone(comp.gameObject, parent, position, rotation);
                int index = comp.gameObject.m_components.IndexOf(comp);
                return (T)(Object)cloneGo.m_components[index];
            }
            if (!(original is GameObject src))
            {
                var copy = (T)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            GameObject root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component a) CopyFields(a, (Component)pair.Value, map);
            root.transform.SetParent(parent, false);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            if (root.activeInHierarchy && !root.IsPrefab)
                foreach (var c in root.GetComponentsInChildren<Component>(false)) Wake(c);
            return (T)(Object)root;
        }

        private static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.layer = src.layer;
            go.tag = src.tag;
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyFrom(src.transform);
            foreach (var c in src.m_components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.m_children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        private static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
            && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f) && Copyable(f.FieldType)) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        private static bool Copyable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Copyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
            return t.IsSerializable && !t.IsGenericType;
        }

        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return v;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) list.Add(CopyValue(e, map));
                    return list;
            }
            Type t = v.GetType();
            if (t.IsValueType) return v;
            object copy = Activator.CreateInstance(t, true);
            CopyFields(v, copy, map);
            return copy;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// This writes to the process's error stream; there is no Unity console here, and no Log or
        /// LogWarning.
        /// </summary>
        public static void LogException(Exception e) => System.Console.Error.WriteLine(e);
    }
}

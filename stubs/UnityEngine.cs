// Stand-in for the Unity engine's core (namespace UnityEngine): objects, components, their messages,
// coroutines and frame time, as the game's scripts rely on them. No rendering, physics or sound
// device: the example program plays the engine's part and calls Engine.Frame once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool _destroyed;

        public virtual string name { get => _name; set => _name = value; }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public override string ToString() => name;

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var go = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            var clone = Engine.CloneTree(go, map);
            clone.transform.SetParent(parent, false);
            clone.name = go.name + "(Clone)";
            Engine.Activate(clone);
            return (T)map[original];
        }

        public static void Destroy(Object obj)
        {
            if (obj is not null && !obj._destroyed)
            {
                Engine.DestroyQueue.Add(obj);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            // Every object gets a RectTransform here, while Unity gives a new object a plain
            // Transform. cloneObjects relies on this when it casts both transforms.
            AddComponent<RectTransform>();
        }

        public Transform transform => (Transform)_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool parentActive = transform.parent is null || transform.parent.gameObject.activeInHierarchy;
            _activeSelf = value;
            if (parentActive)
            {
                if (value) Engine.Activate(this); else Engine.Deactivate(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour mb)
            {
                Engine.Behaviours.Add(mb);
                if (activeInHierarchy) Engine.Wake(mb);
            }
            return component;
        }

        public T GetComponent<T>() => _components.Where(c => !c._destroyed).OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go._components.Where(c => !c._destroyed).OfType<T>());
            foreach (var child in go.transform._children.ToArray())
            {
                collect(child.gameObject, includeInactive, found);
            }
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy)
                {
                    if (value) Engine.Wake(mb); else Engine.Send(mb, "OnDisable", ref mb._enableSent, false);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _enableSent, _started;
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Unity refuses to start a coroutine on an inactive object and logs an error. This
            // stub starts it anyway and runs it to its first yield.
            var coroutine = new Coroutine(routine);
            _coroutines.Add(coroutine);
            Engine.StepCoroutine(this, coroutine, 0f);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => _coroutines.Remove(coroutine);

        public void StopAllCoroutines() => _coroutines.Clear();
    }

    public sealed class Coroutine
    {
        internal readonly IEnumerator Routine;
        internal float Wait;
        internal Coroutine(IEnumerator routine) { Routine = routine; }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> _children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public Vector3 position
        {
            // Parent rotation and scale are ignored: the world position is just the sum of the
            // local positions up the chain, unlike Unity.
            get => _parent is null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent is null ? value : value - _parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var world = position;
            bool wasActive = gameObject.activeInHierarchy;
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
            // Only the position is kept here, while Unity also keeps the world rotation and scale
            // when worldPositionStays is true.
            if (worldPositionStays) position = world;
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive)
            {
                if (isActive) Engine.Activate(gameObject); else Engine.Deactivate(gameObject);
            }
        }

        public void SetAsLastSibling()
        {
            if (_parent is null) return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// This assumes a centred pivot and takes sizeDelta as the full size, while Unity works the
        /// rect out from the pivot and anchors.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y);
    }

    /// <summary>
    /// The engine's loop: messages, frames and destroys. The example (the engine's part) calls
    /// Frame once a frame with the frame's time.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> DestroyQueue = new List<Object>();
        internal static readonly List<(float left, Action action)> Timers = new List<(float, Action)>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Called after each frame's updates and coroutines: the tween runner.</summary>
        internal static event Action LateFrame;

        /// <summary>Runs one frame of the given length in seconds.</summary>
        public static void Frame(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            foreach (var mb in Behaviours.ToArray())
            {
                if (!mb._started && isLive(mb))
                {
                    mb._started = true;
                    Send(mb, "Start");
                }
            }
            // Only Start and Update are sent to scripts. Unlike Unity there is no FixedUpdate or
            // LateUpdate message, only the LateFrame hook.
            foreach (var mb in Behaviours.ToArray())
            {
                if (mb._started && isLive(mb)) Send(mb, "Update");
            }
            foreach (var mb in Behaviours.ToArray())
            {
                foreach (var co in mb._coroutines.ToArray())
                {
                    // A coroutine started in this frame's Update is stepped here with the full
                    // delta, so a yield return null resumes in the same frame. Unity resumes it a
                    // frame later.
                    if (isLive(mb)) StepCoroutine(mb, co, Time.deltaTime);
                }
            }
            for (int i = 0; i < Timers.Count; i++)
            {
                Timers[i] = (Timers[i].left - Time.deltaTime, Timers[i].action);
            }
            foreach (var timer in Timers.Where(t => t.left <= 0f).ToArray())
            {
                Timers.Remove(timer);
                guard(timer.action);
            }
            guard(() => LateFrame?.Invoke());
            ProcessDestroys();
        }

        /// <summary>Destroys every object at once, so that a new scene starts alone.</summary>
        public static void Reset()
        {
            var roots = Behaviours.Select(b => root(b.gameObject)).Distinct().ToArray();
            foreach (var go in roots) Object.Destroy(go);
            ProcessDestroys();
            Behaviours.Clear();
            Timers.Clear();
            Time.timeScale = 1f;
            Time.deltaTime = 0f;
        }

        private static GameObject root(GameObject go) =>
            go.transform.parent is null ? go : root(go.transform.parent.gameObject);

        private static bool isLive(MonoBehaviour mb) => !mb._destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb && go.activeInHierarchy) Wake(mb);
            }
            foreach (var child in go.transform._children.ToArray())
            {
                Activate(child.gameObject);
            }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            if (mb._destroyed) return;
            if (!mb._awoken)
            {
                mb._awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable", ref mb._enableSent, true);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Send(mb, "OnDisable", ref mb._enableSent, false);
                    mb._coroutines.Clear();
                }
            }
            foreach (var child in go.transform._children.ToArray())
            {
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            }
        }

        internal static void Send(MonoBehaviour mb, string message, ref bool flag, bool value)
        {
            if (flag == value) return;
            flag = value;
            Send(mb, message);
        }

        internal static void Send(MonoBehaviour mb, string message)
        {
            var method = find(mb.GetType(), message);
            if (method != null) guard(() => method.Invoke(mb, null));
        }

        private static MethodInfo find(Type type, string message)
        {
            if (_methods.TryGetValue((type, message), out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            return _methods[(type, message)] = found;
        }

        private static void guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException { InnerException: not null } ? e.InnerException : e);
            }
        }

        internal static void StepCoroutine(MonoBehaviour mb, Coroutine co, float delta)
        {
            co.Wait -= delta;
            if (co.Wait > 0f) return;
            bool more = false;
            guard(() => more = co.Routine.MoveNext());
            if (!more)
            {
                mb._coroutines.Remove(co);
                return;
            }
            // Any yielded value other than WaitForSeconds waits one frame. A yielded Coroutine or
            // IEnumerator is not waited on to finish, unlike Unity.
            co.Wait = co.Routine.Current is WaitForSeconds w ? w.Seconds : 0f;
        }

        internal static void ProcessDestroys()
        {
            while (DestroyQueue.Count > 0)
            {
                var obj = DestroyQueue[0];
                DestroyQueue.RemoveAt(0);
                if (obj._destroyed) continue;
                if (obj is GameObject go)
                {
                    if (go.activeInHierarchy) Deactivate(go);
                    go.transform.parent?._children.Remove(go.transform);
                    destroyTree(go);
                }
                else if (obj is Component c)
                {
                    if (c is MonoBehaviour mb)
                    {
                        Send(mb, "OnDisable", ref mb._enableSent, false);
                        destroyBehaviour(mb);
                    }
                    c._gameObject._components.Remove(c);
                    c._destroyed = true;
                }
                else
                {
                    obj._destroyed = true;
                }
            }
        }

        private static void destroyTree(GameObject go)
        {
            foreach (var child in go.transform._children.ToArray()) destroyTree(child.gameObject);
            foreach (var c in go._components)
            {
                if (c is MonoBehaviour mb) destroyBehaviour(mb);
                c._destroyed = true;
            }
            go._destroyed = true;
        }

        private static void destroyBehaviour(MonoBehaviour mb)
        {
            if (mb._awoken) Send(mb, "OnDestroy");
            mb._coroutines.Clear();
            Behaviours.Remove(mb);
        }

        /// <summary>
        /// Copies a tree as Instantiate does with a prefab: components get the original's public
        /// fields, and references into the copied tree point at the copies.
        /// </summary>
        internal static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            var clone = cloneObjects(original, map, pairs);
            foreach (var (from, to) in pairs)
            {
                for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Behaviour); t = t.BaseType)
                {
                    // The stand-in's own parts keep their state in private fields too.
                    var hidden = t.Assembly == typeof(Engine).Assembly ? BindingFlags.NonPublic : BindingFlags.Default;
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | hidden))
                    {
                        field.SetValue(to, copyValue(field.GetValue(from), map));
                    }
                }
            }
            foreach (var mb in pairs.Select(p => p.to).OfType<MonoBehaviour>()) Behaviours.Add(mb);
            return clone;
        }

        private static GameObject cloneObjects(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(original.name);
            go.SetActive(original.activeSelf);
            map[original] = go;
            var fromT = (RectTransform)original.transform;
            var toT = (RectTransform)go.transform;
            toT.localPosition = fromT.localPosition;
            toT.localScale = fromT.localScale;
            toT.rotation = fromT.rotation;
            toT.sizeDelta = fromT.sizeDelta;
            map[fromT] = toT;
            foreach (var c in original._components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = go;
                go._components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
            }
            foreach (var child in original.transform._children)
            {
                cloneObjects(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
            }
            return go;
        }

        private static object copyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(copyValue(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(copyValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
            {
                var copy = Activator.CreateInstance(type, true);
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    field.SetValue(copy, copyValue(field.GetValue(value), map));
                }
                return copy;
            }
            return value;
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float timeScale = 1f;
    }

    public static class Random
    {
        private static System.Random _random = new System.Random();

        /// <summary>
        /// A seed repeats this stub's own sequence, not the numbers Unity gives for that seed.
        /// </summary>
        public static void InitState(int seed) => _random = new System.Random(seed);
        public static int Range(int min, int max) => min < max ? _random.Next(min, max) : min;
        /// <summary>
        /// Max is never reached here, while Unity's float Range can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)_random.NextDouble() * (max - min);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => write(LogType.Log, message);
        public static void LogWarning(object message) => write(LogType.Warning, message);
        public static void LogError(object message) => write(LogType.Error, message);
        public static void LogException(Exception exception) => write(LogType.Exception, exception);

        private static void write(LogType type, object message)
        {
            Console.WriteLine(type == LogType.Log ? $"[Log] {message}" : $"[{type}] {message}");
            Application.InvokeLog(message?.ToString() ?? "null", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>The page address the game was opened from; empty by default.</summary>
        public static string absoluteURL = "";

        /// <summary>The project's Assets folder: the nearest one above the program's folder.</summary>
        public static string dataPath = findAssets();

        /// <summary>
        /// This only raises quitting. Unlike Unity, the program keeps running.
        /// </summary>
        public static void Quit() => quitting?.Invoke();

        /// <summary>
        /// The stack trace is always passed empty, while Unity passes one.
        /// </summary>
        internal static void InvokeLog(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);

        private static string findAssets()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "Assets");
                if (Directory.Exists(path)) return path;
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        }
    }
}

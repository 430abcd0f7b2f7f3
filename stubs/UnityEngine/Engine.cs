// Stand-in for Unity's player loop: the objects of the loaded scenes, their messages, coroutines, Instantiate, Destroy
// and scene loading. The host steps it one frame at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> _roots = new List<GameObject>();
        internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<Object> _pendingDestroy = new List<Object>();
        static readonly List<(string name, LoadSceneMode mode)> _pendingScenes = new List<(string, LoadSceneMode)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
        internal static int _buildingAsset;
        static int _suspended;

        public static event Action OnFrameStart;
        public static event Action OnFixedUpdate;
        public static event Action OnUpdate;
        public static bool QuitRequested;

        internal static bool Suspended => _suspended > 0;

        public static void Step()
        {
            Time.Advance();
            OnFrameStart?.Invoke();
            RunStarts();
            // One FixedUpdate runs per stepped frame whenever timeScale is above zero; Unity
            // instead runs FixedUpdate zero or more times per frame according to its fixed
            // timestep.
            if (Time.timeScale > 0)
            {
                Phase("FixedUpdate");
                OnFixedUpdate?.Invoke();
            }
            Phase("Update");
            OnUpdate?.Invoke();
            RunCoroutines(false);
            Phase("LateUpdate");
            // OnRenderObject goes to every running behaviour that declares it, once per frame,
            // with no cameras or rendering; in Unity it follows each camera's render.
            Phase("OnRenderObject");
            RunCoroutines(true);
            ProcessDestroys();
            ProcessSceneLoads();
        }

        internal static IEnumerable<Component> AllComponents(bool includeInactive)
        {
            var found = new List<Component>();
            foreach (var root in _roots.ToArray()) Collect(root, found, includeInactive);
            return found;
        }

        static void Collect(GameObject go, List<Component> found, bool includeInactive)
        {
            if (go._destroyed || !includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go._components);
            foreach (var child in go._transform._children.ToArray()) Collect(child._gameObject, found, includeInactive);
        }

        static IEnumerable<Behaviour> Running() => AllComponents(false).OfType<Behaviour>().Where(b => b.enabled);

        static void RunStarts()
        {
            for (int round = 0; round < 10; round++)
            {
                var toStart = Running().Where(b => !b._started).ToList();
                if (toStart.Count == 0) return;
                foreach (var b in toStart) EnsureStarted(b);
            }
        }

        static void EnsureStarted(Behaviour b)
        {
            if (b._started || !b.isActiveAndEnabled || b._destroyed) return;
            b._started = true;
            // Start is invoked by reflection and its return value is dropped, so an IEnumerator
            // Start only builds its enumerator and none of its body runs; Unity starts such a
            // Start as a coroutine.
            Send(b, "Start");
        }

        static void Phase(string message)
        {
            foreach (var b in Running().ToList())
            {
                if (!b.isActiveAndEnabled || b._destroyed || Find(b.GetType(), message, 0) == null) continue;
                EnsureStarted(b);
                if (b.isActiveAndEnabled) Send(b, message);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in _coroutines.ToArray())
                if (!c._done && c.Ready(endOfFrame)) c.Step();
        }

        static MethodInfo Find(Type type, string name, int argCount)
        {
            if (_methods.TryGetValue((type, name, argCount), out var found)) return found;
            for (var t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
            return _methods[(type, name, argCount)] = found;
        }

        internal static bool Send(object c, string message, params object[] args)
        {
            var method = Find(c.GetType(), message, args.Length);
            if (method == null) return false;
            try
            {
                method.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b))
            {
                c._awakened = true;
                return;
            }
            if (!b._awakened)
            {
                b._awakened = true;
                Send(b, "Awake");
            }
            if (b.isActiveAndEnabled && !b._enableCalled && !b._destroyed)
            {
                b._enableCalled = true;
                Send(b, "OnEnable");
            }
        }

        static void Activate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                Awaken(c);
            }
            foreach (var child in go._transform._children.ToArray())
                if (go.activeInHierarchy && child._gameObject.activeInHierarchy) Activate(child._gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (c is Behaviour b && b._enableCalled)
                {
                    b._enableCalled = false;
                    Send(b, "OnDisable");
                }
                if (c is MonoBehaviour m) m.StopAllCoroutines();
            }
            foreach (var child in go._transform._children.ToArray())
                if (child._gameObject._activeSelf) Deactivate(child._gameObject);
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (_suspended > 0) return;
            bool now = go.activeInHierarchy;
            if (now && !wasActive) Activate(go);
            else if (!now && wasActive) Deactivate(go);
        }

        internal static void UpdateEnabled(Behaviour b)
        {
            if (b.enabled) Awaken(b);
            else if (b._enableCalled)
            {
                b._enableCalled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void Destroy(Object obj, bool immediately)
        {
            if (obj is null || obj._destroyed) return;
            if (immediately) DestroyNow(obj);
            else if (!_pendingDestroy.Contains(obj)) _pendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (_pendingDestroy.Count > 0)
            {
                var obj = _pendingDestroy[0];
                _pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                MarkDestroyed(go);
                var parent = go._transform._parent;
                if (parent != null) parent._children.Remove(go._transform);
                else _roots.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is Behaviour b && b._enableCalled)
                {
                    b._enableCalled = false;
                    Send(b, "OnDisable");
                }
                DestroyComponent(c);
                c._gameObject._components.Remove(c);
            }
            else if (!(obj is Component))
            {
                obj._destroyed = true;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (var c in go._components.ToArray()) DestroyComponent(c);
            foreach (var child in go._transform._children.ToArray()) MarkDestroyed(child._gameObject);
            go._destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour m) m.StopAllCoroutines();
            if (c._awakened && c is Behaviour) Send(c, "OnDestroy");
            c._destroyed = true;
        }

        internal static void LoadScene(string name, LoadSceneMode mode) => _pendingScenes.Add((name, mode));

        static void ProcessSceneLoads()
        {
            while (_pendingScenes.Count > 0)
            {
                var (name, mode) = _pendingScenes[0];
                _pendingScenes.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                    foreach (var root in _roots.Where(r => !r._dontDestroyOnLoad).ToArray()) DestroyNow(root);
                // An unknown scene throws out of Step after a Single load has already destroyed
                // the old roots, and any later queued loads wait for the next Step; Unity logs the
                // error and leaves the current scene in place.
                if (!_sceneBuilders.TryGetValue(name, out var builder))
                    throw new InvalidOperationException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                var before = new HashSet<GameObject>(_roots);
                _suspended++;
                try
                {
                    builder();
                }
                finally
                {
                    _suspended--;
                }
                foreach (var root in _roots.Where(r => !before.Contains(r)).ToArray())
                    if (root.activeInHierarchy) Activate(root);
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (sourceGo == null)
            {
                var copy = Serializer.New(original.GetType());
                Serializer.CopyFields(original, copy, map);
                ((Object)copy).name = original.name + "(Clone)";
                return (Object)copy;
            }
            _suspended++;
            GameObject clone;
            try
            {
                clone = CloneNode(sourceGo, null, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component) Serializer.CopyFields(pair.Key, pair.Value, map);
                clone.name = sourceGo.name + "(Clone)";
                var t = clone._transform;
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (parent == null || worldSpace)
                {
                    t.position = sourceGo._transform.position;
                    t.rotation = sourceGo._transform.rotation;
                    t.SetParent(parent, true);
                }
                else t.SetParent(parent, false);
            }
            finally
            {
                _suspended--;
            }
            if (clone.activeInHierarchy) Activate(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneNode(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source._name, source._transform.GetType());
            go._activeSelf = source._activeSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            map[source._transform] = go._transform;
            foreach (var c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                var copy = (Component)Serializer.New(c.GetType());
                copy._gameObject = go;
                go._components.Add(copy);
                map[c] = copy;
            }
            if (parent != null)
            {
                _roots.Remove(go);
                go._transform._parent = parent;
                parent._children.Add(go._transform);
            }
            foreach (var child in source._transform._children) CloneNode(child._gameObject, go._transform, map);
            return go;
        }
    }
}

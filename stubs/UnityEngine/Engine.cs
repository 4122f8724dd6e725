// Stand-in for the Unity player loop: the scene's objects, their messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), destruction and the frame loop the host runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        private const BindingFlags MessageFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<(Object target, float time)> _destroyQueue = new List<(Object, float)>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static double _nextFrameAt;
        internal static readonly List<GameObject> keptRoots = new List<GameObject>();
        internal static SceneData activeScene = new SceneData("");
        internal static int loading;

        /// <summary>Host setting: frames wait for the wall clock (60 a second) so game time and real time agree.</summary>
        public static bool PaceToWallClock { get; set; } = true;

        /// <summary>Raised after each frame's end-of-frame work, before destroyed objects are removed.</summary>
        public static event Action FrameEnded;

        /// <summary>Host call: runs one frame.</summary>
        public static void Step()
        {
            if (PaceToWallClock)
            {
                double wait = _nextFrameAt - _clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                _nextFrameAt = Math.Max(_nextFrameAt, _clock.Elapsed.TotalSeconds - 0.1) + 1.0 / 60.0;
            }
            Time.Advance();
            FrameContext.Install();
            FrameContext.RunPosted();
            foreach (Component c in LiveComponents().Where(c => !c.started && IsRunning(c)).ToList())
            {
                if (!IsRunning(c) || c.started) continue;
                c.started = true;
                object result = Send(c, "Start");
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            // No FixedUpdate message is sent in the frame, whereas Unity's player loop calls
            // FixedUpdate on a fixed timestep before Update.
            foreach (Component c in LiveComponents().Where(HasUpdate).ToList())
            {
                if (c.started && IsRunning(c)) Send(c, "Update");
            }
            Coroutines.Resume(false);
            foreach (Component c in LiveComponents().Where(c => Method(c.GetType(), "LateUpdate") != null).ToList())
            {
                if (c.started && IsRunning(c)) Send(c, "LateUpdate");
            }
            Coroutines.Resume(true);
            FrameEnded?.Invoke();
            foreach ((Object target, float time) in _destroyQueue.Where(d => d.time <= Time.time).ToList())
            {
                _destroyQueue.Remove((target, time));
                DestroyNow(target);
            }
            SceneManager.LoadPending();
        }

        /// <summary>Host call: runs the frames of that many seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds * 60f));
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Host call: turns a built object into a prefab asset, outside the scene, that Instantiate copies.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            go.transform.SetParent(null, false);
            RemoveRoot(go);
            go.isPrefab = true;
            activeScene.prefabs.Add(go);
            return go;
        }

        /// <summary>Host call for tests: forgets every object, scene, callback and the clock.</summary>
        public static void Reset()
        {
            foreach (GameObject root in activeScene.roots.Concat(keptRoots).ToList()) DestroyNow(root);
            keptRoots.Clear();
            activeScene = new SceneData("");
            _destroyQueue.Clear();
            Coroutines.Clear();
            SceneManager.Reset();
            Time.Reset();
            FrameEnded = null;
            Application.ResetCallbacks();
            _nextFrameAt = _clock.Elapsed.TotalSeconds;
            FrameContext.Install();
        }

        private static bool IsRunning(Component c) => !c.destroyed && c.gameObject.activeInHierarchy && (c is not Behaviour b || b.enabled);

        private static bool HasUpdate(Component c) => Method(c.GetType(), "Update") != null;

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            foreach (GameObject root in activeScene.roots.Concat(keptRoots).ToList())
            {
                foreach (GameObject go in Walk(root)) yield return go;
            }
        }

        internal static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (go.destroyed) yield break;
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
            {
                foreach (GameObject g in Walk(child.gameObject)) yield return g;
            }
        }

        private static IEnumerable<Component> LiveComponents() => AllSceneObjects().SelectMany(go => go.components.ToList());

        internal static MethodInfo Method(Type type, string name)
        {
            if (_messages.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(MessageFlags | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
            }
            _messages[(type, name)] = m;
            return m;
        }

        internal static object Send(Component c, string message)
        {
            MethodInfo m = Method(c.GetType(), message);
            if (m == null) return null;
            try
            {
                return m.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void AddRoot(GameObject go)
        {
            if (!go.isPrefab && !activeScene.roots.Contains(go)) activeScene.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            activeScene.roots.Remove(go);
            keptRoots.Remove(go);
        }

        internal static void KeepOnLoad(GameObject root)
        {
            if (root.transform.parent != null || keptRoots.Contains(root)) return;
            activeScene.roots.Remove(root);
            keptRoots.Add(root);
        }

        internal static void ComponentAdded(Component c)
        {
            if (loading > 0 || !c.gameObject.activeInHierarchy) return;
            Awaken(c);
        }

        private static void Awaken(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (!c.destroyed && !c.enabledCalled && c.gameObject.activeInHierarchy && (c is not Behaviour b || b.enabled))
            {
                c.enabledCalled = true;
                Send(c, "OnEnable");
            }
        }

        private static void Disable(Component c)
        {
            if (!c.enabledCalled) return;
            c.enabledCalled = false;
            Send(c, "OnDisable");
        }

        /// <summary>Awake and OnEnable for every active object under the given roots, as after a scene load.</summary>
        internal static void AwakenAll(IEnumerable<GameObject> roots)
        {
            foreach (GameObject go in roots.SelectMany(Walk).ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToList()) Awaken(c);
            }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (loading > 0) return;
            foreach (GameObject g in Walk(go).ToList())
            {
                foreach (Component c in g.components.ToList())
                {
                    if (active) { if (g.activeInHierarchy) Awaken(c); }
                    else
                    {
                        Disable(c);
                        if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (loading > 0) return;
            if (enabled) Awaken(b);
            else Disable(b);
        }

        internal static void ParentChanged(Transform t, bool wasActive)
        {
            if (loading == 0)
            {
                foreach (GameObject g in Walk(t.gameObject).ToList())
                {
                    foreach (Component c in g.components.ToList())
                    {
                        if (c.awoken) Send(c, "OnTransformParentChanged");
                    }
                }
            }
            bool isActive = t.gameObject.activeInHierarchy;
            if (wasActive != isActive) ActiveChanged(t.gameObject, isActive);
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj.destroyed) return;
            _destroyQueue.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                List<GameObject> all = Walk(go).ToList();
                foreach (Component c in all.SelectMany(g => g.components).ToList())
                {
                    Disable(c);
                    if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                }
                foreach (Component c in all.SelectMany(g => g.components).ToList())
                {
                    if (c.awoken) Send(c, "OnDestroy");
                }
                Transform parent = go.transform.parent;
                if (parent != null) parent.children.Remove(go.transform);
                RemoveRoot(go);
                foreach (GameObject g in all)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
            }
            else if (obj is Component c)
            {
                // Destroying a Transform is silently skipped here, whereas Unity refuses it with a
                // logged error that says to destroy the GameObject instead.
                if (c is Transform) return;
                Disable(c);
                if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
                if (c.awoken) Send(c, "OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        internal sealed class SceneData
        {
            public readonly string name;
            public readonly List<GameObject> roots = new List<GameObject>();
            public readonly List<GameObject> prefabs = new List<GameObject>();

            public SceneData(string name)
            {
                this.name = name;
            }

            public Scene AsScene() => new Scene(name);
        }
    }

    /// <summary>As in Unity, an async method's continuations run on the frame loop's thread, at the start of a frame.</summary>
    internal sealed class FrameContext : SynchronizationContext
    {
        private static readonly FrameContext Current = new FrameContext();
        private readonly Queue<(SendOrPostCallback, object)> _posted = new Queue<(SendOrPostCallback, object)>();

        internal static void Install()
        {
            if (SynchronizationContext.Current != Current) SetSynchronizationContext(Current);
        }

        internal static void RunPosted()
        {
            List<(SendOrPostCallback callback, object state)> due;
            lock (Current._posted)
            {
                due = Current._posted.ToList();
                Current._posted.Clear();
            }
            foreach ((SendOrPostCallback callback, object state) in due)
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_posted) _posted.Enqueue((d, state));
        }

        /// <summary>
        /// The callback runs at once on whatever thread calls Send, whereas Unity's synchronization
        /// context, when called off the main thread, queues the callback for the player loop and
        /// blocks until it has run.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance()
        {
            // Every frame lasts exactly one sixtieth of a second of game time, however long it
            // really took, whereas Unity measures each frame's real duration and caps deltaTime at
            // Time.maximumDeltaTime; so after 60 Steps time is about 1.0 at timeScale 1 and about
            // 0.5 at timeScale 0.5.
            unscaledDeltaTime = 1f / 60f;
            deltaTime = unscaledDeltaTime * timeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}

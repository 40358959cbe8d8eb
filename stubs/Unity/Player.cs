// Stand-in for the Unity player loop, for the host (example/ and tests/): scenes registered by
// name, frames with the lifecycle messages, coroutines, end-of-frame destruction and scene loads,
// key presses, the root objects, and a reset of the whole world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Player
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float until;
            public int frame;
        }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<(GameObject go, float at)> doomed = new List<(GameObject, float)>();
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static HashSet<KeyCode> keysNext = new HashSet<KeyCode>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;
        static int frameCount, building;
        static string nextScene;

        /// <summary>Every line Debug wrote, for tests.</summary>
        public static readonly List<string> log = new List<string>();
        public static string scene { get; private set; }
        public static bool quitting { get; private set; }
        public static IReadOnlyList<GameObject> Roots => roots.ToList();

        public static void Register(string sceneName, Action build) => builders[sceneName] = build;

        public static void Press(KeyCode key) => keysNext.Add(key);

        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            // Unity's maximumDeltaTime: a stalled frame advances time by a third of a second at most.
            Time.deltaTime = (float)Math.Min(now - lastFrame, 1.0 / 3) * Time.timeScale;
            Time.time += Time.deltaTime;
            lastFrame = now;
            frameCount++;
            keysDown = keysNext;
            keysNext = new HashSet<KeyCode>();

            var live = Live().ToList();
            foreach (var c in live.Where(c => c.enabled && !c.started))
            {
                c.started = true;
                Send(c, "Start");
            }
            foreach (var c in live.Where(c => c.enabled && c.started)) Send(c, "Update");

            foreach (var r in routines.ToList())
            {
                if (!routines.Contains(r)) continue;
                if (!r.owner.gameObject.activeInHierarchy) routines.Remove(r);
                else if (r.frame < frameCount && Time.time >= r.until && (r.steps.Current as AsyncOperation)?.isDone != false && !Step(r))
                    routines.Remove(r);
            }

            foreach (var d in doomed.Where(d => d.at <= Time.time).ToList())
            {
                doomed.Remove(d);
                Kill(d.go);
            }
            if (nextScene != null)
            {
                foreach (var go in roots.Where(go => !go.kept).ToList()) Kill(go);
                Build(nextScene);
            }
        }

        /// <summary>Runs frames, about 60 a second, for that many seconds of real time.</summary>
        public static void Run(float seconds) => RunUntil(() => false, seconds);

        /// <summary>Runs frames until done holds (true) or the seconds pass (false).</summary>
        public static bool RunUntil(Func<bool> done, float seconds = 10f)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            while (!done())
            {
                if (clock.Elapsed.TotalSeconds >= end) return false;
                Frame();
                Thread.Sleep(15);
            }
            return true;
        }

        public static void Reset()
        {
            foreach (var go in roots.ToList()) Kill(go);
            routines.Clear();
            doomed.Clear();
            keysNext.Clear();
            nextScene = scene = null;
            quitting = false;
            Time.time = 0;
            Time.timeScale = 1;
            lastFrame = clock.Elapsed.TotalSeconds;
            Screen.SetResolution(Display.main.systemWidth, Display.main.systemHeight, FullScreenMode.FullScreenWindow);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Application.runInBackground = false;
            lock (log) log.Clear();
        }

        internal static void LoadScene(string sceneName)
        {
            if (builders.ContainsKey(sceneName)) nextScene = sceneName;
            else Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
        }

        static void Build(string sceneName)
        {
            nextScene = null;
            scene = sceneName;
            building++;
            try { builders[sceneName](); }
            finally { building--; }
            foreach (var go in roots.ToList()) Sync(go);
        }

        internal static void Quit()
        {
            foreach (var c in Live().ToList()) Send(c, "OnApplicationQuit");
            quitting = true;
        }

        internal static IEnumerable<GameObject> Tree(GameObject go) =>
            new[] { go }.Concat(go.transform.children.ToList().SelectMany(t => Tree(t.gameObject)));

        internal static IEnumerable<Component> Live() =>
            roots.ToList().SelectMany(Tree).Where(go => go.activeInHierarchy).SelectMany(go => go.components.ToList());

        /// <summary>Brings each component of the tree in line with its object's active state:
        /// Awake once and OnEnable when it becomes active, OnDisable when it stops being.</summary>
        internal static void Sync(GameObject go)
        {
            if (building > 0) return;
            bool on = go.activeInHierarchy;
            foreach (var c in go.components.ToList())
            {
                if (on && !c.enabled)
                {
                    if (!c.awoken)
                    {
                        c.awoken = true;
                        Send(c, "Awake");
                    }
                    c.enabled = true;
                    Send(c, "OnEnable");
                }
                else if (!on && c.enabled)
                {
                    c.enabled = false;
                    Send(c, "OnDisable");
                }
            }
            foreach (var child in go.transform.children.ToList()) Sync(child.gameObject);
        }

        static void Kill(GameObject go)
        {
            if (go.destroyed) return;
            var tree = Tree(go).ToList();
            foreach (var c in tree.SelectMany(g => g.components))
            {
                if (c.enabled) Send(c, "OnDisable");
                if (c.awoken) Send(c, "OnDestroy");
                c.enabled = false;
                c.destroyed = true;
            }
            tree.ForEach(g => g.destroyed = true);
            go.transform.parentTransform?.children.Remove(go.transform);
            roots.Remove(go);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator steps)
        {
            var r = new Routine { owner = owner, steps = steps };
            if (Step(r)) routines.Add(r);
        }

        internal static void StopCoroutines(MonoBehaviour owner) => routines.RemoveAll(r => r.owner == owner);

        static bool Step(Routine r)
        {
            try
            {
                if (!r.steps.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
            r.frame = frameCount;
            // A yielded IEnumerator is not run as a nested routine as Unity does. Only
            // WaitForSeconds sets a wait, counted in scaled game time.
            r.until = r.steps.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
            return true;
        }

        static void Send(Component c, string message)
        {
            if (!messages.TryGetValue((c.GetType(), message), out var method))
            {
                for (Type t = c.GetType(); method == null && t != typeof(Component); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                messages[(c.GetType(), message)] = method;
            }
            try { method?.Invoke(c, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }
    }
}

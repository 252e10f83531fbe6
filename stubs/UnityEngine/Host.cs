// Stand-in for the Unity player itself (not Unity's code): the host (example, tests) drives the player loop on a
// simulated clock (frames of 1/60 s), registers scenes and resources, and queues input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>
        /// Every frame advances the clocks by exactly this amount, unlike the Unity player, whose
        /// frame time follows the real clock.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        internal static int defer;                  // >0 while a scene or a clone is being built: Awake/OnEnable wait
        internal static string pendingLevel;
        internal static double time, fixedTime, realTime;
        internal static bool inFixed;
        internal static float fixedStep;            // the running fixed step's delta, fixed when the step begins

        public static event Action OnReset;
        public static readonly List<string> Recorded = new List<string>();
        // Exceptions thrown by scripts (logged to Out and swallowed, as Unity does).
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static TextWriter Out { get; set; } = Console.Out;
        static string dataPath;
        public static string DataPath
        {
            // Defaults to a fixed folder under the system temp path and creates it on every read;
            // Unity's persistentDataPath is a per-application folder that the platform chooses.
            get { if (dataPath == null) dataPath = Path.Combine(Path.GetTempPath(), "MTS-persistent"); Directory.CreateDirectory(dataPath); return dataPath; }
            set { dataPath = value; }
        }

        public static void Reset()
        {
            foreach (GameObject g in objects.Concat(resources.Values.OfType<GameObject>().SelectMany(AllIn)).ToArray())
            {
                g.destroyed = true;
                foreach (Component c in g.comps) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); pendingDestroy.Clear();
            resources.Clear(); scenes.Clear(); Recorded.Clear(); Exceptions.Clear();
            defer = 0; pendingLevel = null; inFixed = false;
            time = fixedTime = realTime = 0;
            Time.frameCount = 0; Time.timeScale = 1; Time.fixedDeltaTime = 0.02f; Time.unscaled = 0;
            Application.loadedLevelName = ""; Event.current = null;
            Input.Reset(); GUILayout.Reset();
            OnReset?.Invoke();
        }

        static IEnumerable<GameObject> AllIn(GameObject g)
        {
            yield return g;
            foreach (Transform c in g.transform.children) foreach (GameObject x in AllIn(c.gameObject)) yield return x;
        }

        // Build index = registration order.
        public static void RegisterScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }
        internal static int SceneIndex(string name) { return scenes.FindIndex(s => s.Key == name); }

        public static void LoadScene(string name) { Application.LoadLevel(name); DoLoadLevel(); }

        // A GameObject registered here becomes a prefab asset: out of the scene (no messages, not found, kept across
        // loads) and active for its clones. Build it inactive so that no Awake runs on it, as with Unity's prefabs.
        public static void RegisterResource(string path, Object asset)
        {
            resources[path] = asset;
            GameObject go = asset as GameObject;
            if (go == null) return;
            if (go.transform.parent != null) go.transform.parent = null;
            foreach (GameObject g in AllIn(go).ToArray())
            {
                g.isAsset = true;
                objects.Remove(g);
                foreach (MonoBehaviour mb in g.comps.OfType<MonoBehaviour>()) { behaviours.Remove(mb); StopCoroutines(mb); }
            }
            go.activeSelf = true;
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }

        public static void RunFrame()
        {
            Time.frameCount++;
            realTime += FrameTime;
            Time.unscaled = FrameTime;
            time += FrameTime * Time.timeScale;
            List<Event> events = Input.ApplyQueued();
            StartPass();
            float fdt = Time.fixedDeltaTime;
            for (int steps = 0; Time.timeScale > 0 && fdt > 0 && fixedTime + fdt <= time + 1e-6; steps++)
            {
                // After 100 fixed steps in one frame, fixedTime jumps to time and the remaining
                // steps are dropped. Unity instead limits how far the fixed loop catches up with
                // Time.maximumDeltaTime.
                if (steps == 100) { fixedTime = time; break; }
                fixedTime += fdt;
                fixedStep = fdt;
                inFixed = true;
                Pass("FixedUpdate");
                Physics2D.HostFixedStep(fdt);
                Resume(Coroutine.Wait.Fixed);
                inFixed = false;
            }
            StartPass();
            Pass("Update");
            Resume(Coroutine.Wait.Frame);
            Resume(Coroutine.Wait.Seconds);
            Pass("LateUpdate");
            Renderer.HostUpdateVisibility();
            foreach (MonoBehaviour mb in Live())
            {
                Camera cam = mb.go.GetComponent<Camera>();
                if (cam != null && cam.enabled) Send(mb, "OnPostRender");
            }
            GUILayout.Items.Clear();
            // OnGUI gets the queued input events and then one Repaint, with no Layout event before
            // each one, unlike Unity, which sends a Layout event ahead of every other GUI event.
            events.Add(new Event { type = EventType.Repaint, mousePosition = Input.Gui(Input.mousePosition) });
            Vector3 mouse = Input.mousePosition;
            foreach (Event e in events)
            {
                Event.current = e;
                Input.mousePosition = e.screenPosition ?? mouse;
                foreach (MonoBehaviour mb in Live()) Send(mb, "OnGUI");
            }
            Input.mousePosition = mouse;
            Event.current = null;
            Resume(Coroutine.Wait.EndOfFrame);
            ProcessDestroys();
            if (pendingLevel != null) DoLoadLevel();
            coroutines.RemoveAll(c => c.done);
        }

        static IEnumerable<MonoBehaviour> Live() { return behaviours.ToArray().Where(mb => mb.onEnabled && !mb.destroyed && mb.started); }

        static void StartPass()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.started && mb.onEnabled && !mb.destroyed) { mb.started = true; Send(mb, "Start"); }
        }

        static void Pass(string message) { foreach (MonoBehaviour mb in Live()) if (mb.onEnabled) Send(mb, message); }

        static void Resume(Coroutine.Wait wait)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.wait == wait && (wait == Coroutine.Wait.Fixed || wait == Coroutine.Wait.EndOfFrame || c.frame < Time.frameCount)
                    && (wait != Coroutine.Wait.Seconds || time >= c.until - 1e-6))
                    c.Step();
        }

        internal static void StopCoroutines(MonoBehaviour mb) { foreach (Coroutine c in coroutines) if (c.owner == (object)mb) c.done = true; }

        static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                if (o is GameObject g) DestroyNow(g); else if (o is Component c) DestroyNow(c);
            }
        }

        internal static void DestroyNow(GameObject g)
        {
            if (g.destroyed) return;
            GameObject[] all = AllIn(g).ToArray();
            if (g.activeInHierarchy) g.DeactivateTree();
            foreach (GameObject x in all)
                foreach (MonoBehaviour mb in x.comps.OfType<MonoBehaviour>().ToArray()) if (mb.awoken) Send(mb, "OnDestroy");
            if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
            foreach (GameObject x in all)
            {
                x.destroyed = true;
                objects.Remove(x);
                foreach (Component c in x.comps) { c.destroyed = true; if (c is MonoBehaviour mb) { behaviours.Remove(mb); StopCoroutines(mb); } }
            }
        }

        internal static void DestroyNow(Component c)
        {
            if (c.destroyed || c.go.destroyed) return;
            if (c is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            if (c is MonoBehaviour mb)
            {
                mb.Deactivate();
                if (mb.awoken) Send(mb, "OnDestroy");
                behaviours.Remove(mb); StopCoroutines(mb);
            }
            c.go.comps.Remove(c);
            c.destroyed = true;
        }

        static void DoLoadLevel()
        {
            string name = pendingLevel;
            pendingLevel = null;
            int index = SceneIndex(name);
            if (index < 0) { Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings."); return; }
            ProcessDestroys();
            foreach (GameObject g in objects.ToArray())
                if (g.transform.parentT == null && !g.keepOnLoad) DestroyNow(g);
            Application.loadedLevelName = name;
            defer++;
            try { scenes[index].Value(); }
            finally { defer--; }
            foreach (GameObject g in objects.ToArray()) if (g.transform.parentT == null) g.ActivateTree();
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) Send(mb, "OnLevelWasLoaded", index, true);
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Exceptions.Add(e);
            Out.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        static readonly Dictionary<(Type, string), KeyValuePair<MethodInfo, Type>[]> methodCache = new Dictionary<(Type, string), KeyValuePair<MethodInfo, Type>[]>();

        // Methods of that name taking at most one parameter (value: its type, or null) on the type and its bases,
        // private ones too, most derived first, each override once.
        static KeyValuePair<MethodInfo, Type>[] Methods(Type type, string name)
        {
            KeyValuePair<MethodInfo, Type>[] r;
            if (methodCache.TryGetValue((type, name), out r)) return r;
            var list = new List<KeyValuePair<MethodInfo, Type>>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name != name || m.IsGenericMethodDefinition || ps.Length > 1) continue;
                    Type p = ps.Length == 1 ? ps[0].ParameterType : null;
                    if (!list.Any(x => x.Value == p && x.Key.GetBaseDefinition() == m.GetBaseDefinition()))
                        list.Add(new KeyValuePair<MethodInfo, Type>(m, p));
                }
            return methodCache[(type, name)] = list.ToArray();
        }

        // With an argument: the one-parameter method whose parameter takes it (exact type first), else a
        // parameterless one. Without: a parameterless one.
        internal static MethodInfo FindMethod(Type type, string name, object arg, bool hasArg)
        {
            var ms = Methods(type, name);
            if (ms.Length == 0) return null;
            if (hasArg)
            {
                Type at = arg?.GetType();
                foreach (var x in ms) if (x.Value != null && x.Value == at) return x.Key;
                foreach (var x in ms)
                    if (x.Value != null && (arg == null ? !x.Value.IsValueType : x.Value.IsInstanceOfType(arg))) return x.Key;
            }
            foreach (var x in ms) if (x.Value == null) return x.Key;
            return null;
        }

        // Calls a message on a script; an IEnumerator result runs as a coroutine. False when it has no such method.
        internal static bool Send(MonoBehaviour mb, string name, object arg = null, bool hasArg = false)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, arg, hasArg);
            if (m == null) return false;
            try
            {
                object r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
                // Any message method that returns an IEnumerator is started as a coroutine here,
                // whatever its name. Unity accepts the coroutine form only for some messages such
                // as Start and reports a script error for others such as Update.
                if (r is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (Exception e) { LogException(e); }
            return true;
        }
    }
}

// Stand-in for the Unity engine (not Unity itself): the player loop. The host steps frames of a
// fixed length; each frame runs Start for new scripts, then FixedUpdate, Update, coroutines,
// LateUpdate, end-of-frame waits and pending destroys, in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The host's side of the engine: not part of Unity's API.</summary>
    public static class Engine
    {
        /// <summary>Length of one stepped frame, in unscaled seconds.</summary>
        public static float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), (MethodInfo method, bool takesArg)> methods = new Dictionary<(Type, string), (MethodInfo, bool)>();
        internal static int building;
        static int frameCount;

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Steps frames until the given unscaled time has passed.</summary>
        public static void Run(float seconds) => Step((int)Math.Ceiling(seconds / FrameTime - 1e-3));

        /// <summary>A live object by name, active or not.</summary>
        public static GameObject Find(string name) => objects.FirstOrDefault(o => o.name == name);

        /// <summary>Destroys every object and sets the clock back, so a test starts from an empty world.</summary>
        public static void Reset()
        {
            DestroyAll();
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            building = 0;
            Time.Reset();
            SceneManager.Reset();
        }

        internal static void DestroyAll()
        {
            foreach (var go in objects.Where(o => o.transform.parent == null).ToArray()) DestroyImmediate(go);
        }

        /// <summary>Builds objects whose scripts wake only once all of them are in place, as a
        /// loaded scene's do.</summary>
        public static void Build(Action build)
        {
            building++;
            try { build(); }
            finally { building--; }
            foreach (var go in objects.Where(o => o.transform.parent == null).ToArray()) Refresh(go);
        }

        static void Frame()
        {
            frameCount++;
            Time.Advance(FrameTime);
            SceneManager.Tick();
            StartScripts();
            // In this stub FixedUpdate runs exactly once per stepped frame whenever timeScale is
            // above zero. Unity instead runs it on its fixed timestep, which can mean zero or
            // several calls in one frame.
            if (Time.timeScale > 0) Call("FixedUpdate");
            Call("Update");
            RunCoroutines(false);
            Call("LateUpdate");
            RunCoroutines(true);
            foreach (var d in pendingDestroys.Where(d => d.time <= Time.time).ToArray())
            {
                pendingDestroys.Remove(d);
                DestroyImmediate(d.obj);
            }
        }

        internal static void StartScripts()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (!mb.live || mb.started) continue;
                mb.started = true;
                Invoke(mb, "Start");
            }
        }

        static void Call(string method)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.live && mb.started) Invoke(mb, method);
        }

        /// <summary>Brings the scripts under an object in line with its activation: Awake when first
        /// active, OnEnable and OnDisable as it goes live or not, coroutines stopped when inactive.</summary>
        internal static void Refresh(GameObject root)
        {
            if (building > 0 || root.destroyed) return;
            var all = new List<GameObject>();
            Gather(root, all);
            foreach (var go in all)
            {
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    bool active = go.activeInHierarchy;
                    if (active && !mb.awoken)
                    {
                        mb.awoken = true;
                        Invoke(mb, "Awake");
                    }
                    bool live = go.activeInHierarchy && mb.enabled && !mb.destroyed;
                    if (live && !mb.live)
                    {
                        mb.live = true;
                        Invoke(mb, "OnEnable");
                    }
                    else if (!live && mb.live)
                    {
                        mb.live = false;
                        Invoke(mb, "OnDisable");
                    }
                    if (!go.activeInHierarchy) mb.StopAllCoroutines();
                }
            }
        }

        static void Gather(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.children.ToArray()) Gather(child.gameObject, all);
        }

        /// <summary>Calls a script's message method by name, private ones included; an IEnumerator
        /// result runs as a coroutine.</summary>
        internal static void Invoke(MonoBehaviour mb, string name, object arg = null)
        {
            var key = (mb.GetType(), name);
            if (!methods.TryGetValue(key, out var found))
            {
                MethodInfo m = null;
                for (var t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                methods[key] = found = (m, m?.GetParameters().Length == 1);
            }
            if (found.method == null) return;
            object result;
            // In this stub an exception from a script method leaves Step and stops the rest of the
            // frame. Unity logs it and carries on with the other scripts.
            try { result = found.method.Invoke(mb, found.takesArg ? new[] { arg } : null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            if (result is IEnumerator routine) mb.StartCoroutine(routine);
        }

        /// <summary>Runs a coroutine to its next yield and notes what it waits for.</summary>
        internal static void Advance(Coroutine c)
        {
            if (c.done || !c.routine.MoveNext())
            {
                c.done = true;
                return;
            }
            c.wait = c.routine.Current;
            c.frame = frameCount;
            if (c.wait is WaitForSeconds s) c.resumeAt = Time.time + s.seconds;
            if (c.wait is WaitForSecondsRealtime r) c.resumeAt = Time.unscaledTime + r.seconds;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                bool due = c.wait switch
                {
                    WaitForEndOfFrame => endOfFrame,
                    WaitForSeconds => !endOfFrame && Time.time >= c.resumeAt,
                    WaitForSecondsRealtime => !endOfFrame && Time.unscaledTime >= c.resumeAt,
                    _ => !endOfFrame && c.frame < frameCount,
                };
                if (due) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj is not null) pendingDestroys.Add((obj, Time.time + delay));
        }

        internal static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is Component c && c is not Transform)
            {
                if (c is MonoBehaviour mb) Disable(mb);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                return;
            }
            var root = obj as GameObject ?? ((Component)obj).gameObject;
            var all = new List<GameObject>();
            Gather(root, all);
            foreach (var go in all)
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray()) Disable(mb);
            foreach (var go in all)
            {
                foreach (var comp in go.components) comp.destroyed = true;
                go.destroyed = true;
                objects.Remove(go);
            }
            root.transform.SetParent(null, false);
        }

        static void Disable(MonoBehaviour mb)
        {
            if (mb.live)
            {
                mb.live = false;
                Invoke(mb, "OnDisable");
            }
            mb.StopAllCoroutines();
            if (mb.awoken) Invoke(mb, "OnDestroy");
            mb.destroyed = true;
            behaviours.Remove(mb);
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }

        internal static void Advance(float frame)
        {
            unscaledTime += frame;
            deltaTime = frame * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            deltaTime = time = unscaledTime = 0f;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal int frame;
        internal float resumeAt;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
}

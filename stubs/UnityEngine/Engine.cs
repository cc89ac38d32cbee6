// Stand-in for the Unity engine's player loop: the host (the start, or a test) calls Start once,
// then Frame for each frame. Messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy, OnApplicationPause) are found by name, public or private, as Unity does. An exception
// thrown from a message is logged and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object target, float time)> pendingDestroy = new List<(Object, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Starts the engine: makes the first scene active and runs every
        /// [RuntimeInitializeOnLoadMethod] of the given assemblies.
        /// </summary>
        public static void Start(string firstScene, params Assembly[] assemblies)
        {
            SceneManager.Begin(firstScene);
            foreach (var m in assemblies.SelectMany(a => a.GetTypes()).SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null))
                Call(() => m.Invoke(null, null));
        }

        /// <summary>Ends the running game: every object, scene, pending work and preference is dropped.</summary>
        public static void Stop()
        {
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) go.DestroyNow();
            objects.Clear(); pendingDestroy.Clear(); coroutines.Clear();
            SceneManager.End();
            PlayerPrefs.DeleteAll();
            Time.ResetClock();
            QuitRequested = false;
        }

        /// <summary>Runs one frame of deltaTime seconds.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            SceneManager.ProcessPending();
            var live = Behaviours().ToList();
            foreach (var b in live.Where(b => !b.started && Running(b))) { b.started = true; Send(b, "Start"); }
            foreach (var b in live.Where(b => b.started && Running(b))) Send(b, "Update");
            Resume(c => c.wait == null || (c.wait is WaitForSeconds w && w.until <= Time.time));
            foreach (var b in live.Where(b => b.started && Running(b))) Send(b, "LateUpdate");
            Resume(c => c.wait is WaitForEndOfFrame);
            foreach (var d in pendingDestroy.Where(d => d.time <= Time.time).ToList())
            {
                pendingDestroy.Remove(d);
                Object.DestroyImmediate(d.target);
            }
        }

        /// <summary>Sends OnApplicationPause to every running behaviour, as when the app goes to or comes from the background.</summary>
        public static void Pause(bool paused)
        {
            foreach (var b in Behaviours().Where(Running).ToList()) Send(b, "OnApplicationPause", paused);
        }

        internal static IEnumerable<GameObject> AllObjects() { return objects.Where(o => o).ToList(); }
        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void Unregister(GameObject go) { objects.Remove(go); }
        static IEnumerable<MonoBehaviour> Behaviours() { return objects.ToList().SelectMany(o => o.Components.OfType<MonoBehaviour>()); }
        static bool Running(MonoBehaviour b) { return b && b.awoken && b.enabled && b.go.activeInHierarchy; }

        internal static void ScheduleDestroy(Object target, float delay) { pendingDestroy.Add((target, Time.time + delay)); }

        internal static void Wake(Component c)
        {
            if (c.awoken || c.destroyed) return;
            c.awoken = true;
            if (c is MonoBehaviour b)
            {
                Send(b, "Awake");
                if (b.enabled && b.go.activeInHierarchy && !b.destroyed) SetEnabled(b, true);
            }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.enabledState == value) return;
            b.enabledState = value;
            if (!(b is MonoBehaviour m)) return;
            if (!value) StopCoroutines(m);
            Send(m, value ? "OnEnable" : "OnDisable");
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (var c in go.Components.ToList())
            {
                if (active && !c.awoken) Wake(c);
                else if (c is Behaviour b && b.awoken && b.enabled) SetEnabled(b, active);
            }
            foreach (var child in go.transform.children.ToList()) if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, active);
        }

        internal static void Kill(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour b && b.awoken)
            {
                SetEnabled(b, false);
                Send(b, "OnDestroy");
            }
            StopCoroutines(c as MonoBehaviour);
            c.destroyed = true;
        }

        static void Send(MonoBehaviour b, string message, params object[] args)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = b.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null,
                        args.Select(a => a.GetType()).ToArray(), null);
                messages[key] = method;
            }
            if (method != null) Call(() => method.Invoke(b, args));
        }

        static void Call(Action action)
        {
            try { action(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>
        /// The coroutine starts even when its owner is inactive or disabled, whereas Unity refuses
        /// to start one on an inactive object and logs an error.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var c in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList()) { c.done = true; coroutines.Remove(c); }
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (c.wait is Coroutine inner) { if (inner.done) Step(c); }
                else if (ready(c)) Step(c);
            }
        }

        static void Step(Coroutine c)
        {
            bool more = false;
            Call(() => more = c.routine.MoveNext());
            if (!more || !c.owner) { c.done = true; coroutines.Remove(c); return; }
            var wait = c.routine.Current;
            if (wait is WaitForSeconds w) w.until = Time.time + w.seconds;
            if (wait is IEnumerator nested) wait = StartCoroutine(c.owner, nested);
            c.wait = wait;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal bool done;
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Returns the last frame's deltaTime unchanged; Unity's smoothDeltaTime averages over
        /// recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        /// <summary>
        /// The step is never capped, so one long Frame call advances time by its full length,
        /// unlike Unity, which limits deltaTime to Time.maximumDeltaTime.
        /// </summary>
        internal static void Advance(float dt)
        {
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
        internal static void ResetClock() { deltaTime = time = 0; frameCount = 0; timeScale = 1f; }
    }
}

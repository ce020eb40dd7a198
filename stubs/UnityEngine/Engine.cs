// Stand-in for the Unity engine's player loop (no registry serves Unity): the start and the tests
// step it a frame at a time. Also time, input, GUI events, coroutines, logging and the application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame is exactly 1/60 s of game time in this stub, whatever the real time; in
        /// Unity, deltaTime follows the real frame time.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, double time)> invokes = new List<(MonoBehaviour, string, double)>();
        private static readonly List<(Object target, double time)> destroys = new List<(Object, double)>();
        private static readonly List<(int frame, Action action)> later = new List<(int, Action)>();
        private static readonly Queue<Event> guiEvents = new Queue<Event>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static double clock, fixedClock;

        /// <summary>Starts afresh, as a new launch: every object is gone and the clock is back at 0.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) MarkDestroyed(go);
            objects.Clear();
            behaviours.Clear();
            routines.Clear();
            invokes.Clear();
            destroys.Clear();
            later.Clear();
            guiEvents.Clear();
            clock = fixedClock = 0;
            Time.Set(0, 0, 0);
            Input.EndFrame();
            Resources.registry.Clear();
            Application.quitRequested = false;
            Purchasing.Store.pays = false;
        }

        /// <summary>Runs the given number of frames of 1/60 s each.</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Runs that many seconds of frames.</summary>
        public static void Run(float seconds) => Step((int)Math.Round(seconds / FrameTime));

        /// <summary>Queues a GUI event for the next frame's OnGUI.</summary>
        public static void QueueEvent(Event e) => guiEvents.Enqueue(e);

        /// <summary>Sends a message to every behaviour of the active objects (OnApplicationPause and the like).</summary>
        public static void Broadcast(string methodName, object value = null)
        {
            // OnApplicationPause reaches scripts only when the start or a test broadcasts it here;
            // Unity sends it itself when the application pauses or resumes.
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (InScene(b)) Call(b, methodName, value);
            }
        }

        private static void Frame()
        {
            clock += FrameTime;
            Time.Set((float)clock, FrameTime, Time.frameCount + 1);
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.started && b.awoken && Active(b))
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            while (fixedClock + Physics.FixedStep <= clock + 1e-6)
            {
                fixedClock += Physics.FixedStep;
                // During FixedUpdate, Time.time here stays at the frame's clock and only deltaTime
                // switches to the fixed step; Unity returns Time.fixedTime there.
                Time.Set((float)clock, Physics.FixedStep, Time.frameCount);
                ForEachStarted("FixedUpdate");
                Physics.Simulate(Physics.FixedStep);
            }
            Time.Set((float)clock, FrameTime, Time.frameCount);
            ForEachStarted("Update");
            RunRoutines();
            // OnGUI runs only for queued events here, so a frame without any calls no OnGUI; Unity
            // also calls it every frame for its own layout and repaint events.
            while (guiEvents.Count > 0)
            {
                Event.current = guiEvents.Dequeue();
                ForEachStarted("OnGUI");
                Event.current = null;
            }
            foreach (var d in destroys.ToArray())
            {
                if (d.time <= clock + 1e-4)
                {
                    destroys.Remove(d);
                    DestroyNow(d.target);
                }
            }
            behaviours.RemoveAll(b => b.destroyed);
            Input.EndFrame();
        }

        private static bool Live(MonoBehaviour b) => !b.destroyed && b.gameObject;
        private static bool InScene(MonoBehaviour b) => Live(b) && b.gameObject.activeInHierarchy;
        private static bool Active(MonoBehaviour b) => InScene(b) && b.enabled;

        private static void ForEachStarted(string methodName)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && Active(b)) Call(b, methodName);
            }
        }

        private static void RunRoutines()
        {
            foreach (Coroutine r in routines.ToArray())
            {
                // A coroutine stops when its object is destroyed or made inactive.
                if (!InScene(r.owner)) routines.Remove(r);
                else if (Time.frameCount >= r.frame && clock + 1e-4 >= r.time) Advance(r);
            }
            foreach (var i in invokes.ToArray())
            {
                if (i.time > clock + 1e-4) continue;
                invokes.Remove(i);
                if (Live(i.owner)) Call(i.owner, i.method);
            }
            foreach (var l in later.ToArray())
            {
                if (l.frame >= Time.frameCount) continue;
                later.Remove(l);
                l.action();
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine r = new Coroutine { owner = owner, routine = routine };
            routines.Add(r);
            Advance(r);
            return r;
        }

        private static void Advance(Coroutine r)
        {
            bool more;
            try
            {
                more = r.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                routines.Remove(r);
                return;
            }
            // yield null waits a frame; WaitForSeconds that much game time.
            r.frame = Time.frameCount + 1;
            r.time = r.routine.Current is WaitForSeconds w ? clock + w.seconds : 0;
        }

        internal static void ScheduleInvoke(MonoBehaviour owner, string methodName, float time) =>
            invokes.Add((owner, methodName, clock + time));

        internal static void ScheduleDestroy(Object target, float time) => destroys.Add((target, clock + time));

        /// <summary>Runs the action on the next frame, after the scripts' Updates.</summary>
        internal static void Later(Action action) => later.Add((Time.frameCount, action));

        /// <summary>Awake for each behaviour of the object and its children that is active and has not awoken.</summary>
        internal static void Wake(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>())
            {
                if (b.awoken) continue;
                b.awoken = true;
                Call(b, "Awake");
            }
        }

        /// <summary>Calls the named method (any visibility) with the value when it takes one; an
        /// IEnumerator method starts as a coroutine. False when the behaviour has no such method.</summary>
        internal static bool Call(MonoBehaviour b, string methodName, object value = null)
        {
            MethodInfo m = FindMethod(b.GetType(), methodName);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(b, m.GetParameters().Length == 1 ? new[] { value } : null);
                if (result is IEnumerator routine) StartCoroutine(b, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        private static MethodInfo FindMethod(Type type, string methodName)
        {
            if (methods.TryGetValue((type, methodName), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == methodName && m.GetParameters().Length <= 1)
                    {
                        found = m;
                        break;
                    }
                }
            }
            return methods[(type, methodName)] = found;
        }

        private static void DestroyNow(Object target)
        {
            if (!target) return;
            if (target is GameObject go)
            {
                foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (b.awoken) Call(b, "OnDestroy");
                }
                go.transform.SetParentKeepLocal(null);
                MarkDestroyed(go);
            }
            else if (target is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b && b.awoken) Call(b, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform) MarkDestroyed(child.gameObject);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal double time;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        /// <summary>
        /// Time since startup is the game clock in this stub, so it stops between steps; in Unity
        /// it keeps counting real time.
        /// </summary>
        public static float realtimeSinceStartup => time;

        internal static void Set(float now, float delta, int frame)
        {
            time = now;
            deltaTime = delta;
            frameCount = frame;
        }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    /// <summary>The player's input, set by the start or a test for the coming frame.</summary>
    public static class Input
    {
        private static readonly List<Touch> touches = new List<Touch>();
        private static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        private static readonly bool[] mouseButtons = new bool[3];

        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        public static bool GetMouseButton(int button) => mouseButtons[button];

        public static void SetTouch(TouchPhase phase, Vector2 position) => touches.Add(new Touch { phase = phase, position = position });
        public static void SetKeyUp(KeyCode key) => keysUp.Add(key);
        public static void SetMouseButton(int button) => mouseButtons[button] = true;

        internal static void EndFrame()
        {
            touches.Clear();
            keysUp.Clear();
            Array.Clear(mouseButtons);
        }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3 }

    /// <summary>A GUI event, current during the OnGUI calls for it.</summary>
    public class Event
    {
        public EventType type;
        public int button;
        public Vector2 mousePosition;

        public static Event current { get; internal set; }
    }

    public enum RuntimePlatform { LinuxPlayer = 13, IPhonePlayer = 8, Android = 11 }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Every line that Debug logs, as in Unity.</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Fixed values in this stub; Unity reports the platform the player runs on and whether it
        /// is the editor.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;

        /// <summary>Set by Quit; the start ends on it.</summary>
        public static bool quitRequested { get; internal set; }

        /// <summary>
        /// Here quitting only sets the flag that the start checks; Unity's Quit ends the player.
        /// </summary>
        public static void Quit() => quitRequested = true;

        /// <summary>There is no renderer: writes a blank 1x1 placeholder PNG under that name.</summary>
        public static void CaptureScreenshot(string filename, int superSize) =>
            File.WriteAllBytes(filename, Convert.FromHexString(
                "89504E470D0A1A0A0000000D4948445200000001000000010802000000907753DE0000000C4944" +
                "4154789C63F8FFFF3F0005FE02FE0DEF46B80000000049454E44AE426082"));

        internal static void Log(string message, string stackTrace, LogType type)
        {
            Console.Error.WriteLine(message);
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(message?.ToString(), "", LogType.Log);
        public static void LogError(object message) => Application.Log(message?.ToString(), "", LogType.Error);
        public static void LogException(Exception e) => Application.Log(e.Message, e.ToString(), LogType.Exception);

        /// <summary>There is no renderer: draws nothing.</summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    /// <summary>There is no renderer: gizmos draw nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    /// <summary>Assets by name: what the scene registered, else null.</summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) => registry[path] = asset;

        public static T Load<T>(string path) where T : Object => registry.TryGetValue(path, out Object asset) ? asset as T : null;
    }
}

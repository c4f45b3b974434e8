// Stand-in for the Unity engine: the frame loop (Engine, the host's side), Time, Input,
// Application and Random. A plain replacement so that the game's scripts build and run outside
// Unity; the host registers the scenes, holds the input and calls Step once a frame.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Timer> timers = new List<Timer>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static int building;
        internal static int frame;
        internal static double now;
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Set by Application.Quit: the host ends its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Starts afresh in the named scene: time 0, time scale 1, no input.</summary>
        public static void Boot(string scene)
        {
            Clear();
            frame = 0;
            now = 0;
            Time.timeScale = 1;
            Time.deltaTime = 0;
            QuitRequested = false;
            Input.Hold(new Dictionary<string, float>());
            Input.EndFrame();
            SceneManager.LoadScene(scene);
            SceneManager.ApplyPending();
        }

        /// <summary>One frame of 0.02 s times Time.timeScale.</summary>
        public static void Step()
        {
            frame++;
            // Every frame lasts exactly 0.02 s times timeScale, and FixedUpdate runs once per
            // frame unless timeScale is 0. In Unity, frame length follows real time, and
            // FixedUpdate may run zero, one or several times a frame.
            Time.deltaTime = 0.02f * Time.timeScale;
            now += 0.02 * Time.timeScale;
            Input.BeginFrame();
            RunStarts();
            if (Time.timeScale > 0)
            {
                Each("FixedUpdate");
                Physics2D.Simulate(Time.deltaTime);
            }
            RunStarts();
            Each("Update");
            foreach (var routine in routines.ToArray())
                if (routines.Contains(routine) && frame >= routine.wakeFrame && now + 1e-6 >= routine.wakeTime)
                    routine.Advance();
            foreach (var timer in timers.ToArray())
                timer.Run();
            Each("LateUpdate");
            foreach (var obj in doomed.ToArray())
                obj.DestroyNow();
            doomed.Clear();
            SceneManager.ApplyPending();
            Input.EndFrame();
        }

        static void RunStarts()
        {
            foreach (var script in scripts.ToArray())
            {
                if (script.live && !script.started)
                {
                    script.started = true;
                    Send(script, "Start");
                }
            }
        }

        static void Each(string message)
        {
            foreach (var script in scripts.ToArray())
                if (script.live && script.started)
                    Send(script, message);
        }

        /// <summary>Destroys every object, as a scene change does.</summary>
        internal static void Clear()
        {
            foreach (var obj in objects.ToArray())
                if (obj.transform.parent == null)
                    obj.DestroyNow();
            objects.Clear();
            scripts.Clear();
            routines.Clear();
            timers.Clear();
            doomed.Clear();
            Physics2D.Clear();
        }

        /// <summary>Awake and OnEnable, in creation order, for the scripts of a scene just built.</summary>
        internal static void Wake()
        {
            foreach (var script in scripts.ToArray())
                script.Refresh();
        }

        internal static object Call(MonoBehaviour target, string name, object[] args)
        {
            var key = (target.GetType(), name, args.Length);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                for (var type = target.GetType(); method == null && type != null; type = type.BaseType)
                    foreach (var candidate in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (candidate.Name == name && candidate.GetParameters().Length == args.Length)
                            method = candidate;
                methods[key] = method;
            }
            if (method == null)
                return null;
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Log(e.InnerException);
                return null;
            }
        }

        /// <summary>A message to one script, if it has a method of that name.</summary>
        internal static void Send(MonoBehaviour target, string name, params object[] args)
        {
            Call(target, name, args);
        }

        /// <summary>A message to every running script of an object.</summary>
        internal static void SendToObject(GameObject target, string name, params object[] args)
        {
            foreach (var component in target.components.ToArray())
                if (component is MonoBehaviour script && script.live)
                    Send(script, name, args);
        }

        internal static void Schedule(Component owner, string name, float delay, float repeat, Action action)
        {
            timers.Add(new Timer { owner = owner, name = name, due = now + delay, repeat = repeat, action = action });
        }

        /// <summary>Unity logs a script's exception and goes on with the frame.</summary>
        internal static void Log(Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }

    internal class Timer
    {
        internal Component owner;
        internal string name;
        internal double due;
        internal float repeat;
        internal Action action;

        internal void Run()
        {
            if (!Engine.timers.Contains(this))
                return;
            if (!owner.IsAlive)
            {
                Engine.timers.Remove(this);
                return;
            }
            if (!owner.gameObject.activeInHierarchy || Engine.now + 1e-6 < due)
                return;
            if (repeat > 0)
                due += repeat;
            else
                Engine.timers.Remove(this);
            action();
        }
    }

    public static class Time
    {
        public static float time => (float)Engine.now;

        public static float deltaTime { get; internal set; }

        public static float timeScale { get; set; } = 1;
    }

    public enum KeyCode
    {
        UpArrow = 273,
        DownArrow = 274
    }

    /// <summary>Reads what the host holds this frame; a button is down only on the first frame of a press.</summary>
    public static class Input
    {
        static Dictionary<string, float> held = new Dictionary<string, float>();
        static HashSet<string> before = new HashSet<string>();
        static HashSet<string> down = new HashSet<string>();

        /// <summary>The host's side: the buttons, axes and keys held from the next frame on.</summary>
        public static void Hold(IDictionary<string, float> values)
        {
            held = new Dictionary<string, float>(values);
        }

        internal static void BeginFrame()
        {
            down = new HashSet<string>();
            foreach (var pair in held)
                if (pair.Value != 0 && !before.Contains(pair.Key))
                    down.Add(pair.Key);
        }

        internal static void EndFrame()
        {
            before = new HashSet<string>();
            foreach (var pair in held)
                if (pair.Value != 0)
                    before.Add(pair.Key);
        }

        /// <summary>
        /// Returns the held value at once, with no smoothing; in Unity, GetAxis eases keyboard axes
        /// toward their target over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => held.TryGetValue(axisName, out float value) ? value : 0f;

        public static bool GetButton(string buttonName) => GetAxis(buttonName) != 0;

        public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);

        public static bool GetKey(KeyCode key) => GetButton(key.ToString());
    }

    public static class Application
    {
        public static void Quit()
        {
            // Only sets the flag: the current frame runs to its end, and nothing stops until the
            // host ends its loop, whereas Unity's Quit closes the player.
            Engine.QuitRequested = true;
        }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static float value => (float)generator.NextDouble();

        public static void InitState(int seed)
        {
            generator = new System.Random(seed);
        }
    }
}

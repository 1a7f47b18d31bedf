// Stand-in for the game engine: the player loop. It keeps the objects of the game, wakes and
// starts their behaviours, hands them key events, runs coroutines on game time and writes the
// screen. It runs in real time (Run, keys from standard input) or stepped (Type and Advance).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        const BindingFlags kMethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static List<GameObject> objects = new List<GameObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static ConcurrentQueue<object> input = new ConcurrentQueue<object>();
        static volatile bool inputEnded;
        internal static int frameCount;
        internal static bool changed;
        internal static bool quit;

        public const float kFrameTime = 1f / 60f;

        /// <summary>Where the screen is written as a PNG; null or empty writes nothing.</summary>
        public static string screenPath = Environment.GetEnvironmentVariable("SCREEN_PNG") ?? "screen.png";

        /// <summary>The file that keeps PlayerPrefs.</summary>
        public static string prefsPath = Environment.GetEnvironmentVariable("PLAYER_PREFS") ?? "playerprefs.json";

        /// <summary>Errors thrown by the game's code; like the engine, the loop logs them and goes on.</summary>
        public static List<Exception> errors = new List<Exception>();

        /// <summary>
        /// A prefab template: Instantiate copies it, and it takes no part in the game itself.
        /// </summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name, true);
            go.template = true;
            return go;
        }

        public static void Reset()
        {
            objects.Clear();
            coroutines.Clear();
            input.Clear();
            errors.Clear();
            frameCount = 0;
            quit = false;
            Time.time = 0;
            Time.timeScale = 1;
        }

        internal static void add(GameObject go)
        {
            objects.Add(go);
            changed = true;
        }

        internal static void remove(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (var c in go.components)
                c.destroyed = true;
            stopCoroutines(go);
            foreach (var child in go.transform.children.ToArray())
                remove(child.gameObject);
            changed = true;
        }

        /// <summary>Calls Awake once on each behaviour of an active object in the game.</summary>
        internal static void wake(GameObject go)
        {
            if (!go.inGame)
                return;
            foreach (var c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed)
                {
                    mb.awoken = true;
                    call(mb, "Awake");
                }
            }
            foreach (var child in go.transform.children.ToArray())
                wake(child.gameObject);
            changed = true;
        }

        internal static MethodInfo findMethod(System.Type type, string methodName)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var m = t.GetMethod(methodName, kMethodFlags, null, System.Type.EmptyTypes, null);
                if (m != null)
                    return m;
            }
            return null;
        }

        static void call(MonoBehaviour mb, string methodName)
        {
            var m = findMethod(mb.GetType(), methodName);
            if (m == null)
                return;
            try
            {
                m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                report(e.InnerException);
            }
        }

        static void report(Exception e)
        {
            errors.Add(e);
            Console.Error.WriteLine(e);
        }

        /// <summary>The components of type T on the active objects in the game.</summary>
        internal static IEnumerable<T> live<T>() where T : Component
        {
            foreach (var go in objects.ToArray())
                if (go.inGame)
                    foreach (var c in go.components.ToArray())
                        if (c is T t && !c.destroyed)
                            yield return t;
        }

        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            if (owner.destroyed || !owner.gameObject.inGame)
            {
                c.stopped = true;
                return c;
            }
            coroutines.Add(c);
            step(c);
            return c;
        }

        /// <summary>
        /// Runs a coroutine up to its next yield and notes what it waits for. One stopped while it
        /// runs goes no further.
        /// </summary>
        static void step(Coroutine c)
        {
            while (!c.stopped)
            {
                bool more;
                try
                {
                    more = c.routine.MoveNext();
                }
                catch (Exception e)
                {
                    report(e);
                    stopCoroutines(x => x == c);
                    return;
                }
                if (!more)
                {
                    finish(c);
                    return;
                }
                if (c.stopped)
                    return;
                var y = c.routine.Current;
                c.resumeFrame = frameCount + 1;
                c.resumeTime = (y is WaitForSeconds w) ? Time.time + w.seconds : -1;
                c.waitingFor = (y is IEnumerator inner) ? startCoroutine(c.owner, inner, null) : y as Coroutine;
                if (c.waitingFor == null || !c.waitingFor.done)
                    return;
                c.waitingFor = null;
            }
        }

        static void finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            foreach (var w in coroutines.ToArray())
            {
                if (w.waitingFor == c && !w.stopped)
                {
                    w.waitingFor = null;
                    step(w);
                }
            }
        }

        internal static void stopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (match(c))
                {
                    c.stopped = true;
                    coroutines.Remove(c);
                }
            }
        }

        internal static void stopCoroutines(GameObject go)
        {
            stopCoroutines(c => c.owner.gameObject == go);
            foreach (var child in go.transform.children)
                stopCoroutines(child.gameObject);
        }

        /// <summary>
        /// Queues typed text: each character is a key (letters, space, newline as Return, DEL or
        /// backspace as Backspace, ESC as Escape). A line that starts with '/' works a UI control.
        /// </summary>
        public static void Type(string text)
        {
            bool lineStart = true;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (lineStart && ch == '/')
                {
                    int end = text.IndexOf('\n', i);
                    end = end < 0 ? text.Length : end;
                    input.Enqueue(text.Substring(i + 1, end - i - 1).Trim());
                    i = end;
                    continue;
                }
                lineStart = ch == '\n';
                var key = char.IsAsciiLetter(ch) ? KeyCode.A + (char.ToLowerInvariant(ch) - 'a')
                    : ch == ' ' ? KeyCode.Space
                    : ch == '\n' ? KeyCode.Return
                    : (ch == '\b' || ch == (char)127) ? KeyCode.Backspace
                    : ch == (char)27 ? KeyCode.Escape
                    : KeyCode.None;
                if (key != KeyCode.None)
                    input.Enqueue(key);
            }
        }

        static void deliver(EventType type, KeyCode key)
        {
            Event.current = new Event { type = type, keyCode = key };
            foreach (var mb in live<MonoBehaviour>())
                call(mb, "OnGUI");
            Event.current = null;
        }

        /// <summary>"/name value" sets a shown Slider, "/name" clicks a shown Button.</summary>
        static void useControl(string line)
        {
            var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var target = objects.Find(go => words.Length > 0 && go.name == words[0] && go.inGame);
            var slider = target?.GetComponent<UI.Slider>();
            var button = target?.GetComponent<UI.Button>();
            if (slider != null && words.Length > 1 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                slider.value = value;
            else if (button != null)
                button.onClick.Invoke();
            else
                Console.Error.WriteLine("no control shown for: /" + line);
        }

        /// <summary>
        /// One frame: Start for new behaviours, game time, key events to OnGUI, coroutines, then
        /// the screen if it changed.
        /// </summary>
        public static void Frame()
        {
            frameCount++;
            foreach (var mb in live<MonoBehaviour>())
            {
                if (mb.awoken && !mb.started)
                {
                    mb.started = true;
                    call(mb, "Start");
                }
            }
            Time.time += kFrameTime * Time.timeScale;
            while (input.TryDequeue(out var next))
            {
                if (next is string line)
                    useControl(line);
                else
                {
                    deliver(EventType.KeyDown, (KeyCode)next);
                    deliver(EventType.KeyUp, (KeyCode)next);
                }
            }
            foreach (var c in coroutines.ToArray())
                if (!c.stopped && !c.done && c.waitingFor == null && c.resumeFrame <= frameCount && Time.time >= c.resumeTime)
                    step(c);
            if (changed && !string.IsNullOrEmpty(screenPath))
                ScreenWriter.write(screenPath);
            changed = false;
        }

        /// <summary>Runs stepped: the given span of game time in fixed frames, without waiting.</summary>
        public static void Advance(float seconds)
        {
            for (int i = (int)Math.Round(seconds / kFrameTime); i > 0 && !quit; i--)
                Frame();
        }

        /// <summary>
        /// Runs in real time, about 60 frames a second with keys from standard input, until
        /// Application.Quit or the end of input.
        /// </summary>
        public static void Run()
        {
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                    Type(line + "\n");
                inputEnded = true;
            });
            reader.IsBackground = true;
            reader.Start();
            var clock = Stopwatch.StartNew();
            for (long frame = 1; !quit && !(inputEnded && input.IsEmpty); frame++)
            {
                Frame();
                var wait = (int)(frame * 1000 / 60 - clock.ElapsedMilliseconds);
                if (wait > 0)
                    Thread.Sleep(wait);
            }
        }
    }
}

// Stand-in for the Unity engine (not the engine itself): the frame loop with the behaviours'
// messages, destroys and coroutines, Time, Application, Debug and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace UnityEngine
{
    /// <summary>
    /// Time moves by a fixed 1/60 s of unscaled time in each frame the player runs, unlike Unity,
    /// where deltaTime follows the real length of a frame, so a wait of 1 s here passes in about 60
    /// frames however fast they run.
    /// </summary>
    public static class Time
    {
        internal const float FrameTime = 1f / 60f;
        public static float timeScale = 1f;
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public sealed class WaitForEndOfFrame { }

    /// <summary>A running routine: a stack of iterators, the innermost on top.</summary>
    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal int frame;
        internal float until;
        internal bool realtime, endOfFrame, done;

        internal bool Alive => !done && owner != null;

        internal bool Ready(bool endPhase)
        {
            if (endPhase || endOfFrame) return endPhase && endOfFrame;
            return Engine.Frame > frame && (realtime ? Time.unscaledTime : Time.time) >= until;
        }

        /// <summary>Runs to the next yield; a yielded iterator runs to its end before its caller goes on.</summary>
        internal void Step()
        {
            while (true)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Engine.LogException(e); done = true; return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                object y = top.Current;
                // A yielded Coroutine falls through to the plain case and resumes in the next
                // frame, unlike Unity, which waits for that coroutine to finish.
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                frame = Engine.Frame;
                endOfFrame = y is WaitForEndOfFrame;
                realtime = y is WaitForSecondsRealtime;
                until = y is WaitForSeconds s ? Time.time + s.seconds
                    : y is WaitForSecondsRealtime r ? Time.unscaledTime + r.seconds : 0f;
                return;
            }
        }
    }

    /// <summary>The scene and the frame loop that the player drives.</summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        internal static int Frame;
        internal static int? QuitCode;
        internal static TextWriter Out = Console.Out;
        internal static string Product = "Game";

        internal static void Reset(TextWriter output, string product)
        {
            Live.Clear(); behaviours.Clear(); coroutines.Clear(); destroys.Clear();
            Frame = 0; QuitCode = null; Out = output; Product = product;
            Time.timeScale = 1f; Time.time = Time.unscaledTime = Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Application.ClearLogHandlers();
            Input.Reset();
            GUI.Reset();
            Random.rng = new System.Random(0);
        }

        static Action Message(MonoBehaviour b, string name)
        {
            for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null) return (Action)Delegate.CreateDelegate(typeof(Action), b, m);
            }
            return null;
        }

        /// <summary>
        /// Only Awake is sent on attach, where Unity also sends OnEnable right after it; messages
        /// bind only as void methods with no parameters, while Unity also runs a Start that returns
        /// IEnumerator as a coroutine.
        /// </summary>
        internal static void Attach(MonoBehaviour b)
        {
            b.started = false;
            b.update = Message(b, "Update");
            b.lateUpdate = Message(b, "LateUpdate");
            b.onGUI = Message(b, "OnGUI");
            behaviours.Add(b);
            Send(Message(b, "Awake"));
        }

        static void Send(Action message)
        {
            if (message == null) return;
            try { message(); }
            catch (Exception e) { LogException(e); }
        }

        internal static void LogException(Exception e) =>
            Debug.Write(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static bool CoroutinesAlive => coroutines.Any(c => c.Alive);

        internal static void Destroy(Object obj, float delay)
        {
            if (!ReferenceEquals(obj, null)) destroys.Add((obj, Time.time + delay));
        }

        /// <summary>
        /// Removal sends no OnDisable or OnDestroy, which Unity sends to each destroyed behaviour.
        /// </summary>
        static void Remove(Object obj)
        {
            if (obj.destroyed) return;
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                go.transform.parent?.children.Remove(go.transform);
                go.transform.parent = null;
                Live.Remove(go);
                foreach (var c in go.components) c.destroyed = true;
                foreach (var child in go.transform.children.ToList()) Remove(child.gameObject);
            }
            else if (obj is Component c) c.gameObject.components.Remove(c);
        }

        static void Each(Func<MonoBehaviour, Action> message)
        {
            foreach (var b in behaviours.ToList())
                if (!b.destroyed && b.started) Send(message(b));
        }

        static void Resume(bool endPhase)
        {
            foreach (var c in coroutines.ToList())
                if (c.Alive && c.Ready(endPhase)) c.Step();
            coroutines.RemoveAll(c => !c.Alive);
        }

        /// <summary>One frame of 1/60 s unscaled time, in the engine's order of phases.</summary>
        internal static void RunFrame()
        {
            Frame++;
            Time.unscaledDeltaTime = Time.FrameTime;
            Time.deltaTime = Time.FrameTime * Time.timeScale;
            Time.unscaledTime += Time.unscaledDeltaTime;
            Time.time += Time.deltaTime;

            foreach (var b in behaviours.ToList())
            {
                if (b.destroyed || b.started) continue;
                b.started = true;
                Send(Message(b, "Start"));
            }
            Each(b => b.update);
            Resume(false);
            Each(b => b.lateUpdate);
            GUI.BeginFrame();
            Each(b => b.onGUI == null ? null : (Action)(() => { GUI.BeginCall(); b.onGUI(); }));
            Resume(true);

            var due = destroys.Where(d => d.at <= Time.time).ToList();
            destroys.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due) Remove(d.obj);
            behaviours.RemoveAll(b => b.destroyed);
        }

        internal static void Quit()
        {
            foreach (var b in behaviours.ToList())
                if (!b.destroyed) Send(Message(b, "OnApplicationQuit"));
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void ClearLogHandlers() => logMessageReceived = null;
        internal static void RaiseLog(string message, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(message, stackTrace, type);

        static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>A folder of the user's local application data, named for the game.</summary>
        public static string persistentDataPath =>
            Folder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), Engine.Product));

        public static string temporaryCachePath => Folder(Path.Combine(Path.GetTempPath(), Engine.Product));

        /// <summary>The frame ends, every behaviour gets OnApplicationQuit, and the player exits with this code.</summary>
        public static void Quit(int exitCode) => Engine.QuitCode = exitCode;
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message, Caller(), LogType.Log);
        public static void LogWarning(object message) => Write(message, Caller(), LogType.Warning);
        public static void LogError(object message) => Write(message, Caller(), LogType.Error);

        static string Caller() => new System.Diagnostics.StackTrace(2, true).ToString();

        internal static void Write(object message, string stackTrace, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Engine.Out.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.RaiseLog(text, stackTrace, type);
        }
    }

    /// <summary>Public fields only, nested lists and structs; System.Text.Json does the work.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json also handles dictionaries and top-level arrays, which Unity's
        /// JsonUtility does not serialize, and bad text throws JsonException where Unity throws
        /// ArgumentException.
        /// </summary>
        static JsonSerializerOptions Options(bool pretty) => new JsonSerializerOptions
        {
            IncludeFields = true,
            WriteIndented = pretty,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        if (info.Kind != JsonTypeInfoKind.Object) return;
                        foreach (var p in info.Properties.Where(p => !(p.AttributeProvider is FieldInfo)).ToList())
                            info.Properties.Remove(p);
                    }
                }
            }
        };

        static readonly JsonSerializerOptions compact = Options(false), indented = Options(true);

        public static string ToJson(object obj, bool prettyPrint) =>
            JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? indented : compact);

        /// <summary>A field missing from the text keeps its initial value; bad text throws.</summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, compact);
    }
}

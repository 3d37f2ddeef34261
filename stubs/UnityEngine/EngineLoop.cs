// Stand-in for the Unity engine: the player loop (EngineLoop, stand-in only), Time, Debug and scene loading.
// EngineLoop.Step() runs one frame of fixed length frameTime: FixedUpdate steps, Start, Update, coroutines,
// LateUpdate, end-of-frame coroutines, due Destroy calls, then a pending SceneManager.LoadScene.
// While sceneBuilder builds a scene, Awake/OnEnable wait until it returns (Unity wakes a scene's objects once all
// are loaded and wired). Time is simulated: realtimeSinceStartup and unscaledTime advance by frameTime per Step,
// time by frameTime*timeScale.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float frameTime = 1f / 60f;
        public static Action<string> sceneBuilder;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static string pendingScene;
        internal static int fixedSteps;
        internal static bool building;

        public static IEnumerable<GameObject> AllObjects() { return objects.Where(g => !g.destroyed).ToArray(); }

        static void Each(string msg)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.isOn && b.started && !b.destroyed) b.Send(msg);
        }

        static void Starts()
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b.isOn && !b.started && !b.destroyed) b.RunStart();
            }
        }

        static void Resume(Coroutine.Wait phase)
        {
            foreach (Coroutine c in coroutines.ToArray()) if (c.Ready(phase)) c.Resume();
            coroutines.RemoveAll(c => c.done);
        }

        public static void Step()
        {
            Time.dt = frameTime * Time.timeScale;
            Time.t += Time.dt;
            Time.ut += frameTime;
            Time.frameCount++;
            Starts();
            while (Time.ft + Time.fixedDeltaTime <= Time.t)
            {
                Time.ft += Time.fixedDeltaTime;
                fixedSteps++;
                Time.inFixed = true;
                Each("FixedUpdate");
                Resume(Coroutine.Wait.Fixed);
                Time.inFixed = false;
            }
            Starts();
            Each("Update");
            Resume(Coroutine.Wait.Frame);
            Each("LateUpdate");
            Resume(Coroutine.Wait.EndOfFrame);
            ProcessDestroys();
            Input.EndFrame();
            if (pendingScene != null) { string s = pendingScene; pendingScene = null; LoadSceneNow(s); }
        }

        static void ProcessDestroys()
        {
            while (true)
            {
                var due = destroyQueue.Where(d => d.Value <= Time.time).ToList();
                if (due.Count == 0) break;
                destroyQueue.RemoveAll(d => due.Contains(d));
                foreach (var d in due) d.Key.DestroyNow();
            }
            Compact();
        }

        static void Compact()
        {
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed || b.go == null || b.go.destroyed);
        }

        public static void LoadSceneNow(string name)
        {
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.transform.parent == null && !g.keepOnLoad) g.DestroyNow();
            Compact();
            SceneManager.active = new Scene(name);
            building = true;
            try { sceneBuilder?.Invoke(name); }
            finally { building = false; }
            foreach (GameObject g in objects.ToArray())
                if (!g.destroyed && g.transform.parent == null) g.SyncTree();
        }

        public static void Reset()
        {
            foreach (Coroutine c in coroutines) c.done = true;
            foreach (GameObject g in objects) { g.destroyed = true; foreach (Component c in g.comps) c.destroyed = true; }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            Time.t = Time.ut = Time.ft = 0;
            Time.dt = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            Input.Clear();
            SceneManager.active = new Scene("");
        }
    }

    public static class Time
    {
        internal static double t, ut, ft;
        internal static float dt;
        internal static bool inFixed;
        public static float time { get { return (float)(inFixed ? ft : t); } }
        public static float deltaTime { get { return inFixed ? fixedDeltaTime : dt; } }
        public static float unscaledTime { get { return (float)ut; } }
        /// <summary>
        /// This is always the fixed frameTime once a frame has run, where Unity reports the real
        /// time the last frame took.
        /// </summary>
        public static float unscaledDeltaTime { get { return Time.frameCount > 0 ? EngineLoop.frameTime : 0f; } }
        public static float realtimeSinceStartup { get { return (float)ut; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static void Write(LogType type, object message)
        {
            string s = message == null ? "Null" : message.ToString();
            if (type == LogType.Log) Console.WriteLine(s);
            else Console.Error.WriteLine(type + ": " + s);
            Application.Raise(s, type);
        }
        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is ignored here, and in the other overloads that take one; Unity uses
        /// it to link the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogException(Exception e) { Write(LogType.Exception, e); }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Holds only a name; Unity's Scene also exposes a build index, path, load state and root
    /// objects.
    /// </summary>
    public struct Scene
    {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name { get { return sceneName ?? ""; } }
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene("");
        public static Scene GetActiveScene() { return active; }
        /// <summary>
        /// Accepts any name without checking it, where Unity logs an error for a scene that is not
        /// in the build settings.
        /// </summary>
        public static void LoadScene(string sceneName) { EngineLoop.pendingScene = sceneName; }
    }
}

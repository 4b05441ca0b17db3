// Stand-in for the Unity engine's runtime services: Application, Time, Debug, Resources,
// PlayerPrefs (in memory), Screen and the small value types the project uses. The paths, version,
// isEditor and reachability are settable by the host.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string mDataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        private static string mStreamingAssetsPath;
        private static string mPersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-persistent");

        public static event LogCallback logMessageReceived;

        public static event Action quitting;

        public static string dataPath { get => mDataPath; set => mDataPath = value; }

        public static string streamingAssetsPath { get => mStreamingAssetsPath ?? mDataPath + "/StreamingAssets"; set => mStreamingAssetsPath = value; }

        public static string persistentDataPath { get => mPersistentDataPath; set => mPersistentDataPath = value; }

        public static string version { get; set; } = "1.0.0";

        public static bool isEditor { get; set; }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>
        /// Only raises quitting; the process keeps running. A Unity player would exit here.
        /// </summary>
        public static void Quit() => quitting?.Invoke();

        /// <summary>No browser here: the address is logged.</summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static float mLastFrame;

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        public static float deltaTime { get; private set; }

        internal static void Advance()
        {
            float now = realtimeSinceStartup;
            deltaTime = now - mLastFrame;
            mLastFrame = now;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine("[" + type + "] " + text);
            // Listeners always get an empty stack trace here. Unity passes the stack trace of the
            // log call.
            Application.Raise(text, "", type);
        }
    }

    public static class Resources
    {
        /// <summary>
        /// The file &lt;dataPath&gt;/Resources/&lt;path&gt;.&lt;any extension&gt;: a TextAsset holds its text, a
        /// ScriptableObject is read from JSON of its public fields, another type is a blank placeholder.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            // Only the single folder dataPath/Resources is searched. Unity merges every Resources
            // folder found anywhere under Assets.
            string full = Path.Combine(Application.dataPath, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
            {
                if (Path.GetFileNameWithoutExtension(file) != Path.GetFileName(full)) continue;
                return AssetFactory.Create<T>(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
            }
            return null;
        }
    }

    internal static class AssetFactory
    {
        private static readonly System.Text.Json.JsonSerializerOptions json = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };

        public static T Create<T>(string name, byte[] bytes) where T : Object
        {
            Object asset;
            if (typeof(T).IsAssignableFrom(typeof(TextAsset))) asset = new TextAsset(bytes);
            else if (typeof(ScriptableObject).IsAssignableFrom(typeof(T))) asset = (Object)System.Text.Json.JsonSerializer.Deserialize(bytes, typeof(T), json);
            else asset = (Object)Activator.CreateInstance(typeof(T));
            asset.name = name;
            return (T)asset;
        }
    }

    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static bool HasKey(string key) => values.ContainsKey(key);

        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static void SetString(string key, string value) => values[key] = value;

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

        public static void SetInt(string key, int value) => values[key] = value;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed size here. Unity reports the real window or display resolution.
        /// </summary>
        public static int width => 1920;

        public static int height => 1080;
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public static Vector3 zero => new Vector3();
    }
}

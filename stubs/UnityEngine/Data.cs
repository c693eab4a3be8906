// Stand-in for Unity: time, keys, logging, the data folders, saved preferences, resources, file loads
// and the Android bridge (which cannot run here: it logs each call and answers the default).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        /// <summary>
        /// Fixed at 0.02 with no setter, unlike Unity, where fixedDeltaTime can be set.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = 0;
            time = 0;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        None, Escape, Return, Space, UpArrow, DownArrow, LeftArrow, RightArrow
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) { return Engine.keysHeld.Contains(key); }
        /// <summary>True during the frame after the key was released.</summary>
        public static bool GetKeyUp(KeyCode key) { return Engine.keysUp.Contains(key); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        /// <summary>
        /// Both draw methods do nothing here, whereas Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } = Path.Combine(Path.GetTempPath(), "stickwar");
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static event Action quitting;

        /// <summary>Saves the preferences, tells the quitting listeners, and asks the host to stop.</summary>
        public static void Quit()
        {
            // Only the quitting event is raised; Unity also sends OnApplicationQuit to the
            // scripts, which this stub never does.
            PlayerPrefs.Save();
            quitting?.Invoke();
            quitting = null;
            Engine.QuitRequested = true;
        }
    }

    /// <summary>Kept in PlayerPrefs.json in the persistent data folder.</summary>
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Data
        {
            get
            {
                if (store == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return store;
            }
        }

        internal static void Unload() { store = null; }

        public static bool HasKey(string key)
        {
            return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0) { return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { return Data.floats.TryGetValue(key, out float v) ? v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Data.ints[key] = value; }
        public static void SetFloat(string key, float value) { Data.floats[key] = value; }
        public static void SetString(string key, string value) { Data.strings[key] = value; }

        public static void Save()
        {
            if (store == null)
                return;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(store));
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class ResourceRequest : AsyncOperation { }

    /// <summary>Returns the assets the host registered under a path, or null.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return Engine.assets.TryGetValue(path, out Object asset) ? asset as T : null;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            // No asset is loaded and the request is done at once, while Unity loads the asset in
            // the background and exposes it on the request.
            return new ResourceRequest { isDone = true };
        }
    }

    /// <summary>Reads a local file.</summary>
    public sealed class WWW : IDisposable
    {
        public WWW(string url)
        {
            // Only local paths are read, synchronously, and isDone is already true; Unity's WWW
            // also fetches over the network, asynchronously.
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            if (File.Exists(path))
                bytes = File.ReadAllBytes(path);
            else
            {
                bytes = new byte[0];
                Debug.LogError("Couldn't open file " + path);
            }
            isDone = true;
        }

        public byte[] bytes { get; private set; }
        public bool isDone { get; private set; }
        public void Dispose() { }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1280 by 720 here, unlike Unity, which reports the real screen or window size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public class AndroidJavaObject : IDisposable
    {
        public void Dispose() { }
    }

    /// <summary>The Android side cannot run here: each call is logged and answers the default.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Debug.Log(string.Format("[Android] {0}.{1}({2})", className, methodName, string.Join(", ", args)));
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            CallStatic(methodName, args);
            return default(T);
        }
    }
}

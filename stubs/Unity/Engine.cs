/*
 * Stand-in for the Unity engine's player loop and its static services (Time, Debug, Application,
 * Resources, PlayerPrefs, JsonUtility): only what the project calls. Engine is not a Unity class:
 * it is the host's part, which runs one frame at a time and ends the program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();

        /// <summary>True when no coroutine is running, so nothing is under way.</summary>
        public static bool IsIdle
        {
            get { return !Behaviours.Any(b => b.Coroutines.Any(c => !c.Done && !c.Stopped)); }
        }

        private static IEnumerable<MonoBehaviour> Behaviours
        {
            get { return Objects.Where(o => o.activeSelf).SelectMany(o => o.Components).OfType<MonoBehaviour>().ToList(); }
        }

        /// <summary>Runs one frame: Start before a script's first Update, Update, then the coroutines.</summary>
        public static void RunFrame()
        {
            Time.NextFrame();
            foreach (var behaviour in Behaviours.Where(b => !b.Started && b.gameObject.activeSelf))
            {
                behaviour.Started = true;
                behaviour.InvokeMessage("Start");
            }
            foreach (var behaviour in Behaviours.Where(b => b.Started && b.gameObject.activeSelf))
                behaviour.InvokeMessage("Update");
            foreach (var behaviour in Behaviours)
            {
                foreach (var coroutine in behaviour.Coroutines.ToList())
                    coroutine.Step();
                behaviour.Coroutines.RemoveAll(c => c.Done || c.Stopped);
            }
        }

        /// <summary>Sets an Inspector field, as a scene does.</summary>
        public static void SetSerializedField(Object target, string field, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException("No field " + field + " on " + target.GetType().Name);
        }

        /// <summary>Ends the program: destroys every object and saves PlayerPrefs.</summary>
        public static void Quit()
        {
            foreach (var gameObject in Objects.ToList())
                gameObject.Destroy();
            Objects.Clear();
            PlayerPrefs.Save();
        }
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup { get { return (float)Clock.Elapsed.TotalSeconds; } }

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static int frameCount { get; private set; }

        internal static void NextFrame()
        {
            var now = realtimeSinceStartup;
            deltaTime = frameCount == 0 ? 0f : now - time;
            time = now;
            frameCount++;
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }

        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }

        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
    }

    public static class Application
    {
        /// <summary>The folder set by UNITY_PERSISTENT_DATA_PATH, else one under the temporary folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Path.GetTempPath(), "RalviTra");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static class Resources
    {
        public static void UnloadUnusedAssets() { }
    }

    /// <summary>Keeps its values in a JSON file in Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> _values;
        private static string _file;

        private static Dictionary<string, string> Values
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (file != _file)
                {
                    _file = file;
                    _values = File.Exists(file)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
                        : new Dictionary<string, string>();
                }
                return _values;
            }
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value) { Values[key] = value; }

        public static void Save()
        {
            if (_values != null)
                File.WriteAllText(_file, JsonSerializer.Serialize(_values));
        }
    }

    /// <summary>Hands on to System.Text.Json with public fields, as Unity serializes them.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, Options); }

        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), Options); }
    }
}

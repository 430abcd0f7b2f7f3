// Stand-in for Unity's Application, Time, PlayerPrefs and Debug (UnityEngine): a simulated clock and one data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>
        /// Every data path lies under one folder in the system temp directory, created on first
        /// use; Unity picks a per-application folder by platform.
        /// </summary>
        static string _dataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "racer-data")).FullName;

        internal static string DataPath
        {
            get => _dataPath;
            set
            {
                _dataPath = Path.GetFullPath(value);
                Directory.CreateDirectory(_dataPath);
            }
        }

        public static string persistentDataPath => DataPath;
        public static string temporaryCachePath => Directory.CreateDirectory(Path.Combine(DataPath, "cache")).FullName;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);

        /// <summary>
        /// Only sets Engine.QuitRequested; Unity's Quit closes the player.
        /// </summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Time
    {
        internal const float FrameStep = 1f / 60f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        /// <summary>
        /// Each frame adds exactly 1/60 s, whatever real time passes, and realtimeSinceStartup
        /// follows it; Unity measures real elapsed time.
        /// </summary>
        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameStep;
            unscaledTime += FrameStep;
            deltaTime = FrameStep * timeScale;
            time += deltaTime;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;

        static string FilePath => Path.Combine(Application.DataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values =>
            _values ??= File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();

        static void Set(string key, object value)
        {
            Values[key] = value;
            // Each change rewrites the file at once; Unity holds changes in memory until Save or
            // quit.
            Save();
        }

        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) ? (T)System.Convert.ChangeType(v, typeof(T)) : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public class Logger
    {
        public bool logEnabled = true;
    }

    public static class Debug
    {
        public static readonly Logger unityLogger = new Logger();

        static void Write(LogType type, object message)
        {
            if (!unityLogger.logEnabled) return;
            var line = (type == LogType.Log ? "" : type + ": ") + message;
            if (type == LogType.Log) Console.WriteLine(line);
            else Console.Error.WriteLine(line);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}

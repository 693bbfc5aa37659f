// Stand-in for the Unity engine, not Unity itself: log, JSON, platform, layers, and the bridge to the
// Android activity, whose Java side is stood in for by fields kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        internal static readonly RuntimePlatform machinePlatform =
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer
            : RuntimePlatform.LinuxPlayer;

        // This machine's platform, unless the host makes it Android.
        public static RuntimePlatform platform { get; set; } = machinePlatform;

        public static string persistentDataPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d");
    }

    public struct LayerMask
    {
        static string[] layers;

        /// <summary>The layer's number in the project's ProjectSettings/TagManager.asset; -1 for an unknown name.</summary>
        public static int NameToLayer(string layerName)
        {
            layers ??= File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset"))
                .SkipWhile(line => line.Trim() != "layers:").Skip(1)
                .Select(line => line.Trim().TrimStart('-').Trim()).ToArray();
            return Array.IndexOf(layers, layerName);
        }
    }

    public class AndroidJavaObject
    {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public AndroidJavaObject(string className)
        {
        }

        public void Set<T>(string fieldName, T val) => fields[fieldName] = val;

        public T Get<T>(string fieldName) => fields.TryGetValue(fieldName, out var val) ? (T)val : default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        // The static fields of each class, by its name.
        static readonly Dictionary<string, AndroidJavaObject> classes = new Dictionary<string, AndroidJavaObject>();

        readonly AndroidJavaObject statics;

        public AndroidJavaClass(string className) : base(className)
        {
            if (!classes.TryGetValue(className, out statics))
                classes[className] = statics = new AndroidJavaObject(className);
        }

        public T GetStatic<T>(string fieldName) => statics.Get<T>(fieldName);

        public void SetStatic<T>(string fieldName, T val) => statics.Set(fieldName, val);
    }
}

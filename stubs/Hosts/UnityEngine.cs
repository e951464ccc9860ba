// Stand-in for the Unity engine: only the members that the module calls. A player of the OS it
// runs on, not the editor; a test may set isEditor and platform.
using System;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer,
        WindowsPlayer,
        LinuxPlayer
    }

    public static class Application
    {
        public static bool isEditor { get; set; }

        public static RuntimePlatform platform { get; set; } =
            OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer
            : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Unity quits at the end of the frame, so Quit only records the request and the caller goes on.
        /// </summary>
        public static bool IsQuitRequested { get; set; }

        public static void Quit()
        {
            IsQuitRequested = true;
            Debug.Log("Application.Quit() requested");
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    /// <summary>
    /// Serializes public fields, as Unity's JsonUtility does.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }

    public class ScriptableObject
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}

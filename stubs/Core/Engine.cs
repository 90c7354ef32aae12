// Stand-in for the Unity engine (not Unity's code): time, screen, application, logging, clipboard and
// the serialization attributes that src/ calls. Time advances by the frames PlayerLoop runs.
using System;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float deltaTime => unscaledDeltaTime * timeScale;
        public static float realtimeSinceStartup { get; private set; }
        public static float time { get; private set; }

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            unscaledDeltaTime = frameTime;
            realtimeSinceStartup += frameTime;
            time += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            frameCount = 0;
            unscaledDeltaTime = 0;
            realtimeSinceStartup = 0;
            time = 0;
        }
    }

    public struct Resolution
    {
        public int width;
        public int height;

        public override string ToString() => $"{width} x {height}";
    }

    /// <summary>The stand-in's display: one monitor whose modes are listed in resolutions.</summary>
    public static class Screen
    {
        /// <summary>
        /// Width and height stay at zero until SetResolution is called. Unity reports the real
        /// window size from the start.
        /// </summary>
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; private set; }

        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1920, height = 1080 },
            new Resolution { width = 2560, height = 1080 },
            new Resolution { width = 2560, height = 1440 },
        };

        /// <summary>
        /// The new size takes effect immediately in this stub. Unity applies a resolution change
        /// only once the current frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static bool isPlaying => true;
        public static string productName => "Galnefen";
        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "0.0";

        /// <summary>The stand-in opens nothing; it keeps the last URL for the host to read.</summary>
        public static string lastOpenedURL { get; private set; }

        public static void OpenURL(string url) => lastOpenedURL = url;

        /// <summary>
        /// This stub only raises quitting, and the program keeps running. Unity also shuts the
        /// player down.
        /// </summary>
        public static void Quit() => quitting?.Invoke();

        internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        internal static void Reset()
        {
            logMessageReceived = null;
            quitting = null;
            lastOpenedURL = null;
            GUIUtility.systemCopyBuffer = null;
        }
    }

    /// <summary>Every message goes to Application.logMessageReceived, which is where the engine's console reads it.</summary>
    public static class Debug
    {
        public static void Log(object message, Object context = null) => Application.Log(message?.ToString(), Environment.StackTrace, LogType.Log);
        public static void LogWarning(object message, Object context = null) => Application.Log(message?.ToString(), Environment.StackTrace, LogType.Warning);
        public static void LogError(object message, Object context = null) => Application.Log(message?.ToString(), Environment.StackTrace, LogType.Error);
        public static void LogException(Exception exception, Object context = null) => Application.Log($"{exception.GetType().Name}: {exception.Message}", exception.StackTrace, LogType.Exception);
    }

    public static class GUIUtility
    {
        /// <summary>
        /// The text is held in memory only and never reaches the system clipboard, unlike Unity.
        /// </summary>
        public static string systemCopyBuffer { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MultilineAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Placeholder: src/ imports this namespace and calls nothing in it.</summary>
    public static class Assert
    {
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>Placeholder: src/ imports this namespace and calls nothing in it.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}

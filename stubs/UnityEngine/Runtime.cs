// Stand-in for Unity's runtime services: Time, Debug (logging), Application, Screen, Input, SystemInfo and the
// exception types, written from the game's calls. Time is advanced by Engine.Step.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Time
    {
        internal static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_FixedTime, s_TimeScale = 1f, s_FixedDeltaTime = 0.02f;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedTime => s_FixedTime;
        public static float fixedDeltaTime => s_FixedDeltaTime;
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Math.Max(0f, value); }
        // Real time: grows within a frame with the wall clock, and by at least one frame time per frame.
        static readonly System.Diagnostics.Stopwatch s_Wall = System.Diagnostics.Stopwatch.StartNew();
        static double s_RealBase, s_FrameWallStart;
        public static float realtimeSinceStartup => (float)(s_RealBase + s_Wall.Elapsed.TotalSeconds - s_FrameWallStart);
        internal static void AdvanceRealtime(float frameTime)
        {
            double now = s_Wall.Elapsed.TotalSeconds;
            s_RealBase += Math.Max(frameTime, now - s_FrameWallStart);
            s_FrameWallStart = now;
        }
        public static int frameCount => s_FrameCount;
        public static float timeSinceLevelLoad => s_Time - Engine.s_LevelLoadTime;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class Debug
    {
        /// <summary>
        /// This is always true here, whereas Unity reports true only in the Editor and in
        /// development builds.
        /// </summary>
        public static bool isDebugBuild => true;

        internal static void Write(LogType type, string message, string stackTrace)
        {
            var line = type == LogType.Log ? message : type + ": " + message;
            if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) line += Environment.NewLine + stackTrace;
            Console.WriteLine(line);
            Application.RaiseLog(message, stackTrace ?? "", type);
        }

        public static void Log(object message) => Write(LogType.Log, Str(message), "");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message), "");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, Str(message), Environment.StackTrace);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", Environment.StackTrace); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, Str(message), Environment.StackTrace); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static string Str(object message) => message == null ? "Null" : message is Object o && !o ? "null" : message.ToString();
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
        English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hungarian = 18,
        Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26,
        Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34,
        Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            // like Unity, logMessageReceived runs on the main thread only: logs from other threads are handed to the loop
            if (Engine.OnMainThread) Deliver(condition, stackTrace, type);
            else Engine.RunOnMainThread(() => Deliver(condition, stackTrace, type));
        }

        static void Deliver(string condition, string stackTrace, LogType type)
        {
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            catch (Exception e) { Console.WriteLine("Exception in a log handler: " + e); }
        }

        /// <summary>
        /// Application.isPlaying and the other fixed values below ignore the real machine here,
        /// whereas Unity reports the actual platform, version, identifier, language and network
        /// state.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string version => "1.0.0";
        public static string identifier => "com.braronia.game";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;

        static string s_PersistentDataPath;
        /// <summary>
        /// The path comes from the UNITY_PERSISTENT_DATA_PATH environment variable or from a
        /// per-process temp folder, and is created on first read, whereas Unity gives a fixed
        /// per-application folder chosen by platform.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(p)) p = Path.Combine(Path.GetTempPath(), "unity-persistent-" + Environment.ProcessId);
                    Directory.CreateDirectory(p);
                    s_PersistentDataPath = p;
                }
                return s_PersistentDataPath;
            }
        }
        public static string temporaryCachePath { get { var p = Path.Combine(persistentDataPath, "Cache"); Directory.CreateDirectory(p); return p; } }
        public static string dataPath => Path.Combine(Engine.RepoRoot, "Assets");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (Engine.QuitRequested) return;
            Engine.QuitRequested = true;
            Engine.SendApplicationQuit();
        }
        /// <summary>
        /// The URL is only recorded in a list here, unlike Unity, which hands it to the system to
        /// open.
        /// </summary>
        public static void OpenURL(string url) => Engine.OpenedUrls.Add(url);
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => width + " x " + height;
    }

    public class Screen
    {
        // a landscape phone (the title scene turns the screen to LandscapeLeft)
        public static int width => 1920;
        public static int height => 1080;
        public static float dpi => 420f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
    }

    public enum KeyCode { None = 0, Escape = 27, Backslash = 92, R = 114, Home = 278, F1 = 282, LeftControl = 306 }

    // No device input on this machine: no key or button is ever pressed.
    /// <summary>
    /// Keyboard and mouse as a device would report them: a caller presses a key or a mouse button (Press, Click) and
    /// it reads as down, held and released during the next frame only; the pointer stays where the last click put it.
    /// </summary>
    public class Input
    {
        static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        static readonly HashSet<int> s_Buttons = new HashSet<int>();
        static bool s_Hooked;
        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool GetKey(KeyCode key) => s_Keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Keys.Contains(key);
        /// <summary>
        /// GetKeyUp is true in the same frame as GetKeyDown here, unlike Unity, where a key reads
        /// as released only in the frame after it was let go. The same holds for the mouse buttons.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => s_Keys.Contains(key);
        public static bool GetMouseButtonDown(int button) => s_Buttons.Contains(button);
        public static bool GetMouseButtonUp(int button) => s_Buttons.Contains(button);
        public static int touchCount => 0;
        static readonly Gyroscope s_Gyro = new Gyroscope();
        public static Gyroscope gyro => s_Gyro;

        /// <summary>Presses key for the next frame.</summary>
        public static void Press(KeyCode key) { Hook(); s_Keys.Add(key); }

        /// <summary>Clicks mouse button at a screen position, down and up within the next frame.</summary>
        public static void Click(int button, Vector3 position) { Hook(); mousePosition = position; s_Buttons.Add(button); }

        static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            Engine.FrameEnded += () => { s_Keys.Clear(); s_Buttons.Clear(); };
        }
    }

    public class SystemInfo
    {
        public static bool supportsGyroscope => false;
        /// <summary>
        /// This is always true here, and IsFormatSupported is always false, whereas Unity asks the
        /// graphics device about each format.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
        // no GPU: optional high-precision formats are reported unsupported
        public static bool IsFormatSupported(UnityEngine.Experimental.Rendering.GraphicsFormat format, UnityEngine.Experimental.Rendering.FormatUsage usage) => false;
    }
}

// Stand-in for the Tencent Bugly crash-reporting agent (BuglyAgent, global namespace): a plain stand-in
// with no reporting; the log callback it is given receives Unity's log messages once enabled.
using UnityEngine;

public static class BuglyAgent
{
    public delegate void LogCallbackDelegate(string condition, string stackTrace, LogType type);

    static LogCallbackDelegate callback;
    static bool hooked;

    public static string UserId { get; private set; }

    public static void ConfigDebugMode(bool enable) { }
    public static void InitWithAppId(string appId) { }
    public static void EnableExceptionHandler() { }
    public static void ConfigDefault(string channel, string version, string user, long delay) { UserId = user; }
    public static void SetUserId(string userId) { UserId = userId; }

    /// <summary>Passes each Unity log message to the handler (null stops it).</summary>
    public static void RegisterLogCallback(LogCallbackDelegate handler)
    {
        callback = handler;
        if (!hooked && handler != null)
        {
            hooked = true;
            Application.logMessageReceived += (c, s, t) => callback?.Invoke(c, s, t);
        }
    }
}

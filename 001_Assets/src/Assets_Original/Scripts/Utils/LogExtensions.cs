/*
 * Extension methods let a string, or any object for errors, log itself through
 * Builtin.Log.Debugger with the same tag and enable defaults.
 */
namespace Builtin
{
    /// 直接在消息上打日志（转 Builtin.Log.Debugger）
    public static class LogExtensions
    {
        public static void InfoLog(this string message, string tag = "I", bool enable = true) =>
            Log.Debugger.Info(message, tag, enable);

        public static void WarnLog(this string message, string tag = "W", bool enable = true) =>
            Log.Debugger.Warning(message, tag, enable);

        public static void ErrorLog(this object message, string tag = "E", bool enable = true) =>
            Log.Debugger.Error(message, tag, enable);
    }
}

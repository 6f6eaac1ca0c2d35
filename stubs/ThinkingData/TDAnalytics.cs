// Stand-in for the ThinkingData Analytics SDK v3 (ThinkingData.Analytics): no network; every call is
// recorded in memory (TDAnalytics.Recorded) so runs and tests can see what was tracked.
using System;
using System.Collections.Generic;

namespace ThinkingData.Analytics
{
    public enum TDMode { NORMAL = 0, DEBUG = 1, DEBUG_ONLY = 2 }

    [Flags]
    public enum TDAutoTrackEventType
    {
        None = 0, AppStart = 1 << 0, AppEnd = 1 << 1, AppCrash = 1 << 4, AppInstall = 1 << 5,
        AppSceneLoad = 1 << 6, AppSceneUnload = 1 << 7, All = AppStart | AppEnd | AppInstall | AppCrash | AppSceneLoad | AppSceneUnload
    }

    public class TDConfig
    {
        public string appId;
        public string serverUrl;
        public TDMode mode = TDMode.NORMAL;
        public TDConfig(string appId, string serverUrl) { this.appId = appId; this.serverUrl = serverUrl; }
    }

    /// <summary>The SDK's component and static API; calls are kept in Recorded (name, properties).</summary>
    public class TDAnalytics : UnityEngine.MonoBehaviour
    {
        public struct Call
        {
            public string Name;
            public Dictionary<string, object> Properties;
            public override string ToString() => Name;
        }

        static readonly List<Call> recorded = new List<Call>();
        public static IReadOnlyList<Call> Recorded => recorded;
        public static TDConfig Config { get; private set; }
        public static string DistinctId { get; private set; }
        public static string AccountId { get; private set; }
        public static TDAutoTrackEventType AutoTrack { get; private set; }
        public static readonly Dictionary<string, object> SuperProperties = new Dictionary<string, object>();
        public static readonly Dictionary<string, object> UserProperties = new Dictionary<string, object>();

        static void Record(string name, Dictionary<string, object> p)
        {
            lock (recorded) recorded.Add(new Call { Name = name, Properties = p == null ? null : new Dictionary<string, object>(p) });
        }

        public static void Init(TDConfig config) { Config = config; }
        /// <summary>No time server is asked: the device clock is used.</summary>
        public static void CalibrateTimeWithNtp(string ntpServer) { }
        /// <summary>
        /// Only stores the flags and ignores properties; the real SDK then tracks app start, end
        /// and the other chosen events by itself, and none of those appear in Recorded.
        /// </summary>
        public static void EnableAutoTrack(TDAutoTrackEventType events, Dictionary<string, object> properties = null, string appId = "") { AutoTrack = events; }
        public static void SetDistinctId(string distinctId, string appId = "") { DistinctId = distinctId; }
        public static void Login(string account, string appId = "") { AccountId = account; }

        public static void Track(string eventName, string appId = "") => Record(eventName, null);
        /// <summary>
        /// Records only the given properties; the real SDK also merges the super properties into
        /// each tracked event, which Recorded here does not include.
        /// </summary>
        public static void Track(string eventName, Dictionary<string, object> properties, string appId = "") => Record(eventName, properties);

        public static void SetSuperProperties(Dictionary<string, object> superProperties, string appId = "")
        {
            if (superProperties == null) return;
            foreach (var kv in superProperties) SuperProperties[kv.Key] = kv.Value;
        }

        public static void UserSet(Dictionary<string, object> properties, string appId = "")
        {
            if (properties == null) return;
            foreach (var kv in properties) UserProperties[kv.Key] = kv.Value;
            Record("user_set", properties);
        }
    }
}

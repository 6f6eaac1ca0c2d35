using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CoreKit.Config
{
    /// <summary>Which agent a feature (account, pay, ad, special) uses on each platform.</summary>
    [Serializable]
    public abstract class AgentConfig
    {
        /// <summary>The Unity-side agent chosen (an UnityAccountAgent / UnityPayAgent / UnityAdAgent / UnitySpecialAgent value).</summary>
        public abstract Enum unityAgentEnum { get; }

        [JsonProperty] public AndroidAgentInfo androidAgent;

        [JsonProperty] public IOSAgentInfo iOSAgent;

        [JsonProperty] public List<PCAgentInfo> pcSdks;
    }

    [Serializable]
    public class IOSAgentInfo
    {
        [JsonProperty] public IOSAgentType iOSAgent;
    }

    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum IOSAgentType
    {
        None
    }

    [Serializable]
    public class PCAgentInfo
    {
        [JsonProperty] public PCAgentType pcAgent;
    }

    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum PCAgentType
    {
        None
    }
}

namespace CoreKit.Config
{
    public static class DeclareCodeExtensions
    {
        /// <summary>The values as C# attribute arguments: enum values qualified by their type, strings quoted.</summary>
        public static string ToCode<T>(this IEnumerable<T> values)
        {
            if (values == null) return string.Empty;
            var parts = new List<string>();
            foreach (var value in values)
            {
                if (value is Enum) parts.Add($"{typeof(T).Name}.{value}");
                else if (value is string text) parts.Add("\"" + text.Replace("\"", "\\\"") + "\"");
                else parts.Add(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            }

            return string.Join(", ", parts);
        }
    }
}

/*
 * Real-name verification results deserialized with Newtonsoft.Json and kept from stripping by
 * Preserve. The general form reports an integer age, while the Vietnamese form carries the
 * birthday as a raw string instead.
 */
namespace BraroNia.Idcheck.V1
{
    /// <summary>
    /// 实名信息
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    public class UserIdentity
    {
        [Newtonsoft.Json.JsonProperty("userId")] public long UserId { get; set; }
        [Newtonsoft.Json.JsonProperty("verified")] public bool Verified { get; set; }
        [Newtonsoft.Json.JsonProperty("age")] public int Age { get; set; }
    }

    /// <summary>
    /// 越南实名信息
    /// </summary>
    [UnityEngine.Scripting.Preserve]
    public class VNUserIdentity
    {
        [Newtonsoft.Json.JsonProperty("userId")] public long UserId { get; set; }
        [Newtonsoft.Json.JsonProperty("verified")] public bool Verified { get; set; }
        [Newtonsoft.Json.JsonProperty("birthday")] public string Birthday { get; set; }
    }
}

/*
 * JSON data types that Newtonsoft.Json maps to and from the passport service's login, profile,
 * logout and server-status messages, using the camelCase names in JsonProperty. Preserve keeps
 * them from being stripped by Unity's code stripping, since they are reached only through
 * reflection. InternalRateReply carries an integer status whose known values SettingStatus lists,
 * with StatusCodeMapException for a code outside them. PasswordAuthUpdateInput serializes only its
 * non-null fields, so a request changes just what was set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace BraroNia.Services.UserAuthService
{
    /// <summary>
    /// 通行证登录的返回：用户、资料、玩家、会话与附加信息(如 ban-info)
    /// </summary>
    [Preserve]
    public partial class LoginReply
    {
        [JsonProperty("user")] public LoginUser User { get; set; }
        [JsonProperty("userProfile")] public UserProfile UserProfile { get; set; }
        [JsonProperty("player")] public Player Player { get; set; }
        [JsonProperty("session")] public SessionInfoLite Session { get; set; }
        [JsonProperty("isNewPlayer")] public bool IsNewPlayer { get; set; }
        [JsonProperty("isNewUser")] public bool IsNewUser { get; set; }
        [JsonProperty("isFirstCreatePhoneNumber")] public bool IsFirstCreatePhoneNumber { get; set; }
        /// <summary>
        /// Initialized so Details is non-null unless the JSON sends an explicit null.
        /// </summary>
        [JsonProperty("details")] public Dictionary<string, string> Details { get; set; } = new Dictionary<string, string>();
    }

    [Preserve]
    public partial class LoginUser
    {
        [JsonProperty("userId")] public long UserId { get; set; }
    }

    [Preserve]
    public partial class UserProfile
    {
        [JsonProperty("id")] public long Id { get; set; }
        [JsonProperty("accountName")] public string AccountName { get; set; }
        [JsonProperty("email")] public string Email { get; set; }
        [JsonProperty("phone")] public string Phone { get; set; }
        [JsonProperty("isEmailValidated")] public bool IsEmailValidated { get; set; }
        /// <summary>
        /// Defaults to zero seconds when the JSON has no createdAt.
        /// </summary>
        [JsonProperty("createdAt")] public Timestamp CreatedAt { get; set; } = new Timestamp();
        [JsonProperty("googlePlay")] public GooglePlayProfile GooglePlay { get; set; }
        [JsonProperty("apple")] public AppleProfile Apple { get; set; }
        [JsonProperty("nativeUserInfo")] public NativeUserInfo NativeUserInfo { get; set; }
    }

    [Preserve]
    public partial class Timestamp
    {
        [JsonProperty("seconds")] public long Seconds { get; set; }

        /// <summary>
        /// Seconds since the Unix epoch, so 0 gives the epoch itself; values outside
        /// DateTimeOffset's range throw ArgumentOutOfRangeException.
        /// </summary>
        public DateTimeOffset ToDateTimeOffset() => DateTimeOffset.FromUnixTimeSeconds(Seconds);
    }

    [Preserve]
    public partial class Player
    {
        /// <summary>
        /// The JSON nests "player" inside "player". C# forbids a member with its enclosing class's
        /// name, hence Player_.
        /// </summary>
        [JsonProperty("player")] public PlayerInfo Player_ { get; set; } = new PlayerInfo();
    }

    [Preserve]
    public partial class PlayerInfo
    {
        [JsonProperty("id")] public long Id { get; set; }
        [JsonProperty("betaAccess")] public bool BetaAccess { get; set; }
        [JsonProperty("banned")] public bool Banned { get; set; }
        [JsonProperty("remainingBanTime")] public long RemainingBanTime { get; set; }
    }

    [Preserve]
    public partial class SessionInfoLite
    {
        [JsonProperty("token")] public string Token { get; set; }
        [JsonProperty("loginBy")] public int LoginBy { get; set; }
    }

    [Preserve]
    public partial class GooglePlayProfile
    {
        [JsonProperty("playerId")] public string PlayerId { get; set; }
    }

    [Preserve]
    public partial class NativeUserInfo
    {
        [JsonProperty("channelUserId")] public string ChannelUserId { get; set; }
    }

    [Preserve]
    public partial class LegacyGateway
    {
        [JsonProperty("address")] public string Address { get; set; }
    }

    [Preserve]
    public partial class LogoutReply
    {
        [JsonProperty("success")] public bool Success { get; set; }
    }

    /// <summary>
    /// 内部开放比例(服务器状态)：status 为 SettingStatus 的值，0 表示可进入
    /// </summary>
    [Preserve]
    public partial class InternalRateReply
    {
        [JsonProperty("internalRate")] public int Internal_rate { get; set; }
        [JsonProperty("status")] public int Status { get; set; }
    }

    public enum SettingStatus
    {
        /// <summary>
        /// These integers must match the server's status values; 0 means the server can be entered.
        /// </summary>
        Ok = 0,
        ServerClosed = 1,
        VersionDiscard = 2,
        NoClient = 3,
        PlayerAccessDenied = 4
    }

    public class StatusCodeMapException : Exception
    {
        /// <summary>
        /// The message embeds the unmapped code for diagnosis.
        /// </summary>
        public StatusCodeMapException(int code) : base($"unknown setting status {code}")
        {
        }
    }
}

namespace BraroNia.Services.UserAuthService
{
    /// <summary>
    /// 账密账号需要更新的信息(为空的字段不更新)
    /// </summary>
    [Preserve]
    public partial class PasswordAuthUpdateInput
    {
        /// <summary>
        /// Null fields are left out of the JSON entirely, while an empty string is still sent as a
        /// value.
        /// </summary>
        [JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)] public string Email { get; set; }
        [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)] public string Phone { get; set; }
        [JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)] public string Password { get; set; }
    }
}

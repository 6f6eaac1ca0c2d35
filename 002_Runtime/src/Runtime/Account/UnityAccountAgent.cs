/*
 * Enumerates account agents, serialized to JSON by name. The attributes on a member list the SDK
 * bundles, SDK parameter keys, Android agents and manifest values that choosing it requires.
 */
using CoreKit.Sdk;
using CoreKit.Agent;

namespace CoreKit.Config
{
    /// <summary>
    /// 账号接口枚举值, 对应新后台账套管理里的账号账套,同样此枚举值定义只允许新管理框架管理
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum UnityAccountAgent
    {
        /// <summary>
        /// Set to -1 so the first real member, AndroidAccountAgent, takes the value 0.
        /// </summary>
        Unspecified = -1,
        // 没有中括号代表所有包类型都可选
        AndroidAccountAgent,
        
        [RequireUnitySdk(UnitySdkType.IOSAccount)]
        [RequireAndroid(AndroidAgentType.None)]
        IOSAccountAgent,

        [RequireAndroid(AndroidAgentType.None)]
        EmptyAccountAgent,

        [RequireUnitySdk(UnitySdkType.GooglePlayGames)]
        [RequireSdkParam("app_id", "web_client_id")]
        [RequireAndroid(AndroidAgentType.None)]
        [ManifestValue("gms_app_id")]
        GooglePlayAccountAgent,

        ShangYouAccountAgent,

        [RequireUnitySdk(UnitySdkType.TapTap)]
        [RequireSdkParam("client_id")]
        TapTapAccountAgent,

        [RequireUnitySdk(UnitySdkType.SteamAccount)]
        SteamAccountAgent,

        [RequireUnitySdk(UnitySdkType.FaceBookAgent)]
        [RequireAndroid(AndroidAgentType.None)]
        FaceBookAccountAgent,
    }
}

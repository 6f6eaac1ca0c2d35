/*
 * Enumerates ad agents in the same scheme as the account enum: JSON by name, with requirements
 * declared per member through attributes. Values are implicit, so inserting a member renumbers
 * every member after it.
 */
using CoreKit.Sdk;
using CoreKit.Agent;

namespace CoreKit.Config
{
    /// <summary>
    /// 广告接口枚举值, 对应新后台账套管理里的广告账套,同样此枚举值定义只允许新管理框架管理
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum UnityAdAgent
    {
        /// <summary>
        /// The -1 value keeps AndroidAdAgent at 0.
        /// </summary>
        Unspecified = -1,
        //没有中括号代表所有包类型都可选
        AndroidAdAgent,

        [RequireAndroid(AndroidAgentType.None)]
        EmptyAdAgent, // Android版取消广告功能 or 继续Android广告功能

        [RequireUnitySdk(UnitySdkType.TradPlusIOS)]
        [RequireAndroid(AndroidAgentType.None)]
        [ManifestValue("GADApplicationIdentifier")]
        [RequireSdkParam("tradplus_appid", "gromore_appid")]
        TradPlusIOSAdAgent,

        /// <summary>
        /// Requires two SDK bundles, one SDK parameter, two fixed manifest values and one
        /// placeholder key; it is the only member carrying ManifestPlaceholders.
        /// </summary>
        [RequireUnitySdk(UnitySdkType.TradPlusGooglePlay, UnitySdkType.UMP)]
        [RequireAndroid(AndroidAgentType.None)]
        [RequireSdkParam("tradplus_appid")]
        [ManifestValue("admob_appid", "applovin_sdk_key")]
        [ManifestPlaceholders("fb_appid")]
        TradPlusGooglePlayAdAgent,

        [RequireUnitySdk(UnitySdkType.ToBidiOS)]
        [RequireAndroid(AndroidAgentType.None)]
        [RequireSdkParam("tobid_appid")]
        ToBidIOSAdAgent,

        [RequireUnitySdk(UnitySdkType.ToBidAndroidCN)]
        [RequireAndroid(AndroidAgentType.None)]
        [RequireSdkParam("tobid_appid")]
        ToBidAndroidAdAgent,

        [RequireUnitySdk(UnitySdkType.ToBidAndroidGlobal, UnitySdkType.UMP)]
        [RequireAndroid(AndroidAgentType.None)]
        [RequireSdkParam("tobid_appid")]
        [ManifestValue("admob_appid")]
        ToBidGooglePlayAdAgent,

        [RequireUnitySdk(UnitySdkType.ToBidiOSGlobal, UnitySdkType.UMP)]
        [RequireAndroid(AndroidAgentType.None)]
        [RequireSdkParam("tobid_appid")]
        [ManifestValue("GADApplicationIdentifier")]
        ToBidIOSGlobalAdAgent,

        /// <summary>
        /// ShangYouAdAgent and Game4399AdAgent carry no attributes; they are the agents required by
        /// the ShangYou and Game4399 entries of UniversalSdkType.
        /// </summary>
        ShangYouAdAgent,
        Game4399AdAgent,

        [RequireUnitySdk(UnitySdkType.TradPlusAndroid)]
        [RequireAndroid(AndroidAgentType.None)]
        [RequireSdkParam("tradplus_appid")]
        TradPlusAndroidAdAgent,
    }
}

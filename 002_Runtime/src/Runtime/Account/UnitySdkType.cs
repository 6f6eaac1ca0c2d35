/*
 * Lists the Unity SDK types; RequireAppParam and RequireAppParamResXML on a member name the app
 * parameters or resource XML keys it needs. Values are implicit, and Unity stores enum fields such
 * as UnitySdkConfig.sdkType by number, so inserting a member mid-list changes what existing assets
 * read back. JSON uses names instead.
 */
using CoreKit.Agent;
using CoreKit.Sdk;

namespace CoreKit.Config
{
    /// <summary>
    /// 此枚举定义声明在 unitySdkInfos 中的bundle, 需要注意这里的枚举值并不仅限于bundle的构建 
    /// 枚举对应Unity工程下这个文件:Assets/Scripts/Gradle/StreamingAssets/AssetBundles/UnitySdkType 
    /// 详细如何配置具体例子查看: EnableGooglePayConfig
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum UnitySdkType
    {
        /// <summary>
        /// Has the value 0, so an unset sdkType reads as None.
        /// </summary>
        None,

        [RequireAppParam("bugly_appid")]
        Bugly,

        TradPlusGooglePlay,
        UnityIAP,

        GooglePlayGames,
        IOSAccount,
        TradPlusAndroid,
        TradPlusIOS,
        ThinkingAnalytics,
        
        [RequireAppParam("ktplay_appkey", "ktplay_appsecret")]
        KTPlay,

        ToBidAndroidCN,
        ToBidAndroidGlobal,
        ToBidiOS,
        TapTap,
        SteamAccount,
        SteamPay,

        [RequireAppParam("privacyUrl")]
        NewPrivacy,

        [RequireAppParam("bytedance_appId", "bytedance_channel")]
        BytedanceAnalyse,

        PDNS,
        AndroidOAID,
        ToBidiOSGlobal,
        UMP,

        [RequireAppParam("fb_app_id", "fb_app_secret")]
        FaceBookAgent, // 登录类型
        FaceBookSDK,  // 功能
        FirebaseCrashlytics,
        
        [RequireAppParam("gt_appId", "gt_appKey", "gt_appSecret")]
        GTPush,
        
        [RequireAppParamResXML("gcm_defaultSenderId", "google_api_key", "google_app_id", "google_crash_reporting_api_key",
            "google_storage_bucket", "project_id")]
        FirebaseAnalytics,
    }
}

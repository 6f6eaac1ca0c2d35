/*
 * Numbers every Android agent kind. Values are grouped in blocks of a hundred per channel: 01 is
 * the account agent and 02 is usually pay, while 03 and 04 switch between special and ad from
 * block to block. The attributes attach string arrays of parameter keys to members. ManifestValue
 * and ManifestPlaceholders name a subset of the keys listed by RequireSdkParam.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CoreKit.Config
{
    /// <summary>
    /// 中台内部维护手机sdk目前的支持情况
    /// 具体对于不同渠道的具体sdk中台内部维护，外部调用
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AndroidAgentType
    {
        /// <summary>
        /// As the default of the enum, 0 is what an unset field or a missing JSON value reads as.
        /// </summary>
        None                   = 0,
        
        /// <summary>
        /// A single value outside the channel blocks.
        /// </summary>
        IOS                    = 100,

        /// <summary>
        /// Account, pay and special at 201 to 203.
        /// </summary>
        GoogleAccount          = 201,
        GooglePlayPay          = 202,
        GooglePlaySpecial      = 203,
        
        TapTapAccount          = 301,
        
        /// <summary>
        /// Declared out of numeric order: TapTapSpecial is 303 and PingXXPay below it is 302.
        /// Source order does not matter because every value is explicit.
        /// </summary>
        [RequireSdkParam(
            new string[]{"appId", "clientId", "clientToken"})]
        TapTapSpecial          = 303,

        PingXXPay              = 302,
        
        /// <summary>
        /// Only scheme, of the three required keys, is also named in ManifestValue.
        /// </summary>
        [RequireSdkParam(new string[]{"scheme", "appId", "appName"})]
        [ManifestValue(new[] { "scheme"})]
        KuaiShouAccount        = 701,
        KuaiShouPay            = 702,
        KuaiShouSpecial        = 703,

        [RequireSdkParam(
            new string[]{"appId", "appKey", "serverId", "serverName", "merchantId"})]
        BiliBiliAccount        = 801,
        BiliBiliPay            = 802,
        BiliBiliSpecial        = 803,

        /// <summary>
        /// A single value with no sibling roles.
        /// </summary>
        GamePop                = 900,
        
        /// <summary>
        /// Here 1003 is the ad agent and 1004 the special agent.
        /// </summary>
        [RequireSdkParam(
            new string[]{"szApplyNo", "szPublishKey", "szMerchNo"})]
        SamSungAccount         = 1001,
        SamSungPay             = 1002,
        SamSungAd              = 1003,
        SamSungSpecial         = 1004,
        
        [RequireSdkParam(
            new string[]{"appId", "notifyUrl", "isLandScape"})]
        GourdAccount           = 1101,
        GourdPay               = 1102,
        GourdSpecial           = 1103,
        
        ShangYouAccount        = 1201,
        ShangYouPay            = 1202,
        ShangYouSpecial        = 1203,
        /// <summary>
        /// ShangYou puts special at 03 and ad at 04, the reverse of the block above and of
        /// HuaWei's.
        /// </summary>
        ShangYouAd             = 1204,
        
        Game4399Account        = 1301,
        Game4399Pay            = 1302,
        Game4399Special        = 1303,
        Game4399Ad             = 1304,

        HuaWeiAccount          = 1401,
        HuaWeiPay              = 1402,
        /// <summary>
        /// Like SamSung, Ad is 03 and Special is 04.
        /// </summary>
        HuaWeiAd               = 1403,
        HuaWeiSpecial          = 1404,

        [RequireSdkParam(
            new string[]{"appKey", "cpId"})]
        LianYun233Account      = 1501,
        LianYun233Pay          = 1502,
        LianYun233Special      = 1503,
        
        /// <summary>
        /// Both required keys are also named in ManifestValue.
        /// </summary>
        [RequireSdkParam(new string[]{"miGameAppId", "miGameAppKey"})]
        [ManifestValue(new string[]{"miGameAppId", "miGameAppKey"})]
        XiaoMiAccount          = 1701,
        XiaoMiPay              = 1702,
        XiaoMiSpecial          = 1703,
        XiaoMiAd               = 1704,
        
        [RequireSdkParam(new string[]{"gameKey", "isLandscape"})]
        HeZi4399Account        = 1801,
        HeZi4399Pay            = 1802,
        HeZi4399Special        = 1803,
        HeZi4399Ad             = 1804,
        
        /// <summary>
        /// ucScheme is listed both as a required key and in ManifestPlaceholders.
        /// </summary>
        [RequireSdkParam(
            new string[]{"gameId", "isLandscape", "ucScheme"})]
        [ManifestPlaceholders( new[]{ "ucScheme"})]
        UCAccount              = 1901,
        UCPay                  = 1902,
        UCSpecial              = 1903,
        UCAd                   = 1904,
        
        /// <summary>
        /// This block has only account and pay, at 2001 and 2002.
        /// </summary>
        [RequireSdkParam(
            new string[]{"app_id", "screen_orientation", "union_mode", "debug_mode", "osdk_type"})]
        ByteDanceAccount       = 2001,
        ByteDancePay           = 2002,

        [RequireSdkParam(
            new string[]{"appId", "appKey"})]
        Game7723Account        = 2101,
        Game7723Pay            = 2102,
        Game7723Special        = 2103,
        
        [RequireSdkParam(
            new string[]{"appId", "appKey", "isLandscape"})]
        BaiDuAccount           = 2201,
        BaiDuPay               = 2202,
        BaiDuSpecial           = 2203,
        
        /// <summary>
        /// app_id is both required and named in ManifestPlaceholders.
        /// </summary>
        [RequireSdkParam(
            new string[]{"app_id"})]
        [ManifestPlaceholders(new[] { "app_id"})]
        MuMuAccount            = 2301,
        MuMuPay                = 2302,
        MuMuSpecial            = 2303,
    }
}

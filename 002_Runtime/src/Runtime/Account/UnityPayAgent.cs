/*
 * Enumerates pay agents, serialized to JSON by name, with optional attributes naming the Android
 * agents, SDK bundles or SDK parameters each one needs. There is no Unspecified member, so
 * AndroidPayAgent holds 0 and is the value of an unset field.
 */
using CoreKit.Sdk;
using CoreKit.Agent;

namespace CoreKit.Config
{
    /// <summary>
    /// 支付接口枚举值, 对应新后台账套管理里的支付账套,同样此枚举值定义只允许新管理框架管理
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum UnityPayAgent
    {
        //没有中括号代表所有包类型都可选
        AndroidPayAgent,

        [RequireAndroid(AndroidAgentType.None)]
        EmptyPayAgent,

        [RequireAndroid(AndroidAgentType.GooglePlayPay)]
        GooglePlayPayAgent,

        [RequireAndroid(AndroidAgentType.BiliBiliPay)]
        BiliBiliPayAgent,

        [RequireAndroid(AndroidAgentType.None)]
        [RequireUnitySdk(UnitySdkType.UnityIAP)]
        UnityIAPAgent,

        Game4399PayAgent,

        /// <summary>
        /// The only member here that requires an SDK parameter, the "payway" key.
        /// </summary>
        [RequireSdkParam("payway")] 
        PingXXPayAgent,

        [RequireUnitySdk(UnitySdkType.SteamPay)]
        SteamPayAgent,

        ShangYouPayAgent,

        UCPayAgent,

        Game7723PayAgent,

        ByteDancePayAgent,

        KuaiShouPayAgent,
        
        [RequireAndroid(AndroidAgentType.None)]
        PayerMaxPayAgent,
        
        BaiDuPayAgent,
        
        GlobalAggregationAgent,
        
        [RequireAndroid(AndroidAgentType.None)]
        VvAgent,

        HuaWeiPayAgent
    }
}

/*
 * Enumerates account and distribution channel types with explicit numbers, so a member can be
 * added anywhere without renumbering the others. JSON uses the names. Attributes on a member list
 * the account, pay, ad, special and Android agents the channel requires, and members without
 * attributes require nothing through them. The numbers 7 and 20 are unused, and separate ranges
 * begin at 1000 and 2000.
 */
using CoreKit.Agent;

namespace CoreKit.Config
{
    /// <summary>
    /// 全渠道类型, 可建立同一个账套分发到各个渠道
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum UniversalSdkType
    {
        /// <summary>
        /// Has the value zero, so an unset field reads as Unknown.
        /// </summary>
        Unknown = 0,
        AccountName = 1,
        Phone = 2,
        Email = 3,
        Carrier = 4,
        SMS = 5,

        /// <summary>
        /// Requires only Android agents, one for account and one for pay, and no Unity-side agent.
        /// </summary>
        [RequireAndroid(AndroidAgentType.GourdAccount, AndroidAgentType.GourdPay)]
        HuLuXia = 6,

        [RequireAccount(UnityAccountAgent.GooglePlayAccountAgent)]
        [RequirePay(UnityPayAgent.UnityIAPAgent, UnityPayAgent.GooglePlayPayAgent)]
        [RequireAndroid(AndroidAgentType.None, AndroidAgentType.GooglePlayPay)]
        Google = 8,

        AppleGameCenter = 9,
        Steam = 10,
        Guest = 11,

        [RequirePay(UnityPayAgent.UnityIAPAgent)]
        [RequireAccount(UnityAccountAgent.IOSAccountAgent)]
        [RequireAndroid(AndroidAgentType.None)]
        Apple = 12,

        [RequirePay(UnityPayAgent.BiliBiliPayAgent)]
        BiliBili = 13,

        /// <summary>
        /// The only channel that requires account, pay and ad agents together.
        /// </summary>
        [RequireAccount(UnityAccountAgent.ShangYouAccountAgent)]
        [RequirePay(UnityPayAgent.ShangYouPayAgent)]
        [RequireAd(UnityAdAgent.ShangYouAdAgent)]
        ShangYou = 14,

        [RequirePay(UnityPayAgent.Game4399PayAgent)]
        [RequireAd(UnityAdAgent.Game4399AdAgent)]
        Game4399 = 15,

        [RequirePay(UnityPayAgent.GooglePlayPayAgent)]
        [RequireAccount(UnityAccountAgent.GooglePlayAccountAgent)]
        GooglePlay = 16,

        /// <summary>
        /// The only member that requires a special agent, matching the TapTapSpecial Android agent
        /// listed beside it.
        /// </summary>
        [RequireAndroid(AndroidAgentType.TapTapAccount, AndroidAgentType.TapTapSpecial)]
        [RequireSpecial(UnitySpecialAgent.TapTapSpecialAgent)]
        TapTap = 17,

        SamSung = 18,

        [RequireAndroid(AndroidAgentType.LianYun233Account, AndroidAgentType.LianYun233Pay, AndroidAgentType.LianYun233Special)]
        LianYun233 = 19,

        [RequireAndroid(AndroidAgentType.KuaiShouAccount, AndroidAgentType.KuaiShouPay, AndroidAgentType.KuaiShouSpecial)]
        KuaiShou = 21,

        /// <summary>
        /// XiaoMi, UC and HeZi4399 each list four Android agent types, and each set includes an ad
        /// agent.
        /// </summary>
        [RequireAndroid(AndroidAgentType.XiaoMiAccount, AndroidAgentType.XiaoMiPay, AndroidAgentType.XiaoMiSpecial, AndroidAgentType.XiaoMiAd)]
        XiaoMi = 22,

        [RequirePay(UnityPayAgent.UCPayAgent)]
        [RequireAndroid(AndroidAgentType.UCAccount, AndroidAgentType.UCPay, AndroidAgentType.UCSpecial, AndroidAgentType.UCAd)]
        UC = 23,

        [RequireAndroid(AndroidAgentType.HeZi4399Account, AndroidAgentType.HeZi4399Pay, AndroidAgentType.HeZi4399Special, AndroidAgentType.HeZi4399Ad)]
        HeZi4399 = 24,

        [RequirePay(UnityPayAgent.ByteDancePayAgent)]
        [RequireAndroid(AndroidAgentType.ByteDanceAccount, AndroidAgentType.ByteDancePay)]
        ByteDance = 25,

        [RequirePay(UnityPayAgent.Game7723PayAgent)]
        [RequireAndroid(AndroidAgentType.Game7723Account, AndroidAgentType.Game7723Pay, AndroidAgentType.Game7723Special)]
        Game7723 = 26,

        [RequireAndroid(AndroidAgentType.BaiDuAccount, AndroidAgentType.BaiDuPay, AndroidAgentType.BaiDuSpecial)]
        [RequirePay(UnityPayAgent.BaiDuPayAgent)]
        BaiDu = 27,

        [RequirePay(UnityPayAgent.GlobalAggregationAgent)]
        [RequireAndroid(AndroidAgentType.None)]
        GlobalAggregation = 28,

        [RequireAccount(UnityAccountAgent.FaceBookAccountAgent)]
        FaceBook = 29,

        [RequireAndroid(AndroidAgentType.MuMuAccount, AndroidAgentType.MuMuPay, AndroidAgentType.MuMuSpecial)]
        MuMu = 30,
        
        Fusion = 31,
        
        [RequirePay(UnityPayAgent.HuaWeiPayAgent)]
        [RequireAndroid(AndroidAgentType.HuaWeiAccount,AndroidAgentType.HuaWeiPay,AndroidAgentType.HuaWeiSpecial)]
        HuaWei = 32,

        /// <summary>
        /// The 1000 range holds Pingxx, PayerMax and Vv, each of which requires a pay agent; Pingxx
        /// also needs an Android pay agent.
        /// </summary>
        [RequirePay(UnityPayAgent.PingXXPayAgent)]
        [RequireAndroid(AndroidAgentType.PingXXPay)]
        Pingxx = 1000,
        
        [RequirePay(UnityPayAgent.PayerMaxPayAgent)]
        PayerMax = 1001,
        
        [RequirePay(UnityPayAgent.VvAgent)]
        Vv = 1002,

        // grant and pay kinds of the distro config (see ConfigSchemaHelper.RuleNameConverter)
        NativeAccount = 2000,
        /// <summary>
        /// No member in the 2000 range carries requirement attributes.
        /// </summary>
        PasswordAccount = 2001,
        NoAccount = 2002,
        NativePay = 2003,
        NoPay = 2004,
    }
}

using System;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    [Serializable]
    [Preserve]
    public enum LoginType
    {
        Unknown,
        /// <summary>
        /// 账户名
        /// </summary>
        AccountName,

        /// <summary>
        /// 电话
        /// </summary>
        Phone,

        /// <summary>
        /// Email
        /// </summary>
        Email,

        /// <summary>
        /// 运营商
        /// </summary>
        Carrier,

        /// <summary>
        /// Sms
        /// </summary>
        Sms,

        /// <summary>
        /// 携动账号登录
        /// </summary>
        HuLuXia,

        /// <summary>
        /// Google 登录
        /// </summary>
        Google = 8,

        /// <summary>
        /// AppleGameCenter
        /// </summary>
        AppleGameCenter,

        /// <summary>
        /// Steam 登录
        /// </summary>
        Steam,

        /// <summary>
        /// 访客登录
        /// </summary>
        Guest,

        /// <summary>
        /// Apple 账户登录
        /// </summary>
        Apple,
        BiliBili,
        ShangYou,
        Game4399,
        GooglePlay,
        TapTap,
        SamSung,
        LianYun233,
        MoMoYu,
        KuaiShou,
        XiaoMi,
        UC,
        HeZi4399,
        ByteDance,
        Game7723,
        BaiDu,
        FaceBook,
        MuMu,
        Fusion,
        HuaWei

    }
}

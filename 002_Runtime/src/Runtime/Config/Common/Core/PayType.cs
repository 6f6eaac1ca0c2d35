/*
 * Enumerates payment providers with implicit numbers counting up from 0, so inserting a member
 * shifts every later value.
 */
using System;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    [Serializable]
    [Preserve]
    public enum PayType
    {
        /// <summary>
        /// Unknown is 0, the value of an unset PayType.
        /// </summary>
        Unknown,
        PingXX,
        HuLuXia,
        Steam,
        Game4399,
        ShangYou,
        GooglePlay,
        AppleIAP,
        BiliBili,
        SamSung,
        LianYun233,
        MoMoYu,
        KuaiShou,
        XiaoMi,
        HeZi4399,
        UC,
        ByteDance,
        Game7723,
        BaiDu,
        PayerMax,
        GlobalAggregation,
        HuaWei,
        MuMu
    }
}

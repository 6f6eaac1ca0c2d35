/*
 * Numbers the pay SDK kinds. Every value is explicit except HuluXia, which follows PingXX and so
 * equals 2.
 */
using UnityEngine;

namespace CoreKit.Agent
{
    /// <summary>
    /// 中台内部维护手机sdk目前的支持情况
    /// 具体对于不同渠道的具体sdk中台内部维护，外部调用
    /// </summary>
    public enum SkuPayType
    {
        PingXX = 1,
        HuluXia /* 支付宝反扫 */,
        Steam = 3,
        _4399 = 4,
        ShangYou = 5,
        GooglePlay = 6,
        AppleIAP = 7,
        BiliBili = 8,
        _233 = 9,
        XiaoMi = 10,
        MoMoYu = 11,
        HeZi4399 = 12,
        UC = 13,
        _7723 = 14,
        ByteDance = 15,
        KuaiShou = 16,
        BaiDu = 17,
        PayerMax = 18,
        Vv = 19,
        MuMu = 20,
        HuaWei = 21,
    }
}

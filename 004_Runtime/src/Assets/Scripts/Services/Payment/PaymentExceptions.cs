namespace BraroNia.Services.Accounts.Features
{
    using System;

    /// <summary>
    /// 支付模块未就绪(渠道支付 SDK 未加载或加载失败)
    /// </summary>
    public class PaymentModuleNotReadyException : Exception
    {
        public PaymentModuleNotReadyException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// 拉取商品列表过于频繁，被限流
    /// </summary>
    public class ListSkuThrottledException : Exception
    {
    }
}

namespace BraroNia.Services.Accounts.Features
{
    /// <summary>
    /// 购买失败原因
    /// </summary>
    public enum PurchaseErrorKind
    {
        CreateOrderRequestError, // 创建订单失败
        VerifyError,             // 校验支付失败
        InvalidOrderState,       // 订单状态不对
    }

    /// <summary>
    /// 查询订单失败原因
    /// </summary>
    public enum QueryOrderErrorKind
    {
        UnknowError, // 未知错误
    }
}

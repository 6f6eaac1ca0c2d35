namespace BraroNia.Services.Accounts.Features {
	using BraroNia.Payment.V1;
	using Core;

	/// <summary>
	/// 失败原因
	/// </summary>
	public enum ClaimOrderErrorKind
	{
		UnknownError,       // 未知错误
		OrderAlreadyClaimed,// 订单已领取
		SkuNotFound,        // sku 未找到
		InvalidArguments,   // 参数列表有误
		OrderNotFound,      // 订单没找到
		OrderNotClaimable,  // 订单未发完
		OrderClosed,        // 订单关闭
		UnknowError = UnknownError,
		NotOwnByThisAccount,
	}
	
	/// <summary>
	/// 领取订单的返回响应
	/// </summary>
	public class ClaimOrderResult : Result<global::BraroNia.Payment.V1.Order, Failure<ClaimOrderErrorKind>> { }
}

/*
 * Codes count up from 10000: AlreadyExists is 10007. The beta codes restart at 10010, leaving
 * 10008 and 10009 unassigned.
 */
namespace BraroNia.Services.Accounts
{
    public enum GatewayErrorCode
    {
        InvalidArgument = 10000,
        Unauthenticated,
        FunctionNotFound,
        UnExpectError,
        PlayerHasBeenBanned,
        NetworkUnavailable,
        Timeout,

        // 一个玩家只能登录一次
        AlreadyExists,
        
        // 玩家没有公测权限
        PlayerBetaAccessNotAvailable = 10010,

        // 公测已经过期
        PlayerBetaAccessExpired,

        // 公测还未开启
        PlayerBetaAccessNotStarted,
    }
}

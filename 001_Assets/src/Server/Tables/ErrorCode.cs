/*
 * Maps ErrorCode values to Chinese message text and back, as extension methods on ErrorCode and on
 * string.
 */
using System.Collections.Generic;
using System.Linq;

public static class ErrorCodeMsg
{
    private static readonly Dictionary<ErrorCode, string> _msg = new()
    {
        {ErrorCode.COMMON_INVALID_ARGUMENT, "参数错误"},
        {ErrorCode.COMMON_NOT_FOUND, "未找到"},
        {ErrorCode.COMMON_ALREADY_EXISTS, "已存在"},
        {ErrorCode.COMMON_INTERNAL_ERROR, "服务器内部错误"},
        {ErrorCode.CDN_FETCH_ERROR, "CDN获取失败"},
        {ErrorCode.ITEM_NOT_ENOUGH, "物品数量不足"},
        {ErrorCode.ITEM_NOT_LESS_THEN_ZERO, "物品数量不能小于0"},
        {ErrorCode.OPERATE_TYPE_INVALID, "操作类型无效"},
        {ErrorCode.PLAYER_NOT_FOUND, "玩家不存在"},
    };

    public static string GetMsg(this ErrorCode code)
    {
        // Codes missing from the table get the generic unknown-error text.
        return _msg.GetValueOrDefault(code, "未知错误");
    }

    public static ErrorCode GetCode(this string msg)
    {
        // Reverse lookup by exact text. An unmatched message gives default(ErrorCode), the enum's
        // zero value.
        return _msg.FirstOrDefault(t => t.Value == msg).Key;
    }
}

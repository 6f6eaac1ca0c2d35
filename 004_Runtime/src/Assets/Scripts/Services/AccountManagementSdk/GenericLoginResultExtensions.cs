using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Core;
using BraroNia.Services.UserAuthService;
using UniRx;
using UnityEngine;

namespace BraroNia.Services.Accounts
{
    /// <summary>
    /// 登陆结果拓展类，函数都是与游戏登陆流程相关的
    /// </summary>
    public static class GenericLoginResultExtensions
    {
        /// <summary>
        /// 尝试从 login reply 的 detail 中取出 ban 原因，如果取不到返回 false，如果取到了返回 true 并把原因填入 content
        /// </summary>
        /// <param name="details"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        internal static bool TryGetBanInfo(this System.Collections.Generic.Dictionary<string, string> details, out string content)
        {
            details.TryGetValue("ban-info", out var banInfo);
            if (string.IsNullOrEmpty(banInfo))
            {
                content = null;
                return false;
            }

            content = banInfo;
            return true;
        }
        
        
        /// <summary>
        /// 执行具体的登出（优先解绑了 bili game）
        /// </summary>
        /// <param name="token"></param>
        internal static async void Logout(string token)
        {
            UserProfileClient userClient = new UserProfileClient(Network.GatewayAddress, token);
            userClient.RevokeLatestSessionOrDefault();
        }
    }
}

/*
 * Builds the lookup key as "login/" plus the enum name, so InvalidToken becomes
 * "login/InvalidToken". The language is read from PlayerPrefs, which returns an empty string when
 * nothing is stored.
 */
namespace BraroNia.Services.Accounts {
    using BraroNia.Services.Core;
    using CoreKit;
    using CoreKit.Config;
    using UniRx;
    using UserAuthService;
    using static AccountSdk;

    /// <summary>
    /// 错误类型为 AccountSdk.LoginErrorCode，对它进行本地化
    /// </summary>
    public static class LoginErrorCodeExtension{
        
		/// <summary>
        /// 返回该错误对应的文案
		/// </summary>
		/// <param name="code">错误类型</param>
		/// <returns>对应的国际化结果</returns>
        public static string Localize(this LoginErrorCode code)
        {
            return AccountSdk.Localization.GetNetLocalization(($"login/{code.ToString()}"), UnityEngine.PlayerPrefs.GetString(AccountSdk.Localization.LANGUAGE));
        }
        
    }
}

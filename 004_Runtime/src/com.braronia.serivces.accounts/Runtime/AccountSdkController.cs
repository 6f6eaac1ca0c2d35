/*
 * Drives the account UI on one persistent canvas. Account views are loaded from Resources by name,
 * instantiated once under that canvas, cached, and pushed onto ViewManager's stack each time they
 * are shown. Loading windows and toast messages go to a caller-supplied transform, or to the same
 * canvas when none is given. A stored flag records whether the account button should be visible,
 * and the button is turned on only while a session exists. Logout revokes and clears the session,
 * empties the view stack, re-applies that flag, and then raises the logout event before invoking
 * the caller's callback.
 */
using System;
using System.Collections.Generic;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using BraroNia.Services.Core;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BraroNia.Services.Accounts
{
    /// <summary>
    /// 账号界面的控制器：账号画布、界面栈、加载与提示、登出
    /// </summary>
    public static class AccountSdkController
    {
        public enum DataType
        {
            Email,
            Phone
        }

        /// <summary>
        /// Instantiated views keyed by prefab name. A destroyed Unity object compares equal to
        /// null, so ShowView rebuilds such an entry instead of reusing it.
        /// </summary>
        static readonly Dictionary<string, BaseUIView> views = new Dictionary<string, BaseUIView>();

        /// <summary>
        /// The visibility the caller last asked for. The button itself also needs a live session,
        /// so this flag is kept even while the button stays hidden.
        /// </summary>
        static bool accountButtonShown;
        static bool realNameButtonShown;

        /// <summary>
        /// Every read goes through GetCloudSaveCanvas, so the first access creates the canvas.
        /// </summary>
        public static Transform ShowLoadingTransformParent => AccountSdkUIFacade.GetCloudSaveCanvas().transform;

        /// <summary>
        /// A null root falls back to the account canvas, so callers may pass null.
        /// </summary>
        static Transform RootOr(Transform root) => root != null ? root : ShowLoadingTransformParent;

        public static GameObject LoadAccountUiPrefab(string path)
        {
            return Resources.Load<GameObject>(path);
        }

        public static void ShowLoadingWindow(Transform root)
        {
            CommonUiUtil.ShowLoadingWindow<object>(RootOr(root), 15f, "");
        }

        public static void HideLoadingWindow(Transform root)
        {
            CommonUiUtil.HideLoadingWindow<object>(RootOr(root));
        }

        /// <summary>
        /// Reuses the cached view when it is still alive. Otherwise it loads
        /// DefaultValues.PrefabRoot + name, for example "AccountSdkPrefabs/AccountLoginView",
        /// instantiates it under the canvas and caches it. A missing prefab is logged and returns
        /// null without touching the stack. A cached view is pushed again on every call.
        /// </summary>
        internal static BaseUIView ShowView(string name, params object[] args)
        {
            if (!views.TryGetValue(name, out var view) || view == null)
            {
                var prefab = LoadAccountUiPrefab(DefaultValues.PrefabRoot + name);
                if (prefab == null)
                {
                    AccountLog.Error($"account view {name} has no prefab");
                    return null;
                }

                // With worldPositionStays set to false, the prefab keeps its own local layout
                // relative to the canvas.
                view = Object.Instantiate(prefab, ShowLoadingTransformParent, false).GetComponent<BaseUIView>();
                views[name] = view;
            }

            ViewManager.PushView(view);
            view.ShowView(args);
            return view;
        }

        /// <summary>
        /// Unknown names and destroyed views are ignored, and the view is hidden before it leaves
        /// the stack.
        /// </summary>
        internal static void HideView(string name)
        {
            if (views.TryGetValue(name, out var view) && view != null)
            {
                view.HideView();
                ViewManager.RemoveView(view);
            }
        }

        /// <summary>
        /// Re-applies the stored flag, so the button appears only after ShowUiView or an earlier
        /// call has set it and a session exists. The root argument is not used.
        /// </summary>
        public static void ShowAccountUI(Transform root)
        {
            ManageAccountButtonShow(accountButtonShown);
        }

        public static void ShowLoginWindow(Transform root)
        {
            ShowView(nameof(Sdk.UI.AccountLoginView));
        }

        public static void ShowLoginSuccessWindow(Transform root, IResult<SdkState, Failure<AccountSdk.LoginErrorCode>> result)
        {
            // Prefers AccountName and falls back to the user Id. A null User makes both operands
            // null, and an error result also yields null, so no toast is shown in either case.
            var name = result.Match(ok => ok.User?.AccountName ?? ok.User?.Id.ToString(), err => null);
            if (name != null)
            {
                CommonUiUtil.ShowMsg<object>(RootOr(root),
                    AccountSdk.Localization.GetNetLocalization("account/welcome", "欢迎回来") + " " + name, 2);
            }
        }

        public static void ShowAccountMessageView(IResult<SdkState, Failure<AccountSdk.LoginErrorCode>> result)
        {
            // The Match result is discarded. Cancelled logins stay silent, and any other error
            // code is localized and shown on the canvas.
            result.Match(ok => true, err =>
            {
                if (err.Type != AccountSdk.LoginErrorCode.Cancelled)
                {
                    CommonUiUtil.ShowMsg<object>(ShowLoadingTransformParent, err.Type.Localize(), 2);
                }
                return false;
            });
        }

        public static void ShowUiView(Transform root)
        {
            // The canvas is activated and the flag is set before ShowAccountUI, so the button
            // shows at once if a session already exists.
            AccountSdkUIFacade.GetCloudSaveCanvas().SetActive(true);
            accountButtonShown = true;
            ShowAccountUI(root);
        }

        public static void HideUiView(Transform root)
        {
            // Pops views until ViewManager returns null, which empties the whole stack.
            while (ViewManager.PopView() != null)
            {
            }
            ManageAccountButtonShow(false);
        }

        public static void ShowAccountData(Transform root)
        {
            ShowView(nameof(Sdk.UI.AccountInformationView), AccountStateManager.Instance.Profile);
        }

        /// <summary>
        /// Restore and save both open CloudSaveInfoView with no arguments.
        /// </summary>
        public static void ShowCloudRestore(Transform root)
        {
            ShowView(nameof(Sdk.UI.CloudSaveInfoView));
        }

        public static void ShowCloudSave(Transform root)
        {
            ShowView(nameof(Sdk.UI.CloudSaveInfoView));
        }

        public static void ShowRealNameButton()
        {
            realNameButtonShown = true;
            SetChildActive("RealNameButton", true);
        }

        public static void HideRealNameButton()
        {
            realNameButtonShown = false;
            SetChildActive("RealNameButton", false);
        }

        public static void ManageAccountButtonShow(bool show)
        {
            // The flag keeps the caller's request even without a session, so a later re-apply
            // after sign-in can show the button.
            accountButtonShown = show;
            SetChildActive("AccountButton", show && AccountStateManager.Instance.Current.Session != null);
        }

        static void SetChildActive(string name, bool active)
        {
            // Transform.Find with a plain name searches only the canvas's direct children. A
            // missing child is skipped.
            var child = ShowLoadingTransformParent.Find(name);
            if (child != null)
            {
                child.gameObject.SetActive(active);
            }
        }

        public static void RefreshUserProfileState()
        {
            // The emitted profile is ignored here, and failures are only logged.
            AccountSdk.Instance.GetUserProfile().Subscribe(_ => { }, e => AccountLog.Error(e.Message));
        }

        public static void Logout()
        {
            Logout(null);
        }

        /// <summary>
        /// 撤销服务端会话，清除本地会话并广播登出
        /// </summary>
        public static void Logout(Action onLogout)
        {
            var manager = AccountStateManager.Instance;
            var session = manager.Current.Session;
            // The server session is revoked only when a token is present. The local state is
            // cleared either way.
            if (session != null && !string.IsNullOrEmpty(session.Token))
            {
                GenericLoginResultExtensions.Logout(session.Token);
            }

            // The state is replaced before the event fires, so listeners already see LoggedOut.
            manager.Current = new SdkState { Status = LoginStatus.LoggedOut };
            if (AccountSdk.Instance != null)
            {
                AccountSdk.Instance.Core.CurrentSession = null;
                AccountSdk.Instance.Core.Context.Token = string.Empty;
            }
            while (ViewManager.PopView() != null)
            {
            }
            ManageAccountButtonShow(accountButtonShown); // hidden while signed out, back on the next sign-in
            // The event fires after the UI has been cleared, and the caller's callback runs last.
            manager.Events.OnLogoutAction(true);
            onLogout?.Invoke();
        }

        /// <summary>
        /// 登出并清除缓存的登录会话(下次不再自动续登)
        /// </summary>
        public static void LogoutAll()
        {
            Logout(null);
            // The session is ended first, and then the cached account state is cleared.
            AccountAnalysis.ClearAccountState(AccountStateManager.Instance);
        }

        public static void SwitchLanguage(SystemLanguage language)
        {
            // Stores the language code that GetNetLocalization reads under the same key, for
            // example ChineseSimplified becomes "zh-cn".
            PlayerPrefs.SetString(AccountSdk.Localization.LANGUAGE, Localize.Localization.LanguageCode(language));
        }
    }

    /// <summary>
    /// 账号画布(账号界面、加载与提示的父节点)
    /// </summary>
    public static class AccountSdkUIFacade
    {
        /// <summary>
        /// One canvas shared across scene loads.
        /// </summary>
        static GameObject canvas;

        /// <summary>
        /// Tries the prefab first, and if none exists builds a bare overlay canvas with a
        /// GraphicRaycaster so its buttons receive clicks. The prefab is loaded on every call, even
        /// once the canvas exists.
        /// </summary>
        public static GameObject GetCloudSaveCanvas()
        {
            var prefab = AccountSdkController.LoadAccountUiPrefab(DefaultValues.PrefabRoot + "AccountSdkCanvas");
            if (canvas == null && prefab != null)
            {
                canvas = Object.Instantiate(prefab);
                // Instantiate appends "(Clone)" to the name. Restoring the prefab's name keeps it
                // predictable.
                canvas.name = prefab.name;
                Object.DontDestroyOnLoad(canvas);
            }
            // Also covers the prefab instance having been destroyed.
            if (canvas == null)
            {
                canvas = new GameObject("AccountSdkCanvas");
                var c = canvas.AddComponent<Canvas>();
                c.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.AddComponent<GraphicRaycaster>();
                Object.DontDestroyOnLoad(canvas);
            }

            return canvas;
        }
    }

    public class AccountSdkConfig
    {
        public BraroNiaServiceCore Core { get; set; }
        public CoreKit.Config.GameConfig Config { get; set; }
    }

    public partial class AccountSdkConfigBuilder
    {
        /// <summary>
        /// A single shared builder whose fields are read by internal code.
        /// </summary>
        internal static readonly AccountSdkConfigBuilder Current = new AccountSdkConfigBuilder();

        internal CoreKit.Config.PasswordAuthAccountType? passwordAuthAccountType;
        internal CoreKit.Config.PasswordAuthAccountType? disableProfileFieldByPasswordAuthAccountType;
        internal bool useComplexPasswordCheck;
    }

    internal static class AccountLog
    {
        public static void Error(string message)
        {
            Debug.LogError("[AccountSdk] " + message);
        }
    }

    internal static class DefaultValues
    {
        /// <summary>
        /// Resources folder prefix that every view and canvas prefab path starts with.
        /// </summary>
        public const string PrefabRoot = "AccountSdkPrefabs/";

        public static class LoginWindow
        {
            public const string Path = PrefabRoot + "LoginWindow";
        }

        /// <summary>
        /// 注销账号页面的域名：网关地址
        /// </summary>
        public static class LogOffDomain
        {
            /// <summary>
            /// Trailing slashes are trimmed so that paths can be appended with a leading slash.
            /// </summary>
            public static string Beta => Network.GatewayAddress.TrimEnd('/');
            public static string Release => Network.GatewayAddress.TrimEnd('/');
        }

        /// <summary>
        /// Mutable static fields shared by the whole process.
        /// </summary>
        public static class ExtraData
        {
            public static string extraAppId;
            public static string extraAppKey;
            public static string extraServerId;
            public static string extraRoleId;
            public static string extraRoleName;
            public static int ErrorCode;
        }
    }
}

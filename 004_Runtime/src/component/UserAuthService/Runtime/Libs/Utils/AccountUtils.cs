/*
 * Validates and normalizes phone or email accounts, checks passwords, and drives the account UI's
 * dialogs, loading masks, toasts, bind views and the log-off flow. ResourcesLoader keeps shared
 * static state: a sprite cache keyed by Resources path, and image lists grouped by lock name.
 * ReplaceLogoByUrl fills both of these and sets T3Logo.Current. ReleaseImagesByLock then clears
 * those images, and UnloadUnusedAssets empties the cache before asking Resources to free assets.
 * BaseUIView runs its OnEnables actions only after OnEnableEvents has been called.
 * ExtendGameCanvasController keeps each opened dialog under its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BraroNia.Services.Accounts.Utils.UI;
using CoreKit.Config;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BraroNia.Services.Accounts.Utils
{
    /// <summary>
    /// 账号格式：手机号(区号+号码)或邮箱
    /// </summary>
    public static class AccountHelper
    {
        /// <summary>
        /// Fallback code, returned by GetPhoneNumberCode when no leading code matches and by
        /// PhonePrefixIfOnly when phone is the only login type.
        /// </summary>
        public const string DefaultPhoneCode = "+86";

        static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        /// <summary>
        /// An optional leading "+" followed by 5 to 20 digits, so "12345" passes and "1234" fails.
        /// </summary>
        static readonly Regex PhoneRegex = new Regex(@"^\+?\d{5,20}$");

        public static bool IsEmailFormat(string account)
        {
            // Null or empty input is never an email, so GetAccountType treats it as a phone.
            return !string.IsNullOrEmpty(account) && EmailRegex.IsMatch(account.Trim());
        }

        public static LoginType GetAccountType(string account)
        {
            return IsEmailFormat(account) ? LoginType.Email : LoginType.Phone;
        }

        /// <summary>
        /// 去掉空白，格式不对返回空串
        /// </summary>
        public static string CheckAndCorrectAccountFormat(string account)
        {
            // Null, empty or whitespace-only input gives an empty string, which callers read as an
            // invalid format.
            if (string.IsNullOrWhiteSpace(account)) return string.Empty;
            var trimmed = Regex.Replace(account, @"\s", "");
            if (IsEmailFormat(trimmed)) return trimmed.ToLowerInvariant();
            // Dashes are stripped only once the email test has failed, so an email keeps its
            // dashes. For example "138-0000 0000" becomes "13800000000", which is 11 digits and
            // passes PhoneRegex; "abc" gives an empty string.
            trimmed = trimmed.Replace("-", "");
            return PhoneRegex.IsMatch(trimmed) ? trimmed : string.Empty;
        }

        public static bool IsOnlyOneLoginType(LoginType type)
        {
            // True only when password login is configured as email-only or phone-only and the
            // SDK's current login type equals the requested one.
            var configured = AccountSdk.PasswordAccountType;
            return (configured == PasswordAuthAccountType.Email || configured == PasswordAuthAccountType.Phone) &&
                   AccountSdk.GetLoginType() == type;
        }

        public static string PhonePrefixIfOnly()
        {
            return IsOnlyOneLoginType(LoginType.Phone) ? DefaultPhoneCode : string.Empty;
        }

        public static string GetPhoneNumberCode(string account)
        {
            // Alternatives are tried left to right, so known short codes win before the
            // three-digit fallback. For example "+8613…" yields "+86" through 8[1246], and
            // "+1555…" yields "+1". In "+355…", 3[0-469] rejects the 5, so \d{3} yields "+355".
            // Input with no leading "+" (or null) falls back to DefaultPhoneCode.
            var match = Regex.Match(account ?? "", @"^\+(1|7|2[07]|3[0-469]|4[013-9]|5[1-8]|6[0-6]|8[1246]|9[0-58]|\d{3})");
            return match.Success ? match.Value : DefaultPhoneCode;
        }
    }

    public static class UITool
    {
        /// <summary>
        /// 复杂密码检查开启时，密码需 8 位以上且含字母和数字
        /// </summary>
        public static bool CheckIfShowError(string password)
        {
            // With the complex check off, only a null or empty password counts as an error.
            if (!AccountSdkConfigBuilder.Current.useComplexPasswordCheck) return string.IsNullOrEmpty(password);
            // True means the error should show. For example "abc12345" passes (8 characters, with
            // letters and digits), while "abcdefgh" fails because it has no digit.
            return password == null || password.Length < 8 || !password.Any(char.IsLetter) || !password.Any(char.IsDigit);
        }

        public static string GetPackageConfig()
        {
            return Application.identifier;
        }
    }

    public static class SdkConfigParser
    {
        public const string T3DefaultConfig = "AccountSdkPrefabs/t3_default_config";

        public static T3Config GetModelFromStr(string json)
        {
            return JsonConvert.DeserializeObject<T3Config>(json);
        }

        public class T3Config
        {
            /// <summary>
            /// Initialized defaults mean a JSON without "resources" or "logo" still gives non-null
            /// nested objects, leaving url null.
            /// </summary>
            public T3Resources resources = new T3Resources();
        }

        public class T3Resources
        {
            public T3Logo logo = new T3Logo();
        }

        public class T3Logo
        {
            public string url;
        }
    }

    public static class CommonUtils
    {
        public static bool IsLanguageCN()
        {
            var lang = PlayerPrefs.GetString(AccountSdk.Localization.LANGUAGE, "");
            // A saved language starting with "zh" counts as Chinese. The system language is
            // consulted only when nothing is saved, so a saved "en" overrides a Simplified Chinese
            // system.
            return lang.StartsWith("zh") || (lang == "" && Application.systemLanguage == SystemLanguage.ChineseSimplified);
        }

        /// <summary>
        /// 登录方式区域里“选择手机”按钮的节点名
        /// </summary>
        public static string GetEvente()
        {
            return "select_phone_frame";
        }
    }

    /// <summary>
    /// 通用的对话框、加载与提示
    /// </summary>
    public static class CommonUiUtil
    {
        public enum DialogOption
        {
            Both,
            HideCancel,
            HideConfirm
        }

        public static UIWindowDialog ShowDialogWindow<T>(Transform parent, string title, string content,
            (string text, Action action) confirm, (string text, Action action) cancel)
        {
            // The cancel button is hidden only when cancel has neither an action nor a text;
            // otherwise both buttons show.
            var option = cancel.action == null && string.IsNullOrEmpty(cancel.text) ? DialogOption.HideCancel : DialogOption.Both;
            var dialog = UIWindowDialog.ShowDialog(parent, title, content, confirm.action, cancel.action, option);
            // A label is replaced only when a text is given; a null or empty text keeps the
            // prefab's label. With() skips the step when the button has no Text child.
            if (!string.IsNullOrEmpty(confirm.text)) dialog.AgreeBtn.GetComponentInChildren<Text>()?.With(t => t.text = confirm.text);
            if (!string.IsNullOrEmpty(cancel.text)) dialog.DisAgreeBtn.GetComponentInChildren<Text>()?.With(t => t.text = cancel.text);
            return dialog;
        }

        public static void ShowLoadingWindow<T>(Transform parent, float destroyTime, string message)
        {
            UiUtil.ShowLoadingWindow(parent, destroyTime);
        }

        /// <summary>
        /// 移除父节点下的加载遮罩
        /// </summary>
        public static void HideLoadingWindow<T>(Transform parent)
        {
            // Passing true includes inactive masks, so a hidden loading mask under parent is
            // destroyed as well.
            foreach (var loading in parent.GetComponentsInChildren<ExtendGameCanvas.UI.UIWindowLoading>(true))
            {
                Object.Destroy(loading.gameObject);
            }
        }

        public static void ShowMsg<T>(Transform parent, string message, float seconds)
        {
            UITempMsg.ShowTmpMsg(parent, message, seconds);
        }
    }

    /// <summary>
    /// 绑定手机/邮箱(绑定界面：账号、验证码、密码)与注销
    /// </summary>
    public static class UIUtil
    {
        public static void BindPhoneNumberPanel(Action<bool> done)
        {
            BindPanel(UniversalSdkType.Phone, done);
        }

        public static void BindEmailPanel(Action<bool> done)
        {
            BindPanel(UniversalSdkType.Email, done);
        }

        static void BindPanel(UniversalSdkType type, Action<bool> done)
        {
            // The bind view is parented under the SDK's loading parent without keeping world
            // position. Bind then receives the type and the caller's callback.
            var prefab = AccountSdkController.LoadAccountUiPrefab(DefaultValues.PrefabRoot + "BindView");
            Object.Instantiate(prefab, AccountSdkController.ShowLoadingTransformParent, false)
                .GetComponent<Sdk.UI.CommonPhoneVerifyView>().Bind(type, done);
        }

        /// <summary>
        /// 注销账号：打开注销页面并在确认后回调
        /// </summary>
        public static void LogOffPanel(Action done)
        {
            var parent = AccountSdkController.ShowLoadingTransformParent;
            // Both label texts are null, so the dialog keeps its default button labels. The cancel
            // action is non-null, so both buttons show.
            CommonUiUtil.ShowDialogWindow<object>(parent,
                AccountSdk.Localization.GetNetLocalization("account/log_off", "注销账号"),
                AccountSdk.Localization.GetNetLocalization("account/log_off_confirm", "确定申请注销账号？"),
                (null, async () =>
                {
                    // The loading mask is cleared before the request is awaited.
                    AccountSdkController.HideLoadingWindow(parent);
                    var result = await AccountSdk.Api.LogOffRequest();
                    // On failure the error message shows for 2 seconds and done is not called.
                    if (!result.IsOk())
                    {
                        CommonUiUtil.ShowMsg<object>(parent, result.Error.Message, 2);
                        return;
                    }
                    // The log-off event fires with state "requested" before done, so the event's
                    // handlers run first.
                    new Sdk.SdkEvents().OnLogoffAction(true, new LogOffExtra { State = "requested" });
                    done();
                }),
                (null, () => AccountSdkController.HideLoadingWindow(parent)));
        }
    }
}

namespace BraroNia.Services.Accounts.Utils.UI
{
    /// <summary>
    /// 账号界面用到的图片、文本资源(Resources 下)，按锁名记录以便释放
    /// </summary>
    public static class ResourcesLoader
    {
        public const string AccountChangePasswordViewLock = "AccountChangePasswordView";
        public const string ChangeEmailView = "ChangeEmailView";
        public const string CloudSaveInfoView = "CloudSaveInfoView";
        public const string AccountLoginView_LoginUserAccountHead_07_icon_shou_wei_ping_bi_Path =
            "AccountSdkPrefabs/LoginUserAccountHead_07_icon_shou_wei_ping_bi";

        /// <summary>
        /// Caches every lookup, including a null from a missing asset, so a missing path is not
        /// retried until UnloadUnusedAssets clears the cache.
        /// </summary>
        static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        /// <summary>
        /// Images that received a sprite through ReplaceLogoByUrl, grouped by lock name so one view
        /// can release its own images.
        /// </summary>
        static readonly Dictionary<string, List<Image>> locked = new Dictionary<string, List<Image>>();

        /// <summary>
        /// True for any path looked up before, even one whose load returned null.
        /// </summary>
        public static bool ExistsTextureData(string path) => sprites.ContainsKey(path);

        public static Sprite LoadTextureSingle(string path)
        {
            if (!sprites.TryGetValue(path, out var sprite))
            {
                sprite = Resources.Load<Sprite>(path);
                sprites[path] = sprite;
            }
            return sprite;
        }

        public static string LoadText(string path)
        {
            return Resources.Load<TextAsset>(path)?.text;
        }

        /// <summary>
        /// 用配置里的 logo 替换图片(本地已有同名图片时使用；记在锁名下)
        /// </summary>
        public static void ReplaceLogoByUrl(Image image, string url, string lockName)
        {
            if (image == null || string.IsNullOrEmpty(url)) return;
            // Only the file name of the URL is used, looked up under AccountSdkPrefabs; for
            // example "images/logo.png" loads "AccountSdkPrefabs/logo". The image keeps its
            // current sprite when nothing is found.
            var sprite = LoadTextureSingle("AccountSdkPrefabs/" + System.IO.Path.GetFileNameWithoutExtension(url));
            if (sprite != null) image.sprite = sprite;
            // The image is recorded under the lock, and becomes T3Logo.Current, even when no
            // sprite was found.
            if (!locked.TryGetValue(lockName, out var list)) locked[lockName] = list = new List<Image>();
            list.Add(image);
            T3Logo.Current = image;
        }

        public static void ReleaseImagesByLock(string lockName)
        {
            if (locked.TryGetValue(lockName, out var list))
            {
                // Destroyed images compare equal to null in Unity and are skipped; the lock entry
                // is then removed entirely.
                foreach (var image in list.Where(x => x != null)) image.sprite = null;
                locked.Remove(lockName);
            }
        }

        public static void UnloadUnusedAssets()
        {
            // The cache is cleared first because its references would otherwise keep the cached
            // sprites loaded through Resources.UnloadUnusedAssets.
            sprites.Clear();
            Resources.UnloadUnusedAssets();
        }
    }

    /// <summary>
    /// 当前显示的 T3 logo
    /// </summary>
    public static class T3Logo
    {
        /// <summary>
        /// The last image passed to ReplaceLogoByUrl, whether or not it has since been destroyed or
        /// released.
        /// </summary>
        internal static Image Current;

        public static void SetNativeSize()
        {
            if (Current != null) Current.SetNativeSize();
        }
    }

    public static class AccountUtilExtensions
    {
        public static void With<T>(this T value, Action<T> action) where T : class
        {
            // A null value skips the action.
            if (value != null) action(value);
        }

        public static T Apply<T>(this T value, Action<T> action)
        {
            // Unlike With, the action runs even on null; the same value is returned for chaining.
            action(value);
            return value;
        }

        public static string Localize(this string key, string defaultStr)
        {
            return AccountSdk.Localization.GetNetLocalization(key, defaultStr);
        }

        /// <summary>
        /// 按名字在子孙节点中找组件
        /// </summary>
        public static T FindChildComponent<T>(this Transform transform, string name) where T : Component
        {
            // Searches the transform itself and all descendants, including inactive ones. The
            // first name match returns its T component, or null if it has none, and the search
            // stops there.
            foreach (var child in transform.GetComponentsInChildren<Transform>(true))
            {
                if (child.name == name) return child.GetComponent<T>();
            }
            return null;
        }
    }

    public static class GlobalHandles
    {
        /// <summary>
        /// Null when the SDK instance, its core or its context is missing.
        /// </summary>
        public static string UniqueId => AccountSdk.Instance?.Core?.Context?.UniqueId;

        /// <summary>上一次账密登录的账号类型</summary>
        public static LoginType LoginType => AccountHelper.GetAccountType(AccountSdk.Api.GetLastLoginAccount());

        public static class ActionHelper
        {
            /// <summary>最近一次长按复制的内容</summary>
            public static string Copied { get; private set; }

            public static void OnCopyClick(bool pressed, string text)
            {
                // Ignores a release, empty text, and text equal to the last copy, so repeated long
                // presses on the same text show the toast once.
                if (!pressed || string.IsNullOrEmpty(text) || Copied == text) return;
                Copied = text;
                CommonUiUtil.ShowMsg<object>(AccountSdkController.ShowLoadingTransformParent,
                    AccountSdk.Localization.GetNetLocalization("common/copied", "已复制"), 1);
            }
        }
    }

    public static class UnityEx
    {
        public static void SetActive(Component component, bool active)
        {
            if (component != null) component.gameObject.SetActive(active);
        }
    }

    public static class Debuger
    {
        public static void LogException(Exception e)
        {
            Debug.LogException(e);
        }
    }

    public partial class BaseUIView
    {
        public bool Closable = true;

        /// <summary>启用时要执行的动作(OnEnableEvents 之后生效)</summary>
        public List<Action> OnEnables = new List<Action>();

        /// <summary>
        /// Stays false until OnEnableEvents is called, and nothing resets it, so OnEnables then
        /// runs on every later enable.
        /// </summary>
        bool onEnableEvents;

        public void OnEnableEvents()
        {
            onEnableEvents = true;
        }

        protected virtual void OnEnable()
        {
            if (!onEnableEvents) return;
            // Iterates over a copy, so an action may add to or remove from OnEnables without
            // breaking the loop.
            foreach (var action in OnEnables.ToList()) action();
        }

        /// <summary>
        /// 明文/密文切换：切换输入框的内容类型与按钮
        /// </summary>
        protected void SeeBtnAction(InputField inputField, Button button)
        {
            inputField.contentType = inputField.contentType == InputField.ContentType.Password
                ? InputField.ContentType.Standard
                : InputField.ContentType.Password;
            // Forces the label to redraw, so the text switches between masked and plain at once.
            inputField.ForceLabelUpdate();
            button.gameObject.SetActive(false);
            // Searches every descendant of the button's parent, so any other button whose name
            // contains "See" is shown in place of the pressed one.
            foreach (var sibling in button.transform.parent.GetComponentsInChildren<Button>(true))
            {
                if (sibling != button && sibling.name.Contains("See")) sibling.gameObject.SetActive(true);
            }
        }

        protected void OnValueChanged(string value)
        {
            // Transform.Find looks only at direct children (or a path), so a deeper "PasswordDiff"
            // stays visible.
            var diff = transform.Find("PasswordDiff");
            if (diff != null) diff.gameObject.SetActive(false);
        }
    }

    public partial class LongTouch
    {
        public Action<bool> TouchAction
        {
            get => onLongTouch;
            set => onLongTouch = value;
        }

        /// <summary>
        /// 结束长按(界面销毁时)
        /// </summary>
        public void ForceExit()
        {
            // Stops any running press coroutine and resets the timer and flag, then reports false
            // so listeners see the touch end.
            if (touching != null) StopCoroutine(touching);
            touching = null;
            longTouchTime = 0;
            longTouched = false;
            onLongTouch?.Invoke(false);
        }
    }
}

namespace BraroNia.Services.Accounts.ExtendGameCanvas
{
    using BraroNia.Services.Accounts.Utils;
    using BraroNia.Services.Accounts.Utils.UI;

    /// <summary>
    /// 游戏画布上的扩展对话框
    /// </summary>
    public class ExtendGameCanvasController
    {
        /// <summary>
        /// A single shared controller created when the type is first used.
        /// </summary>
        public static ExtendGameCanvasController Instance { get; } = new ExtendGameCanvasController();

        readonly Dictionary<string, UIWindowDialog> dialogs = new Dictionary<string, UIWindowDialog>();

        public UIWindowDialog OpenConfirmDialog(Transform parent, string id, string title, string content,
            Action onConfirm, Action onCancel, CommonUiUtil.DialogOption option)
        {
            var dialog = UIWindowDialog.ShowDialog(parent, title, content, onConfirm, onCancel, option);
            // Reusing an id replaces the stored dialog; the earlier dialog is not closed here.
            dialogs[id] = dialog;
            return dialog;
        }
    }
}

namespace BraroNia.Services.Accounts.ExtendGameCanvas.UI
{
    /// <summary>
    /// 加载中遮罩，destroyTime 秒后自动移除
    /// </summary>
    public class UIWindowLoading : MonoBehaviour
    {
        /// <summary>
        /// Seconds before the mask destroys itself, counted from Start.
        /// </summary>
        public float destroyTime = 3;

        void Start()
        {
            Destroy(gameObject, destroyTime);
        }
    }
}

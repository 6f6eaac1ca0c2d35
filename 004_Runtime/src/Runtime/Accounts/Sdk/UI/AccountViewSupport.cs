/*
 * Provides the account UI with shared types and small components. Enums name the errors, loading
 * spinners, views and SMS purposes. Immutable argument classes carry form input into the
 * AccountSdk.Api requests. MonoBehaviours wrap the SMS countdown, the account dropdown, phone-code
 * selection and the phone/email binding view. Result extensions turn API results into
 * IResult<bool, string>, so that AccountSdk.Ui.ShowResultHint can show the failure message.
 */
using System;
using System.Collections.Generic;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Core;
using CoreKit.Config;
using UnityEngine;
using UnityEngine.UI;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    public enum AccountErrorEnum
    {
        AccountFormat,
        InputMail,
        InputPassword,
        InputPhoneNum,
        Password,
        WrongPassWord
    }

    public enum AccountLoadingEnum
    {
        LoginViewLoginButton,
        ChangeEmailViewChangeEmailBtn,
        ChangeEmailViewSendVerificationCodeBtn,
        ChangePasswordViewConfirmChangePasswordBtn,
        ChangePasswordViewSendSmsBtn
    }

    public enum AccountViewName
    {
        AccountInformationView,
        ChangeEmailView,
        ChangePasswordView
    }

    public enum AccountType
    {
        Phone,
        Email
    }

    public static class Contracts
    {
        public enum SmsTypes
        {
            SmsLogin,
            SmsRegister,
            SmsChangePassword,
            SmsBindPhone
        }
    }

    public static class UITextKey
    {
        public const string Account_User_Email_Explain = "account/user_email_explain";
        public const string Account_User_Email_Explain_Default = "绑定的邮箱";
        public const string Account_User_HavePhoneNumber_Explain = "account/user_phone_explain";
        public const string Account_User_HavePhoneNumber_Explain_Default = "绑定的手机号";
        public const string Account_User_LoginType_Explain = "account/user_login_type_explain";
        public const string Account_User_LoginType_Explain_Default = "当前的登录方式";
        public const string Account_User_PlayId_Explain = "account/user_player_id_explain";
        public const string Account_User_PlayId_Explain_Default = "玩家编号";
        public const string Account_User_DeviceId_Explain = "account/user_device_id_explain";
        public const string Account_User_DeviceId_Explain_Default = "设备编号";
        public const string Account_User_CloudSaveTag_Explain = "account/user_cloud_save_tag_explain";
        public const string Account_User_CloudSaveTag_Explain_Default = "云存档标签，长按复制";
        public const string Account_User_ChannelUID_Explain = "account/user_channel_uid_explain";
        public const string Account_User_ChannelUID_Explain_Default = "渠道用户编号，长按复制";
    }

    public static class UITextDomain
    {
        public const string AccountLoginView = "AccountLoginView";
    }

    public class AccountPasswordArgs
    {
        public string Account { get; }
        public LoginType Type { get; }
        public string Password { get; }

        public AccountPasswordArgs(string account, LoginType type, string password)
        {
            Account = account;
            Type = type;
            Password = password;
        }
    }

    public class AccountChangePasswordWithCodeArgs
    {
        public string Account { get; }
        public LoginType Type { get; }
        public string Password { get; }
        public string Code { get; }

        public AccountChangePasswordWithCodeArgs(string account, LoginType type, string password, string code)
        {
            Account = account;
            Type = type;
            Password = password;
            Code = code;
        }
    }

    public class SendSmsArgs
    {
        public string Account { get; }
        public UniversalSdkType Type { get; }
        public Contracts.SmsTypes SmsType { get; }
        public string PhoneCode { get; }
        public string UniqueId { get; }
        public string PackageConfig { get; }
        public string Extra { get; }

        public SendSmsArgs(string account, UniversalSdkType type, Contracts.SmsTypes smsType, string phoneCode,
            string uniqueId, string packageConfig, string extra)
        {
            Account = account;
            Type = type;
            SmsType = smsType;
            PhoneCode = phoneCode;
            UniqueId = uniqueId;
            PackageConfig = packageConfig;
            Extra = extra;
        }
    }

    public class SendChangeEmailCodeArgs
    {
        public string NewAccount { get; }
        public string UniqueId { get; }
        public string PackageConfig { get; }
        public string Extra { get; }

        public SendChangeEmailCodeArgs(string newAccount, string uniqueId, string packageConfig, string extra)
        {
            NewAccount = newAccount;
            UniqueId = uniqueId;
            PackageConfig = packageConfig;
            Extra = extra;
        }
    }

    public class ChangeEmailArgs
    {
        public string Account { get; }
        public AccountType Type { get; }
        public string Password { get; }
        public string NewAccount { get; }
        public string Code { get; }

        public ChangeEmailArgs(string account, AccountType type, string password, string newAccount, string code)
        {
            Account = account;
            Type = type;
            Password = password;
            NewAccount = newAccount;
            Code = code;
        }
    }

    public class DisplayOptions
    {
        public AccountViewName Name { get; private set; }

        public DisplayOptions DisplayName(AccountViewName name)
        {
            // Returns this so calls can be chained, as in new
            // DisplayOptions().DisplayName(AccountViewName.ChangeEmailView).
            Name = name;
            return this;
        }
    }

    public static class LoginTypeName
    {
        public static string Report(UniversalSdkType type)
        {
            // Looks up "login_type/" plus the enum name, such as "login_type/Guest", and falls
            // back to the enum name itself.
            return AccountSdk.Localization.GetNetLocalization("login_type/" + type, type.ToString());
        }
    }

    public class OptionDataNameComparer : IEqualityComparer<Dropdown.OptionData>
    {
        /// <summary>
        /// Options match by text only: two null options are equal, but a null and a non-null one
        /// are not.
        /// </summary>
        public bool Equals(Dropdown.OptionData x, Dropdown.OptionData y) => x?.text == y?.text;

        public int GetHashCode(Dropdown.OptionData obj) => obj.text?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// 发送验证码按钮的倒计时
    /// </summary>
    public class SmsIntervalText : MonoBehaviour
    {
        public Text IntervalText;

        public void SmsInterval(float seconds)
        {
            CloudSaveUiUtil.ShowIntervalBtnText(seconds, GetComponent<Button>(), IntervalText);
        }
    }

    /// <summary>
    /// 账号输入框的下拉区域
    /// </summary>
    public class DropdownComponent : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 手机区号选择
    /// </summary>
    public class PhoneCodeSelectorComponent : MonoBehaviour
    {
        public Dropdown PhoneCodeDropdown;
        public bool IsUseDropDown;
        string phoneCode = AccountHelper.DefaultPhoneCode;

        public string GetSelectPhoneCode()
        {
            // The dropdown's selected text is used only when IsUseDropDown is set and the dropdown
            // has options; otherwise the stored code is returned, which starts as
            // AccountHelper.DefaultPhoneCode.
            if (IsUseDropDown && PhoneCodeDropdown != null && PhoneCodeDropdown.options.Count > 0)
                return PhoneCodeDropdown.options[PhoneCodeDropdown.value].text;
            return phoneCode;
        }

        public void SetSelectorPhoneCode(string code)
        {
            // A null or empty code resets the stored code to the default.
            phoneCode = string.IsNullOrEmpty(code) ? AccountHelper.DefaultPhoneCode : code;
            if (PhoneCodeDropdown != null)
            {
                var index = PhoneCodeDropdown.options.FindIndex(x => x.text == phoneCode);
                // Selects the matching option without raising onValueChanged, even when
                // IsUseDropDown is false; when no option has that text, the dropdown keeps its
                // current selection.
                if (index >= 0) PhoneCodeDropdown.SetValueWithoutNotify(index);
            }
        }
    }

    /// <summary>
    /// 绑定手机/邮箱：账号收到的验证码与登录密码，经通行证绑定到当前账号
    /// </summary>
    public class CommonPhoneVerifyView : MonoBehaviour
    {
        public InputField PhoneInputField;
        public InputField CodeInputField;
        public InputField PasswordInputField;
        public Button SendCodeBtn;
        public Button BindBtn;
        public Button ExitBtn;
        public event Action BindPhoneCompletedCallBack;
        bool isBindPhone;
        string phone;

        public void EnterBindPhoneVerify(string phoneNumber)
        {
            phone = phoneNumber;
        }

        public void SetIsBindPhone(bool bind)
        {
            isBindPhone = bind;
        }

        public void SetPhone(string phoneNumber)
        {
            phone = phoneNumber;
            if (PhoneInputField != null) PhoneInputField.text = phoneNumber;
        }

        public void ResetInputs()
        {
            // Restores the phone field to the last stored phone and clears the code; the password
            // field is left as typed.
            if (PhoneInputField != null) PhoneInputField.text = phone;
            if (CodeInputField != null) CodeInputField.text = string.Empty;
        }

        public void ShowBindPhoneView()
        {
            gameObject.SetActive(true);
            AccountSdk.Instance.BindPhone();
        }

        /// <summary>
        /// Each call adds another set of click listeners to the three buttons. After a successful
        /// bind the view is destroyed and done(true) is called, and on exit it is destroyed with
        /// done(false). A failed bind only shows the hint and keeps the view open.
        /// </summary>
        public void Bind(UniversalSdkType type, Action<bool> done)
        {
            // The code is requested for the typed phone with the SmsBindPhone purpose; no phone
            // code or extra is sent.
            SendCodeBtn.onClick.AddListener(async () => AccountSdk.Ui.ShowResultHint((await AccountSdk.Api.SendSmsRequest(
                new SendSmsArgs(PhoneInputField.text, type, Contracts.SmsTypes.SmsBindPhone, null, Utils.UI.GlobalHandles.UniqueId,
                    UITool.GetPackageConfig(), null))).ToResultBoolean()));
            BindBtn.onClick.AddListener(async () =>
            {
                // Phone and password are joined by a newline; BindRequest splits on it and takes
                // the first part as the bound phone or email.
                var result = await AccountSdk.Api.BindRequest(new UserAuthService.BindArgs
                    { BindType = type, Credential = PhoneInputField.text + "\n" + PasswordInputField.text }, CodeInputField.text);
                AccountSdk.Ui.ShowResultHint(result.ToResultBoolean());
                if (!result.IsOk()) return;
                Destroy(gameObject);
                done(true);
            });
            ExitBtn.onClick.AddListener(() =>
            {
                Destroy(gameObject);
                done(false);
            });
        }

        internal void OnBindCompleted()
        {
            // Hides the view rather than destroying it, then raises BindPhoneCompletedCallBack if
            // anything is subscribed.
            gameObject.SetActive(false);
            BindPhoneCompletedCallBack?.Invoke();
        }
    }

    /// <summary>
    /// 账号界面对接口结果的处理
    /// </summary>
    public static class AccountResultExtensions
    {
        public static E AsFail<T, E>(this IResult<T, E> result) => result.Error;

        public static IResult<bool, string> ToResultBoolean<T, E>(this IResult<T, Failure<E>> result)
        {
            // A failure maps to its Message, which may be null, and ShowResultHint shows nothing
            // for a null or empty message.
            return result.IsOk()
                ? Result<bool, string>.Ok(true)
                : Result<bool, string>.Err(result.Error?.Message);
        }

        public static IResult<bool, string> ToResultDefaultTitle<T, E>(this IResult<T, Failure<E>> result)
        {
            // Works like ToResultBoolean, but puts the localized "request failed" text and ": "
            // before the message.
            return result.IsOk()
                ? Result<bool, string>.Ok(true)
                : Result<bool, string>.Err(AccountSdk.Localization.GetNetLocalization("common/request_failed", "请求失败") +
                                           ": " + result.Error?.Message);
        }

        public static void Match<T, E>(this IResult<T, E> result, Action<T> ok, Action<E> err)
        {
            // Calls exactly one of the two actions: ok with the data, or err with the error.
            if (result.IsOk()) ok(result.Data);
            else err(result.Error);
        }
    }
}

namespace BraroNia.Services.Accounts.Sdk.UI
{
    /// <summary>
    /// 把世界坐标换成某父节点下的锚点坐标(说明文字跟随长按的按钮)
    /// </summary>
    public static class LayoutUtility
    {
        public static Vector2 WorldToScreenPoint(RectTransform parent, RectTransform child, Vector3 worldPosition)
        {
            // Returns the point in the parent's local space with z dropped, so the result is in
            // parent-local units, not screen pixels.
            var local = parent.InverseTransformPoint(worldPosition);
            return new Vector2(local.x, local.y);
        }
    }
}

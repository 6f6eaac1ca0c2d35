/*
 * Drives the reset-password screen. ShowView takes an AccountChangePasswordOptions that fixes the
 * account, type and phone code; the user then enters a code and the new password twice. The
 * send-code request uses the stored options, while the confirm button normalizes the account field
 * text and sends account, type, password and code in one request. Both buttons show a loading hint
 * keyed by their own AccountLoadingEnum value and hide it whatever the result. ShowView must run
 * with options before the send-code button is used, because that handler reads options directly.
 */
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Accounts.Utils.UI;
using CoreKit.Config;
using UnityEngine;
using UnityEngine.UI;
using BraroNia.Services.Core;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    /// <summary>
    /// Holder for the values passed from the caller to ShowView. The properties only store and
    /// return their backing fields.
    /// </summary>
    public class AccountChangePasswordOptions
    {
        private string _account;

        public string Account
        {
            set
            {
                _account = value;
            }
            get
            {
                return _account;
            }
        }

        private UniversalSdkType _accountType;

        public UniversalSdkType AccountType
        {
            set
            {
                _accountType = value;
            }
            get
            {
                return _accountType;
            }
        }

        private string _phoneCode;

        public string PhoneCode
        {
            set
            {
                _phoneCode = value;
            }
            get
            {
                return _phoneCode;
            }
        }
    }
    public class AccountChangePasswordView : BaseUIView
    {
        public Image T3Logo;
        public Button ExitBtn;
        public Button SendSmsBtn;
        public Button ConfirmChangePasswordBtn;
        public GameObject SendSmsContentGa;
        public InputField AccountInputField;
        public InputField SendSmsInputField;
        public InputField PasswordInputField;
        public InputField ConfirmPasswordInputField;
        public Button PasswordSeeBtn;
        public Button PasswordNotSeeBtn;
        public GameObject PasswordDiffGa;
        public GameObject ConfirmPasswordDiffGa;
        /// <summary>
        /// ShowView sets this from the options. NormalizeAccount overwrites it whenever the field
        /// text normalizes to a non-empty value.
        /// </summary>
        LoginType AccountType;
        Transform OnlyPhone;
        Transform OnlyEmail;
        PhoneCodeSelectorComponent phoneCodeSelector;
        AccountChangePasswordOptions options;
        public Sprite NormalSprite;
        public Sprite HideSprite;
        public override void InitView()
        {
            base.InitView();
            ExitBtn.onClick.AddListener(ClickExitBtn);
            ConfirmChangePasswordBtn.onClick.AddListener(ClickConfirmChangePasswordBtn);
            SendSmsBtn.onClick.AddListener(ClickSendSmsBtn);
            PasswordSeeBtn.onClick.AddListener(ClickPasswordSeeBtn);
            PasswordNotSeeBtn.onClick.AddListener(ClickPasswordNotSeeBtn);
            PasswordInputField.onValueChanged.AddListener(_ => PasswordDiffAction());
            ConfirmPasswordInputField.onValueChanged.AddListener(_ => PasswordDiffAction());
            // The logo is replaced only when the component is assigned and the default config text
            // loads non-empty. The lock key lets OnDestroy release the loaded images together.
            if (T3Logo)
            {
                string sdkConfigJson = ResourcesLoader.LoadText(SdkConfigParser.T3DefaultConfig);
                if (!(string.IsNullOrEmpty(sdkConfigJson)))
                {
                    var sdkConfig = SdkConfigParser.GetModelFromStr(sdkConfigJson);
                    string url = sdkConfig.resources.logo.url;

                    ResourcesLoader.ReplaceLogoByUrl(T3Logo, url, ResourcesLoader.AccountChangePasswordViewLock);
                }
            }
        }

        public void OnDestroy()
        {
            ResourcesLoader.ReleaseImagesByLock(ResourcesLoader.AccountChangePasswordViewLock);
        }

        #region 交互逻辑

        void ShowSmsIntervalText(float seconds)
        {
            SendSmsBtn.gameObject.GetComponent<SmsIntervalText>().SmsInterval(seconds);
        }

        /// <summary>
        /// Runs on every keystroke in either password field. Both mismatch markers show together
        /// while the texts differ and hide once they match, which includes when both fields are
        /// empty.
        /// </summary>
        void PasswordDiffAction()
        {
            bool diff = PasswordInputField.text != ConfirmPasswordInputField.text;
            PasswordDiffGa.SetActive(diff);
            this.ConfirmPasswordDiffGa.SetActive(diff);
        }

        /// <summary>
        /// Returns the format-corrected account. The type is re-detected only for a non-empty
        /// result, so an empty result keeps the previous AccountType.
        /// </summary>
        string NormalizeAccount(string account)
        {
            account = AccountHelper.CheckAndCorrectAccountFormat(account);
            if (!string.IsNullOrEmpty(account))
            {
                AccountType = AccountHelper.GetAccountType(account);
            }
            return account;

        }

        void ClickExitBtn()
        {
            HideView();
        }


        async void ClickConfirmChangePasswordBtn()
        {
            // When the two passwords differ, the click does nothing further. The mismatch markers
            // from PasswordDiffAction are the only feedback.
            if (PasswordInputField.text == ConfirmPasswordInputField.text)
            {
                var account = NormalizeAccount(AccountInputField.text);

                if (account == string.Empty)
                {
                    AccountSdk.Ui.ShowErrorHint(AccountErrorEnum.InputPassword, "Input reqiured");
                }
                else
                {
                    AccountSdk.Ui.ShowLoadingHint(AccountLoadingEnum.ChangePasswordViewConfirmChangePasswordBtn);
                    string password = PasswordInputField.text;
                    string code = SendSmsInputField.text;
                    // The request uses AccountType as last set by NormalizeAccount or ShowView.
                    // The code is sent as typed, whether or not it is empty.
                    var result = await AccountSdk.Api.ForgotPasswordRequest(new AccountChangePasswordWithCodeArgs(account, AccountType, password, code));
                    // The view closes only on success. On failure it stays open with the result
                    // hint, so the user can try again.
                    if (result.IsOk())
                    {
                        AccountSdk.Ui.HideUiByName(AccountViewName.ChangePasswordView);
                        AccountSdk.Ui.HideLoadingHint(AccountLoadingEnum.ChangePasswordViewConfirmChangePasswordBtn);
                    }
                    else
                    {
                        AccountSdk.Ui.HideLoadingHint(AccountLoadingEnum.ChangePasswordViewConfirmChangePasswordBtn);
                        AccountSdk.Ui.ShowResultHint(result.ToResultBoolean());
                    }
                }
            }
        }

        async void ClickSendSmsBtn()
        {
            AccountSdk.Ui.ShowLoadingHint(AccountLoadingEnum.ChangePasswordViewSendSmsBtn);

            // The account, type and phone code come from the options given to ShowView, not from
            // the editable account field.
            var result = await AccountSdk.Api.SendSmsRequest(new SendSmsArgs(this.options.Account, this.options.AccountType, Contracts.SmsTypes.SmsChangePassword,this.options.PhoneCode, GlobalHandles.UniqueId, UITool.GetPackageConfig(),null));
            if (result.IsOk())
            {
                // On success the countdown display opens for this view and the send button gets a
                // 60-second interval.
                AccountSdk.Display.GoToCountDownTime(new DisplayOptions().DisplayName(AccountViewName.ChangePasswordView));
                ShowSmsIntervalText(60);
                AccountSdk.Ui.HideLoadingHint(AccountLoadingEnum.ChangePasswordViewSendSmsBtn);
            }
            else
            {
                AccountSdk.Ui.HideLoadingHint(AccountLoadingEnum.ChangePasswordViewSendSmsBtn);
                AccountSdk.Ui.ShowResultHint(result.ToResultBoolean());
            }
        }

        public override void ShowView(params object[] objects)
        {
            // The view opens only when the first argument is an AccountChangePasswordOptions.
            // Otherwise base.ShowView is skipped and only the logo size is reset.
            if (objects != null && (this.options = objects[0] as AccountChangePasswordOptions) != null)
            {
                base.ShowView();
                AccountInputField.text = options.Account;
                // LoginType and UniversalSdkType are cast into each other by number, so the values
                // of the two enums must line up for this check.
                AccountType = (LoginType)options.AccountType;
                // An Email account hides the code section and locks the account field. Any other
                // type shows the code section, unlocks the field and preselects the phone code
                // from the options.
                if (AccountType == LoginType.Email)
                {
                    SendSmsContentGa.SetActive(false);
                    AccountInputField.interactable = false;
                }
                else
                {
                    SendSmsContentGa.SetActive(true);
                    AccountInputField.interactable = true;
                    this.phoneCodeSelector = GetComponent<PhoneCodeSelectorComponent>();
                    this.phoneCodeSelector.SetSelectorPhoneCode(options.PhoneCode);
                }
            }
            T3Logo.SetNativeSize();
        }

        public override void HideView(params object[] objects)
        {
            base.HideView();
        }

        void ClickPasswordSeeBtn()
        {
            SeeBtnAction(PasswordInputField, PasswordSeeBtn);
        }

        void ClickPasswordNotSeeBtn()
        {
            SeeBtnAction(PasswordInputField, PasswordNotSeeBtn);
        }

        /// <summary>
        /// Hides both the email-only and phone-only parts, then shows one of them. Any value not
        /// detected as Email shows the phone part.
        /// </summary>
        void AccountValueChange(string value)
        {
            OnlyEmail.gameObject.SetActive(false);
            OnlyPhone.gameObject.SetActive(false);

            AccountType = AccountHelper.GetAccountType(value);
            if (AccountType == LoginType.Email)
            {
                OnlyEmail.gameObject.SetActive(true);
            }
            else
            {
                OnlyPhone.gameObject.SetActive(true);
            }
        }
        #endregion
    }
}

/*
 * Handles changing the account's email. The user gives the current email, a new email, the
 * password and a code sent to the new address. ClickSendVerificationCodeBtn checks only the new
 * email before asking for a code. ClickChangeEmailBtn checks the new email and the password, then
 * sends all four values in one request. A successful change closes this view and the information
 * view and returns to the login view.
 */
using System;
using BraroNia.Services.Accounts.Utils;
using UnityEngine.UI;
using CoreKit.Config;
using BraroNia.Services.Core;

using BraroNia.Services.Accounts.Utils.UI;

using UnityEngine;
namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class ChangeEmailView : BaseUIView
    {
        public InputField EmailInputField;
        public InputField NewEmailInputField;
        public InputField PasswordInputField;
        public InputField VerificationCodeInputField;
        public Button ExitBtn;
        public Button SendVerificationCodeBtn;
        public Button ChangeEmailBtn;
        public GameObject PasswordDiffGa;
        public Sprite NormalSprite;
        public Sprite HideSprite;
        public override void InitView()
        {
            base.InitView();
            ExitBtn.onClick.AddListener(ClickExitBtn);
            ChangeEmailBtn.onClick.AddListener(ClickChangeEmailBtn);
            SendVerificationCodeBtn.onClick.AddListener(ClickSendVerificationCodeBtn);
            PasswordInputField.onValueChanged.AddListener(OnValueChanged);
        }

        void ShowVerificationCodeIntervalText(float seconds)
        {

            // Requires an SmsIntervalText on the send button's object.
            SendVerificationCodeBtn.gameObject.GetComponent<SmsIntervalText>().SmsInterval(seconds);
        }

        #region 交互逻辑
        async void ClickSendVerificationCodeBtn()
        {
            var newEmail = NewEmailInputField.text;

            var newAccount = AccountHelper.CheckAndCorrectAccountFormat(newEmail);
            // A null or empty corrected address stops here with a format error, before any request
            // is made.
            if (string.IsNullOrEmpty(newAccount))
            {
                AccountSdk.Ui.ShowErrorHint(AccountErrorEnum.AccountFormat);
            }
            else
            {
                AccountSdk.Ui.ShowLoadingHint(AccountLoadingEnum.ChangeEmailViewSendVerificationCodeBtn);
                // The code request goes through SendSmsRequest with change-email arguments
                // carrying the new address and this device's unique id.
                var args = new SendChangeEmailCodeArgs(newAccount, GlobalHandles.UniqueId, UITool.GetPackageConfig(),null);
                var result = await AccountSdk.Api.SendSmsRequest(args);
                if (result.IsOk())
                {


                    // On success the countdown display opens for this view and the button gets a
                    // 60-second interval. On failure only the hint changes, so the user can retry
                    // at once.
                    AccountSdk.Display.GoToCountDownTime(new DisplayOptions().DisplayName(AccountViewName.ChangeEmailView));
                    ShowVerificationCodeIntervalText(60);
                    AccountSdk.Ui.HideLoadingHint(AccountLoadingEnum.ChangeEmailViewSendVerificationCodeBtn);
                }
                else
                {
                    AccountSdk.Ui.HideLoadingHint(AccountLoadingEnum.ChangeEmailViewSendVerificationCodeBtn);
                    AccountSdk.Ui.ShowResultHint(result.ToResultBoolean());
                }
            }
        }

        public override void ShowView(params object[] objects)
        {
            base.ShowView();
            T3Logo.SetNativeSize();
        }
        void ClickExitBtn()
        {
            HideView();
        }

        public override void HideView(params object[] objects)
        {
            base.HideView();
        }

        async void ClickChangeEmailBtn()
        {
            var email = EmailInputField.text;
            string newEmail = NewEmailInputField.text;
            var password = PasswordInputField.text;
            var code = VerificationCodeInputField.text;

            // The checks run in order: new address format, empty password, then
            // UITool.CheckIfShowError on the password. The verification code is not checked here
            // and is sent as typed.
            var newAccount = AccountHelper.CheckAndCorrectAccountFormat(newEmail);
            if (string.IsNullOrEmpty(newAccount))
            {
                AccountSdk.Ui.ShowErrorHint(AccountErrorEnum.AccountFormat);
            }
            else if (password == string.Empty)
            {
                AccountSdk.Ui.ShowErrorHint(AccountErrorEnum.Password);
            }
            else if (UITool.CheckIfShowError(password))
            {
                AccountSdk.Ui.ShowErrorHint(AccountErrorEnum.WrongPassWord);
            }
            else
            {
                AccountSdk.Ui.ShowLoadingHint(AccountLoadingEnum.ChangeEmailViewChangeEmailBtn);
                // The current email is corrected the same way but not checked for emptiness, and
                // the account type is always Email.
                var account = AccountHelper.CheckAndCorrectAccountFormat(email);
                var args = new ChangeEmailArgs(account, AccountType.Email, password,
                    newAccount, code);
                var result = await AccountSdk.Api.ChangeEmailRequest(args);

                if (result.IsOk())
                {

                    AccountSdk.Ui.HideLoadingHint(AccountLoadingEnum.ChangeEmailViewChangeEmailBtn);

                    // After success, both this view and the information view are hidden before the
                    // login view opens.
                    AccountSdk.Ui.HideUiByName(AccountViewName.ChangeEmailView);
                    AccountSdk.Ui.HideUiByName(AccountViewName.AccountInformationView);
                    AccountSdk.Ui.GotoLoginView();
                }
                else
                {
                    AccountSdk.Ui.HideLoadingHint(AccountLoadingEnum.ChangeEmailViewChangeEmailBtn);
                    AccountSdk.Ui.ShowResultHint(result.ToResultBoolean());
                }
            }
        }

        void OnDestroy()
        {
            ResourcesLoader.ReleaseImagesByLock(ResourcesLoader.ChangeEmailView);
        }
        #endregion
    }
}

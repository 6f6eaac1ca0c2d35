/*
 * Shows the signed-in account's details and links to the change, bind and logout actions. ShowView
 * fills the read-only fields from a UserProfile argument and from AccountSdk.Api, optionally
 * passing email and phone through the static FixDataString hook. It then asks the user gateway
 * which bind buttons to show. Long-pressing a label shows a localized explanation placed next to
 * it, and for two fields also copies the value. Phone binding hands control to a
 * CommonPhoneVerifyView, which must be supplied through SetPhoneVerifyView before those buttons
 * are used.
 */
using BraroNia.Services.Accounts.Utils;
using UnityEngine.UI;
using BraroNia.Services.Accounts.Utils.UI;
using System;
using BraroNia.Services.Core;
using CoreKit.Config;

using UnityEngine;
using System.Collections;
namespace BraroNia.Services.Accounts.Sdk.UI
{

    public class AccountInformationView : BaseUIView
    {
        /// <summary>
        /// Set through SetPhoneVerifyView. The bind-phone button and SetHideBindPhoneCallback use
        /// it without a null check.
        /// </summary>
        CommonPhoneVerifyView _commonPhoneVerifyView;
        public InputField EmailInputField;
        public InputField PhoneNumberInputField;
        public InputField ChannelName_ChannelUidInputField;
        public InputField PlayerIdInputField;
        public InputField DeviceIdInputField;
        public InputField LocalCloudSaveTagInputField;
        public InputField ChannelUIDContentInputField;
        public Transform TextContent;
        public Transform BtnContent;
        public Button ExitBtn;
        public Button ChangeEmailBtn;
        public Button ChangePhoneBtn;
        public Button BindPhoneBtn;
        public Button BindAppleBtn;
        public Button BindGoogleBtn;
        public Button LogOutBtn;
        public Button ChangePasswordBtn;
        public Text ExplainText;
        public LongTouch EmailExplainLongTouch;
        public LongTouch PhoneNumberExplainLongTouch;
        public LongTouch ChannelName_ChannelUidExplainLongTouch;
        public LongTouch PlayerIdExplainLongTouch;
        public LongTouch DeviceIdExplainLongTouch;
        public LongTouch LocalCloudSaveTagExplainLongTouch;
        public LongTouch ChannelUIDLongTouch;
        /// <summary>
        /// Optional hook that rewrites a value of a given data type before display. When no handler
        /// is attached or the handler returns null, ShowView falls back to the raw value.
        /// </summary>
        public static event Func<AccountSdkController.DataType, string, string> FixDataString;
        public override void InitView()
        {
            ExitBtn.onClick.AddListener(ClickExitBtn);
            ChangeEmailBtn.onClick.AddListener(ClickChangeEmailBtn);
            ChangePasswordBtn.onClick.AddListener(ClickChangePasswordBtn);
            ChangePhoneBtn.onClick.AddListener(ClickChangePhoneBtn);
            BindAppleBtn.onClick.AddListener(ClickBindAppleBtn);
            BindGoogleBtn.onClick.AddListener(ClickBindGoogleBtn);
            LogOutBtn.onClick.AddListener(ClickLogOutBtn);
            BindPhoneBtn.onClick.AddListener(ClickBindPhoneBtn);

            AddExplain(EmailExplainLongTouch, UITextKey.Account_User_Email_Explain, UITextKey.Account_User_Email_Explain_Default);
            AddExplain(PhoneNumberExplainLongTouch, UITextKey.Account_User_HavePhoneNumber_Explain, UITextKey.Account_User_HavePhoneNumber_Explain_Default);
            AddExplain(ChannelName_ChannelUidExplainLongTouch, UITextKey.Account_User_LoginType_Explain, UITextKey.Account_User_LoginType_Explain_Default);
            AddExplain(PlayerIdExplainLongTouch, UITextKey.Account_User_PlayId_Explain, UITextKey.Account_User_PlayId_Explain_Default);
            AddExplain(DeviceIdExplainLongTouch, UITextKey.Account_User_DeviceId_Explain, UITextKey.Account_User_DeviceId_Explain_Default);
            AddExplain(LocalCloudSaveTagExplainLongTouch, UITextKey.Account_User_CloudSaveTag_Explain, UITextKey.Account_User_CloudSaveTag_Explain_Default);
            AddExplain(ChannelUIDLongTouch, UITextKey.Account_User_ChannelUID_Explain, UITextKey.Account_User_ChannelUID_Explain_Default);



        }

        public void SetPhoneVerifyView(CommonPhoneVerifyView commonPhoneVerifyView)
        {
            _commonPhoneVerifyView = commonPhoneVerifyView;
        }

        public override void ShowView(params object[] objects)
        {
            base.ShowView();
            BraroNia.Services.UserAuthService.UserProfile userProfile = null;

            // The fields are filled only when the first argument is a UserProfile; otherwise they
            // keep their previous text. The gateway step below still runs, with a null profile.
            if (objects != null && (userProfile = objects[0] as BraroNia.Services.UserAuthService.UserProfile) != null)
            {
                EmailInputField.text = FixDataString?.Invoke(AccountSdkController.DataType.Email, userProfile.Email) ?? userProfile.Email;
                PhoneNumberInputField.text = FixDataString?.Invoke(AccountSdkController.DataType.Phone, userProfile.Phone) ?? userProfile.Phone;
                ChannelName_ChannelUidInputField.text = LoginTypeName.Report(AccountSdk.Api.GetCurrentLoginType());
                ChannelUIDContentInputField.text = AccountSdk.Api.GetCurrentUserChannelId();
                PlayerIdInputField.text = AccountSdk.Api.GetCurrentPlayerId();
                DeviceIdInputField.text = Utils.UI.GlobalHandles.UniqueId;
                LocalCloudSaveTagInputField.text = AccountSdk.LocalCloudSave. GetCurrentTag() ?? "-";
            }
            // Both bind buttons start hidden. Each is shown only if the gateway check for its type
            // reports true; gateway types other than Apple and Google are ignored.
            var bindings = AccountSdk.UserGateway.GetGateways(userProfile);
            BindAppleBtn.gameObject.SetActive(false);
            BindGoogleBtn.gameObject.SetActive(false);
            foreach (var binding in bindings)
            {
                switch (binding)
                {
                    case UniversalSdkType.Apple:
                        AccountSdk.UserGateway.Check(binding, (isBind) =>
                        {
                            BindAppleBtn.gameObject.SetActive(isBind);
                        });
                        break;
                    case UniversalSdkType.Google:
                        AccountSdk.UserGateway.Check(binding, (isBind) =>
                        {
                            BindGoogleBtn.gameObject.SetActive(isBind);
                        });
                        break;

                }

            }

            StartCoroutine(AdjustBtnContentPosition());
        }

        void AddExplain(LongTouch longTouch, string explainLocalizeKey, string defaultString)
        {
            // AddExplain assigns TouchAction with =, which replaces any earlier handler. It must
            // therefore run before Start appends the copy handlers.
            longTouch.TouchAction = (value) =>
            {
                ExplainText.gameObject.SetActive(value);
                ExplainText.text = explainLocalizeKey.Localize(defaultString);
                // The touched label's world position is converted into the explanation's parent
                // space, so the text is anchored over the label before it is enabled again.
                ExplainText.enabled = false;
                var position = longTouch.transform.position;
                Vector3 worldPos = new Vector3(position.x,
                    position.y, position.z);
                var explainTextScreenPos = LayoutUtility.WorldToScreenPoint(ExplainText.transform.parent as RectTransform
                    , ExplainText.transform as RectTransform, worldPos);
                ExplainText.rectTransform.anchoredPosition = explainTextScreenPos;
                ExplainText.enabled = true;
            };
        }


        void ClickExitBtn()
        {
            HideView();
        }

        void ClickChangeEmailBtn()
        {
            AccountSdk.Ui.GoToChangeEmailView();
        }
        void ClickChangePasswordBtn()
        {
            // The device id is used only to derive the phone code, and the data id becomes the
            // account. Example: an empty data id gives the Email type, and an empty device id
            // gives the +86 default.
            var accountComplexInfo = AccountSdk.Event.GetLocalDeviceId();
            var account = AccountSdk.Event.GetLocalDataId();

            var opt = new AccountChangePasswordOptions();
            opt.Account = account;
            // LoginType is cast to UniversalSdkType by number, and AccountChangePasswordView casts
            // it back, so both enums must keep matching values.
            opt.AccountType = (UniversalSdkType)(string.IsNullOrEmpty(account)?LoginType.Email:AccountHelper.GetAccountType(account));
            opt.PhoneCode = string.IsNullOrEmpty(accountComplexInfo) ? "+86" : AccountHelper.GetPhoneNumberCode(accountComplexInfo);

            AccountSdk.Ui.GoToChangePasswordView(opt);

        }

        void ClickChangePhoneBtn()
        {
            AccountSdk.Ui.GoToChangePhoneView();
        }

        internal void ClickBindPhoneBtn()
        {
            // Hides this view before the bind-phone screen opens. The verify view must already be
            // set through SetPhoneVerifyView.
            gameObject.SetActive(false);
            string phoneNumber = PhoneNumberInputField.text;
            _commonPhoneVerifyView.EnterBindPhoneVerify(phoneNumber);
            _commonPhoneVerifyView.SetIsBindPhone(true); // 不管绑没绑过都设为true
            if (!string.IsNullOrEmpty(phoneNumber))
            {
                _commonPhoneVerifyView.SetPhone(phoneNumber); // 注意是设置，不是修改
            }

            _commonPhoneVerifyView.ResetInputs();
            _commonPhoneVerifyView.ShowBindPhoneView();
        }

        void ClickBindAppleBtn()
        {
            AccountSdk.Event.ClickBindApple();
        }

        void ClickBindGoogleBtn()
        {
            AccountSdk.Event.ClickBindGoogle();
        }

        internal void SetHideBindPhoneCallback(Action action)
        {
            // Each call adds another handler, so after two calls a single successful bind hides
            // the view and runs both actions.
            _commonPhoneVerifyView.BindPhoneCompletedCallBack += ()=>
            {
                HideView(); // 绑定成功后隐藏当前界面
                action?.Invoke();
            };
        }



        async void ClickLogOutBtn()
        {
            // Reuses the login button's loading key. On success all views are cleared and the
            // login view opens; on failure the hint is hidden and the result is shown with the
            // default title.
            AccountSdk.Ui.ShowLoadingHint(AccountLoadingEnum.LoginViewLoginButton);
            var result = await AccountSdk.Api.LogoutRequest();
            if (result.IsOk())
            {
                AccountSdk.Ui.ClearViews();
                AccountSdk.Ui.GoToLoginView();
            }
            else
            {
                AccountSdk.Ui.HideLoadingHint(AccountLoadingEnum.LoginViewLoginButton);
                AccountSdk.Ui.ShowResultHint(result.ToResultDefaultTitle());
            }
        }

        internal static void FixData(InputField inputField, string value)
        {
            // Always asks the hook for the Email data type, whatever the field holds, and passes
            // its result to With to set the field text.
            FixDataString?.Invoke(AccountSdkController.DataType.Email, value).With(x => { inputField.text = x; });
        }

        void OnDestroy()
        {
            LocalCloudSaveTagExplainLongTouch.ForceExit();
        }
        private void Start()
        {
            // These += handlers run alongside the explanation handler from AddExplain and copy the
            // field's text on a long touch.
            LocalCloudSaveTagExplainLongTouch.TouchAction += (result) =>
            {
                GlobalHandles.ActionHelper.OnCopyClick(result, LocalCloudSaveTagInputField.text);
            };
            ChannelUIDLongTouch.TouchAction += (result) =>
            {
                GlobalHandles.ActionHelper.OnCopyClick(result, ChannelUIDContentInputField.text);
            };
        }

        IEnumerator AdjustBtnContentPosition()
        {
            // Waits one frame and does nothing more.
            yield return null;
        }
    }
}

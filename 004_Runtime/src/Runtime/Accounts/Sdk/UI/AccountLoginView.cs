/*
 * Runs the password login screen, which offers a phone field, an email field or both, depending on
 * the configured login type. InitView wires the buttons, and when AccountSdk.Event reports legency
 * support it attaches an AccountDropdown of past accounts to each field. HandleOnlyOneLoginType or
 * HandleMoreThanOneLoginType then chooses which fields are visible. ShowView prefills the field
 * matching the last login account. ClickLoginBtn builds the final account through
 * NormalizeAccount, checks for empty input and sends the login request. Changing either account
 * field reloads its dropdown and clears the password.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BraroNia.Services.Accounts.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BraroNia.Services.Accounts.Utils.UI;

using CoreKit.Config;
using BraroNia.Services.Core;
using UnityEngine.Events;

namespace BraroNia.Services.Accounts.Sdk.UI
{
    public class AccountLoginView : BaseUIView
    {
        public InputField PhoneAccountInputField;
        public InputField EmailInputField;
        public InputField PasswordInputField;
        public Button LoginBtn;
        public Button GotoRegisteViewBtn;
        public Button GotoChangePasswordViewBtn;
        public Button ExitBtn;
        public Button PasswordSeeBtn;
        public Button PasswordNotSeeBtn;

        [SerializeField] Transform LoginWayContent;
        Button SelectPhone;
        Button SelectEmail;
        bool IsPhoneSelect;
        PhoneCodeSelectorComponent phoneCodeSelector;
        [SerializeField] AccountDropdown phoneAccountDropdown;
        [SerializeField] AccountDropdown emailAccountDropdown;
        public Button ShowPrivacyPolicyButton;
        public Transform content;
        [SerializeField] Transform AccountContent;
        [SerializeField] Transform EmailContent;
        [SerializeField] Transform PasswordContent;
        /// <summary>
        /// Guards TwinkleRedStroke: a second run started during the shake exits at once instead of
        /// moving the fields twice.
        /// </summary>
        bool bShake = false;
        public override void InitView()
        {
            base.InitView();
            ExitBtn.onClick.AddListener(ClickExitBtn);
            LoginBtn.onClick.AddListener(ClickLoginBtn);
            PasswordSeeBtn.onClick.AddListener(ClickPasswordSeeBtn);
            PasswordNotSeeBtn.onClick.AddListener(ClickPasswordNotSeeBtn);

            GotoRegisteViewBtn.onClick.AddListener(ClickGotoRegisteViewBtn);
            GotoChangePasswordViewBtn.onClick.AddListener(ClickGotoChangePasswordViewBtn);

            // Both selector buttons are looked up by child name under LoginWayContent. They must
            // exist, because listeners are added to them right after.
            SelectPhone = LoginWayContent.FindChildComponent<Button>(CommonUtils.GetEvente());
            SelectEmail = LoginWayContent.FindChildComponent<Button>("select_email_frame");

            SelectPhone.onClick.AddListener(OnSelectPhone);
            SelectEmail.onClick.AddListener(OnSelectEmail);

            UnityAction bindPrivacy = () =>
            {
                AccountSdk.Ui.GoToPrivacyView();
            };
            ShowPrivacyPolicyButton.onClick.AddListener(bindPrivacy);

            // The login type decides between the single-type and multi-type layouts below and, for
            // a single type, which dropdown is refreshed.
            var loginType = AccountSdk.GetLoginType();
            bool bOnlyOneLoginType = AccountHelper.IsOnlyOneLoginType(loginType);

            // The dropdowns are added as components at runtime here, replacing the serialized
            // references. Without legency support the serialized references stay in place.
            if (AccountSdk.Event.GetLegencyAvailable())
            {
                this.phoneAccountDropdown = (PhoneAccountInputField.gameObject.AddComponent<AccountDropdown>());
                this.emailAccountDropdown = EmailInputField.gameObject.AddComponent<AccountDropdown>();

                this.phoneAccountDropdown.OnValueChange = (x) => PhoneAccountInputField.text = x;
                this.emailAccountDropdown.OnValueChange = (x) => EmailInputField.text = x;
                // The filters split past accounts by format. Non-empty text that is not an email
                // belongs to the phone list, and email-format text belongs to the email list.
                this.phoneAccountDropdown.FilterRules =
                    (x) => !string.IsNullOrEmpty(x) && !AccountHelper.IsEmailFormat(x);
                this.emailAccountDropdown.FilterRules =
                    (x) => !string.IsNullOrEmpty(x) && AccountHelper.IsEmailFormat(x);

                if (bOnlyOneLoginType)
                {
                    if (loginType == LoginType.Phone)
                    {
                        gameObject.GetComponentInChildren<AccountDropdown>().RefreshOptions();
                    }
                    if (loginType == LoginType.Email)
                    {
                        this.emailAccountDropdown.RefreshOptions();
                    }
                }
                else
                {
                    this.phoneAccountDropdown.RefreshOptions();
                    this.emailAccountDropdown.RefreshOptions();
                }

                // On enable, each dropdown writes its last matching account into its field, which
                // in turn triggers the value-change listeners below.
                this.phoneAccountDropdown.OnEnables.Add(phoneAccountDropdown.InvokeFirstValue);
                this.emailAccountDropdown.OnEnables.Add(emailAccountDropdown.InvokeFirstValue);
                // Any change to an account field reloads that field's list and clears the
                // password, whether the user typed it or a dropdown filled it in. A password typed
                // for one account is therefore never sent with another.
                this.PhoneAccountInputField.onValueChanged.AddListener(_ =>
                {
                    this.phoneAccountDropdown.RefreshOptions();
                    this.PasswordInputField.text = null;
                });
                this.EmailInputField.onValueChanged.AddListener(_ =>
                {
                    this.emailAccountDropdown.RefreshOptions();
                    this.PasswordInputField.text = null;
                });
            }

            if (bOnlyOneLoginType)
            {
                HandleOnlyOneLoginType();
            }
            else
            {
                HandleMoreThanOneLoginType();
            }
        }

        /// <summary>
        /// Hides the phone/email switch. The register and change-password buttons appear only when
        /// registration is required; otherwise they keep their scene state.
        /// </summary>
        void HandleOnlyOneLoginType()
        {
            LoginWayContent.gameObject.SetActive(false);

            if (AccountSdk.Api.RequireToRegister())
            {
                GotoRegisteViewBtn.gameObject.SetActive(true);
                GotoChangePasswordViewBtn.gameObject.SetActive(true);
            }

            // Shows exactly one of the phone or email sections. For phone, the code selector is
            // also looked up for NormalizeAccount.
            if (AccountSdk.GetLoginType() == LoginType.Phone)
            {
                phoneCodeSelector = GetComponentInChildren<PhoneCodeSelectorComponent>();

                AccountContent.gameObject.SetActive(true);
                PhoneAccountInputField.GetComponent<DropdownComponent>().Show();
                EmailContent.gameObject.SetActive(false);
                EmailInputField.GetComponent<DropdownComponent>().Hide();
            }
            else if (AccountSdk.GetLoginType() == LoginType.Email)
            {
                AccountContent.gameObject.SetActive(false);
                PhoneAccountInputField.GetComponent<DropdownComponent>().Hide();
                EmailContent.gameObject.SetActive(true);
                EmailInputField.GetComponent<DropdownComponent>().Show();
            }
        }

        void HandleMoreThanOneLoginType()
        {
            if (AccountSdk.Api.RequireToRegister())
            {
                GotoRegisteViewBtn.gameObject.SetActive(true);
                GotoChangePasswordViewBtn.gameObject.SetActive(true);
            }
            // The last login account picks the section. Anything not in email format is treated as
            // a phone number, and that case also switches the code selector to dropdown use. With
            // no last account, the layout stays as set up in the scene.
            var processedMiniGameTraceLastId = AccountSdk.Api.GetLastLoginAccount();
            if (processedMiniGameTraceLastId != null)
            {
                if (!AccountHelper.IsEmailFormat(processedMiniGameTraceLastId))
                {
                    phoneCodeSelector = GetComponentInChildren<PhoneCodeSelectorComponent>();
                    AccountContent.gameObject.SetActive(true);
                    PhoneAccountInputField.GetComponent<DropdownComponent>().Show();
                    EmailContent.gameObject.SetActive(false);
                    EmailInputField.GetComponent<DropdownComponent>().Hide();

                    // When the legency dropdowns are wired, this prefill fires the phone field's
                    // value-change listener, which reloads the list and clears the password.
                    PhoneAccountInputField.text = processedMiniGameTraceLastId;
                    phoneCodeSelector.IsUseDropDown = true;
                }
                else
                {
                    EmailContent.gameObject.SetActive(true);
                    EmailInputField.GetComponent<DropdownComponent>().Show();
                    AccountContent.gameObject.SetActive(false);
                    PhoneAccountInputField.GetComponent<DropdownComponent>().Hide();

                    EmailInputField.text = processedMiniGameTraceLastId;

                }
            }
        }

        void OnSelectEmail()
        {
            // Returns without switching when AccountHelper reports Email as the only login type.
            // The phone handler below does the same for Phone.
            if (AccountHelper.IsOnlyOneLoginType(LoginType.Email))
                return;

            PhoneAccountInputField.GetComponent<DropdownComponent>().Hide();
            EmailInputField.GetComponent<DropdownComponent>().Show();
        }

        void OnSelectPhone()
        {
            if (AccountHelper.IsOnlyOneLoginType(LoginType.Phone))
                return;

            PhoneAccountInputField.GetComponent<DropdownComponent>().Show();
            EmailInputField.GetComponent<DropdownComponent>().Hide();

        }

        public void OnDestroy()
        {
            // Releases the images loaded under the dropdown icon path and the login view text
            // domain, both of which serve as lock keys.
            ResourcesLoader.ReleaseImagesByLock(ResourcesLoader.AccountLoginView_LoginUserAccountHead_07_icon_shou_wei_ping_bi_Path);
            ResourcesLoader.ReleaseImagesByLock(UITextDomain.AccountLoginView);
        }

        /// <summary>
        /// Each show re-reads the last login account and shows only the matching section and
        /// dropdown. With no last account, both lists are reloaded and the password is cleared.
        /// Focus is cleared at the end, so no field starts selected.
        /// </summary>
        public override void ShowView(params object[] objects)
        {
            base.ShowView(objects);
            // Closes any open list of the first Dropdown found under content.
            content.GetComponentInChildren<Dropdown>().Hide();
            var processedMiniGameTraceLastId = AccountSdk.Api.GetLastLoginAccount();
            if (processedMiniGameTraceLastId != null)
            {
                if (!AccountHelper.IsEmailFormat(processedMiniGameTraceLastId))
                {
                    AccountContent.gameObject.SetActive(true);
                    phoneAccountDropdown.gameObject.SetActive(true);
                    EmailContent.gameObject.SetActive(false);
                    emailAccountDropdown.gameObject.SetActive(false);
                    PhoneAccountInputField.text = processedMiniGameTraceLastId;

                }
                else
                {
                    EmailContent.gameObject.SetActive(true);
                    emailAccountDropdown.gameObject.SetActive(true);
                    AccountContent.gameObject.SetActive(false);
                    phoneAccountDropdown.gameObject.SetActive(false);
                    EmailInputField.text = processedMiniGameTraceLastId;
                }
            }
            else
            {
                phoneAccountDropdown.RefreshOptions();

                emailAccountDropdown.RefreshOptions();

                PasswordInputField.text = null;
            }
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Routes a just-used account to the email list when it has email format, and to the phone
        /// list otherwise.
        /// </summary>
        public void AddUsedAccounts(string account)
        {
            if (AccountHelper.IsEmailFormat(account))
            {
                emailAccountDropdown.AddAccounts(account);
            }
            else
            {
                phoneAccountDropdown.AddAccounts(account);
            }
        }

        public override void HideView(params object[] objects)
        {
            base.HideView();
            // Both lists are reloaded from the cache after hiding, so the next show starts from
            // current data.
            emailAccountDropdown.RefreshOptions();
            phoneAccountDropdown.RefreshOptions();
        }

        /// <summary>
        /// Uses the same email-format routing as AddUsedAccounts, but writes into the input field
        /// instead of the list.
        /// </summary>
        public void SetAccount(string account)
        {
            if (AccountHelper.IsEmailFormat(account))
            {
                EmailInputField.text = account;
            }
            else
            {
                PhoneAccountInputField.text = account;
            }
        }

        /// <summary>
        /// Shakes the account fields and flashes the fields red. Each of the three cycles moves the
        /// fields right by 10+9+...+1 = 55 units in ten 0.05-second steps, then back again. The
        /// shake lasts 3 seconds and ends where it started, and the red tint then holds for 0.7
        /// seconds before white is restored.
        /// </summary>
        IEnumerator TwinkleRedStroke()
        {
            if (bShake)
            {
                yield break;
            }
            bShake = true;
            for (var j = 3; j > 0; --j)
            {
                for (int i = 10; i > 0; --i)
                {
                    PhoneAccountInputField.transform.localPosition += new UnityEngine.Vector3(i, 0, 0);
                    EmailInputField.transform.localPosition += new UnityEngine.Vector3(i, 0, 0);
                    PasswordContent.transform.localPosition -= new UnityEngine.Vector3(0, 0, 0);
                    yield return new UnityEngine.WaitForSeconds(0.05f);
                }
                for (int i = 10; i > 0; --i)
                {
                    PhoneAccountInputField.transform.localPosition -= new UnityEngine.Vector3(i, 0, 0);
                    EmailInputField.transform.localPosition -= new UnityEngine.Vector3(i, 0, 0);
                    PasswordContent.transform.localPosition += new UnityEngine.Vector3(0, 0, 0);
                    yield return new UnityEngine.WaitForSeconds(0.05f);
                }
            }
            PhoneAccountInputField.image.color = new UnityEngine.Color32(233, 98, 98, 255);
            EmailInputField.image.color = new UnityEngine.Color32(233, 98, 98, 255);
            PasswordInputField.image.color = new UnityEngine.Color32(233, 98, 98, 255);
            yield return new UnityEngine.WaitForSeconds(0.7f);
            PhoneAccountInputField.image.color = new UnityEngine.Color32(255, 255, 255, 255);
            EmailInputField.image.color = new UnityEngine.Color32(255, 255, 255, 255);
            PasswordInputField.image.color = new UnityEngine.Color32(255, 255, 255, 255);
            bShake = false;
        }

        /// <summary>
        /// The account source depends on the login mode and on whether the pointer is over the
        /// phone field when this runs. Phone-only mode adds PhonePrefixIfOnly unless the pointer is
        /// over the field. Multi mode uses the phone text as typed when the pointer is over it, the
        /// email field when GlobalHandles.LoginType is Email, and otherwise the selected phone code
        /// as a prefix. Example: code +86 and text 12345 give +8612345 before format correction.
        /// </summary>
        string NormalizeAccount()
        {
            string account = null;
            if (AccountHelper.IsOnlyOneLoginType(LoginType.Phone))
            {
                if (!UnityEngine.RectTransformUtility.RectangleContainsScreenPoint(PhoneAccountInputField.transform as UnityEngine.RectTransform, UnityEngine.Input.mousePosition))
                {
                    account = AccountHelper.CheckAndCorrectAccountFormat($"{AccountHelper.PhonePrefixIfOnly()}{PhoneAccountInputField.text}");

                }
                else
                {
                    account = AccountHelper.CheckAndCorrectAccountFormat(PhoneAccountInputField.text);
                }

            }
            else if (AccountHelper.IsOnlyOneLoginType(LoginType.Email))
            {
                account = AccountHelper.CheckAndCorrectAccountFormat(EmailInputField.text);
            }
            else
            {
                if (UnityEngine.RectTransformUtility.RectangleContainsScreenPoint(PhoneAccountInputField.transform as UnityEngine.RectTransform, UnityEngine.Input.mousePosition))
                {
                    account = AccountHelper.CheckAndCorrectAccountFormat(PhoneAccountInputField.text);
                }
                else if (GlobalHandles.LoginType == LoginType.Email)
                {
                    account = AccountHelper.CheckAndCorrectAccountFormat(EmailInputField.text);
                }
                else
                {
                    if (phoneCodeSelector == null)
                        phoneCodeSelector = GetComponentInChildren<PhoneCodeSelectorComponent>(true);
                    account = AccountHelper.CheckAndCorrectAccountFormat($"{phoneCodeSelector.GetSelectPhoneCode()}{PhoneAccountInputField.text}");
                }
            }
            return account;

        }

        async void ClickLoginBtn()
        {
            var account = NormalizeAccount();
            // Only string.Empty from NormalizeAccount counts as a missing account. The hint names
            // phone or email by the same mode rules used to pick the field.
            if (account == string.Empty)
            {
                if (AccountHelper.IsOnlyOneLoginType(LoginType.Phone))
                {

                    AccountSdk.Ui.ShowErrorHint(AccountErrorEnum.InputPhoneNum);
                }
                else if (AccountHelper.IsOnlyOneLoginType(LoginType.Email))
                {

                    AccountSdk.Ui.ShowErrorHint(AccountErrorEnum.InputMail);
                }
                else
                {
                    if (GlobalHandles.LoginType == LoginType.Email)
                    {

                        AccountSdk.Ui.ShowErrorHint(AccountErrorEnum.InputMail);
                    }
                    else
                    {

                        AccountSdk.Ui.ShowErrorHint(AccountErrorEnum.InputPhoneNum);
                    }
                }
            }
            else if (PasswordInputField.text == string.Empty)
            {
                AccountSdk.Ui.ShowErrorHint(AccountErrorEnum.InputPassword);
            }
            else
            {

                AccountSdk.Ui.ShowLoadingHint(AccountLoadingEnum.LoginViewLoginButton);
                string password = PasswordInputField.text;

                // The account type is detected again from the normalized account, not taken from
                // the visible section.
                var result = await AccountSdk.Api.LoginByPasswordRequest(new AccountPasswordArgs(account,
                    AccountHelper.GetAccountType(account), password));
                // On success the loading hint stays up and nothing more happens here. On failure
                // the hint is hidden and the failure is shown.
                if (result.IsOk())
                {
                }
                else
                {
                    AccountSdk.Ui.HideLoadingHint(AccountLoadingEnum.LoginViewLoginButton);
                    AccountSdk.Ui.ShowFailResultHint(result.AsFail());
                }

            }

        }

        void ClickGotoRegisteViewBtn()
        {
            AccountSdk.Display.GoToRegisterView();
        }

        void ClickGotoChangePasswordViewBtn()
        {
            AccountSdk.Ui.GoToChangePasswordView();
        }

        void ClickExitBtn()
        {
            // Exit works only when the view is closable. After hiding, unused assets are unloaded.
            if (Closable)
            {
                HideView();
                ResourcesLoader.UnloadUnusedAssets();
            }
        }

        void ClickPasswordSeeBtn()
        {

            SeeBtnAction(PasswordInputField, PasswordSeeBtn);

        }

        void ClickPasswordNotSeeBtn()
        {

            SeeBtnAction(PasswordInputField, PasswordNotSeeBtn);
        }
    }
}

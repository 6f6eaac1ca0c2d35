/*
 * Attaches to an account input field and keeps a Unity Dropdown of previously used accounts in
 * step with it. Options come from AccountSdk.Api's cached accounts and are reloaded on each enable
 * and on RefreshOptions; AddAccounts can also add them one at a time. Choosing or selecting an
 * option pushes its text to TargetInputField and to the callbacks. The component also listens to
 * the static login result event and drops an account whose login failed with an account-scoped
 * error.
 */
using BraroNia.Services.Core;
using System.Linq;
using BraroNia.Services.Accounts.Utils.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace BraroNia.Services.Accounts.Sdk.UI
{

    public class AccountDropdown : BaseUIView, ISelectHandler
    {
        public Action<string> OnValueChange;
        public Action<string> OnSelectOption;
        public Func<string, bool> FilterRules;
        public InputField TargetInputField;
        [SerializeField] Dropdown accountsDropdown;

        /// <summary>
        /// Null or empty accounts are ignored. Otherwise the shared icon texture is loaded if
        /// missing and the option is appended. Duplicates by OptionDataNameComparer are then
        /// removed, keeping the earlier entry because Distinct keeps first occurrences. Finally the
        /// last option is selected without firing onValueChanged.
        /// </summary>
        internal void AddAccounts(string account)
        {
            if (!string.IsNullOrEmpty(account))
            {
                if (!(ResourcesLoader.ExistsTextureData(ResourcesLoader.AccountLoginView_LoginUserAccountHead_07_icon_shou_wei_ping_bi_Path)))
                {
                    ResourcesLoader.LoadTextureSingle(ResourcesLoader.AccountLoginView_LoginUserAccountHead_07_icon_shou_wei_ping_bi_Path);
                }
                accountsDropdown.options.Add(new Dropdown.OptionData(account,
                    ResourcesLoader.LoadTextureSingle(ResourcesLoader.AccountLoginView_LoginUserAccountHead_07_icon_shou_wei_ping_bi_Path)));
                accountsDropdown.options = accountsDropdown.options.Distinct(new OptionDataNameComparer()).ToList();
                accountsDropdown.SetValueWithoutNotify(accountsDropdown.options.Count - 1);
                accountsDropdown.RefreshShownValue();
                if (!(gameObject.activeInHierarchy))
                {
                    accountsDropdown.Hide();
                }
            }

        }

        void RemoveAccount(string account)
        {
            var indexIfExist = accountsDropdown.options.FindIndex(x => x.text == account);
            if (indexIfExist != -1)
            {
                accountsDropdown.options.RemoveAt(indexIfExist);
            }
        }

        /// <summary>
        /// Replaces every option with the cached accounts, so an entry added by AddAccounts that is
        /// not in the cache disappears on the next reload. The last option is then selected
        /// silently.
        /// </summary>
        void ViewLoadAccounts()
        {
            accountsDropdown.options = AccountSdk.Api.GetCachedAvailableAccounts().Select(x =>
                {
                    return new Dropdown.OptionData(x.Account,
                    ResourcesLoader.LoadTextureSingle(ResourcesLoader.AccountLoginView_LoginUserAccountHead_07_icon_shou_wei_ping_bi_Path));
                }
            ).ToList();
            accountsDropdown.SetValueWithoutNotify(accountsDropdown.options.Count - 1);
            accountsDropdown.RefreshShownValue();
        }

        void OnDropdownValueChanged(int value)
        {
            var checkAndCorrectAccountFormat = TargetInputField.text = accountsDropdown.options[value].text;
            OnValueChange?.Invoke(checkAndCorrectAccountFormat);
        }


        void LoginResult(IResult<AccountSuccessResult, Failure<AccountFailResult>> result)
        {
            result.Match(_ =>
            {

            }, _ =>
            {
                _.Error.With(x =>
                    {
                        // Only account-scoped errors remove the entry. The reload then rebuilds
                        // the list from the cache and the login view is shown again; successful
                        // results are ignored.
                        if (x.ErrorScopeType is ErrorScopeType.Account)
                        {
                            RemoveAccount(x.Account);
                            ViewLoadAccounts();
                            AccountSdk.Ui.GotoLoginView();
                        }
                    }
                );
            });

        }
        public override void InitView()
        {
            // Fetches the Dropdown on the same object, overriding any serialized reference.
            // ViewLoadAccounts is then registered among the enable actions.
            accountsDropdown = GetComponent<Dropdown>();

            OnEnableEvents();
            OnEnables.Add(ViewLoadAccounts);
            // This subscribes to a static event, so OnDestroy must remove the handler or the
            // destroyed component would still be called.
            SdkEvents.LoginResultAction += LoginResult;

        }

        public void RefreshOptions()
        {
            ViewLoadAccounts();
        }

        public void InvokeFirstValue()
        {
            TargetInputField.interactable = true;
            if (accountsDropdown.options.Count != 0)
                if (FilterRules != null)
                {

                   
                    var firstOrDefault = accountsDropdown.options.Where(x => FilterRules.Invoke(x.text));
                    ;
                    if (firstOrDefault.Any())
                    {
                        TargetInputField.text = firstOrDefault.LastOrDefault().text;
                        accountsDropdown.RefreshShownValue();
                        TargetInputField.interactable = false;
                    }
                }
        }

        public void OnDestroy()
        {
            SdkEvents.LoginResultAction -= LoginResult;
        }

        public void OnSelect(BaseEventData eventData)
        {
            OnSelectOption?.Invoke(accountsDropdown.options[accountsDropdown.value].text);

        }
    }
}

/*
 * Resolves localized text by forwarding to AccountSdk.Localization. Error codes are looked up by
 * their enum member name in CurrentLanguage, which must be set before use or the language passed
 * is null. The event hooks do nothing.
 */
namespace BraroNia.Services.Accounts {
    using System;
    using UnityEngine;
    using BraroNia.Services.Core.Yaml;
    using BraroNia.Services.Core.Factory;
    using BraroNia.Services.Core.ConfigLoader;
    using static AccountSdk;
    using Sdk;
    using Core;
    using Localize;
    using UnityEngine.UI;
    using BraroNia.Services.Core.Tools;

    public class ConcreteLocalization : ILocalizationAccount {

        private const string ERRPREFIX = "Err/";

        public string CurrentLanguage { get; set; }

        public string GetNetLocalization(string key, string language, string defaultStr = "")
        {
            return AccountSdk.Localization.GetNetLocalization(key, language, defaultStr);
        }

        public string GetErrorCodeLocalization(LegacyErrCode err, string defaultStr = "")
        {
            // For a value not defined in LegacyErrCode, Enum.GetName returns null, and that null
            // is passed on as the key.
            return GetNetLocalization(Enum.GetName(typeof(LegacyErrCode), err), CurrentLanguage, defaultStr);
        }

        public void InjectEvent()
        {
        }

        private void LocalizeEvent()
        {
        }

        public void RemoveEvent()
        {
        }
    }
}

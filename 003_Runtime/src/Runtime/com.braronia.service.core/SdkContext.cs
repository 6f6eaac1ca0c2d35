/*
 * Keeps the identity and locale values the SDK sends as default headers on one HttpClient. Every
 * public setter stores the value, then removes and re-adds its header, so repeated assignment
 * leaves one value. From creates the client and fills the context in one object initializer, where
 * HttpClient must come first because the setters that follow write to it; Locale also rebuilds
 * Accept-Language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using UnityEngine;
using BraroNia.Questionnaire.V1;
using BraroNia.Services.Core;

namespace BraroNia.Services.Core
{
    public class SdkContext
    {
        /// <summary>
        /// The setter is private and only From assigns it; a context made with new has no client,
        /// and its setters throw NullReferenceException.
        /// </summary>
        private HttpClient HttpClient { get; set; }

        private string _gameLang { get; set; } = string.Empty;
        private string _token { get; set; } = string.Empty;
        private string _locale { get; set; } = string.Empty;
        private string _distroId { get; set; } = string.Empty;
        private string _uniqueId { get; set; } = string.Empty;
        private string _gameVersion { get; set; } = string.Empty;
        private string _gameId { get; set; } = string.Empty;
        private string _deliveryPlatform { get; set; } = string.Empty;
        private string _sdkVersion { get; set; } = string.Empty;

        public string Locale
        {
            get => _locale;
            set
            {
                _locale = value;
                // Remove just returns false when the header is absent, so the first assignment
                // behaves like later ones.
                HttpClient.DefaultRequestHeaders.Remove(XLanguageHeader.Key);
                HttpClient.DefaultRequestHeaders.Add(XLanguageHeader.Key, value);

                SettingAcceptLanguage(value);
            }
        }

        public string DistroId
        {
            get => _distroId;
            set
            {
                _distroId = value;

                HttpClient.DefaultRequestHeaders.Remove(XDistroHeader.Key);
                HttpClient.DefaultRequestHeaders.Add(XDistroHeader.Key, value);
            }
        }

        public string UniqueId
        {
            get => _uniqueId;
            set
            {
                _uniqueId = value;

                HttpClient.DefaultRequestHeaders.Remove(XDeviceHeader.Key);
                HttpClient.DefaultRequestHeaders.Add(XDeviceHeader.Key, value);
            }
        }

        public string GameVersion
        {
            get => _gameVersion;
            set
            {
                _gameVersion = value;

                HttpClient.DefaultRequestHeaders.Remove(XGameVersionHeader.Key);
                HttpClient.DefaultRequestHeaders.Add(XGameVersionHeader.Key, value);
            }
        }

        public string SDKVersion
        {
            get => _sdkVersion;
            set
            {
                _sdkVersion = value;
                HttpClient.DefaultRequestHeaders.Remove(XSDKVersionHeader.Key);
                HttpClient.DefaultRequestHeaders.Add(XSDKVersionHeader.Key, value);
            }
        }

        public string GameId
        {
            get => _gameId;
            set
            {
                _gameId = value;

                HttpClient.DefaultRequestHeaders.Remove(XGameIdHeader.Key);
                HttpClient.DefaultRequestHeaders.Add(XGameIdHeader.Key, value);
            }
        }

        public string DeliveryPlatform
        {
            get => _deliveryPlatform;
            set
            {
                _deliveryPlatform = value;

                HttpClient.DefaultRequestHeaders.Remove(XDeliveryPlatformHeader.Key);
                HttpClient.DefaultRequestHeaders.Add(XDeliveryPlatformHeader.Key, value);
            }
        }

        public string Token
        {
            get => _token;
            set
            {
                _token = value;
                HttpClient.DefaultRequestHeaders.Remove(XTokenHeader.Key);
                HttpClient.DefaultRequestHeaders.Add(XTokenHeader.Key, value);
            }
        }

        public string GameLang
        {
            get => _gameLang;
            set
            {
                _gameLang = value;
                HttpClient.DefaultRequestHeaders.Remove(xGameLang.Key);
                HttpClient.DefaultRequestHeaders.Add(xGameLang.Key, value);
            }
        }

        /// <summary>
        /// Finds the first supported language starting with value, removes the plain, quality-free
        /// entries of all the others from Accept-Language, then adds value at quality 0.8. Example:
        /// a match at index 1 removes entries 0 and 2 onward and adds value;q=0.8. With no match
        /// index is -1: the first loop removes nothing, the second removes every supported entry,
        /// and nothing is added.
        /// </summary>
        private void SettingAcceptLanguage(string value)
        {
            var supportedLanguages = Constant.SDKSupportedGameLangs;
            var index = supportedLanguages.ToList().FindIndex(x => x.StartsWith(value));
            foreach (var item in supportedLanguages.Where((x, i) => i < index))
            {
                HttpClient.DefaultRequestHeaders.AcceptLanguage.Remove(new StringWithQualityHeaderValue(item));
            }
            foreach (var item in supportedLanguages.Where((x, i) => i > index))
            {
                HttpClient.DefaultRequestHeaders.AcceptLanguage.Remove(new StringWithQualityHeaderValue(item));
            }
            if (index >= 0)
            {
                var langq = new StringWithQualityHeaderValue(value, 0.8);
                // Removing the same value and quality first keeps repeated Locale assignments from
                // listing it twice.
                HttpClient.DefaultRequestHeaders.AcceptLanguage.Remove(langq);
                HttpClient.DefaultRequestHeaders.AcceptLanguage.Add(langq);
            }
        }

        /// <summary>
        /// Maps Unity language names to game codes: "ChineseSimplified" to "zh_hans", "English" to
        /// "en_us"; anything else, including null or an already converted "en_us", becomes
        /// "zh_hans".
        /// </summary>
        public static string ConvertSystemLanguageToGameLanguage(string value)
        {
            bool unknownLanguage = true;
            if (value == SystemLanguage.ChineseSimplified.ToString())
            {
                value = "zh_hans";
                unknownLanguage = false;
            }
            if (value == SystemLanguage.English.ToString())
            {
                value = "en_us";
                unknownLanguage = false;
            }
            return unknownLanguage ? "zh_hans" : value;
        }

        /// <summary>
        /// gameLang is converted and feeds Locale, not GameLang; Token, UniqueId, SDKVersion and
        /// GameLang stay unset, so their headers are absent until assigned.
        /// </summary>
        public static SdkContext From(string distroId, string gameLang, string version, string gameId, string deliveryPlatform)
        {
            var httpClient = new HttpClient();
            var context = new SdkContext
            {
                HttpClient = httpClient,
                DistroId = distroId,
                Locale = ConvertSystemLanguageToGameLanguage(gameLang),
                GameVersion = version,
                GameId = gameId,
                DeliveryPlatform = deliveryPlatform
            };

            return context;
        }

        public HttpClient PrepareHttpClient(HttpClient httpClient)
        {
            return HttpClient;
        }
    }
}

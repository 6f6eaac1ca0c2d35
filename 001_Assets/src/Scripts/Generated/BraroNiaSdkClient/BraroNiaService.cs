/*
 * Holds the SDK state for the game. The constructor builds the request context from the game
 * config, system language, version and device id, creates the core with the server URL, and
 * becomes the instance that GetSdk returns. SwitchCoreLanguage updates the context's locale and
 * game language, then passes the language to each registered integration that implements
 * ISwitchLanguage.
 */
using System.Collections.Generic;
using System.Net.Http;
using BraroNia.Services.Core;
using CoreKit.Config;
using UnityEngine;

namespace Generated.BraroNiaSdkClient
{
    /// <summary>
    /// The SDK's service container: the game config, the core (request context, session, small services),
    /// the shared HttpClient whose base address is the BraroNia gateway (ServiceSettings.ServerUrl), and the
    /// integrations registered by name through BraroNiaServiceExtension.Add*Integration.
    /// </summary>
    public class BraroNiaService
    {
        /// <summary>
        /// Set by the most recent constructor call, so GetSdk returns null until a service is
        /// built.
        /// </summary>
        private static BraroNiaService _instance;

        public readonly Dictionary<string, object> integrations = new Dictionary<string, object>();

        public readonly GameConfig config;

        public readonly BraroNiaServiceCore core;

        public HttpClient httpClient => core.HttpClient;

        public BraroNiaService(GameConfig config)
        {
            this.config = config;
            // Missing config values become empty strings, and a missing version falls back to the
            // application version.
            var context = SdkContext.From(config.Distro?.Id ?? string.Empty, Application.systemLanguage.ToString(),
                config.Version ?? Application.version, config.Id ?? string.Empty, config.Distro?.DeliveryPlatform ?? string.Empty);
            context.UniqueId = new NativeAdapter().DeviceId;
            core = new BraroNiaServiceCore(context, ServiceSettings.ServerUrl);
            _instance = this;
        }

        public static BraroNiaService GetSdk() => _instance;

        public void SwitchCoreLanguage(SystemLanguage language)
        {
            core.Context.Locale = SdkContext.ConvertSystemLanguageToGameLanguage(language.ToString());
            // Locale gets the converted game language, while GameLang keeps the raw SystemLanguage
            // name such as "English".
            core.Context.GameLang = language.ToString();
            foreach (var integration in integrations.Values)
            {
                if (integration is ISwitchLanguage switcher)
                    switcher.SwitchLanguage(language);
            }
        }
    }
}

namespace BraroNia.Services.Accounts.Constants
{
    public enum HttpMethod
    {
        Get,
        Post,
        Put,
        Delete
    }
}

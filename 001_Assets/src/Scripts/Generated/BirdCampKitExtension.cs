/*
 * Registers SDK clients in the service's integrations dictionary under fixed string keys. Most Add
 * methods return early if their key already exists and return the service, so calls can be
 * chained. The messaging setup reads the "Account" integration and hooks account login, logout and
 * account-change events. A successful login or an account change connects to the MQTT broker as
 * the current user, subscribes to per-user topics and forwards incoming messages to public static
 * callbacks. The client, the account SDK and the callbacks are static fields shared by every
 * caller.
 */
using BraroNia.Services.Accounts;
using BraroNia.Infra.Messaging;
using Generated.BraroNiaSdkClient;
using System;
using System.Linq;
using Generated;
using BraroNia.Infra.Http;
using Builtin.Log;
using BraroNia.Services.Core;
using Builtin.Runtime.Functional;
using MQTTnet;
using BraroNia.Services.Accounts.Features;
using BraroNia.Services.JobSimulator;
using BraroNia.BirdCamp.Common.API.V1;
using BraroNia.RealName.Utils;
using BraroNia.RealName.Client;
using CoreKit.Agent;
using BraroNia.Common.UI;
using BraroNia.Services.Accounts.Localize;

namespace Generated
{
    /// <summary>
    /// All state here is static, so every service that calls these methods shares one messaging
    /// client, one account SDK reference and one set of callbacks.
    /// </summary>
    public static class BraroNiaServiceExtension
    {
        /// <summary>
        /// Log tag for connection-related messages.
        /// </summary>
        public const string kTag = "长连接";
        /// <summary>
        /// Assigned only by AddMessagingIntegration, which subscribes the login and logout handlers
        /// right after, so those handlers never see it unassigned.
        /// </summary>
        public static MessagingClient messaging;

        /// <summary>
        /// Taken from the "Account" integration; ConnectToMessageBroker reads the user id and
        /// session token from its current state.
        /// </summary>
        public static AccountSdk accountSdk;
        /// <summary>
        /// Set by outside code and invoked with the raw message and mime type; while a callback is
        /// null, its message is only logged.
        /// </summary>
        public static MessagingReceiver.ReceivedStringMessageDelegate onMailboxClaimAttachmentsCallback;
        public static MessagingReceiver.ReceivedStringMessageDelegate onGiftCodeClaimAttachmentsCallback;
        public static MessagingReceiver.ReceivedStringMessageDelegate onPayItemsCallback;
        /// <summary>
        /// Must run before AddMessagingIntegration, which looks up the "Account" key directly.
        /// </summary>
        public static BraroNiaService AddAccountsIntegration(this BraroNiaService service)
        {
            if (service.integrations.TryGetValue("Account", out var integrationValue))
            {
                return service;
            }
            var integration = AccountSdk.Bootstrap(new AccountSdkConfig
            {
                Core = service.core,
                Config = service.config
            });

            service.integrations.Add("Account", integration);
            return service;
        }





        /// <summary>
        /// Returns default when the service or its dictionary is null or the key is missing; a
        /// stored object that is not a T makes the cast throw InvalidCastException.
        /// </summary>
        public static T GetIntegration<T>(this BraroNiaService service, string integrationName)
        {
            if (service?.integrations == null)
            {
                return default;
            }
            if (service.integrations.TryGetValue(integrationName, out var integrationValue))
            {
                return (T)integrationValue;
            }

            return default;
        }



        public static BraroNiaService AddInternalDebugIntegration(this BraroNiaService service, string baseUrl = "")
        {
            if (service.integrations.TryGetValue("InternalDebug", out var integrationValue))
            {
                return service;
            }

            var integration = new InternalDebugClient(baseUrl, service.httpClient);
            service.integrations.Add("InternalDebug", integration);
            return service;
        }
        public static BraroNiaService AddSaveIntegration(this BraroNiaService service, string baseUrl = "")
        {
            if (service.integrations.TryGetValue("KVSave", out var integrationValue))
            {
                return service;
            }

            // Save requests are sent with request compression enabled.
            var integration = new KVSaveClient(baseUrl, service.httpClient) { EnableRequestCompression = true };
            service.integrations.Add("KVSave", integration);
            return service;
        }
        public static BraroNiaService AddLeaderBoardIntegration(this BraroNiaService service, string baseUrl = "")
        {
            if (service.integrations.TryGetValue("LeaderBoard", out var integrationValue))
            {
                return service;
            }
            var integration = new LeaderBoardClient(baseUrl, service.httpClient);
            service.integrations.Add("LeaderBoard", integration);
            return service;
        }
        public static BraroNiaService AddMailIntegration(this BraroNiaService service)
        {
            if (service.integrations.TryGetValue("Mail", out var integrationValue))
            {
                return service;
            }
            var integration = new Mail(service.httpClient);
            service.integrations.Add("Mail", integration);
            return service;
        }
        /// <summary>
        /// The "Account" lookup uses the indexer, so a missing account integration throws
        /// KeyNotFoundException; accountSdk is reassigned even when messaging is already
        /// registered.
        /// </summary>
        public static BraroNiaService AddMessagingIntegration(this BraroNiaService service)
        {
            accountSdk = service.integrations["Account"] as AccountSdk;
            if (service.integrations.TryGetValue("Messaging", out var integrationValue))
            {
                return service;
            }
            // int.Parse throws FormatException if the config Id is not numeric; the broker URL
            // depends on the isConsole flag.
            messaging = new MessagingClient(int.Parse(service.config.Id),
                Builtin.Common.Constants.isConsole ? Builtin.Common.Constants.consoleMsgUrl : Builtin.Common.Constants.releaseMsgUrl
                );
            // Handlers are attached only when a new client is created, so repeat calls on the same
            // service do not attach them twice.
            messaging.OnConnectionSuccess += MessagingClient_OnConnect;
            messaging.OnDisConnect += MessagingClient_OnDisConnect;
            BraroNia.Services.Accounts.Sdk.SdkEvents.LoginResultAction += MessagingClient_Login;
            BraroNia.Services.Accounts.Sdk.SdkEvents.LogoutAction += MessagingClient_Logout;
            BraroNia.Services.Accounts.Sdk.SdkEvents.OnAccountChange += MessagingClient_AccountChange;
            service.integrations.Add("Messaging", messaging);

            return service;
        }

        private static void MessagingClient_OnConnect()
        {
            Debugger.Info("on connection success", kTag, true);
        }

        private static void MessagingClient_OnDisConnect(MqttClientDisconnectReason reason, bool wasConnected)
        {
            // Only a session takeover shows the dialog; every other reason is just logged below.
            if (reason == MqttClientDisconnectReason.SessionTakenOver)
            {
                try
                {
                    // The dialog is queued on the main-thread dispatcher because the disconnect
                    // event may arrive off Unity's main thread, where UI and Application.Quit
                    // calls cannot run.
                    AgentHub.Instance.BraroNiaMainThreadDispatcher.ExecuteUpdate(() =>
                    {
                        string tagTitle = Localization.Instance.GetNetLocalization("common/sys_notice", "系统通知");
                        string tagConfirm = Localization.Instance.GetNetLocalization("cloudsave/confirm", "确认");
                        string msg = Localization.Instance.GetNetLocalization("account/login_other_location", "该账号已在其他地点登录");
                        CommonUIUtils.ShowWindowOneButton(tagTitle, msg, tagConfirm, () =>
                        {
                            // The dialog has one button, and pressing it quits the application.
                            UnityEngine.Application.Quit();
                        });
                    });
                }
                catch (Exception ex)
                {
                    Debugger.Error(ex, "E", true);
                    // The exception is logged and rethrown, so it still reaches whoever raised the
                    // disconnect event.
                    throw;
                }

            }
            // Runs for every reason, including after the takeover dialog has been queued.
            Debugger.Info($"Disconnect from MQTT server, reason: {reason}, wasConnected: {wasConnected}", "I", true);
        }

        private static void MessagingClient_AccountChange(IResult<BraroNia.Services.Accounts.Sdk.SdkState, Failure<AccountSdk.LoginErrorCode>> obj)
        {
            // The task is discarded, so exceptions from the connect are not observed here.
            _ = ConnectToMessageBroker();
        }

        private static void MessagingClient_Logout(bool obj)
        {
            Debugger.Info("登出成功，断开到 MQTT server 的连接", kTag, true);
            // Disconnects whatever the logout flag says.
            messaging.Disconnect();
        }

        private static void MessagingClient_Login(IResult<BraroNia.Services.Accounts.Sdk.AccountSuccessResult, Failure<BraroNia.Services.Accounts.Sdk.AccountFailResult>> obj)
        {
            // A failed login leaves the broker connection untouched.
            if (obj.IsOk())
            {
                Debugger.Info("登录成功，连接到 MQTT server", kTag, true);
                _ = ConnectToMessageBroker();
            }
        }

        /// <summary>
        /// Subscriptions open only after ConnectAsUser completes. Each topic ends with the user id,
        /// so id 42 subscribes to "bird-camp/gift-code/42" and the other topics in the same form.
        /// </summary>
        private static async System.Threading.Tasks.Task ConnectToMessageBroker()
        {
            Debugger.Info("Start ConnectToMessageBroker", kTag, true);
            var id = accountSdk.StateManager.State.User.Id;
            await messaging.ConnectAsUser(id, accountSdk.StateManager.State.Session.Token);
            var receiver = messaging.OpenSubscribingConnection($"bird-camp/mailbox-attachments/{id}");
            var receiver2 = messaging.OpenSubscribingConnection($"bird-camp/gift-code/{id}");
            var receiver3 = messaging.OpenSubscribingConnection($"bird-camp/new-item/{id}");
            var playerConnectionReceiver = messaging.OpenSubscribingConnection($"common/user-status/{id}");
            // Mailbox, gift-code and new-item topics map to their forwarders in that order.
            receiver.OnReceiveStringMessage += OnMailboxClaimAttachments;
            receiver2.OnReceiveStringMessage += OnGiftCodeClaimAttachments;
            receiver3.OnReceiveStringMessage += OnPayItems;
            Debugger.Info("End ConnectToMessageBroker", kTag, true);
            Debugger.Info($"已监听 多点登录", kTag, true);
        }
        /// <summary>
        /// Each forwarder below logs the payload and then calls its matching public callback, if
        /// one is set.
        /// </summary>
        private static void OnMailboxClaimAttachments(string message, string mime)
        {
            Debugger.Info("receive mail attachments " + message + " " + mime, kTag, true);
            onMailboxClaimAttachmentsCallback?.Invoke(message, mime);
        }
        private static void OnGiftCodeClaimAttachments(string message, string mime)
        {
            Debugger.Info("receive gift code attachments " + message + " " + mime, kTag, true);
            onGiftCodeClaimAttachmentsCallback?.Invoke(message, mime);
        }
        private static void OnPayItems(string message, string mime)
        {
            Debugger.Info("receive pay items " + message + " " + mime, kTag, true);
            onPayItemsCallback?.Invoke(message, mime);
        }

        public static BraroNiaService AddPaymentIntegration(this BraroNiaService service, bool disableLoadingScreen = false)
        {
            if (service.integrations.TryGetValue("Payment", out var integrationValue))
            {
                return service;
            }

            // disableLoadingScreen is passed straight to the Payment client.
            var integration = new Payment(service.httpClient, disableLoadingScreen);
            service.integrations.Add("Payment", integration);
            return service;
        }
        public static BraroNiaService AddPlayerDataIntegration(this BraroNiaService service, string baseUrl = "")
        {
            if (service.integrations.TryGetValue("PlayerData", out var integrationValue))
            {
                return service;
            }
            var integration = new PlayerDataClient(baseUrl, service.httpClient);
            service.integrations.Add("PlayerData", integration);

            return service;
        }

        /// <summary>
        /// Default gateway, overwritten below when the HTTP host matches a known suffix; being
        /// static, the last choice remains for later calls.
        /// </summary>
        private static string _realNameGateWay = "https://aas.example";

        /// <summary>
        /// This method has no existing-key check, so it must run only once per service, because a
        /// second Add would hit keys that are already taken.
        /// </summary>
        public static BraroNiaService AddRealNameIntegration(this BraroNiaService service)
        {
            // A host cannot end in both suffixes, so the order of the two checks does not matter.
            // For example, "api.game.tech" selects the test gateway, and a host matching neither
            // keeps the default.
            if (service.httpClient.BaseAddress.Host.EndsWith(".room"))
            {
                _realNameGateWay = "https://idcheck.internal.example";
            }
            if (service.httpClient.BaseAddress.Host.EndsWith(".tech"))
            {
                _realNameGateWay = "https://aas.test.example";
            }
            UnityEngine.Debug.Log($"[MT] Detected the current game gateway as: {service.httpClient.BaseAddress.Host}, automatically adjusting the real-name gateway to: {_realNameGateWay}.");
            var realNameClient = new RealNameClient(service.httpClient, _realNameGateWay);
            // The anti-addiction client is built on the real-name client, so both use the same
            // gateway.
            var antiAddictionClient = new AntiAddictionClient(realNameClient);

            service.integrations.Add("RealName", realNameClient);
            service.integrations.Add("AntiAddiction", antiAddictionClient);

            // The time poller is given a function that asks the service core for remote UTC time;
            // the lambda captures this service.
            ServerTimePoller.SetAutoSyncServerTimeFunc(() => service.core.GetUtcDateTimeFromRemoteServer());
            return service;
        }
    }
}

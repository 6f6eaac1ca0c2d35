using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using BraroNia.Announcement.V1;
using BraroNia.Services.Core;
using CoreKit.Config;
using CoreKit.Sdk.Agent;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

namespace CoreKit.Agent
{
    /// <summary>
    /// The SDK's platform hub: one object (kept across scenes) holding the agents of the account, pay, ad and
    /// special functions, the callback they report through, the main-thread dispatcher, and the announcement API.
    /// On Android the agents named by the distro config are linked to the native bridge; elsewhere (desktop and
    /// editor) the empty agents stand: no channel account, no store (purchases stay unpaid), no ad ready.
    /// </summary>
    public class AgentHub : MonoBehaviour
    {
        private static AgentHub _instance;

        public static AgentHub Instance
        {
            get
            {
                if (_instance) return _instance;
                var go = new GameObject(nameof(AgentHub));
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<AgentHub>();
                return _instance;
            }
        }

        public SdkCallback Callback { get; } = new SdkCallback();

        public BaseAccountAgent Account { get; private set; }
        public BasePayAgent Pay { get; private set; }
        public BaseAdAgent Ad { get; private set; }
        public BaseSpecialAgent Special { get; private set; }

        public BraroNiaMainThreadDispatcher BraroNiaMainThreadDispatcher { get; private set; }

        public AnnouncementAgent Announcement { get; } = new AnnouncementAgent();

        public bool Ready { get; private set; }

        private void Awake()
        {
            if (_instance == null) _instance = this;
            BraroNiaMainThreadDispatcher = gameObject.AddComponent<BraroNiaMainThreadDispatcher>();
            Init();
        }

        public void Init()
        {
            if (Ready) return;
#if UNITY_ANDROID && !UNITY_EDITOR
            Account = AddAgent<BaseAccountAgent>(nameof(AndroidAccountAgent));
            Pay = AddAgent<BasePayAgent>(nameof(AndroidPayAgent));
            Ad = AddAgent<BaseAdAgent>(nameof(AndroidAdAgent));
            Special = AddAgent<BaseSpecialAgent>(nameof(AndroidSpecialAgent));
#else
            Account = gameObject.AddComponent<EmptyAccountAgent>();
            Pay = UnityPayAgent() ?? gameObject.AddComponent<EmptyPayAgent>();
            Ad = gameObject.AddComponent<EmptyAdAgent>();
            Special = gameObject.AddComponent<EmptySpecialAgent>();
#endif
            foreach (var agent in new SdkAgent[] { Account, Pay, Ad, Special })
            {
                PlatformAgent.Register(agent);
                agent.Init();
            }

            Ready = true;
        }

#if UNITY_ANDROID && !UNITY_EDITOR
        private T AddAgent<T>(string fallback) where T : SdkAgent
        {
            var type = Type.GetType("CoreKit.Agent." + fallback);
            var agent = (T)gameObject.AddComponent(type);
            var bridge = new AndroidJavaObject("com.braronia.sdk.agent." + fallback);
            agent.LinkAgent(bridge);
            return agent;
        }
#endif

        /// <summary>The Unity-side pay agent that the distro's pay type requires (RequirePay), if it names one.</summary>
        private BasePayAgent UnityPayAgent()
        {
            var payType = typeof(UniversalSdkType).GetField(SdkConfigManager.gameConfig.GetDefaultPayTypeKey().ToString());
            var agents = payType?.GetCustomAttribute<RequirePayAttribute>()?.Agents;
            var type = agents == null || agents.Count == 0 ? null : Type.GetType("CoreKit.Agent." + agents[0]);
            return type == null ? null : (BasePayAgent)gameObject.AddComponent(type);
        }

        public bool callCanShowExitDialog() => Special != null && Special.callCanShowExitDialog();
    }

    /// <summary>Announcements of the distro: AgentHub.Instance.Announcement.OpenAPI.</summary>
    public class AnnouncementAgent
    {
        public AnnouncementOpenAPI OpenAPI { get; } = new AnnouncementOpenAPI();
    }

    /// <summary>The announcement open API (route announcement/list), over the SDK's shared HttpClient.</summary>
    public class AnnouncementOpenAPI
    {
        public async void FetchAnnouncements(Action<IResult<List<AnnouncementOpenAPIModel>, Failure<FetchAnnouncementsErrorKind>>> callback)
        {
            callback(await FetchAsync());
        }

        private static async Task<IResult<List<AnnouncementOpenAPIModel>, Failure<FetchAnnouncementsErrorKind>>> FetchAsync()
        {
            var sdk = Generated.BraroNiaSdkClient.BraroNiaService.GetSdk();
            if (sdk == null)
                return Error(FetchAnnouncementsErrorKind.InternalError, null, "SDK not initialised");
            try
            {
                var list = await JsonHttp.PostAsync<List<AnnouncementOpenAPIModel>>(sdk.httpClient, null, "announcement/list",
                    new Dictionary<string, string> { ["distroId"] = sdk.core.Context.DistroId, ["gameVersion"] = sdk.core.Context.GameVersion },
                    (status, body) => new HttpRequestException($"announcement/list failed ({status})"));
                return Result<List<AnnouncementOpenAPIModel>, Failure<FetchAnnouncementsErrorKind>>.Ok(list ?? new List<AnnouncementOpenAPIModel>());
            }
            catch (JsonException e)
            {
                return Error(FetchAnnouncementsErrorKind.JsonSerializationError, e, e.Message);
            }
            catch (HttpRequestException e)
            {
                return Error(FetchAnnouncementsErrorKind.NetworkNotReachable, e, e.Message);
            }
            catch (OperationCanceledException e)
            {
                return Error(FetchAnnouncementsErrorKind.NetworkNotReachable, e, e.Message);
            }
        }

        private static IResult<List<AnnouncementOpenAPIModel>, Failure<FetchAnnouncementsErrorKind>> Error(
            FetchAnnouncementsErrorKind kind, Exception e, string message) =>
            Result<List<AnnouncementOpenAPIModel>, Failure<FetchAnnouncementsErrorKind>>.Err(
                new Failure<FetchAnnouncementsErrorKind>(kind, e, true, message));
    }

    /// <summary>The agents registered by the hub, found by the feature that uses them.</summary>
    public static class PlatformAgent
    {
        private static readonly List<SdkAgent> Agents = new List<SdkAgent>();

        public static void Register(SdkAgent agent)
        {
            Agents.RemoveAll(a => !a || a.GetType() == agent.GetType());
            Agents.Add(agent);
        }

        /// <summary>The registered agent of type T for the feature (registering the hub's agents first).</summary>
        public static T GetAgentFromRegister<T>(TypeInfo feature) where T : SdkAgent
        {
            if (!AgentHub.Instance.Ready) AgentHub.Instance.Init();
            foreach (var agent in Agents)
            {
                if (agent && agent is T found) return found;
            }

            throw new InvalidOperationException($"no {typeof(T).Name} registered for {feature?.Name}");
        }
    }
}

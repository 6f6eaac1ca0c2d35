/*
 * Runs the title scene. It keeps the logo canvas and itself alive, loads the entrance scene, and
 * gets the SDK service either already present or after Init.Sdk succeeds, then runs RealInit.
 * RealInit turns on Constants flags from launch params, registers SDK integrations, starts
 * analytics and crash reporting, and sets isSdkInit. The logo fade, plus the health notice when
 * mainland compliance applies, ends by destroying the title objects and setting isLoadComplete. If
 * no service exists and Init.Sdk returns false, neither static flag is set here.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Builtin.Common;
using Builtin.Common.UI;
using Builtin.Log;
using Builtin.Runtime.Util;
using DG.Tweening;
using Generated;
using Newtonsoft.Json;
using ThinkingData.Analytics;
using UnityEngine;
using UnityEngine.UI;
using YooAsset;

public class SceneManagerTitle : MonoBehaviour {
    public bool EnableThinkingAnaytics = true;
    public Transform companyLogo;
    public Transform healthText;
    public static bool isSdkInit;
    public static bool isLoadComplete;

    void Awake() {
        G.isEnteredFromTitle = true;
        // The fade chain in ThinkingAnalytics checks the same condition to decide whether to fade
        // this text.
        healthText.gameObject.SetActive(SdkManager.ShowMainlandCompliance());
    }

    async void Start() {
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        // Statics outlive scene loads, so both flags are reset on each Start.
        isSdkInit = false;
        isLoadComplete = false;
        // Keeps the logo and this object through the scene load below; they are destroyed in the
        // fade callbacks.
        DontDestroyOnLoad(companyLogo.parent.gameObject);
        DontDestroyOnLoad(gameObject);
        var sw = Time.realtimeSinceStartup;
        await Framework.Resource.AssetsLoader.LoadSceneAsync("Assets/Scenes/Main/Entrance.unity");
        SdkManager.service = (Global.sdk as ChillySdk)?.sdk;
        if (SdkManager.service != null) {
            sw = Time.realtimeSinceStartup;
            await RealInit();
        } else if (await Init.Sdk()) {
            SdkManager.service = (Global.sdk as ChillySdk)?.sdk;
            await RealInit();
        }
    }

    private async Task RealInit() {
        // Must come before the URL choice, since it can turn Constants.isConsole on.
        SetConstantStatic();
        string url = Constants.isConsole ? Constants.consoleUrl : Constants.releaseUrl;
        // isLocal overrides with the local URL for player data, debug and leaderboard; save always
        // uses url.
        string platformUrl = Constants.isLocal ? Constants.localUrl : url;
        Debugger.Info($"Sdk 集成开始 内网:{Constants.isConsole} 弱联网测试:{Constants.isLocal}", "Sdk");
        SdkManager.service
            .AddAccountsIntegration()
            .AddSaveIntegration(url)
            .AddPaymentIntegration(false)
            .AddMailIntegration()
            .AddMessagingIntegration()
            .AddRealNameIntegration()
            .AddPlayerDataIntegration(platformUrl)
            .AddInternalDebugIntegration(platformUrl)
            .AddLeaderBoardIntegration(platformUrl);
        ThinkingAnalytics();
        BuglySetup();
        // Set only after integrations, analytics and crash reporting are all set up.
        isSdkInit = true;
        Debugger.Info("Sdk 集成完成", "Sdk");
    }

    private void SetConstantStatic()
    {
        if (SdkManager.TryGetParams("isConsole", out var strConsole))
        {
            var isConsole = Convert.ToBoolean(strConsole);
            // With |= a param can only turn a flag on. Convert.ToBoolean throws on text other than
            // true or false, ignoring case.
            Constants.isConsole |= isConsole;
        }

        if (SdkManager.TryGetParams("isBuglyDebug", out var strBuglyDebug))
        {
            var isBuglyDebug = Convert.ToBoolean(strBuglyDebug);
            Constants.isBuglyDebug |= isBuglyDebug;
        }

        if (SdkManager.TryGetParams("isTADebug", out var strTADebug))
        {
            var isTADebug = Convert.ToBoolean(strTADebug);
            Constants.isTADebug |= isTADebug;
        }

        SingletonContainer.instance.EnableRemoteInspector<DebugCommands>();
    }

    private void ThinkingAnalytics()
    {
        // Stays null when analytics is off; the fade callbacks destroy it either way.
        GameObject taGo = null;
        if (EnableThinkingAnaytics) {
            var appid = "YOUR_THINKING_ANALYTICS_APP_ID";
            var url = "https://dc.example";
            TDConfig tdConfig = new(appid, url) {
                mode = Constants.isTADebug ? TDMode.DEBUG : TDMode.NORMAL,
            };
            taGo = new GameObject("ThinkingAnalytics", typeof(TDAnalytics));
            DontDestroyOnLoad(taGo);
            TDAnalytics.Init(tdConfig);
            // NTP calibration errors are caught and logged so the rest of the setup still runs.
            try {
                TDAnalytics.CalibrateTimeWithNtp("time.apple.com");
            } catch (Exception e) {
                Console.WriteLine(e);
            }

            TDAnalytics.EnableAutoTrack(TDAutoTrackEventType.AppStart | TDAutoTrackEventType.AppEnd | TDAutoTrackEventType.AppInstall | TDAutoTrackEventType.AppSceneLoad | TDAutoTrackEventType.AppSceneUnload, null, "");
            TDAnalytics.SetDistinctId(SdkManager.service.core.Context.UniqueId, "");
            TDAnalytics.Track("app_on_active", new Dictionary<string, object> { { "first_active", Constants.firstActive } }, "");
            // The current firstActive value is reported first, then set to "false".
            DebugConstants<Constants>.SetValue(nameof(Constants.firstActive), "false");
        }

        // Logo fades over 1 s. With compliance, the health text then fades over 1 s after a 2 s
        // delay, about 4 s in all, else about 1 s. Either branch cleans up and sets
        // isLoadComplete.
        companyLogo.GetComponent<CanvasGroup>().DOFade(0, 1).OnComplete(() => {
            if (SdkManager.ShowMainlandCompliance()) {
                healthText.GetComponent<Text>().DOFade(0, 1).SetDelay(2).OnComplete(() => {
                    Destroy(companyLogo.parent.gameObject);
                    Destroy(gameObject);
                    Destroy(taGo);
                    isLoadComplete = true;
                });
            } else {
                Destroy(companyLogo.parent.gameObject);
                Destroy(gameObject);
                Destroy(taGo);
                isLoadComplete = true;
            }
        });
    }

    private void BuglySetup()
    {
        // Debug mode is configured before init.
        BuglyAgent.ConfigDebugMode(Constants.isBuglyDebug);
        BuglyAgent.InitWithAppId("YOUR_BUGLY_APP_ID");
        BuglyAgent.EnableExceptionHandler();
    }
}

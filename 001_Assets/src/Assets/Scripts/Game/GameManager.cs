/*
 * Keeps one game-wide controller object that owns persisted player settings, drives the game clock
 * and adapts rendering load to the measured frame rate. Many managers' state is written and read
 * through the static Save, Load, KeyExists and DeleteKey wrappers around SaveEx, with per-run keys
 * built from the mission type and, for infinity runs, the advance number; Save also notifies
 * ValueListener. Time.timeScale is set here: callers register pauses by name, and when none remain
 * the scale becomes the product of base speed, speed multiplier and focus scale. Update samples
 * the frame rate every five seconds and moves frameSkipCount, FixedUpdate watches the loading
 * screen for slow network loads, and pooled objects come from the pool named Pool. Error logs and
 * a snapshot of the player's profile are sent to TDAnalytics.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cinemachine;
using DG.Tweening;
using System;
using System.Linq;
using Newtonsoft.Json;
using com.braronia.sdk.wrapper.IAP;
using HybridCLR;
using Builtin.Common.Framework;
using Builtin.Log;
using System.Collections;
using Generated.BraroNiaSdkClient;
using System.Threading;
using System.Globalization;
using BraroNia.Services.Accounts.Sdk;
using Builtin.Common;
using ThinkingData.Analytics;
using UnityEngine.Events;
using MEC;
using Unity.Mathematics;

/// <summary>
/// Singleton reached through Instance: Awake destroys any earlier instance's object and takes its
/// place, and a logout destroys this object, so code holding an old reference may find a destroyed
/// object.
/// </summary>
public class GameManager : LogoutCallbackMono
{
    public const float VALMAX = 999f;
    /// <summary>
    /// Not written when it changes; it reaches the store only when SavePiggyBank is called, under
    /// the key PiggyBank, and is filled back by LoadPiggyBank with 0 as the default.
    /// </summary>
    [HideInInspector] public int PiggyBankCoin;

    public static GameManager Instance;

    /// <summary>
    /// In these persisted wrappers the first argument is the store key and the second the default;
    /// renaming a key leaves data saved under the old key unread.
    /// </summary>
    public InstantlySaveLoadCollection<EPropId> usedCard = new InstantlySaveLoadCollection<EPropId>() { saveId = "usedCard" };
    /// <summary>
    /// Sent as total_play_time by AnalyticsTrackUserSetting; the same method reads the enter-count
    /// and camp-time values below.
    /// </summary>
    InstantlySaveLoadValue<float> totalPlayTime = new("totalPlayTime", 0);
    public InstantlySaveLoadValue<float> TotalPlayTime
    {
        get => totalPlayTime;
    }
    InstantlySaveLoadValue<int> enterGameCount = new("enterGameCount", 0);
    public InstantlySaveLoadValue<int> EnterGameCount
    {
        get => enterGameCount;
    }
    InstantlySaveLoadValue<float> campStayTime = new("campStayTime", 0);
    public InstantlySaveLoadValue<float> CampStayTime
    {
        get => campStayTime;
    }
    /// <summary>
    /// Keyed by level coordinates; AnalyticsTrackUserSetting sends the whole key for this map but
    /// only the x part for the infinity and simulate-training maps below.
    /// </summary>
    InstantlySaveLoadValue<Dictionary<Vector2Int, int>> advanceLvTryCount = new("advanceLvTryCount", new());// 闯关关卡尝试次数记录
    public InstantlySaveLoadValue<Dictionary<Vector2Int, int>> AdvanceLvTryCount
    {
        get => advanceLvTryCount;
    }
    InstantlySaveLoadValue<Dictionary<Vector2Int, int>> infinityAdvanceLvTryCount = new("infinityAdvanceLvTryCount", new());
    public InstantlySaveLoadValue<Dictionary<Vector2Int, int>> InfinityAdvanceLvTryCount
    {
        get => infinityAdvanceLvTryCount;
    }
    InstantlySaveLoadValue<Dictionary<Vector2Int, int>> simulateTrainingAdvanceLvTryCount = new("simulateTrainingAdvanceLvTryCount", new());
    public InstantlySaveLoadValue<Dictionary<Vector2Int, int>> SimulateTrainingAdvanceLvTryCount
    {
        get => simulateTrainingAdvanceLvTryCount;
    }




    public SceneManagerTowerDefense SceneManager_TD;

    public SceneManagerCamp SceneManager_CMP;
    public bool loading = false;
    [HideInInspector]
    public Transform FakeHomeBase;

    public List<GameObject> HitFXList = new List<GameObject>();
    /// <summary>
    /// The four unit directions on the x/y plane, in the order up, down, left, right.
    /// </summary>
    [HideInInspector] public List<Vector3> FourDir = new List<Vector3>() { Vector3.up, Vector3.down, Vector3.left, Vector3.right };

    public CinemachineBrain VirtualCamBrain;
    public CinemachineVirtualCamera VirtualCamMain
    {
        get
        {
            // Each step is null-conditional, so this is null when there is no brain, no active
            // virtual camera, or the active camera has no CinemachineVirtualCamera component.
            return VirtualCamBrain?.ActiveVirtualCamera?.VirtualCameraGameObject?.GetComponent<CinemachineVirtualCamera>();
        }
    }
    /// <summary>
    /// 用于得到相机与头显的相对关系（例如血条）
    /// </summary>
    public Camera UICamera
    {
        // Takes the first child of the brain's transform, so the UI camera has to stay the first
        // child of the main camera object; with no brain this is null.
        get => VirtualCamBrain?.transform.GetChild(0).GetComponent<Camera>();
    }

    public CinemachineCameraShaker CameraShaker
    {
        // Null when there is no active virtual camera or it is disabled; callers must check before
        // shaking.
        get => (VirtualCamMain && VirtualCamMain.isActiveAndEnabled) ? VirtualCamMain.GetComponent<CinemachineCameraShaker>() : null;
    }

    public static bool isUserGroupA
    {
        // Splits players by account id parity: id 7 gives group A, id 8 gives group B, and a
        // missing state or user also counts as group A. Reads Instance, so it needs the singleton
        // to exist.
        get => Instance.UserState == null || Instance.UserState.User == null || Instance.UserState.User.Id % 2 != 0;
    }

    public GameObject IceHitFx;
    public GameObject FireHitFx;
    public GameObject CannonHitFx;
    public GameObject BulletHitFx;
    public GameObject RemoveBdFx;
    public LayerMask EnemyLayers;
    /// <summary>
    /// Unity layer indices compared against gameObject.layer and used to build masks; each name is
    /// fixed to one index and must match the project's layer settings.
    /// </summary>
    public const int DefaultLayer = 0;
    public const int BuildingLayer = 13;
    public const int GroundedLayer = 22;
    public const int BuildingEnemy = 27;
    public const int BuildingNotRemovableLayer = 24;
    public const int BarrierLayer = 23;
    public const int LandLayer = 9;
    public const int Constructing = 25;
    public const int WallLayer = 14;
    public const int GroundedNotRemovableLayer = 8;
    public const int HomeBaseLayer = 26;
    public const int BuildingServantLayer = 28;
    public const int NPCLayer = 17;
    public const int ServantLayer = 15;
    public const int FlyServantLayer = 20;
    public const int MonsterLayer = 18;
    public const int FlyMonsterLayer = 21;
    public const int EnemyLayer = 12;
    public const int FlyEnemyLayer = 19;
    public const int InvisibleServantLayer = 10;
    public const int GroundedServantLayer = 11;
    [HideInInspector] public Camera MainCamera;
    /// <summary>
    /// Read only for the channel name in AnalyticsTrackUserSetting, which skips that property while
    /// this is null.
    /// </summary>
    private static BraroNiaService BraroNiaSdk;
    public SdkState UserState;
    /// <summary>
    /// 游戏总循环次数
    /// </summary>
    public int fixedFrameCount = 0;
    private int frameCounter;//计数器
    private float fpsCounterTimer;//计数时间
    private DateTime lowFrameReportTimestamp;//上一次上报日志的时间戳
    /// <summary>
    /// Raised each time FrameDetection raises or lowers frameSkipCount, so listeners can reapply
    /// the new skip count.
    /// </summary>
    [HideInInspector] public UnityAction OnFrameSkipCountMod;
    /// <summary>
    /// Raised by FrameDetection when a five-second sample is under 10 fps and the last report is
    /// more than 12 hours old.
    /// </summary>
    [HideInInspector] public UnityAction OnLowFrameReport;
    /// <summary>
    /// FrameDetection keeps this between 1 and 3 when optimizeLv is 0 or 1, and between 1 and 4
    /// otherwise.
    /// </summary>
    [Range(1, 4)] public int frameSkipCount = 1;//倍帧数
    private Dictionary<string, int> logCounts = new Dictionary<string, int>();//bugly日志上报次数
    public bool justPauseApp;//前后台切换过一帧
    /// <summary>
    /// Both settings are created in Awake from the store; fps also sets Application.targetFrameRate
    /// and scales the FrameDetection thresholds.
    /// </summary>
    [HideInInspector] public InstantlySaveLoadValue<int> optimizeLv;
    [HideInInspector] public InstantlySaveLoadValue<int> fps;
    /// <summary>
    /// The default of -1 means no version has been recorded in the store yet.
    /// </summary>
    public InstantlySaveLoadValue<int> lastVersion = new InstantlySaveLoadValue<int>("lastVersion", -1);

    InstantlySaveLoadValue<Dictionary<EPropId, int>> luckyRollCount = new("luckyRollCount", new());
    public InstantlySaveLoadValue<Dictionary<EPropId, int>> LuckyRollCount { get => luckyRollCount; }
    /// <summary>
    /// Both free-diamond values are persisted under their own keys; the count is stored as
    /// freeDiamondCount, not under its field name.
    /// </summary>
    public InstantlySaveLoadValue<DateTime> freeDiamondDate = new("freeDiamondDate", new());
    public InstantlySaveLoadValue<int> freeDiamondGetCount = new("freeDiamondCount", 0);
    InstantlySaveLoadValue<Dictionary<EPropId, int>> lastGetTeamsTicketRollCount = new("lastGetTeamsTicketRollCount", new());
    public InstantlySaveLoadValue<Dictionary<EPropId, int>> LastGetTeamsTicketRollCount { get => lastGetTeamsTicketRollCount; }

    public bool dataLoading = true;

    /// <summary>
    /// A default handle means no detection coroutine is running; NetworkLoadingDetection resets it
    /// to default when it ends so FixedUpdate can start a new one.
    /// </summary>
    CoroutineHandle networkLoadingDetection;//协程记录, 用于网络异常检测
    int networkReportTimes;//标记上传BUGLY网络状态几次了

    [HideInInspector] public UnityAction<float> OnNetworkLoadingReport;//网络状态回调

    [HideInInspector] public float sceneLoadingTimestamp;
    [HideInInspector] public UnityAction<float> OnSceneLoadingReport;
    [HideInInspector] public int sceneLoadingReportTimes;

    /// <summary>
    /// Falls back to camp_default when no camp scene has been stored.
    /// </summary>
    public InstantlySaveLoadValue<EScene> lastCampScene = new("lastCampScene", EScene.camp_default);

    /// <summary>
    /// Write through PopEvaluatePanel instead, because only the property setter persists the
    /// change.
    /// </summary>
    public bool popEvaluatePanel;

    [HideInInspector] public InstantlySaveLoadValue<int> placingScaleMode;
    [HideInInspector] public InstantlySaveLoadValue<int> placingMode;//0点击 1拖动 2拖放
    public InstantlySaveLoadValue<int> initCoinOffset;//初始金币加成 int
    public InstantlySaveLoadValue<int> homeBaseInitHeart;//初始老家耐久加成
    public InstantlySaveLoadValue<int> extraInitRefreshCount;//初始刷新次数加成
    public InstantlySaveLoadValue<int> treasureSlotCount;//携带秘宝数量
    /// <summary>
    /// The effective treasure slot count: the saved slot value raised to at least upgrade level
    /// plus one, e.g. level 2 gives at least 3; without that upgrade entry it is at least 1.
    /// </summary>
    public int computeTreasureSlotCount
    {
        get
        {
            var res = treasureSlotCount.Value;
            // Needs CraftManager.Instance and its upgrade dictionary to be ready before this
            // property is read.
            if (CraftManager.Instance.PlayerUpgradeDataDict.ContainsKey(EPlayerUpgrade.treasureSlotOffset))
            {
                res = Mathf.Max(res, CraftManager.Instance.PlayerUpgradeDataDict[EPlayerUpgrade.treasureSlotOffset].lv + 1);
            }
            else
            {
                res = Mathf.Max(res, 1);
            }
            return res;
        }
    }
    public InstantlySaveLoadValue<float> removeBdReturnCoinPctg;//拆除返还迁建成本百分比
    public InstantlySaveLoadValue<int> extraDrawCount;//每回合抽牌额外数量
    public InstantlySaveLoadValue<int> homebaseReviveCount;//老家复活次数
    public InstantlySaveLoadValue<int> homebaseReviveHeart;//老家复活血量
    public InstantlySaveLoadValue<float> homebaseReviveRewindTime;//老家复活之前回溯时间
    public InstantlySaveLoadValue<float> homebaseRcvHeartPsblty;//老家复活概率
    public InstantlySaveLoadValue<int> enemyRewardSelectStat;//敌人通关奖励开关
    public InstantlySaveLoadValue<int> extraInitMajorCard;//额外初始装置数量
    public InstantlySaveLoadValue<int> extraInitPublicCard;//额外初始公共卡数量
    public InstantlySaveLoadValue<int> shopRefreshPrice;//商店刷新价格
    public InstantlySaveLoadValue<int> shopRefreshCount;//商店刷新次数

    /// <summary>What a shop's next refresh costs after refreshCount of them: the refresh price while the refresh count lasts,
    /// then the coin-refresh treasure's price.</summary>
    public int ShopRefreshPriceAfter(int refreshCount) => shopRefreshCount.Value > 0 && refreshCount < shopRefreshCount.Value
        ? shopRefreshPrice.Value
        : (int)BuffManager.Instance.BuffDict[EBuffId.tcbf_allShopCoinRefresh].val;
    public InstantlySaveLoadValue<int> curseWaveOffset;//诅咒波数额外延长
    public InstantlySaveLoadValue<float> installationPssbltyOffset;//装置低概率加成
    public InstantlySaveLoadValue<bool> unlockInstallationUpgrade;//解锁装置升级功能
    [HideInInspector] public InstantlySaveLoadValue<bool> enableTuto;
    [HideInInspector] public InstantlySaveLoadValue<bool> cameraMode;
    [HideInInspector] public InstantlySaveLoadValue<bool> dragOffset;

    /// <summary>
    /// Sets up the singleton and creates each persisted setting that has not been assigned yet, so
    /// these values exist before any Start method reads them.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        //单例
        if (Instance)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            // The older instance's object is destroyed, and its own OnDestroy removes its scene
            // and log handlers, so only this instance stays subscribed.
            Destroy(Instance.gameObject);
        }
        Instance = this;

        // Removed again in OnDestroy; OnSceneLoaded refreshes the camera references after every
        // scene load.
        SceneManager.sceneLoaded += OnSceneLoaded;
        // With the invariant culture, number formatting and parsing on this thread use '.' as
        // decimal separator whatever the device locale is.
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;//不知道什么原因持续丢失区域文化设置后
        //加载设置
        if (optimizeLv is null)
        {
            var defaultValue = 0;
            // Each setting follows the same pattern: read the stored value under its key, use the
            // given default when none is stored, then wrap it under that same key.
            optimizeLv = new("optimizeLv", Load("optimizeLv", defaultValue));
        }
        if (fps is null)
        {
            var defaultValue = 60;
            fps = new("fps", Load("fps", defaultValue));
        }
        // Applied once here; the same fps value is also the reference for the low and high
        // thresholds in FrameDetection.
        Application.targetFrameRate = fps.Value;

        if (enableTuto is null)
        {
            enableTuto = new("enableTuto", Load("enableTuto", true));
        }
        if (placingScaleMode is null)
        {
            // Screen size in inches, from pixels divided by dots per inch; e.g. 1080x2340 pixels
            // at 400 dpi gives 2.7 by 5.85 inches.
            var defaultScreenSize = new Vector2(Screen.width / Screen.dpi, Screen.height / Screen.dpi);
            // The diagonal of that example is about 6.4 inches, under 9, so a mobile device of
            // that size defaults to mode 1; larger screens and desktop builds default to 0.
            var defaultValue = Application.isMobilePlatform && defaultScreenSize.magnitude < 9 ? 1 : 0;//默认手机低分辨率，平板高分辨率
            placingScaleMode = new("placingScaleMode", Load("placingScaleMode", defaultValue));
        }
        if (placingMode is null)
        {
            var defaultValue = 1;//默认拖放模式
            placingMode = new("placingMode", Load("placingMode", defaultValue));
        }
        if (cameraMode is null)
        {
            var defaultValue = true;//默认自动对焦
            cameraMode = new("cameraMode", Load("cameraMode", defaultValue));
        }

        if (dragOffset is null)
        {
            var key = "dragOffset";
            dragOffset = new(key, Load(key, Application.isMobilePlatform));//默认手机拖拽偏移
        }
    }

    /// <summary>
    /// Registers error reporting and value listeners and loads the low-frame report time before the
    /// first FrameDetection sample can report.
    /// </summary>
    void Start()
    {
        // Routes engine log messages to Application_logMessageReceived; OnDestroy clears it with
        // null.
        BuglyAgent.RegisterLogCallback(Application_logMessageReceived);
        ValueListener.AddDelegate();

        // Without a stored time the default DateTime is far in the past, so the first low-fps
        // sample would report at once.
        LoadLowFrameReportTime();

        InputManager.instance.Startup();
    }
    /// <summary>
    /// Undoes the registrations made in Awake and Start so a destroyed instance gets no more
    /// callbacks.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        BuglyAgent.RegisterLogCallback(null);
        SceneManager.sceneLoaded -= OnSceneLoaded;
        ValueListener.RemoveDelegate();
    }

    /// <summary>
    /// Runs after each scene load to point the camera references at the new scene's main camera and
    /// to reset all speed factors.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Each loaded scene is expected to hold a camera tagged MainCamera that carries the
        // CinemachineBrain used by the camera properties above.
        VirtualCamBrain = Camera.main.GetComponent<CinemachineBrain>();
        MainCamera = Camera.main;
        // Base speed, multiplier and focus scale all go back to 1, so a speed mode chosen in one
        // scene does not carry into the next.
        ResetTimeEffect();
    }

    /// <summary>
    /// Sends each distinct error, exception or assert to analytics once per lifetime of this
    /// object; other log types are ignored.
    /// </summary>
    void Application_logMessageReceived(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
        {
            // Message plus stack trace is the key, so the same message from two places counts as
            // two entries; the count reaches 1 on its first occurrence.
            logCounts.AddOrDiscard(logString + stackTrace, 0);
            logCounts[logString + stackTrace]++;

            // Repeats only raise the count, which keeps a looping error from sending one event per
            // frame.
            if (logCounts[logString + stackTrace] > 1)
                return;

            Dictionary<string, object> properties = new Dictionary<string, object>();
            properties["logString"] = logString.TrimToSize(2);
            properties["strackTrace"] = stackTrace.TrimToSize(2);
            properties["logtype"] = type.ToString();
            // The event name error_log and the property names here are what the analytics side
            // receives; the key strackTrace is sent as spelled.
            TDAnalytics.Track("error_log", properties);
        }
    }

    private void Update()
    {
        // Left Ctrl held while R is pressed reloads the current scene through RestartScene.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.R))
        {
            RestartScene();//Ctrl + R重开游戏
        }

        //帧数计算
        FrameDetection();
    }


    /// <summary>
    /// Counts physics steps and starts the network loading watcher while the loading screen is
    /// shown.
    /// </summary>
    private void FixedUpdate()
    {
        // Grows by one per physics step for the life of this object and is never reset here.
        fixedFrameCount++;
        if (Loading.IsShow())
        {
            // Detection stops once networkReportTimes passes 2, so at most three slow-load reports
            // are sent, and it is not started while the player data fetch is running.
            if (networkReportTimes <= 2 && !Loading.isFetchPlayer)
            {
                //启动网络异常检测协程
                if (networkLoadingDetection == default && !networkLoadingDetection.IsRunning)
                {
                    networkLoadingDetection = Timing.RunCoroutine(NetworkLoadingDetection());
                }
            }
        }
    }

    /// <summary>
    /// Measures how long the loading screen stays up, treating a hide followed by a show within
    /// half a second as one continuous load.
    /// </summary>
    IEnumerator<float> NetworkLoadingDetection()
    {
        // Unscaled time, so a paused game (timeScale 0) does not stop the measurement.
        float loadingBeginTimestamp = Time.unscaledTime;
        while (true)
        {
            // Loading state is polled every half second instead of every frame.
            yield return Timing.WaitForSeconds(0.5f);//debounce 0.5s
            if (!Loading.IsShow())
            {
                float loadingEndTimestamp = Time.unscaledTime;
                bool reshown = false;
                // After a hide is seen, polls every 0.1 s for half a second; a show in that window
                // sends the outer loop back to waiting.
                do
                {
                    yield return Timing.WaitForSeconds(0.1f);
                    if (Loading.IsShow())//这秒之间又被show出来了
                    {
                        reshown = true;
                        break;
                    }
                } while (Time.unscaledTime - loadingEndTimestamp < 0.5f);
                // Leaves the outer loop only when the hide held for the full half second.
                if (!reshown) break;
            }
        }
        //Loading.Hide后判定显示超时
        networkLoadingDetection = default;
        // Includes the half-second confirmation window; e.g. shown at 0 s, hidden at 12.8 s and
        // confirmed at about 13.3 s gives about 13.3 s, which is reported.
        float loadingSeconds = Time.unscaledTime - loadingBeginTimestamp;
        // Loads up to 12 seconds are not reported and do not count toward the three-report cap.
        if (loadingSeconds > 12f)
        {
            networkReportTimes++;
            OnNetworkLoadingReport?.Invoke(loadingSeconds);
        }
    }

    /// <summary>
    /// Every five seconds of unscaled time, turns the frame count into a frame rate and moves
    /// frameSkipCount up or down one step at a time.
    /// </summary>
    void FrameDetection()
    {
        if (justPauseApp)//前后台切换过一帧了
        {
            justPauseApp = false;
            return;
        }

        // Paused or loading periods are not sampled; the timer and frame count keep what they had
        // and continue when play resumes.
        if (pauseCounter.Count > 0 || loading) return;
        //隔五秒最新一次fps
        float fpsPeriod = 5f;
        // Unscaled delta, so time-scale changes from pauses or speed modes do not distort the
        // measured frame rate.
        fpsCounterTimer += Time.unscaledDeltaTime;
        frameCounter++;
        // Nothing is decided until five full seconds have built up.
        if (fpsCounterTimer < fpsPeriod)
        {
            return;
        }

        //开始结算fps
        fpsCounterTimer = 0;
        // Average frame rate over the period; e.g. 150 frames in 5 s gives 30.
        var fps = frameCounter / fpsPeriod;
        frameCounter = 0;

        var lowFpsThreshold = 20f;
        var highFpsThreshold = 40f;
        var minFrameSkip = 1;
        var maxFrameSkip = 4;
        // The thresholds follow the saved target, replacing the fixed values above: a target of 60
        // gives 24 and 42, a target of 30 gives 12 and 21.
        lowFpsThreshold = this.fps.Value * 0.4f;
        highFpsThreshold = this.fps.Value * 0.7f;
        // Sets the highest skip count to 3 for optimizeLv 0 and 1; any other level keeps 4.
        if (optimizeLv.Value == 0)
        {
            minFrameSkip = 1;
            maxFrameSkip = 3;
        }
        else if (optimizeLv.Value == 1)
        {
            minFrameSkip = 1;
            maxFrameSkip = 3;
        }
        //改为每次fps小于同一阈值都会自动降级，间隔五秒，直至最低档， fps大于另一个更高的阈值会回高，同样间隔五秒直至满档
        if (fps < lowFpsThreshold && frameSkipCount < maxFrameSkip)
        {
            // One step per period: with a target of 60 and a measured 20 fps, frameSkipCount goes
            // from 1 to 2, and five seconds later, if still under 24, to 3.
            frameSkipCount++;
            OnFrameSkipCountMod?.Invoke();
        }
        else if (fps < 10)
        {
            // Reached only when no step down was made this period; the 12-hour gap uses network
            // time, and SaveLowFrameReportTime stores the new timestamp.
            if ((NtpEx.UtcNow - lowFrameReportTimestamp).TotalHours > 12)
            {
                OnLowFrameReport?.Invoke();
                SaveLowFrameReportTime();
            }
        }

        // The low threshold is always below the high one, so one sample can move the count in only
        // one direction.
        if (fps > highFpsThreshold && frameSkipCount > minFrameSkip)
        {
            frameSkipCount--;
            OnFrameSkipCountMod?.Invoke();
        }
    }

    public void QuitApplication()
    {
        Application.Quit();
    }

    /// <summary>
    /// Marks a pause so FrameDetection skips the next sample frame, whose unscaled delta could
    /// include the whole time spent in the background.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        //前后台切换一帧
        if (pause)
        {
            justPauseApp = true;
        }
    }

    /// <summary>
    /// Builds a user profile from persisted counters, manager state and player inventory and sends
    /// it with TDAnalytics.UserSet, which needs the Team, Buff, Mission and Advance managers and
    /// the player data to be loaded.
    /// </summary>
    public void AnalyticsTrackUserSetting()
    {
        var properties = new Dictionary<string, object>();
        if (UserState != null)
        {
            properties["device_id"] = UserState.UniqueId;//installId
        }
        //设备平台
        properties["platform"] = Application.platform.ToString();
        //设备渠道
        if (BraroNiaSdk != null)
        {
            // Channel name is sent only while the static SDK service is set.
            properties["channel_name"] = BraroNiaSdk.config.Distro.Name;
        }
        //游戏版本
        properties["version_name"] = Application.version + "(" + Constants.hotfixScriptVersionCode + ")";
        //  启动游戏次数
        properties["enter_game_count"] = EnterGameCount.Value;
        //  闯关玩法已获得通关次数
        var encounter = new List<Dictionary<string, object>>() { new() };
        // One entry per level with its try count.
        foreach (var kvp in AdvanceLvTryCount.Value)
        {
            var detail = new Dictionary<string, object>();
            // The full Vector2Int text, e.g. (2, 5), unlike the infinity and simulate-training
            // lists, which send only x.
            detail["advance_id"] = kvp.Key.ToString();
            detail["try_count"] = kvp.Value;
            encounter.Add(detail);
        }
        // Each list starts with an empty placeholder entry, removed once at least one real entry
        // exists; an empty map is therefore sent as a list holding one empty entry.
        if (encounter.Count > 1) encounter.RemoveAt(0);//不知道为什么非得要add一个
        properties["play_encounter_count"] = encounter;
        //  无尽玩法可获得通关次数
        var infinity = new List<Dictionary<string, object>>() { new() };
        foreach (var kvp in InfinityAdvanceLvTryCount.Value)
        {
            var detail = new Dictionary<string, object>();
            // Only x is sent, so two levels sharing x yield two entries with the same advance_id.
            detail["advance_id"] = kvp.Key.x.ToString();
            detail["try_count"] = kvp.Value;
            infinity.Add(detail);
        }
        if (infinity.Count > 1) infinity.RemoveAt(0);//不知道为什么非得要add一个
        properties["play_infinity_count"] = infinity;
        //  模拟特训玩法可获得通关次数
        var simulateTraining = new List<Dictionary<string, object>>() { new() };
        foreach (var kvp in SimulateTrainingAdvanceLvTryCount.Value)
        {
            var detail = new Dictionary<string, object>();
            detail["advance_id"] = kvp.Key.x.ToString();
            detail["try_count"] = kvp.Value;
            simulateTraining.Add(detail);
        }
        if (simulateTraining.Count > 1) simulateTraining.RemoveAt(0);//不知道为什么非得要add一个
        properties["play_simulateTraining_count"] = simulateTraining;
        //  已经获得过通关次数
        properties["play_advance_count"] = AdvanceLvTryCount.Value.Values.Sum() + InfinityAdvanceLvTryCount.Value.Values.Sum() + SimulateTrainingAdvanceLvTryCount.Value.Values.Sum();

        //  闯关玩法已解锁关卡
        properties["advance_max"] = AdvanceManager.maxEncounterAdvanceLv.Value.x;//获取当前最高闯关关卡
        // Loads the stored best-clear data when it has not been loaded yet, so the loop below has
        // a dictionary to read.
        if (MissionManager.Instance.BestInfinityAdClearInfoDict == null)
        {
            LoadBestAdvanceClearInfo();
        }
        //  无尽玩法最高战线（按每个大关）
        var infinityWave = new List<Dictionary<string, object>>() { new() };
        foreach (var kvp in MissionManager.Instance.BestInfinityAdClearInfoDict)
        {
            var detail = new Dictionary<string, object>();
            detail["advance_id"] = kvp.Key.ToString();
            // The highest cleared wave for each advance, or 0 when that advance has no recorded
            // clears.
            detail["wave_max"] = kvp.Value.Count > 0 ? kvp.Value.Max(m => m.clearedWave) : 0;
            infinityWave.Add(detail);
        }
        if (infinityWave.Count > 1) infinityWave.RemoveAt(0);//不知道为什么非得要add一个
        properties["infinity_wave_max"] = infinityWave;
        //  哪些盟校被获得，一共有多少个被获得的盟校
        List<Dictionary<string, object>> teamOwned = new() { new() };
        //  作为派出的盟校进入对战的盟校，一共拥有多少皮肤
        List<Dictionary<string, object>> skinOwned = new() { new() };
        // One entry per team in the team dictionary, plus one entry per skin of that team.
        foreach (var p in TeamManager.Instance.TeamInfoDict)
        {
            Dictionary<string, object> team = new Dictionary<string, object>()
            {
                { "team_id", p.Key.ToString() }
            };
            foreach (var s in p.Value.skinList)
            {
                var skin = new Dictionary<string, object>();
                skin.Add("team_id", p.Key.ToString());
                skin.Add("skin_id", s);
                skinOwned.Add(skin);
            }

            teamOwned.Add(team);

        }

        if (teamOwned.Count > 1) teamOwned.RemoveAt(0);//不知道为什么非得要add一个
        if (skinOwned.Count > 1) skinOwned.RemoveAt(0);//不知道为什么非得要add一个
        properties["team_owned"] = teamOwned;
        // Counts are taken after the placeholder is removed, so they equal the real number of
        // entries once at least one exists.
        properties["team_owned_count"] = teamOwned.Count;
        properties["skin_owned"] = skinOwned;
        properties["skin_owned_count"] = skinOwned.Count;
        //  拥有实验币数量
        properties["diamond_owned"] = SdkManager.Player.GetValue<EPropId>(EPropId.misc_diamond);
        //  拥有鸟粮数量
        properties["birdfood_owned"] = ItemManager.birdFood.Value;

        //猫币
        properties["token_owned"] = SdkManager.Player.GetValue<EPropId>(EPropId.misc_token);


        //齿轮数量情况（XS-XL）
        List<Dictionary<string, object>> gearWheels = new List<Dictionary<string, object>>();
        // Each item entry pairs the enum name as item_id with the player's current amount.
        var gearwheelsS = new Dictionary<string, object>();
        gearwheelsS.Add("item_id", EPropId.misc_gearWheel_s.ToString());
        gearwheelsS.Add("item_num", SdkManager.Player.GetValue<EPropId>(EPropId.misc_gearWheel_s));
        gearWheels.Add(gearwheelsS);
        var gearwheelsM = new Dictionary<string, object>();
        gearwheelsM.Add("item_id", EPropId.misc_gearWheel_m.ToString());
        gearwheelsM.Add("item_num", SdkManager.Player.GetValue<EPropId>(EPropId.misc_gearWheel_m));
        gearWheels.Add(gearwheelsM);
        properties["gearWheels_owned"] = gearWheels;
        //卷轴数量情况（S-大剧情、中-小剧情、大-科研）
        List<Dictionary<string, object>> scrolls = new List<Dictionary<string, object>>();
        var scrollS = new Dictionary<string, object>();
        scrollS.Add("item_id", EPropId.misc_scroll_s.ToString());
        scrollS.Add("item_num", SdkManager.Player.GetValue<EPropId>(EPropId.misc_scroll_s));
        scrolls.Add(scrollS);
        var scrollM = new Dictionary<string, object>();
        scrollM.Add("item_id", EPropId.misc_scroll_m.ToString());
        scrollM.Add("item_num", SdkManager.Player.GetValue<EPropId>(EPropId.misc_scroll_m));
        scrolls.Add(scrollM);
        var scrollL = new Dictionary<string, object>();
        scrollL.Add("item_id", EPropId.misc_scroll_l.ToString());
        scrollL.Add("item_num", SdkManager.Player.GetValue<EPropId>(EPropId.misc_scroll_l));
        scrolls.Add(scrollL);
        properties["scrolls_owned"] = scrolls;
        //勋章数量情况（S-休息室、M-特训）
        List<Dictionary<string, object>> medals = new List<Dictionary<string, object>>();
        var medalS = new Dictionary<string, object>();
        medalS.Add("item_id", EPropId.misc_medal_s.ToString());
        medalS.Add("item_num", SdkManager.Player.GetValue<EPropId>(EPropId.misc_medal_s));
        medals.Add(medalS);
        var medalM = new Dictionary<string, object>();
        medalM.Add("item_id", EPropId.misc_medal_m.ToString());
        medalM.Add("item_num", SdkManager.Player.GetValue<EPropId>(EPropId.misc_medal_m));
        medals.Add(medalM);
        properties["medals_owned"] = medals;
        //  宝箱数量情况（S-H、M-G、L-F）
        List<Dictionary<string, object>> chests = new List<Dictionary<string, object>>();
        var chestH = new Dictionary<string, object>();
        chestH.Add("item_id", EPropId.misc_chest_s.ToString());
        chestH.Add("item_num", SdkManager.Player.GetValue<EPropId>(EPropId.misc_chest_s));
        chests.Add(chestH);
        var chestG = new Dictionary<string, object>();
        chestG.Add("item_id", EPropId.misc_chest_m.ToString());
        chestG.Add("item_num", SdkManager.Player.GetValue<EPropId>(EPropId.misc_chest_m));
        chests.Add(chestG);
        var chestF = new Dictionary<string, object>();
        chestF.Add("item_id", EPropId.misc_chest_l.ToString());
        chestF.Add("item_num", SdkManager.Player.GetValue<EPropId>(EPropId.misc_chest_l));
        chests.Add(chestF);
        properties["chests_owned"] = chests;

        //  拥有哪些秘宝和拥有重复的数量
        var treasure = new List<string>() { "" };
        // Only treasures whose unlock flag is true are listed, by enum name.
        foreach (var t in BuffManager.Instance.TreasureUnlockDict)
        {
            if (t.Value) treasure.Add(t.Key.ToString());
        }
        if (treasure.Count > 1) treasure.RemoveAt(0);//不知道为什么非得要add一个
        properties["treasure_owned"] = treasure;
        //  拥有碎片数量
        properties["frag_owned"] = SdkManager.Player.GetValue<EPropId>(EPropId.misc_treasureFrag);
        //  拥有点券数量
        properties["ticket_owned"] = SdkManager.Player.GetValue<EPropId>(EPropId.misc_ticket);
        //  总计学习历时
        properties["total_play_time"] = TotalPlayTime.Value;
        //  总计休息历时
        properties["camp_stay_time"] = CampStayTime.Value;
        // Sets the properties on the analytics user profile, replacing earlier values under the
        // same names.
        TDAnalytics.UserSet(properties);
    }

    /// <summary>
    /// Reloads the active scene from scratch: tweens are finished and killed, the scene manager
    /// object is destroyed, then the scene loads and all pauses are cleared.
    /// </summary>
    public void RestartScene()
    {
        // Tweens still pointing at objects of the old scene are ended first so none of them runs
        // against destroyed objects.
        DoTweenCompleteKill();
        Destroy(FindObjectOfType<GameSceneManager>().gameObject);
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        // Clears every pause entry and reapplies the time scale; OnSceneLoaded then resets all
        // speed factors once the scene has loaded.
        GameResume(true);
    }

    public void DoTweenCompleteKill()
    {
        // Complete jumps every tween to its end value before Kill and Clear(true) drop them, so
        // objects are left in their final tweened state.
        DOTween.CompleteAll();
        DOTween.KillAll();
        DOTween.Clear(true);
    }

    public void SavePiggyBank()
    {
        Save("PiggyBank", PiggyBankCoin);
    }

    public void LoadPiggyBank()
    {
        PiggyBankCoin = Load("PiggyBank", 0);
    }

    /// <summary>
    /// Every assignment writes the new value to the store under popEvaluate at once.
    /// </summary>
    public bool PopEvaluatePanel
    {
        get => popEvaluatePanel;
        set
        {
            popEvaluatePanel = value;
            SavePopEvaluatePanel();
        }
    }

    void SavePopEvaluatePanel()
    {
        Save("popEvaluate", popEvaluatePanel);
    }

    public void LoadPopEvaluatePanel()
    {
        popEvaluatePanel = Load("popEvaluate", false);
    }

    public void SaveCampSceneList()
    {
        StaticSaveCampSceneList();
    }

    /// <summary>
    /// Does nothing while DecorationManager is missing; writes unlock flags and unlock targets as
    /// two dictionaries keyed by scene, so each scene may appear only once in the list, since
    /// Dictionary.Add throws on a repeated key.
    /// </summary>
    public static void StaticSaveCampSceneList()
    {
        if (!DecorationManager.Instance) return;
        var dictionary = new Dictionary<EScene, bool>();
        var exDictionary = new Dictionary<EScene, List<TaskTarget>>();
        foreach (var campScene in DecorationManager.Instance.CampSceneList)
        {
            dictionary.Add(campScene.scene, campScene.bUnlocked);
            exDictionary.Add(campScene.scene, campScene.unlockTargets);
        }
        Save("CampSceneUnlockDict", dictionary);
        Save("CampSceneTargetDict", exDictionary);
    }

    /// <summary>
    /// Builds defaults from the current list, loads both stored dictionaries, then fills each
    /// scene's targets from the stored data and its unlock state from the player data.
    /// </summary>
    public void LoadCampSceneList()
    {
        var dictionary = new Dictionary<EScene, bool>();
        var exDictionary = new Dictionary<EScene, List<TaskTarget>>();
        foreach (var campScene in DecorationManager.Instance.CampSceneList)
        {
            dictionary.Add(campScene.scene, campScene.bUnlocked);
            exDictionary.Add(campScene.scene, campScene.unlockTargets);
        }
        var loadDictionary = Load("CampSceneUnlockDict", dictionary);
        var loadExDictionary = Load("CampSceneTargetDict", exDictionary);
        foreach (var campScene in DecorationManager.Instance.CampSceneList)
        {
            // Scenes added after the data was stored get a locked flag and an empty target list
            // instead of causing a missing-key error below.
            if (!loadDictionary.ContainsKey(campScene.scene)) loadDictionary.AddOrDiscard(campScene.scene, false);
            if (!loadExDictionary.ContainsKey(campScene.scene)) loadExDictionary.AddOrDiscard(campScene.scene, new());
            // The unlock flag comes from whether the player owns the scene, not from the stored
            // flag.
            campScene.bUnlocked = SdkManager.Player.Exist(campScene.scene);
            campScene.unlockTargets = loadExDictionary[campScene.scene];
        }
    }

    /// <summary>
    /// Writes all three best-clear dictionaries from MissionManager, so it also overwrites the two
    /// that were not changed.
    /// </summary>
    public void SaveBestAdvanceClearInfo()
    {
        Save("BestMissionInfoDict", MissionManager.Instance.BestAdvanceClearInfoDict);
        Save("BestInfinityAdClearInfoDict", MissionManager.Instance.BestInfinityAdClearInfoDict);
        Save("BestSimulateTrainingAdClearInfoDict", MissionManager.Instance.BestSimulateTrainingAdClearInfoDict);
    }

    /// <summary>
    /// Restores the three best-clear dictionaries one at a time; a failed load, or a null result,
    /// leaves that dictionary empty and saves over the broken data.
    /// </summary>
    public void LoadBestAdvanceClearInfo()
    {
        try
        {


            var defaultValue = new Dictionary<int, List<FMissionClearInfo>>();
            var load = Load("BestMissionInfoDict", defaultValue);

            if (load != null && load is not null)
            {
                MissionManager.Instance.BestAdvanceClearInfoDict = load;
            }
            else
            {
                MissionManager.Instance.BestAdvanceClearInfoDict = new();
                SaveBestAdvanceClearInfo();
            }
        }
        catch (Exception)
        {
            // Only this key is rewritten here, while the later failure paths call
            // SaveBestAdvanceClearInfo and rewrite all three.
            MissionManager.Instance.BestAdvanceClearInfoDict = new();
            Save("BestMissionInfoDict", MissionManager.Instance.BestAdvanceClearInfoDict);
        }
        try
        {
            var defaultValue = new Dictionary<int, List<FMissionClearInfo>>();
            var load = Load("BestInfinityAdClearInfoDict", defaultValue);

            if (load != null && load is not null)
            {
                MissionManager.Instance.BestInfinityAdClearInfoDict = load;
            }
            else
            {
                MissionManager.Instance.BestInfinityAdClearInfoDict = new();
                SaveBestAdvanceClearInfo();
            }
        }
        catch (Exception)
        {
            MissionManager.Instance.BestInfinityAdClearInfoDict = new();
            SaveBestAdvanceClearInfo();
        }

        try
        {
            var defaultValue = new Dictionary<int, List<FMissionClearInfo>>();
            var load = Load("BestSimulateTrainingAdClearInfoDict", defaultValue);

            if (load != null && load is not null)
            {
                MissionManager.Instance.BestSimulateTrainingAdClearInfoDict = load;
            }
            else
            {
                MissionManager.Instance.BestSimulateTrainingAdClearInfoDict = new();
                SaveBestAdvanceClearInfo();
            }
        }
        catch (Exception)
        {
            MissionManager.Instance.BestSimulateTrainingAdClearInfoDict = new();
            SaveBestAdvanceClearInfo();
        }
        // Runs after the three dictionaries are in place, whatever path each of them took.
        AdvanceManager.ClearAllLvOfEncounterAdvanceListener();

    }

    public void SaveCampBd()
    {
        StaticSaveCampBd();
    }

    /// <summary>
    /// Static so it can be called without an instance; writes the static camp building list under
    /// CampBuildingList.
    /// </summary>
    public static void StaticSaveCampBd()
    {
        Save("CampBuildingList", SceneManagerCamp.CampBuildingList);
    }

    /// <summary>
    /// Uses the current static list as default; when the result is null or empty the current list
    /// is saved back, and the static list is then replaced with the result.
    /// </summary>
    public List<EPropId> LoadCampBd()
    {
        var loadResult = Load("CampBuildingList", SceneManagerCamp.CampBuildingList);
        if (loadResult == null || loadResult.Count <= 0)
        {
            SaveCampBd();
        }
        SceneManagerCamp.CampBuildingList = loadResult;
        return loadResult;
    }

    /// <summary>
    /// Adds the id through AddNew and writes the whole seen list at once.
    /// </summary>
    public void SaveSeenCutsceneList(CutsceneId id)
    {
        CutsceneManager.Instance.SeenCutsceneList.AddNew(id);
        Save("SeenCutsceneList", CutsceneManager.Instance.SeenCutsceneList);
    }

    /// <summary>
    /// A stored list replaces the current one only when it holds at least one entry; otherwise the
    /// current list stays.
    /// </summary>
    public void LoadSeenCutsceneList()
    {
        var loadResult = Load("SeenCutsceneList", CutsceneManager.Instance.SeenCutsceneList);
        if (loadResult != null && loadResult.Count > 0)
        {
            CutsceneManager.Instance.SeenCutsceneList = loadResult;
        }
    }

    /// <summary>
    /// Loads team info, saving the current dictionary when nothing usable is stored, then marks it
    /// loaded and refreshes derived team data before returning it.
    /// </summary>
    public Dictionary<ETeamId, TeamManager.FTeamInfo> LoadTeamInfo()
    {
        var loadResult = Load("TeamInfoDict", TeamManager.Instance.TeamInfoDict);
        if (loadResult == null || loadResult.Count <= 0)
        {
            SaveTeamInfo();
        }
        else
        {
            TeamManager.Instance.TeamInfoDict = loadResult;
        }

        // Set whichever branch ran, so TeamManager treats its data as loaded even when defaults
        // were saved.
        TeamManager.Instance.kvSaveLoaded = true;
        TeamManager.Instance.RefreshTeamInfo();

        return TeamManager.Instance.TeamInfoDict;
    }

    public void SaveTeamInfo()
    {
        StaticSaveTeamInfo();
    }

    public static void StaticSaveTeamInfo()
    {
        if (!TeamManager.Instance) return;
        Save("TeamInfoDict", TeamManager.Instance.TeamInfoDict);
    }
    /// <summary>
    /// The account player id, or 0 while the account service is null.
    /// </summary>
    public long uid
    {
        get
        {
            if (SdkManager.accountSdk != null)
            {
                return SdkManager.accountSdk.GetUserInfo().PlayerId;
            }
            else
            {
                return 0;
            }
        }
    }

    string _selectTeamKey = String.Empty;
    /// <summary>
    /// Built and cached on first read, e.g. id 42 gives 42_config_selectTeams_new; a read before
    /// login caches the 0 prefix until this object is replaced.
    /// </summary>
    public string selectTeamKey
    {
        get
        {
            if (String.IsNullOrEmpty(_selectTeamKey))
            {
                _selectTeamKey = $"{uid}_config_selectTeams_new";
            }
            return _selectTeamKey;
        }
    }
    Dictionary<EMissionType, List<ETeamId>> _selectTeamDict;
    /// <summary>
    /// Loaded lazily from PlayerPrefs on first read, one JSON list per mission type stored under
    /// selectTeamKey plus the type name; a missing or empty pref gives an empty list.
    /// </summary>
    public Dictionary<EMissionType, List<ETeamId>> selectTeamDict
    {
        get
        {
            if (_selectTeamDict == null)
            {
                var encounterStr = PlayerPrefs.GetString(selectTeamKey + EMissionType.encounter.ToString());
                var infinityStr = PlayerPrefs.GetString(selectTeamKey + EMissionType.infinity.ToString());
                var simulateTrainingStr = PlayerPrefs.GetString(selectTeamKey + EMissionType.simulateTraining.ToString());
                _selectTeamDict = new();
                _selectTeamDict.Add(EMissionType.encounter, string.IsNullOrEmpty(encounterStr) ? new() : JsonConvert.DeserializeObject<List<ETeamId>>(encounterStr));
                _selectTeamDict.Add(EMissionType.infinity, string.IsNullOrEmpty(infinityStr) ? new() : JsonConvert.DeserializeObject<List<ETeamId>>(infinityStr));
                _selectTeamDict.Add(EMissionType.simulateTraining, string.IsNullOrEmpty(simulateTrainingStr) ? new() : JsonConvert.DeserializeObject<List<ETeamId>>(simulateTrainingStr));
            }
            return _selectTeamDict;
        }
        // Replacing the dictionary changes only memory; PlayerPrefs change only in SaveSelectTeam.
        set
        {
            _selectTeamDict = value;
        }
    }

    /// <summary>
    /// Writes the new teams over the stored list slot by slot and then stores all three mission
    /// type lists in PlayerPrefs.
    /// </summary>
    public void SaveSelectTeam(EMissionType missionType, List<ETeamId> newTeamList)
    {
        var selectTeams = selectTeamDict[missionType];
        // Overwrites by position and appends beyond the end, without trimming: stored [A, B, C]
        // with new [D] becomes [D, B, C].
        for (int i = 0; i < newTeamList.Count; i++)
        {
            if (selectTeams.Count >= i + 1)
            {
                selectTeams[i] = newTeamList[i];
            }
            else
            {
                selectTeams.Add(newTeamList[i]);
            }
        }

        // Writes every mission type, not only the one changed, each as JSON under selectTeamKey
        // plus its type name.
        foreach (var item in selectTeamDict)
        {
            var jsonStr = JsonConvert.SerializeObject(item.Value);
            PlayerPrefs.SetString(selectTeamKey + item.Key.ToString(), jsonStr);
        }
        // PlayerPrefs.Save flushes the new values to disk now instead of at application exit.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A null or empty stored list resets the NPC list to empty and writes that; otherwise the
    /// stored list replaces the current one.
    /// </summary>
    public List<EPropId> LoadUnlockedNPC()
    {
        var loadResult = Load("UnlockedNPC", NpcManager.Instance.UnlockedNPC);
        if (loadResult == null || loadResult.Count <= 0)
        {
            NpcManager.Instance.UnlockedNPC = new();
            SaveUnlockedNPC();
        }
        else
        {
            NpcManager.Instance.UnlockedNPC = loadResult;
        }

        return NpcManager.Instance.UnlockedNPC;
    }

    public void SaveUnlockedNPC()
    {
        Save("UnlockedNPC", NpcManager.Instance.UnlockedNPC);
    }

    /// <summary>
    /// Same pattern as LoadUnlockedNPC for NPC bonds: an empty or null result resets to an empty
    /// dictionary and saves it.
    /// </summary>
    public Dictionary<ENPCBond, int> LoadUnlockedNPCBond()
    {
        var loadResult = Load("UnlockedBondDict", NpcManager.Instance.UnlockedBondDict);
        if (loadResult == null || loadResult.Count <= 0)
        {
            NpcManager.Instance.UnlockedBondDict = new();
            SaveUnlockedNPCBond();
        }
        else
        {
            NpcManager.Instance.UnlockedBondDict = loadResult;
        }

        return NpcManager.Instance.UnlockedBondDict;
    }

    public void SaveUnlockedNPCBond()
    {
        Save("UnlockedBondDict", NpcManager.Instance.UnlockedBondDict);
    }

    /// <summary>
    /// The current list is the default, so it stays when nothing is stored under UnlockedEnemyList.
    /// </summary>
    public List<EPropId> LoadUnlockedEnemyList()
    {
        MissionManager.Instance.UnlockedEnemyList = Load("UnlockedEnemyList", MissionManager.Instance.UnlockedEnemyList);

        return MissionManager.Instance.UnlockedEnemyList;
    }

    public void SaveUnlockedEnemyList()
    {
        Save("UnlockedEnemyList", MissionManager.Instance.UnlockedEnemyList);
    }

    /// <summary>
    /// Same as the enemy list: the current list is the default and is replaced by the stored value.
    /// </summary>
    public List<EPropId> LoadUnlockedBtSvList()
    {
        CraftManager.Instance.UnlockedBtSvList = Load("UnlockedBtSvList", CraftManager.Instance.UnlockedBtSvList);
        return CraftManager.Instance.UnlockedBtSvList;
    }

    public void SaveUnlockedBtSvList()
    {
        Save("UnlockedBtSvList", CraftManager.Instance.UnlockedBtSvList);
    }

    /// <summary>
    /// Restores installation state: for each stored entry the level comes from the player's item,
    /// every upgrade reward below that level is applied again, and the flags are copied onto the
    /// live dictionary.
    /// </summary>
    public Dictionary<EPropId, InstallationData> LoadInstallationDict()
    {
        var defaultValue = CraftManager.Instance.InstallationDatasDict;
        var value = Load("InstallationDict", defaultValue);//获取是否解锁存档
        foreach (var data in value)
        {
            // Level comes from the player data, not from the stored level.
            var lv = SdkManager.Player.GetItem<EPropId>(data.Key).Level;
            // Levels are applied from 0 up to one below the level, e.g. level 2 applies the
            // rewards of upgradeInfoEachLv[0] and [1].
            for (int i = 0; i < lv; i++)
            {
                foreach (var reward in data.Value.upgradeInfoEachLv[i].upgradeRewards)
                {
                    reward.GetReward();
                }
            }
            // Stored installations missing from the live dictionary are skipped; their rewards
            // have already been applied above.
            if (CraftManager.Instance.InstallationDatasDict.ContainsKey(data.Key))
            {
                CraftManager.Instance.InstallationDatasDict[data.Key].lv = lv;
                CraftManager.Instance.InstallationDatasDict[data.Key].bUnlock = data.Value.bUnlock;
                CraftManager.Instance.InstallationDatasDict[data.Key].bNewInstallation = data.Value.bNewInstallation;
            }
        }

        // The merged dictionary is written back so the store matches what was loaded.
        SaveInstallationDict();
        return CraftManager.Instance.InstallationDatasDict;
    }

    public void SaveInstallationDict()
    {
        Save("InstallationDict", CraftManager.Instance.InstallationDatasDict);
    }

    /// <summary>
    /// Run keys add the mission type name and, for infinity only, the advance: infinity with
    /// advance 3 gives AvailMissionListinfinity3, encounter gives AvailMissionListencounter
    /// whatever advance is.
    /// </summary>
    public void SaveMissionList(EMissionType missionType, int advance)
    {
        Save("AvailMissionList" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), MissionManager.Instance.AvailMissionList);
    }

    /// <summary>
    /// Nothing stored under the key gives an empty mission list.
    /// </summary>
    public void LoadMissionList(EMissionType missionType, int advance)
    {
        MissionManager.Instance.AvailMissionList = Load("AvailMissionList" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), new List<FMission>());
    }

    /// <summary>
    /// Sorts the live selected-team list in place before saving, so the stored order is the sorted
    /// order.
    /// </summary>
    public void SaveSelectedTeam(EMissionType missionType, int advance)
    {
        TeamManager.Instance.SelectedTeams.Sort();
        Save("SelectedTeams" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), TeamManager.Instance.SelectedTeams);
    }

    public void LoadSelectedTeam(EMissionType missionType, int advance)
    {
        TeamManager.Instance.SelectedTeams = Load("SelectedTeams" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), new List<ETeamId>());
    }


    /// <summary>
    /// Copies each battle NPC's experience from the live servant with the same id at the home base
    /// before saving, so it needs HomeBaseController.Instance.
    /// </summary>
    public void SaveBattleNpc()
    {
        foreach (var battleNpc in NpcManager.Instance.BattleNpcList)
        {
            foreach (var npc in HomeBaseController.Instance.containServants)
            {
                if (npc.id == battleNpc.id)
                {
                    battleNpc.exp = npc.GetComponent<NPC>().exp;
                }
            }
        }
        Save("BattleNpc", NpcManager.Instance.BattleNpcList);
    }

    /// <summary>
    /// A stored list replaces the current one only when it holds entries.
    /// </summary>
    public List<NpcManager.BattleNpcInfo> LoadBattleNpc()
    {
        var loadResult = Load("BattleNpc", NpcManager.Instance.BattleNpcList);
        if (loadResult.Count > 0)
        {
            NpcManager.Instance.BattleNpcList = loadResult;
        }
        return NpcManager.Instance.BattleNpcList;
    }

    /// <summary>
    /// Unlock flags and slot configs are written under separate keys, which LoadTreasure reads in
    /// turn.
    /// </summary>
    public void SaveTreasure()
    {
        Save("TreasureUnlockDict", BuffManager.Instance.TreasureUnlockDict);
        Save("TreasureSlotConfigs", BuffManager.Instance.TreasureSlotConfigs);
    }

    /// <summary>
    /// Rebuilds the unlock flags from the player data, then sets up slot configs and lays any
    /// stored configs over them.
    /// </summary>
    public void LoadTreasure()
    {
        var loadResult = Load("TreasureUnlockDict", BuffManager.Instance.TreasureUnlockDict);
        Dictionary<EBuffId, bool> dic = new Dictionary<EBuffId, bool>();
        foreach (var kvp in loadResult)
        {
            // A treasure counts as unlocked when the player's value for it is above 0, whatever
            // flag was stored.
            var has = SdkManager.Player.GetValue<EBuffId>(kvp.Key) > 0;
            if (has)
            {
                dic.Add(kvp.Key, true);
            }
            else
            {
                dic.Add(kvp.Key, false);
            }
        }

        loadResult = dic;

        if (loadResult == null || loadResult.Count <= 0)
        {
            Save("TreasureUnlockDict", BuffManager.Instance.TreasureUnlockDict);
        }
        else
        {
            BuffManager.Instance.TreasureUnlockDict = loadResult;
        }

        // Slot configs are initialised before the stored configs are loaded, and the initialised
        // configs serve as the default.
        BuffManager.Instance.InitTreasureSlotConfigs();

        var treasureSlotConfigResult = Load("TreasureSlotConfigs", BuffManager.Instance.TreasureSlotConfigs);
        if (treasureSlotConfigResult == null || treasureSlotConfigResult.Count <= 0)
        {
            Save("TreasureSlotConfigs", BuffManager.Instance.TreasureSlotConfigs);
        }
        else
        {
            BuffManager.Instance.TreasureSlotConfigs = treasureSlotConfigResult;
        }

    }

    /// <summary>
    /// Key follows the run key scheme of SaveMissionList with prefix OwnedTreasureBuff.
    /// </summary>
    public void SaveOwnedTreasureBuff(EMissionType missionType, int advance)
    {
        Save("OwnedTreasureBuff" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), BuffManager.Instance.OwnedTreasureBuff);
    }

    /// <summary>
    /// Rebuilds the owned list from stored ids; nothing is changed when the result is null.
    /// </summary>
    public void LoadOwnedTreasureBuff(EMissionType missionType, int advance)
    {
        var res = Load("OwnedTreasureBuff" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), new List<FBuff>());

        if (res != null)
        {
            BuffManager.Instance.OwnedTreasureBuff.Clear();
            foreach (var bu in res)
            {
                // Only the stored id is used; each buff is fetched fresh from BuffManager, so
                // other stored buff fields are not restored.
                BuffManager.Instance.OwnedTreasureBuff.Add(BuffManager.Instance.GetBuffById(bu.id));
            }

        }
    }


    /// <summary>
    /// Stores the card type table and the hand, draw pile and discard pile under four run keys that
    /// LoadCardAndTypeInfo reads back with the same names.
    /// </summary>
    public void SaveCardAndTypeInfo(EMissionType missionType, int advance)
    {
        Save("AllCardTypeInfo" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), BuildManager.Instance.AllCardTypeInfo);
        Save("InHandCard" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), BuildManager.Instance.InHandCards);
        Save("InPileCards" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), BuildManager.Instance.InPileCards);
        Save("DiscardCards" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), BuildManager.Instance.DiscardCards);
    }

    /// <summary>
    /// Each part falls back to an empty collection, then cards whose type is no longer known are
    /// dropped from all three piles.
    /// </summary>
    public void LoadCardAndTypeInfo(EMissionType missionType, int advance)
    {
        BuildManager.Instance.AllCardTypeInfo = Load("AllCardTypeInfo" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""),
            new Dictionary<EPropId, FCardTypeInfo>());
        BuildManager.Instance.InHandCards = Load("InHandCard" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), new List<FCardInfo>());
        BuildManager.Instance.InPileCards = Load("InPileCards" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), new List<FCardInfo>());
        BuildManager.Instance.DiscardCards = Load("DiscardCards" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), new List<FCardInfo>());

        //隐藏掉玩家已经删掉的卡
        RemoveDisappearedCard(BuildManager.Instance.InHandCards);
        RemoveDisappearedCard(BuildManager.Instance.InPileCards);
        RemoveDisappearedCard(BuildManager.Instance.DiscardCards);
    }

    /// <summary>
    /// Walks from the end so removing an entry does not shift entries not yet checked; null cards
    /// and cards without type info are removed.
    /// </summary>
    public void RemoveDisappearedCard(List<FCardInfo> cardList)
    {
        for (int i = cardList.Count - 1; i >= 0; i--)
        {
            if (cardList[i] == null || BuildManager.Instance.GetCardTypeInfo(cardList[i].id) == null)
            {
                cardList.TryRemove(cardList[i]);
            }
        }
    }

    /// <summary>
    /// Skill ids are stored with their upgrade arrays under the run key with prefix SkillIdList.
    /// </summary>
    public void SaveSkillIdList(EMissionType missionType, int advance)
    {
        Save("SkillIdList" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), SkillManager.Instance.SkillIdWithUpgradeNumDict);
    }

    public void LoadSkillIdList(EMissionType missionType, int advance)
    {
        var res = Load("SkillIdList" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), new Dictionary<ESkillId, int[]>());
        if (res != null)
        {
            SkillManager.Instance.SkillIdWithUpgradeNumDict = res;
        }
    }

    /// <summary>
    /// Only each curse's id and remaining waves are stored; LoadCurrentCurse rebuilds the rest from
    /// the curse data table.
    /// </summary>
    public void SaveCurrentCurse(EMissionType missionType, int advance)
    {
        var save = new List<CurseSaveInfo>();
        foreach (var curse in CurseManager.Instance.currentCurses)
        {
            CurseSaveInfo curseSaveInfo = new CurseSaveInfo();
            curseSaveInfo.id = curse.id;
            curseSaveInfo.waveRemain = curse.waveRemain;
            save.Add(curseSaveInfo);
        }

        Save("CurrentCurse" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), save);
        Save("WaveCurseReward" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), CurseManager.Instance.waveCurseReward);
    }

    /// <summary>
    /// Rebuilds curses by cloning the template for each stored id, restoring its remaining waves
    /// and adding it through AddCurse, then restores the wave rewards.
    /// </summary>
    public void LoadCurrentCurse(EMissionType missionType, int advance)
    {
        var savedCurse = Load("CurrentCurse" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), new List<CurseSaveInfo>());
        if (savedCurse == null) return;

        CurseManager.Instance.currentCurses = new();
        foreach (var curse in savedCurse)
        {
            // A stored id missing from curseDatas throws here, since the dictionary indexer is
            // used.
            var c = CurseManager.Instance.curseDatas[curse.id].Clone();
            c.waveRemain = curse.waveRemain;
            CurseManager.Instance.AddCurse(c);
        }

        var waveCurseReward = Load("WaveCurseReward" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), new Dictionary<int, List<FPropNum>>());
        // A null reward result leaves the current reward dictionary in place.
        if (waveCurseReward == null) return;
        CurseManager.Instance.waveCurseReward = waveCurseReward;
    }

    /// <summary>
    /// Does nothing without a home base; writes level, broken wave, heart, max heart and leaked
    /// enemies under run keys.
    /// </summary>
    public void SaveHomeBase(EMissionType missionType, int advance)
    {
        if (!HomeBaseController.Instance) return;
        Save("HomeBaseLv" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), HomeBaseController.Instance.CurrentLevel);
        Save("BrokenWave" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), HomeBaseController.Instance.BrokenWave);
        Save("HomeBaseHeart" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), HomeBaseController.Instance.Heart);
        Save("HomeBaseMaxHeart" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), HomeBaseController.Instance.MaxHeart);
        Save("HomeBaseLeakEnemy" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), HomeBaseController.Instance.LeakEnemy);
    }

    /// <summary>
    /// A stored level of none means no run data yet, so the current home base state is saved as the
    /// start; heart and max heart default to the initial heart setting.
    /// </summary>
    public void LoadHomeBase(EMissionType missionType, int advance)
    {
        if (!HomeBaseController.Instance) return;

        var defaultLv = HomeBaseController.HomeBaseLevel.none;
        var lv = Load("HomeBaseLv" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), defaultLv);
        // Level none is the default when no key exists, so it marks a missing save.
        if (lv == HomeBaseController.HomeBaseLevel.none)
        {
            SaveHomeBase(missionType, advance);
        }
        else
        {
            HomeBaseController.Instance.CurrentLevel = lv;
        }

        var brokenWave = Load("BrokenWave" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), 0);
        HomeBaseController.Instance.BrokenWave = brokenWave;

        // Max heart is set before heart, so the heart value is applied against the restored
        // maximum.
        var maxHeart = Load("HomeBaseMaxHeart" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), homeBaseInitHeart.Value);
        HomeBaseController.Instance.MaxHeart = maxHeart;
        var heart = Load("HomeBaseHeart" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), homeBaseInitHeart.Value);
        HomeBaseController.Instance.Heart = heart;

        var leakEnemy = Load("HomeBaseLeakEnemy" + missionType.ToString() + (missionType == EMissionType.infinity ? advance : ""), new List<EPropId>());
        HomeBaseController.Instance.LeakEnemy = leakEnemy;
    }

    /// <summary>
    /// Key joins both id parts with a dash, e.g. task (3, 7) gives Task3-7; the cache entry is
    /// updated at the same time.
    /// </summary>
    public void SaveTask(Vector2Int taskID)
    {
        Save("Task" + taskID.x.ToString() + "-" + taskID.y.ToString(), TaskManager.Instance.GetTask(taskID));
        TaskManager.TaskSavedateCache[taskID] = TaskManager.Instance.GetTask(taskID);
    }

    /// <summary>
    /// Restores a task from the store, lets the player's claim record override its completion
    /// flags, and copies target progress for matching targets.
    /// </summary>
    public TaskManager.Task LoadTask(Vector2Int taskID)
    {
        var key = "Task" + taskID.x.ToString() + "-" + taskID.y.ToString();
        var task = TaskManager.Instance.GetTask(taskID);
        // The player item is picked by id: x of 0 uses EMainTaskProgress with y, otherwise
        // EMainTask with x * 1000 + y, e.g. (3, 7) gives 3007.
        var save = Load(key, TaskManager.Instance.GetTask(taskID));

        //使用收据检查完成情况
        var itme = SdkManager.Player.GetItem<Enum>(
            save.ID.x == 0 ? (EMainTaskProgress)save.ID.y :
            (EMainTask)(save.ID.x * 1000 + save.ID.y));

        task.bAchieved = save.bAchieved;
        task.bGotRewards = save.bGotRewards;
        task.bShowNewTaskIndicator = save.bShowNewTaskIndicator;
        task.bUnlocked = save.bUnlocked;

        // A claimed record marks the task achieved, rewarded and unlocked even when the stored
        // flags say otherwise.
        if (itme.Claimed > 0)
        {
            task.bAchieved = itme.Claimed > 0;
            task.bGotRewards = itme.Claimed > 0;
            task.bShowNewTaskIndicator = save.bShowNewTaskIndicator;
            task.bUnlocked = itme.Claimed > 0;
        }



        TaskManager.TaskSavedateCache[taskID] = task;
        // Progress is copied by position and only where the live target at that index has the same
        // type, so reordered or retyped targets start fresh.
        for (int i = 0; i < save.targets.Length; i++)
        {
            if (task.targets.Length > i && task.targets[i].GetType() == save.targets[i].GetType())
                task.targets[i].TargetProgress = save.targets[i].TargetProgress;
        }

        return task;
    }

    public void SaveAssignedDailyTasks()
    {
        Save("DailyTasks", TaskManager.Instance.assignedDailyTaskList);
    }

    /// <summary>
    /// Restores the assigned daily tasks and, when a task's first target type differs from its
    /// config entry with the same phases, replaces the targets and saves at once.
    /// </summary>
    public void LoadAssignedDailyTasks()
    {
        var defaultValue = TaskManager.Instance.assignedDailyTaskList;
        var value = Load("DailyTasks", defaultValue);
        TaskManager.Instance.assignedDailyTaskList = value;
        foreach (var task in value)
        {
            if (TaskManager.Instance.dailyTasksInfo.TryGetValue(task.dailyTaskId, out var data))
            {
                // Matches the config entry whose phase list is identical to the stored one.
                var match = data.Find(ts => ts.phase.ToList().Identical(task.phase.ToList()));
                if (match != null)
                {
                    if (match.targets.First().GetType() != task.targets.First().GetType())
                    {
                        task.targets = match.targets.ToArray();
                        SaveAssignedDailyTasks();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deletes the two task assignment keys outright instead of writing empty values.
    /// </summary>
    public void ClearTaskManagerStatus()
    {
        GameManager.DeleteKey("AssignedTask");
        GameManager.DeleteKey("MaxAssignCount");
    }

    public void SaveStageManagerStatus()
    {
        Save("UnlockedStage", StageManager.Instance.UnlockedStage);
    }

    public void LoadStageManagerStatus()
    {
        StageManager.Instance.UnlockedStage = Load("UnlockedStage", StageManager.Instance.UnlockedStage);
    }

    public void SavePlayerUpgrade()
    {
        StaticSavePlayerUpgrade();
    }

    /// <summary>
    /// Static form of SavePlayerUpgrade; does nothing while CraftManager is missing.
    /// </summary>
    public static void StaticSavePlayerUpgrade()
    {
        if (!CraftManager.Instance) return;
        Save("PlayerUpgradeDict", CraftManager.Instance.PlayerUpgradeDataDict);
    }

    /// <summary>
    /// Refreshes upgrade data in CraftManager and then writes the upgrade dictionary back under
    /// PlayerUpgradeDict.
    /// </summary>
    public void LoadPlayerUpgrade()
    {
        var upgrades = CraftManager.Instance.PlayerUpgradeDataDict;
        Load("PlayerUpgradeDict", upgrades);
        CraftManager.Instance.RefreshPlayerUpgradeData();
        StaticSavePlayerUpgrade();
    }

    /// <summary>
    /// With reset, writes a fresh empty save for that advance; otherwise saves only when the active
    /// scene manager is the infinity type.
    /// </summary>
    public void SaveInfinityData(int advance, bool reset = false)
    {
        if (reset)
        {
            Save("InfinityData" + advance.ToString(), new SceneManagerInfinity.InfinitySaveData());
        }
        else
        {
            if (SceneManager_TD && SceneManager_TD is SceneManagerInfinity)
                Save("InfinityData" + advance.ToString(), (SceneManager_TD as SceneManagerInfinity).InfinityData);
        }
    }

    /// <summary>
    /// Missing data gives a fresh object; data that fails to load is replaced by a fresh save and
    /// read again.
    /// </summary>
    public SceneManagerInfinity.InfinitySaveData LoadInfinityData(int advance)
    {
        if (!KeyExists("InfinityData" + advance.ToString()))
            return new();

        try
        {
            return Load("InfinityData" + advance.ToString(), new SceneManagerInfinity.InfinitySaveData());

        }
        catch (Exception)
        {
            // After the reset the key holds a fresh object, so the second load is expected to
            // succeed.
            SaveInfinityData(advance, true);
            return LoadInfinityData(advance);
        }
    }

    public void SaveInteractEventData(string id)
    {
        Save("interactEvent_" + id, InteractEventManager.InteractEventSavedateCache[id]);
    }

    /// <summary>
    /// Loading an id already in the cache replaces the cached entry with stored data, which drops
    /// unsaved changes; a warning is logged first.
    /// </summary>
    public void LoadInteractEventData(string id)
    {
        if (InteractEventManager.InteractEventSavedateCache.ContainsKey(id))
        {
            Debug.LogWarning("Try load interact event already in cache, may cause data been overwrite: " + id);
        }
        InteractEventManager.InteractEventSavedateCache[id] = Load("interactEvent_" + id, new InteractEventInfo());
    }

    /// <summary>
    /// Uses network time, the same clock FrameDetection compares against for the 12-hour gap.
    /// </summary>
    void SaveLowFrameReportTime()
    {
        lowFrameReportTimestamp = NtpEx.UtcNow;
        Save("lowFrameReportTime", lowFrameReportTimestamp);
    }
    void LoadLowFrameReportTime()
    {
        lowFrameReportTimestamp = Load("lowFrameReportTime", new DateTime());
    }

    /// <summary>
    /// Every save goes through here: SaveEx stores the value, ValueListener is told of the key and
    /// value, and a log line is written when save logging is on.
    /// </summary>
    public static void Save<T>(string key, T value)
    {
        SaveEx.Save(key, value);
        ValueListener.OnValueSave(key, value);
        if (ValueDebug.saveLogDebug)
        {
            Debugger.Warning(key + " save!");
        }
    }

    /// <summary>
    /// Returns defaultValue when SaveEx has nothing under the key; unlike Save it notifies no
    /// listener.
    /// </summary>
    public static T Load<T>(string key, T defaultValue)
    {
        return SaveEx.Load(key, defaultValue);
    }

    public static bool KeyExists(string key)
    {
        return SaveEx.KeyExists(key);
    }

    public static void DeleteKey(string key)
    {
        SaveEx.DeleteKey(key);
    }


    /// <summary>
    /// Convenience overloads that all pass identity rotation and default position or parent to the
    /// full Spawn.
    /// </summary>
    public Transform Spawn(GameObject prefab)
    {
        return Spawn(prefab, Vector3.zero, Quaternion.identity, null);
    }

    public Transform Spawn(GameObject prefab, Vector3 pos)
    {
        return Spawn(prefab, pos, Quaternion.identity, null);
    }

    public Transform Spawn(GameObject prefab, Transform parent)
    {
        return Spawn(prefab, Vector3.zero, Quaternion.identity, parent);
    }

    public Transform Spawn(GameObject prefab, RectTransform parent)
    {
        return Spawn(prefab, Vector3.zero, Quaternion.identity, parent);
    }

    public Transform Spawn(GameObject prefab, Vector3 pos, Transform parent)
    {
        return Spawn(prefab, pos, Quaternion.identity, parent);
    }

    /// <summary>
    /// Takes an instance from the pool named Pool and calls OnSpawn on every ISpawnable on its root
    /// object; returns null for a null prefab or a missing pool.
    /// </summary>
    public Transform Spawn(GameObject prefab, Vector3 pos, Quaternion rot, Transform parent)
    {
        if (!prefab || !PathologicalGames.PoolManager.Pools.ContainsKey("Pool"))
            return null;

        Transform instance = PathologicalGames.PoolManager.Pools["Pool"].Spawn(prefab, pos, rot, parent);

        // A pooled list avoids a new allocation on each spawn; it goes back to the pool after use.
        var spawnables = ListPool<ISpawnable>.Get();
        // Only components on the root object are found; ISpawnable components on children get no
        // OnSpawn call.
        instance.GetComponents<ISpawnable>(spawnables);
        foreach (var spawnable in spawnables)
        {
            spawnable.OnSpawn();
        }
        ListPool<ISpawnable>.Release(spawnables);

        return instance;
    }

    /// <summary>
    /// Returns the instance to the pool and calls OnDespawn on its root ISpawnable components,
    /// after the same delay when one is given.
    /// </summary>
    public void Despawn(Transform instance, float second = 0)
    {
        if (!(bool)instance || !PathologicalGames.PoolManager.Pools.ContainsKey("Pool"))
            return;

        // An inactive instance is treated as already despawned and ignored, so a second Despawn on
        // the same object does nothing.
        if (!instance.gameObject.activeSelf)
        {
            if (ValueDebug.logDespawnDeactiveSelf)
                Debugger.Error("Despawn activeSelf object : " + instance.name);
            return;
        }

        // With a delay the pool despawns later, and the matching OnDespawn calls below are delayed
        // by the same seconds.
        if (second > 0)
            PathologicalGames.PoolManager.Pools["Pool"].Despawn(instance, second);
        else
            PathologicalGames.PoolManager.Pools["Pool"].Despawn(instance);

        var spawnables = ListPool<ISpawnable>.Get();
        instance.GetComponents<ISpawnable>(spawnables);
        for (int i = 0; i < spawnables.Count; i++)
        {
            var spawanable = spawnables[i];
            // Each callback captures its own component, so each delayed call runs on the right
            // component.
            if (second > 0)
            {
                UpdateEx.DelayRun(second, () =>
                {
                    spawanable.OnDespawn();
                });
            }
            else
                spawanable.OnDespawn();
        }
        ListPool<ISpawnable>.Release(spawnables);
    }

    /// <summary>
    /// False for a null instance or a missing pool; otherwise asks the pool.
    /// </summary>
    public bool IsSpawned(Transform instance)
    {
        if (!(bool)instance || !PathologicalGames.PoolManager.Pools.ContainsKey("Pool"))
            return false;

        return PathologicalGames.PoolManager.Pools["Pool"].IsSpawned(instance);
    }

    public void Destroy(Transform instance, float second = 0)
    {
        Destroy(instance.gameObject, second);
    }

    /// <summary>
    /// Brief hit-stop: time runs at a tenth of its speed until frame times the current frame's
    /// delta, measured in unscaled time, has passed; e.g. 3 frames at 0.0167 s is about 0.05 s.
    /// </summary>
    public void FrameStop(int frame)
    {
        DOTween.Kill(gameObject, true);
        MultiplyTimeEffect(.1f);
        // Unscaled timing is needed because the slowdown would stretch a scaled delay tenfold.
        UpdateEx.DelayRun(frame * Time.deltaTime, () =>
        {
            MultiplyTimeEffect(1f);
        }, UpdateEx.UpdateType.Default, UpdateEx.TimeType.Unscaled);
    }

    /// <summary>
    /// 游戏暂停
    /// </summary>
    /// <param name="pauseCaller"></param>
    public void GamePause(string pauseCaller = "")
    {
        // Registers the caller name; the game stays paused until every registered name is removed
        // or a full resume clears the list.
        pauseCounter.AddNew(pauseCaller);
        // Set directly to 0 here; speed factors set while paused are stored and applied on resume.
        Time.timeScale = 0;
    }
    /// <summary>
    /// 游戏继续
    /// </summary>
    /// <param name="bFully"></param>
    /// <param name="resumeCaller"></param>
    public void GameResume(bool bFully = false, string resumeCaller = "")
    {
        // Removes one entry for this caller; with two callers a and b, resuming a leaves b and the
        // game stays paused.
        pauseCounter.TryRemove(resumeCaller);
        // A full resume drops every pause entry whoever added it.
        if (bFully) pauseCounter.Clear();
        if (pauseCounter.Count <= 0)
        {
            UpdateTimeScale();
        }
    }
    /// <summary>
    /// 设置游戏倍速
    /// </summary>
    /// <param name="multiplier"></param>
    public void SetTimeEffect(float multiplier)
    {
        // Sets the multiplier on top of the base speed; a value of 0 or less is replaced by the
        // current base speed and logged as an error.
        Debug.Log(string.Format("SetTimeEffect：{0}", multiplier));
        // E.g. a base speed of 1.6 with an invalid multiplier gives a multiplier of 1.6 and a time
        // scale of 2.56 with focus scale 1.
        gameSpeedMultiplier = multiplier > 0 ? multiplier : gameSpeed;
        if (multiplier <= 0)
            Debug.LogError("Invalid time effect multiplier");

        if (pauseCounter.Count <= 0)
        {
            UpdateTimeScale();
        }
    }
    /// <summary>
    /// 重置游戏倍速
    /// </summary>
    public void ResetTimeEffect()
    {
        Debug.Log("ResetTimeEffect");
        // All three factors go back to 1; the time scale is applied only when no pause is
        // registered.
        gameSpeed = 1;
        gameScale = 1;
        gameSpeedMultiplier = 1;
        if (pauseCounter.Count <= 0)
        {
            UpdateTimeScale();
        }
    }

    /// <summary>
    /// The focus scale set by MultiplyTimeEffect, e.g. 0.1 during FrameStop.
    /// </summary>
    public float GameScale => gameScale;

    /// <summary>
    /// 直接乘在时间上，目前用于对焦效果
    /// </summary>
    /// <param name="multiplierType"></param>
    public void MultiplyTimeEffect(float multiplierType)
    {
        Debug.Log(string.Format("MultiplyTimeEffect：{0}", multiplierType));
        // Replaces the focus scale instead of multiplying into it, so FrameStop's restore to 1
        // undoes any earlier focus scale too.
        gameScale = multiplierType;
        if (pauseCounter.Count <= 0)
        {
            UpdateTimeScale();
        }
    }

    /// <summary>
    /// 设置游戏基础倍速
    /// </summary>
    /// <param name="mode"></param>
    public void MultiplyGameSpeed(EGameSpeedMode mode)
    {
        // Normal, Fast and Slow map to 1, 1.6 and 0.4; any other mode leaves the base speed
        // unchanged.
        switch (mode)
        {
            case EGameSpeedMode.Normal:
                gameSpeed = 1;
                break;
            case EGameSpeedMode.Fast:
                gameSpeed = 1.6f;
                break;
            case EGameSpeedMode.Slow:
                gameSpeed = 0.4f;
                break;
        }
        if (pauseCounter.Count <= 0)
        {
            UpdateTimeScale();
        }
    }

    void UpdateTimeScale()
    {
        Debug.Log("UpdateTimeScale");
        // The product of all three factors, e.g. Fast (1.6) times multiplier 1 times focus 0.1
        // gives 0.16.
        Time.timeScale = gameSpeed * gameSpeedMultiplier * gameScale;
    }

    /// <summary>
    /// Names of the callers holding a pause; an empty string is the default caller name for both
    /// pause and resume.
    /// </summary>
    protected List<string> pauseCounter = new List<string>();
    protected float gameSpeed = 1;
    protected float gameSpeedMultiplier = 1;
    private float gameScale = 1;

    /// <summary>
    /// placingMode 1 is drag, 0 is click and 2 is drag-click; Awake defaults it to 1.
    /// </summary>
    public bool PlaceModeIsDrag()
    {
        return placingMode.Value == 1;
    }
    public bool PlaceModeIsClick()
    {
        return placingMode.Value == 0;
    }
    public bool PlaceModeIsDragClick()
    {
        return placingMode.Value == 2;
    }

    /// <summary>
    /// True only while the singleton and a tower-defense scene manager exist and that run is not
    /// over.
    /// </summary>
    public static bool IsGamePlaying()
    {
        if (Instance && Instance.SceneManager_TD && !Instance.SceneManager_TD.bGameOver)
            return true;
        return false;
    }

    /// <summary>
    /// False only when both managers exist, no cutscene is playing and no interact events are
    /// pending; a missing manager counts as guiding.
    /// </summary>
    public bool IsGuiding()
    {
        if (CutsceneManager.Instance && !CutsceneManager.Instance.bOnCutscene && InteractEventManager.Instance && InteractEventManager.Instance.eventCount <= 0)
            return false;
        return true;
    }

    /// <summary>
    /// A logout destroys this object, which unregisters its callbacks in OnDestroy.
    /// </summary>
    public override void OnLogoutCallback(bool result)
    {
        Destroy(gameObject);
    }
}

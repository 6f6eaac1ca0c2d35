/*
 * Runs one tower-defense session: OnEnable hooks this object to build, wave and land events, and
 * Start sets up the mission, gives the starting coin, starts the team and card selection
 * coroutine, applies per-level visual presets and prepares the first wave. During play it keeps
 * the card deck in BuildManager's hand, pile and discard lists, draws and buffs cards, tracks
 * which attackers fight which targets, offers curses between waves, spawns decoration on a timer
 * and collects analytics counters. GameOver ends the run by sending analytics, computing rewards,
 * saving best records and progress, and opening the result panels. Extra (challenge) missions take
 * a separate end path. SetupScene loads saved state and can replace this object with the scene
 * manager registered for the mission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Builtin.Common.Framework;
using Builtin.Data.Dynamic;
using Builtin.Log;
using Cinemachine;
using DG.Tweening;
using Extensions;
using Framework;
using Framework.Language;
using MEC;
using RuntimePresets;
using ThinkingData.Analytics;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering.PostProcessing;
using BraroNia.BirdCamp.Common.API.V1;
using Random = UnityEngine.Random;

/// <summary>
/// Besides running the session, the class answers IMissionChooseConfig through explicit members
/// that forward nextMissionMode and hideTeamChoose.
/// </summary>
public class SceneManagerTowerDefense : GameSceneManager, IMissionChooseConfig
{
    /// <summary>
    /// The serialized missionType decides which AdvanceManager tables thisAdvance, the analytics
    /// methods and SaveBestClearRecord read. It is separate from currentMission.missionType, which
    /// SetupScene, SaveTempTaskState and GameOver use.
    /// </summary>
    public EMissionType MissionType => missionType;

    #region variables

    #region dynamic value

    #region analytics property
    /// <summary>
    /// Maps each installation id to the number of times OnUseInstallation fired for it.
    /// OnInstallationUse adds a zero entry first, then increments. GetQuitAnalyticsProperties
    /// reports it as installation_info.
    /// </summary>
    [HideInInspector] public Dictionary<EPropId, int> InstallationUseDict = new Dictionary<EPropId, int>();
    /// <summary>
    /// Each notifier is named after its field plus "_TD". TotalGetCoin and TotalUseCoin are read
    /// into coin_get and coin_use when quit or end analytics are built.
    /// </summary>
    [HideInInspector] public IntNotifier InitCoin = new(nameof(InitCoin) + "_TD");
    [HideInInspector] public IntNotifier TotalGetCoin = new(nameof(TotalGetCoin) + "_TD");
    [HideInInspector] public IntNotifier TotalUseCoin = new(nameof(TotalUseCoin) + "_TD");
    [HideInInspector] public IntNotifier ActualGetCoin = new(nameof(ActualGetCoin) + "_TD");
    [HideInInspector] public IntNotifier ActualUseCoin = new(nameof(ActualUseCoin) + "_TD");
    /// <summary>
    /// OnEndBuild adds one for each card-based build that actually completes.
    /// </summary>
    [HideInInspector] public IntNotifier TotalPlacedBdNum = new(nameof(TotalPlacedBdNum) + "_TD");
    /// <summary>
    /// Update adds scaled frame time only while the game is not over, at least one wave has begun
    /// and WaveManager is not breaking. GameOver adds the total to the mission's gameTime, and the
    /// clear reward formula divides the expected clear seconds by it.
    /// </summary>
    [HideInInspector] public float GameTime;
    /// <summary>
    /// GameOver sets this once per run to (advance, 0, 1) on a clear and (advance, 0, 0) on a
    /// failure.
    /// </summary>
    private Vector3IntNotifier gameOverNotifier = new("gameOver_td");

    /// <summary>
    /// Set by GameOver and ChallengeModeGameOverHandle. A second GameOver call returns at once
    /// while it is true, and Update stops counting GameTime.
    /// </summary>
    public bool bGameOver;

    //predefined
    [SerializeField] private EMissionType missionType = EMissionType.encounter;
    /// <summary>
    /// Longest run of consecutive "continue" waves seen this session. OnBeginNextWave keeps the
    /// current run in CurrentContinueWave and raises this maximum whenever the current run exceeds
    /// it.
    /// </summary>
    [HideInInspector] public int MaxContinueWave;
    int CurrentContinueWave;

    [HideInInspector] public float MaxPathLength;

    /// <summary>
    /// The mission being played. SetupScene or InitializeCurrentMission assigns it. Start calls
    /// InitializeCurrentMission before it reads selectedLevelPreset, and most other methods
    /// dereference it without a null check.
    /// </summary>
    public FMission currentMission;

    /// <summary>
    /// Number of DrawCards calls so far. While it is zero or less, the next draw first gathers hand
    /// and discard back into the pile. When it equals 1 after the increment, the draw guarantees a
    /// major building card if the pile holds one. SelectTeamAndReward only draws when it is still
    /// zero.
    /// </summary>
    [HideInInspector] public int RefreshCount;

    /// <summary>
    /// Card type of the hand card chosen in OnBeginBuild. OnSetNewBuilding copies its buffs onto
    /// the new building, and OnEndBuild clears it.
    /// </summary>
    [HideInInspector] public FCardTypeInfo useCardType = null;
    /// <summary>
    /// Per offered card id, x counts picks and y counts appearances, as AnalyticsTrackPickReward
    /// labels them pick_time and appear_time. The three dictionaries below use the same x/y layout,
    /// nested by card, skill or buff id.
    /// </summary>
    [HideInInspector] public Dictionary<EPropId, Vector2Int> CardSelectRate = new Dictionary<EPropId, Vector2Int>();
    [HideInInspector] public Dictionary<EPropId, Dictionary<EBuffId, Vector2Int>> EnchantSelectRate = new Dictionary<EPropId, Dictionary<EBuffId, Vector2Int>>();
    [HideInInspector] public Dictionary<ESkillId, Dictionary<int, Vector2Int>> SkillUgSelectRate = new Dictionary<ESkillId, Dictionary<int, Vector2Int>>();
    [HideInInspector] public Dictionary<EBuffId, Vector2Int> TreasureSelectRate = new Dictionary<EBuffId, Vector2Int>();

    #endregion

    #region control

    /// <summary>
    /// Base hand size. DrawCount adds the game-wide extraDrawCount, so a bonus of 1 gives 3 + 1 = 4
    /// cards per draw.
    /// </summary>
    private int drawCount = 3;

    public int DrawCount => drawCount + GameManager.Instance.extraDrawCount.Value;

    public bool bAutoNextWave { get; set; } = false;

    public bool gameOverShowEnd;

    public GameObject EnemySpawner;
    /// <summary>
    /// When non-empty, SelectTeamAndReward adds every listed card to the pile at its max count on
    /// the first round and then stops dealing starting cards.
    /// </summary>
    public List<EPropId> ovrdInitCard;
    /// <summary>
    /// Passed as the card pool override to GetDiffPublicCardsByWeight for the public-card rounds of
    /// the starting deal.
    /// </summary>
    public List<EPropId> ovrdPublicCardPool;
    /// <summary>
    /// If set, and ovrdInitCard is empty, each starting-deal round adds a random card from the
    /// offered list instead of opening the major shop panel.
    /// </summary>
    public bool bInitCardRandom;
    public bool bHideWaveReward;
    public bool pauseOnBreak;
    public LevelWaveEnemyPreset extraWaveEnemyPreset;
    /// <summary>
    /// If set, InitializeCurrentMission fixes the mission hp and attack multipliers at 1, ignoring
    /// curves and overrides.
    /// </summary>
    public bool bNodHpAtkMod;
    /// <summary>
    /// A positive value replaces the hp value the encounter curve would give. Zero or a negative
    /// value keeps the curve. ovrdAtkMod works the same for attack.
    /// </summary>
    public float ovrdHpMod;
    public float ovrdAtkMod;
    /// <summary>
    /// Seconds left until Update schedules the next decoration spawn. It is reset to waveInterval
    /// each time the countdown reaches zero or below.
    /// </summary>
    [HideInInspector] public float waveTime;
    public bool hideTeamChoose;
    /// <summary>
    /// Applied to the player camera zoom in OnTransitionInComplete, but only when positive.
    /// </summary>
    public float initCamZoom;
    public EPropId randomCard;
    public float randomCardWeight;
    /// <summary>
    /// GameOver waits after OnGameClear until this is false. PauseGameOverCoroutine and
    /// ResumeGameOverCoroutine let listeners hold the end sequence, for example while a clear
    /// animation plays.
    /// </summary>
    [HideInInspector] public bool bPauseOnClear;

    #endregion

    #endregion

    #region level generation and criteria

    /// <summary>
    /// -1 means no build from a hand card is in progress. Otherwise it is the index into
    /// BuildManager.InHandCards of the card being placed, set by OnBeginBuild and cleared by
    /// OnEndBuild.
    /// </summary>
    [HideInInspector]
    public int useCardIndex = -1;

    /// <summary>
    /// A non-negative value is returned by thisAdvance as is and skips the lookup.
    /// </summary>
    [SerializeField]
    protected int _thisAdvance = -1;

    /// <summary>
    /// Finds the advance index this scene manager belongs to. For encounter and infinity it scans
    /// the AdvanceManager dictionary for the type and returns the key whose list holds a manager
    /// with the same first level-1 preset. For simulateTraining it returns the matching list index.
    /// If nothing matches, it parses the second '_'-separated part of the GameObject name, so
    /// "Level_3" yields 3.
    /// </summary>
    public int thisAdvance
    {
        get
        {
            if (_thisAdvance >= 0)
            {
                return _thisAdvance;
            }

            if (missionType == EMissionType.encounter)
            {
                foreach (KeyValuePair<int, List<SceneManagerTowerDefense>> kv in AdvanceManager.Instance
                             .EncounterAdvanceSceneManagerDict)
                {
                    // Fetches the list for this key through LazyGet, passing the matching path
                    // entry, so the comparison below always works on a list.
                    List<SceneManagerTowerDefense> list = AdvanceManager.Instance.EncounterAdvanceSceneManagerDict.LazyGet(kv.Key,
                        AdvanceManager.Instance.encounterAdvanceSceneManagerPathDict[kv.Key]);
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Identity is the first preset of level 1. Every compared manager, and
                        // this one, needs key 1 with at least one entry in LevelWaveEnemyDict, or
                        // the indexer throws.
                        if (list[i].LevelWaveEnemyDict[1][0] == LevelWaveEnemyDict[1][0])
                        {
                            return kv.Key;
                        }
                    }
                }
            }
            else if (missionType == EMissionType.infinity)
            {
                foreach (KeyValuePair<int, List<SceneManagerTowerDefense>> kv in AdvanceManager.Instance
                             .InfinityAdvanceSceneManagerDict)
                {
                    List<SceneManagerTowerDefense> list = AdvanceManager.Instance.InfinityAdvanceSceneManagerDict.LazyGet(kv.Key,
                        AdvanceManager.Instance.infinityAdvanceSceneManagerPathDict[kv.Key]);
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].LevelWaveEnemyDict[1][0] == LevelWaveEnemyDict[1][0])
                        {
                            return kv.Key;
                        }
                    }
                }
            }
            else if (missionType == EMissionType.simulateTraining)
            {
                // Each candidate comes from LazyLoadSimulateTraining(i), and the returned advance
                // is the position i in SimulateTrainingList.
                for (int i = 0; i < AdvanceManager.Instance.SimulateTrainingList.Count; i++)
                {
                    if (AdvanceManager.Instance.LazyLoadSimulateTraining(i).LevelWaveEnemyDict[1][0] == LevelWaveEnemyDict[1][0])
                    {
                        return i;
                    }
                }
            }

            // The fallback throws if the name has no '_' or if its second part is not an integer.
            return int.Parse(name.Split('_')[1]);
        }
        set => _thisAdvance = value;
    }

    /// <summary>
    /// Gives level 1 when no mission is set yet, so decoration and preset lookups still have a key.
    /// </summary>
    public int thisLv => currentMission == null ? 1 : currentMission.Lv;

    /// <summary>
    /// Highest level key in LevelWaveEnemyDict. LINQ Max throws on an empty dictionary. GameOver
    /// treats a cleared mission whose Lv reaches this value as the end of the advance.
    /// </summary>
    public virtual int TotalLevel => LevelWaveEnemyDict.Keys.Max();

    public List<GameObject> LandDecoration = new List<GameObject>();
    public List<LandInfoBasic> LandPrefabsList = new List<LandInfoBasic>();
    public List<BridgeInfoBasic> BridgePrefabList = new List<BridgeInfoBasic>();

    [SerializeField] public float RedrawInterval = 14f;

    /// <summary>
    /// SelectTeamAndReward keeps offering team pairs until this many teams are chosen. With 0, it
    /// offers no teams and deals no starting cards.
    /// </summary>
    public int SelectTeamNum = 1;

    /// <summary>
    /// Base number of major-card deal rounds at the start. GameManager.extraInitMajorCard is added.
    /// InitPublicCardNum plus extraInitPublicCard gives the public rounds that follow.
    /// </summary>
    public int InitMajorCardNum = 1;

    public int InitPublicCardNum = 2;

    /// <summary>
    /// Level number to the candidate wave presets for that level. InitializeCurrentMission picks a
    /// random index into the list for thisLv when the mission has no preset yet.
    /// </summary>
    public Dictionary<int, List<LevelWaveEnemyPreset>> LevelWaveEnemyDict = new Dictionary<int, List<LevelWaveEnemyPreset>>();

    //special
    public Vector3 CenterLandPos = new Vector3(0.5f, 0.5f);
    /// <summary>
    /// LandDist is LandSize plus BridgeSize, e.g. (5,5) + (1,1) = (6,6). The grid and decoration
    /// methods below step by currentMission.LandDist instead.
    /// </summary>
    public Vector3 TerrainMaxSize = new Vector3(20, 20);
    public Vector3 LandSize = new Vector3(5f, 5f);

    public Vector3 BridgeSize = new Vector3(1, 1);

    public Vector3 LandDist => LandSize + BridgeSize;
    /// <summary>
    /// Grid cell centers without land or an occupying object, filled by FindEmptyLandCenter when
    /// the initial land spawns. SpawnLandDecoration and SpawnWaveDecoration decorate these cells
    /// with the inner probability.
    /// </summary>
    protected List<Vector3> emptyLandCenterList = new List<Vector3>();

    /// <summary>
    /// Cell position to the decoration spawned there with addToDict. SpawnWaveDecoration skips
    /// these cells, and SpawnDecoration tests new pieces for overlap against them.
    /// </summary>
    [HideInInspector] public Dictionary<Vector3, Transform> StageDecoPosDict = new Dictionary<Vector3, Transform>();

    /// <summary>
    /// Per level, each decoration prefab with a weight. A positive weight goes to the repeatable
    /// list and a non-positive one to the place-once list with its negated value. The entry is
    /// picked by LastAvailItem for thisLv.
    /// </summary>
    public Dictionary<int, Dictionary<GameObject, int>> LevelStageDecoDict = new Dictionary<int, Dictionary<GameObject, int>>();

    /// <summary>
    /// Per level, the chance (0 to 1, compared with Random.value) that an empty land cell gets
    /// decoration. LevelOuterDecoPortionDict gives the chance for cells outside the mission's
    /// LandBound.
    /// </summary>
    public Dictionary<int, float> LevelInnerDecoPortionDict = new Dictionary<int, float>();

    public Dictionary<int, float> LevelOuterDecoPortionDict = new Dictionary<int, float>();

    /// <summary>
    /// Per level, a preset whose PostProcessVolume values Start copies onto the main camera's
    /// volume.
    /// </summary>
    public Dictionary<int, Preset> LevelBCGDict = new Dictionary<int, Preset>();

    /// <summary>
    /// Per level, the background sprite material. Start also passes its name to
    /// LandManager.SetLandEnv. LevelLandMatDict is applied to each land spawned in OnSpawnLand.
    /// </summary>
    public Dictionary<int, Material> LevelBGMatDict = new Dictionary<int, Material>();

    public Dictionary<int, Material> LevelLandMatDict = new Dictionary<int, Material>();

    /// <summary>
    /// Decoration weights for the timed spawns of SpawnWaveDecoration, laid out like
    /// LevelStageDecoDict.
    /// </summary>
    public Dictionary<int, Dictionary<GameObject, int>> levelWaveDecoDict = new Dictionary<int, Dictionary<GameObject, int>>();

    /// <summary>
    /// Upper bound of the random delay before each timed decoration spawn. waveInterval is the
    /// countdown length between spawns.
    /// </summary>
    public float waveDelay = 1f;

    public float waveInterval = 0.2f;

    public NextMissionMode nextMissionMode = NextMissionMode.Both;

    NextMissionMode IMissionChooseConfig.nextMissionMode => nextMissionMode;

    bool IMissionChooseConfig.isHideTeamChoose => hideTeamChoose;

    [HideInInspector] public Dictionary<FLandInfo, Transform> RuinOnLandDict = new Dictionary<FLandInfo, Transform>();

    #region Task
    /// <summary>
    /// Star requirement text, from GetInfo, to whether it was satisfied on entering the scene.
    /// SaveTempTaskState fills it on transition in.
    /// </summary>
    public Dictionary<string, bool> taskStartState = new Dictionary<string, bool>();
    #endregion


    #endregion

    #region control

    /// <summary>
    /// Target orthographic size and tween duration for the camera zoom onto the home base in
    /// GameOverFailHandle.
    /// </summary>
    public float orthoSizeEndValue = 3f;
    public float duration = 1f;

    /// <summary>
    /// Camera size and time scale saved before the fail animation and restored when it finishes.
    /// </summary>
    private float _lastOrthoSize = 60f, _lastTimeScale = 1f;

    #endregion

    #region backupLoad

    #region spawnobjs

    /// <summary>
    /// For each attacking HPComponent, the targets it is fighting now. The lists come from ListPool
    /// and go back to it in TryEndFight.
    /// </summary>
    [HideInInspector] private Dictionary<HPComponent, List<HPComponent>> _senderReciverDict = new();
    /// <summary>
    /// For each target, how many sender lists contain it. BeginFight increments it, and
    /// RebuildReciveList recomputes it from scratch.
    /// </summary>
    public Dictionary<HPComponent, int> reciverList = new Dictionary<HPComponent, int>();
    #endregion

    #endregion

    #region special property

    /// <summary>
    /// Scales curse rewards in OnPreBeginNextWave and the clear reward in GetMatToEarn.
    /// expectedClearMinutes sets the reward base and the expected time. expectedTeamMeanLv is the
    /// team level at which GetClearTimeMultiplier returns 1 for a uniform team.
    /// </summary>
    [SerializeField] protected float bfRwdMultiplier;
    [SerializeField] protected float expectedClearMinutes;
    [SerializeField] protected float expectedTeamMeanLv;
    /// <summary>
    /// Unscaled seconds since the last flush into GameManager.TotalPlayTime. OnDestroy and
    /// OnApplicationPause add it and reset it to zero, so no second is counted twice.
    /// </summary>
    protected float startSceneTime;
    /// <summary>
    /// Reused buffer for the card levels in GetClearTimeMultiplier. It is created on first use and
    /// cleared on each call.
    /// </summary>
    private List<float> meanLvCalcContainer;
    /// <summary>
    /// Makes the version-update dialog in SaveBestClearRecord appear at most once per instance.
    /// </summary>
    protected bool bUpdateVersionAlreadyIndicated;

    public float GetBfRwdMultiplier => bfRwdMultiplier;

    #endregion

    #endregion

    #region care

    #region action

    /// <summary>
    /// Raised by GameOver with the clear flag, before analytics and rewards.
    /// </summary>
    [HideInInspector] public UnityAction<bool> OnGameOver;
    [HideInInspector] public UnityAction OnGameClear;
    [HideInInspector] public UnityAction OnInitializeSkill;
    [HideInInspector] public UnityAction OnDrawCard;
    [HideInInspector] public UnityAction<EPropId> OnUseInstallation;
    [HideInInspector] public UnityAction OnRecruitMercenary;
    [HideInInspector] public UnityAction OnUseLastCard;
    [HideInInspector] public UnityAction OnGameStart;
    [HideInInspector] public UnityAction OnInteractWithNeutralNPC;
    [HideInInspector] public UnityAction OnInitializeDeck;
    [HideInInspector] public UnityAction<FCardInfo> OnAddCard;
    [HideInInspector] public UnityAction<FCardTypeInfo> OnAddCardType;

    /// <summary>
    /// Raised only when the last level of an advance is cleared, one event per mission type. The
    /// infinity one carries (advance, cleared wave count).
    /// </summary>
    [HideInInspector] public UnityAction<int> OnClearAllLvOfEncounterAdvance;
    [HideInInspector] public UnityAction<Vector2Int> OnClearWaveOfInfinityAdvance;
    [HideInInspector] public UnityAction<int> OnClearAllLvOfSimulateTrainingAdvance;

    /// <summary>
    /// Raised when BeginFight accepts a new target and when TryEndFight releases a sender.
    /// </summary>
    [HideInInspector] public UnityAction OnBeginFight;
    [HideInInspector] public UnityAction OnEndFight;
    [HideInInspector] public UnityAction OnEnterTd;
    [HideInInspector] public UnityAction OnExitTd;

    #endregion

    #endregion

    #region Get Usual Component

    /// <summary>
    /// Creates the dictionary on first access, so callers never see null even if the field was
    /// reset.
    /// </summary>
    public Dictionary<HPComponent, List<HPComponent>> SenderReciverDict =>
        _senderReciverDict ??= new Dictionary<HPComponent, List<HPComponent>>();

    #endregion

    #region life circle & event/action handle

    /// <summary>
    /// OnEnable assumes BuildManager.Instance exists. WaveManager and LandManager subscriptions are
    /// skipped when those singletons are missing.
    /// </summary>
    protected virtual void OnEnable()
    {
        BuildManager.Instance.OnBeginBuild += OnBeginBuild;
        BuildManager.Instance.OnSetNewBuilding += OnSetNewBuilding;
        BuildManager.Instance.OnPreRemoveBuilding += OnPreRemoveBuilding;
        BuildManager.Instance.OnEndBuild += OnEndBuild;
        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnClearAllEnemy += OnClearAllEnemy;
            WaveManager.Instance.OnClearEnemyOfWave += OnClearEnemyOfWave;
            WaveManager.Instance.OnPreBeginNextWave += OnPreBeginNextWave;
            WaveManager.Instance.OnBeginNextWave += OnBeginNextWave;
        }

        if (LandManager.Instance)
        {
            LandManager.Instance.OnSpawnLand += OnSpawnLand;
            LandManager.Instance.OnSpawnBridge += OnSpawnBridge;
        }

        // FindEmptyLandCenter is subscribed before SpawnLandDecoration. Multicast delegates run in
        // subscription order, so the empty-cell list is filled before decoration reads it.
        LandGenerator.OnSpawnInitLand += FindEmptyLandCenter;
        LandGenerator.OnSpawnInitLand += SpawnLandDecoration;
        OnUseInstallation += OnInstallationUse;
    }

    protected virtual void Start()
    {
        // ORs bit 1 (layer 0) into the 2D collision masks of layers 15, 20 and 19, so those layers
        // also collide with layer 0.
        Physics2D.SetLayerCollisionMask(15, Physics2D.GetLayerCollisionMask(15) | 1);

        Physics2D.SetLayerCollisionMask(20, Physics2D.GetLayerCollisionMask(20) | 1);
        Physics2D.SetLayerCollisionMask(19, Physics2D.GetLayerCollisionMask(19) | 1);

        // Must run before the next lines, which read currentMission.selectedLevelPreset.
        InitializeCurrentMission();
        GameTime = 0;
        int initCoin = currentMission.selectedLevelPreset.initCoin;
        // Starting coin is the level preset's value plus GameManager's offset, e.g. 100 + 20 =
        // 120.
        initCoin += GameManager.Instance.initCoinOffset.Value;
        PlayerController.Instance.AddCoin(initCoin);
        // Runs through GameManager.SceneManager_TD, which SetupScene may have pointed at a
        // replacement instance.
        Timing.RunCoroutine(GameManager.Instance.SceneManager_TD.SelectTeamAndReward());

        var crq =
            LevelBCGDict.LastAvailItem(currentMission.Lv);
        // The post-process preset is applied only when the GPU can blend into the 16-bit float
        // RGBA format.
        if (crq && SystemInfo.IsFormatSupported(GraphicsFormat.R16G16B16A16_SFloat, FormatUsage.Blend))
        {
            var v = GameManager.Instance.MainCamera.GetComponentInChildren<PostProcessVolume>(true);
            v.TransferValuesFrom(crq.GetComponent<PostProcessVolume>(), false);
            v.gameObject.SetActive(true);
        }

        var mat =
            LevelBGMatDict.LastAvailItem(currentMission.Lv);
        if (mat)
        {
            LandManager.Instance.BG.GetComponent<SpriteRenderer>().material = mat;
            LandManager.Instance.SetLandEnv(mat.name);
        }

        // The background gets a GyroscopeShadow component only when it has none.
        LandManager.Instance.BG.TryCreateComponent<GyroscopeShadow>();

        // Resets the static flag on LandManager before WaveManager sets up wave 0.
        LandManager.spawnedInitLand = false;
        WaveManager.Instance.SetupNextWave(0);
        OnGameStart?.Invoke();

        TdBeginAnalyticsTrack();
        GameManager.Instance.AnalyticsTrackUserSetting();

        GetComponent<AudioComponent>()?.PlayAudio(AudioManager.AudioType.st_music);
        
        // Adds EntityShadowCamera to the main camera only if it has none.
        Camera cam = Camera.main;
        if (cam && cam.GetComponent<EntityShadowCamera>() == null)
        {
            cam.gameObject.AddComponent<EntityShadowCamera>();
        }
        
        ScreenHit.instance.CreateScreenHitImage();
    }

    /// <summary>
    /// OnDisable mirrors OnEnable. WaveManager and LandManager unsubscribe only while
    /// GameManager.Instance is still non-null.
    /// </summary>
    protected virtual void OnDisable()
    {
        BuildManager.Instance.OnBeginBuild -= OnBeginBuild;
        BuildManager.Instance.OnSetNewBuilding -= OnSetNewBuilding;
        BuildManager.Instance.OnPreRemoveBuilding -= OnPreRemoveBuilding;
        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        if (GameManager.Instance != null)
        {
            if (WaveManager.Instance)
            {
                WaveManager.Instance.OnClearAllEnemy -= OnClearAllEnemy;
                WaveManager.Instance.OnClearEnemyOfWave -= OnClearEnemyOfWave;
                WaveManager.Instance.OnPreBeginNextWave -= OnPreBeginNextWave;
                WaveManager.Instance.OnBeginNextWave -= OnBeginNextWave;
            }

            if (LandManager.Instance)
            {
                LandManager.Instance.OnSpawnLand -= OnSpawnLand;
                LandManager.Instance.OnSpawnBridge -= OnSpawnBridge;
            }
        }

        LandGenerator.OnSpawnInitLand -= FindEmptyLandCenter;
        LandGenerator.OnSpawnInitLand -= SpawnLandDecoration;
        OnUseInstallation -= OnInstallationUse;
    }

    #endregion

    #region setup module method

    /// <summary>
    /// Adds toHand copies of newCard to the hand and toPile copies to the pile, updating the card
    /// type counters. A null card is ignored.
    /// </summary>
    public void AddCardToDeck(FCardInfo newCard, int toHand, int toPile)
    {
        if (newCard == null)
        {
            return;
        }

        // Renumbers the card after the highest index in use. Each copy is made before
        // newCard.index is bumped, so copies get consecutive numbers: with a highest index of 7,
        // toHand 1 and toPile 2 give 8, 9 and 10.
        if (BuildManager.Instance.AllCards.Count > 0)
        {
            newCard.index = BuildManager.Instance.AllCards.Max(c => c.index) + 1;
        }

        if (!BuildManager.Instance.GetCardTypeInfo(newCard.id, out FCardTypeInfo cardTypeInfo))
        {
            // A type seen for the first time is registered in AllCardTypeInfo and announced by
            // OnAddCardType. Both branches add every copy to getCount.
            cardTypeInfo = new FCardTypeInfo(newCard.id);
            BuildManager.Instance.AllCardTypeInfo.Add(newCard.id, cardTypeInfo);
            cardTypeInfo.getCount += toHand + toPile;
            OnAddCardType?.Invoke(cardTypeInfo);
        }
        else
        {
            cardTypeInfo.getCount += toHand + toPile;
        }

        // getTimes counts AddCardToDeck calls for the type, whatever the number of copies.
        cardTypeInfo.getTimes++;
        for (int i = 0; i < toHand; i++)
        {
            FCardInfo addCard = newCard.Copy();
            newCard.index++;

            BuildManager.Instance.InHandCards.Add(addCard);
            OnAddCard?.Invoke(addCard);
        }

        for (int i = 0; i < toPile; i++)
        {
            FCardInfo addCard = newCard.Copy();
            newCard.index++;
            BuildManager.Instance.InPileCards.Add(addCard);
            OnAddCard?.Invoke(addCard);
        }

        // The build panel is refreshed only when the hand changed.
        if (toHand > 0)
        {
            UIManager.Instance.UIBuildPanel?.RefreshPanel();
        }

        GameManager.Instance.usedCard.Collection.AddNew(newCard.id);
    }


    /// <summary>
    /// Gives an enchantment to every card of a type and to placed buildings of the same kind. Types
    /// not yet in the deck are ignored.
    /// </summary>
    public void AddBuffToCard(EPropId cardId, FBuffOvrdInfo bfInfo)
    {
        if (!BuildManager.Instance.GetCardTypeInfo(cardId, out FCardTypeInfo cardTypeInfo))
        {
            return;
        }

        // A max-number-offset buff also adds ovrdVal × ceil(getCount / maxNum) pile copies. With
        // getCount 5, max 2 and ovrdVal 1 that is ceil(2.5) = 3 copies.
        if (bfInfo.id == EBuffId.cardbf_MaxNumOffset)
        {
            AddCardToDeck(new FCardInfo(cardId), 0,
                (int) bfInfo.ovrdVal * Mathf.CeilToInt(cardTypeInfo.getCount * 1f / cardTypeInfo.GetMaxNum()));
        }
        else if (bfInfo is FMultiBuffOvrdInfo multiBf && multiBf.TryGetSubBuff(EBuffId.cardbf_MaxNumOffset, out var subBuf))
        {
            AddCardToDeck(new FCardInfo(cardId), 0,
                (int) subBuf.ovrdVal * Mathf.CeilToInt(cardTypeInfo.getCount * 1f / cardTypeInfo.GetMaxNum()));
        }

        // Buildings placed later receive these stored buffs through OnSetNewBuilding.
        cardTypeInfo.buffInfos.Add(bfInfo);
        foreach (var building in BuildManager.Instance.PlacedBuildingsList)
        {
            // Existing buildings of the same kind get the buff now, with a default hit info.
            if (PropManager.IsSameKind(building.id, cardId))
            {
                building.GetComponent<BuffComponent>()?.AddBuff(bfInfo, default(FHitInfo));
            }
        }

        UIManager.Instance.UIBuildPanel.RefreshPanel();
        cardTypeInfo.enchantCount++;
    }

    /// <summary>
    /// Star requirement states are saved before OnEnterTd fires, so listeners see the entry
    /// snapshot in taskStartState.
    /// </summary>
    protected override void OnTransitionInComplete()
    {
        base.OnTransitionInComplete();
        SaveTempTaskState();
        ExecuteEnterTD();
        if (initCamZoom > 0)
        {
            PlayerController.Instance.camZoom = initCamZoom;
        }
    }

    /// <summary>
    /// Records each star requirement's satisfied state at scene entry. The list comes from the
    /// encounter or simulate-training tables, chosen by the mission type.
    /// </summary>
    private void SaveTempTaskState()
    {
        List<StarRequirement> infoList = null;
        EMissionType type = currentMission.missionType;
        
        if (type == EMissionType.encounter)
        {
            // The list for the current advance is taken by index, so the advance must be within
            // encounterStarRequirementList.
            infoList = AdvanceManager.Instance.encounterStarRequirementList[currentMission.advance];
        }
        else if (type == EMissionType.infinity)
        {
            infoList = AdvanceManager.Instance.encounterStarRequirementList[currentMission.advance];
        }
        else if (type == EMissionType.simulateTraining)
        {
            // Simulate training is indexed by the current star-requirement index, not by the
            // mission advance.
            infoList = AdvanceManager.Instance.simulateTrainingStarRequirementList[AdvanceManager.Instance.simulateTrainingCurrentStarRequirement];
        }
        foreach (StarRequirement info in infoList)
        {
            if (info != null)
            {
                // AddOrEdit overwrites an earlier state for the same text, and null requirements
                // are skipped.
                taskStartState.AddOrEdit(info.GetInfo(), info.IsSatisfy());
            }
        }
    }


    private void ExecuteEnterTD()
    {
        OnEnterTd?.Invoke();
    }

    protected override void OnTransitionOutComplete()
    {
        base.OnTransitionOutComplete();
    }

    protected override void OnTransitionOutBegin()
    {
        base.OnTransitionOutBegin();
        // OnExitTd is raised when the outgoing transition begins, before it completes.
        OnExitTd?.Invoke();
    }


    #endregion

    #region important method specially for object which hold hp component

    /// <summary>
    /// Records that sender is fighting reciver. A sender holds at most resist targets: 1 by
    /// default, or its AIController.resistModify. Requests beyond that are ignored and raise no
    /// OnBeginFight.
    /// </summary>
    public void BeginFight(HPComponent sender, HPComponent reciver)
    {
        if (!SenderReciverDict.ContainsKey(sender))
        {
            // A new sender gets a pooled list, which TryEndFight returns to ListPool.
            List<HPComponent> list = ListPool<HPComponent>.Get();
            SenderReciverDict.Add(sender, list);
        }

        int resist = 1;
        if (sender.TryGetComponent(out AIController aiCon))
        {
            resist = aiCon.resistModify;
        }

        if (SenderReciverDict[sender].Count < resist)
        {
            // The same receiver can be added again while there is room, and each addition
            // increments its count.
            SenderReciverDict[sender].Add(reciver);
            if (reciverList.ContainsKey(reciver))
            {
                reciverList[reciver]++;
            }
            else
            {
                reciverList.Add(reciver, 1);
            }

            OnBeginFight?.Invoke();
        }
    }

    /// <summary>
    /// Releases everything a sender fights. Null, destroyed or unknown senders do nothing.
    /// </summary>
    public void TryEndFight(HPComponent sender)
    {
        if (sender && SenderReciverDict.ContainsKey(sender))
        {
            ListPool<HPComponent>.Release(SenderReciverDict[sender]);
            SenderReciverDict.Remove(sender);
            // Receiver counts are rebuilt after 0.3 s instead of at once. Until then reciverList
            // still includes the released targets.
            UpdateEx.DelayRun(0.3f, RebuildReciveList, UpdateEx.UpdateType.Default);
            OnEndFight?.Invoke();
        }
    }

    /// <summary>
    /// search for all sender to update its reciver list
    /// </summary>
    /// <param name="reciver"></param>
    public void RemoveReciver(HPComponent reciver)
    {
        // List.Remove drops only the first occurrence, so a receiver added twice to one list keeps
        // one entry.
        foreach (List<HPComponent> list in SenderReciverDict.Values)
        {
            if (list.Contains(reciver))
            {
                list.Remove(reciver);
            }
        }

        // Unlike TryEndFight, the counts are rebuilt immediately.
        RebuildReciveList();
    }

    /// <summary>
    /// Recounts how many sender lists contain each receiver. Senders A→[X] and B→[X, Y] give X:2
    /// and Y:1.
    /// </summary>
    private void RebuildReciveList()
    {
        reciverList.Clear();
        foreach (List<HPComponent> list in SenderReciverDict.Values)
        {
            foreach (HPComponent reciver in list)
            {
                if (reciverList.ContainsKey(reciver))
                {
                    reciverList[reciver]++;
                }
                else
                {
                    reciverList.Add(reciver, 1);
                }
            }
        }
    }

    #endregion

    #region cared action

    /// <summary>
    /// New land can cover place-out items, so they are checked first. The level's land material
    /// then goes on the child named "land".
    /// </summary>
    protected virtual void OnSpawnLand(FLandInfo landInfo)
    {
        RemovePlaceOutItem();

        var mat =
            LevelLandMatDict.LastAvailItem( currentMission.Lv);

        if (mat)
        {
            landInfo.transform.Find("land").GetComponent<Renderer>().material = mat;
        }
    }


    protected virtual void OnSpawnBridge(Transform bridge)
    {
        RemovePlaceOutItem();
    }

    /// <summary>
    /// Resolves every placed place-out item after land or a bridge appears. Items now on land are
    /// removed with their children, and the others are confirmed. The loop runs from the end of
    /// PlacedBuildingsList, so entries RemoveBuild drops do not shift the ones not yet visited.
    /// </summary>
    protected void RemovePlaceOutItem()
    {
        for (int i = BuildManager.Instance.PlacedBuildingsList.Count - 1; i >= 0; i--)
        {
            Building comp = BuildManager.Instance.PlacedBuildingsList[i];
            if (PropManager.IsPlaceOutItem(comp.id))
            {
                if (LandManager.Instance.IsOnLand(comp.transform.GetCenter(), true,
                        PropManager.IsPatchLand(comp.id)))
                {
                    for (int j = 0; j < comp.transform.childCount; j++)
                    {
                        var child = comp.transform.GetChild(j);
                        BuildManager.Instance.RemoveBuild(child, true);
                    }

                    BuildManager.Instance.RemoveBuild(comp.transform, true);
                }
                else
                {
                    //fix when loading include not land placeoutItem
                    BuildManager.Instance.ConfirmBuild(comp.transform, true);
                }
            }
        }
    }

    /// <summary>
    /// Empty hook that subclasses override.
    /// </summary>
    protected virtual void OnClearEnemyOfWave(int waveIndex)
    {
    }

    /// <summary>
    /// Opens the curse choice panel before the next wave, for presets that want the choice before
    /// the wave starts. OnBeginNextWave handles the other presets.
    /// </summary>
    protected virtual void OnPreBeginNextWave()
    {
        LevelWaveEnemyPreset levelPreset = currentMission.selectedLevelPreset;
        if (currentMission.selectionPoolIndex >= levelPreset.waveSelectionPool.Count)
        {
            return;
        }

        var selectionPreset = levelPreset.waveSelectionPool[currentMission.selectionPoolIndex];
        if (!selectionPreset.bSelectCursePreNextWaveBegin)
        {
            return;
        }

        // The entry used is the one with the largest key not above the wave about to start, and a
        // tie goes to the later entry. With {1:3, 10:2}, wave 7 uses key 1 and interval 3. Wave 12
        // uses key 10 and interval 2.
        int afterWaveCount = WaveManager.Instance.WaveCount + 1;
        int curseIval = -1;
        int intervalKey = -1111;
        foreach (KeyValuePair<int, int> waveCurseOfferPair in selectionPreset.cursePerWaveDict)
        {
            if (afterWaveCount >= waveCurseOfferPair.Key && waveCurseOfferPair.Key >= intervalKey)
            {
                curseIval = waveCurseOfferPair.Value;
                intervalKey = waveCurseOfferPair.Key;
            }
        }

        // Offers when the distance from the key is a multiple of the interval and the last wave
        // has not begun. For wave 7: (7 - 1) % 3 = 0, so it offers. For wave 8: 7 % 3 = 1, so it
        // does not.
        if (curseIval > 0 && (afterWaveCount - intervalKey) % curseIval == 0 &&
            WaveManager.Instance.WaveCount < currentMission.TotalWaveCount)
        {
            List<List<Curse>> displayCurses = new List<List<Curse>>();
            List<List<FPropNum>> displayCutsRwd = new List<List<FPropNum>>();
            // Builds exactly two options, each with one curse from GetCurse for the coming wave.
            for (int i = 0; i < 2; i++)
            {
                displayCurses.Add(new List<Curse>());
                displayCurses.Last().Add(selectionPreset.GetCurse(afterWaveCount));
                List<FPropNum> curseRwd = selectionPreset.curseRewardWaveDict.LastAvailItem(afterWaveCount);
                int rwdCount = curseRwd == null ? 0 : curseRwd.Count;
                // Reward lists are added only when rewards exist, so displayCutsRwd can be empty
                // while displayCurses has two entries.
                if (rwdCount > 0)
                {
                    displayCutsRwd.Add(new List<FPropNum>());
                }

                for (int j = 0; j < rwdCount; j++)
                {
                    FPropNum newEarn = new FPropNum();
                    newEarn.id = curseRwd[j].id;
                    newEarn.teamId = curseRwd[j].teamId;
                    // Reward = base × bfRwdMultiplier × the boss multiplier on boss waves × the
                    // curve value when positive. For example 10 × 1.5 × 2 × 1 = 30, rounded to the
                    // nearest integer.
                    float val = curseRwd[j].num * bfRwdMultiplier;
                    val *= levelPreset.GetBossWave(afterWaveCount) ? selectionPreset.bossWaveRwdNumMod : 1f;
                    float rwdNumMod = (selectionPreset.rwdNumModCurve != null && selectionPreset.rwdNumModCurve.Evaluate(afterWaveCount) > 0) ? selectionPreset.rwdNumModCurve.Evaluate(afterWaveCount) : 1f;
                    val *= rwdNumMod;
                    newEarn.num = Mathf.RoundToInt(val);
                    displayCutsRwd.Last().Add(newEarn);
                }
            }

            UIManager.Instance.UICurseSelectPanel.SetActive(true, displayCurses, displayCutsRwd);
        }
    }

    /// <summary>
    /// Counts consecutive continue waves, then spawns a curse shop reward when the interval rule
    /// matches and the preset does not select curses before the wave.
    /// </summary>
    protected virtual void OnBeginNextWave()
    {
        //for continue wave counter
        bool bContinueWave = false;
        // A wave is a continue wave when SceneManagerInfinity's PortionOfWaveNow is zero or less.
        // Otherwise WaveManager's value decides. A run of such waves goes 1, 2, 3 and resets to 0
        // on any other wave.
        if (this is SceneManagerInfinity && (this as SceneManagerInfinity).PortionOfWaveNow <= 0)
        {
            bContinueWave = true;
        }
        else if (WaveManager.Instance.PortionOfWaveNow <= 0)
        {
            bContinueWave = true;
        }

        if (!bContinueWave)
        {
            CurrentContinueWave = 0;
        }
        else
        {
            CurrentContinueWave++;

            if (MaxContinueWave < CurrentContinueWave)
            {
                MaxContinueWave = CurrentContinueWave;
            }
        }

        LevelWaveEnemyPreset levelPreset = currentMission.selectedLevelPreset;
        if (currentMission.selectionPoolIndex >= levelPreset.waveSelectionPool.Count)
        {
            return;
        }

        var selectionPreset = levelPreset.waveSelectionPool[currentMission.selectionPoolIndex];
        // Presets that choose before the wave are handled by OnPreBeginNextWave, so this returns
        // for them.
        if (selectionPreset.bSelectCursePreNextWaveBegin)
        {
            return;
        }

        int afterWaveCount = WaveManager.Instance.WaveCount + 1;
        int curseIval = -1;
        int intervalKey = -1111;
        // Uses the same interval arithmetic as OnPreBeginNextWave, but the result is a curse shop
        // item in the reward panel instead of the selection panel.
        foreach (KeyValuePair<int, int> wavePropOfferPair in selectionPreset.cursePerWaveDict)
        {
            if (afterWaveCount >= wavePropOfferPair.Key && wavePropOfferPair.Key >= intervalKey)
            {
                curseIval = wavePropOfferPair.Value;
                intervalKey = wavePropOfferPair.Key;
            }
        }

        if (curseIval > 0 && (afterWaveCount - intervalKey) % curseIval == 0 &&
            WaveManager.Instance.WaveCount < currentMission.TotalWaveCount)
        {
            var itemData = WaveManager.CreatePropIdData(EPropId.itr_curseShop);
            UIManager.Instance.UIRewardPanel.SpawnReward(itemData, afterWaveCount);
        }
    }

    /// <summary>
    /// The coroutine is tied to this GameObject and stops if the object is destroyed. GameOver
    /// itself ignores repeated calls.
    /// </summary>
    protected virtual void OnClearAllEnemy()
    {
        Timing.RunCoroutine(GameOver(true).CancelWith(gameObject));
    }

    /// <summary>
    /// Remembers which hand card a build uses. useCount goes up now and OnEndBuild lowers it again
    /// if the build is cancelled. A btnIndex of -1 leaves the card state untouched.
    /// </summary>
    protected virtual void OnBeginBuild(EPropId id, int btnIndex)
    {
        useCardIndex = btnIndex;
        if (useCardIndex != -1)
        {
            FCardInfo createCard = BuildManager.Instance.InHandCards[useCardIndex];
            useCardType = BuildManager.Instance.GetCardTypeInfo(createCard.id);
            if (useCardType != null)
            {
                useCardType.useCount++;
            }
        }
    }

    /// <summary>
    /// Only builds started from a hand card with a known type take the card's price and every
    /// stored buff of that type.
    /// </summary>
    protected virtual void OnSetNewBuilding(Building buildComp)
    {
        if (useCardIndex != -1)
        {
            if (useCardType != null)
            {
                buildComp.inCard = BuildManager.Instance.InHandCards[useCardIndex];
                buildComp.SetPrice(buildComp.inCard.GetCardPrice());

                foreach (var bfInfo in useCardType.buffInfos)
                {
                    buildComp.GetComponent<BuffComponent>()?.AddBuff(bfInfo, default(FHitInfo));
                }
            }
        }
    }

    /// <summary>
    /// Refunds coin and returns the card when a building is torn down with bReturnMat set.
    /// </summary>
    protected virtual void OnPreRemoveBuilding(Building buildComp, bool bReturnMat)
    {
        if (bReturnMat)
        {
            // Refund is the base return price plus each extra-teardown buff value, capped at the
            // build price. Base 20 plus buff 15, with price 30, gives min(35, 30) = 30.
            int rwd = BuildManager.GetRemoveBdReturnPrice(buildComp);
            var buff = buildComp.GetComponent<BuffComponent>();
            if (buff != null)
            {
                foreach (var bf in buff.InBuff)
                {
                    if (bf.id == EBuffId.cardbf_extraTearDownCoin)
                    {
                        rwd += (int) bf.val;
                        rwd = Mathf.Min(rwd, buildComp.GetPrice());
                    }
                }
            }

            if (rwd > 0)
            {
                PlayerController.Instance.AddCoin(rwd, false);
            }

            // Cards that are not single-use leave the discard pile for the draw pile and count as
            // unused again.
            if (buildComp.inCard != null && !buildComp.inCard.bSingleUse)
            {
                var typeInfo = BuildManager.Instance.GetCardTypeInfo(buildComp.inCard.id);
                if (typeInfo != null)
                {
                    typeInfo.useCount--;
                }

                BuildManager.Instance.DiscardCards.Remove(buildComp.inCard);
                BuildManager.Instance.InPileCards.Add(buildComp.inCard);
                UIManager.Instance.UIBuildPanel.RefreshPanel();
            }
        }

        // Removing the fake home base clears GameManager's reference, whatever bReturnMat is.
        if (buildComp && buildComp.id == EPropId.pi_fakeHomeBase)
        {
            GameManager.Instance.FakeHomeBase = null;
        }
    }

    /// <summary>
    /// Finishes or cancels a card-based build. A real building moves the card from hand to discard,
    /// charges its price and counts the placement. A null buildComp undoes the useCount bump from
    /// OnBeginBuild.
    /// </summary>
    protected virtual void OnEndBuild(Building buildComp)
    {
        if (useCardIndex != -1)
        {
            if (buildComp)
            {
                // Placing the quartermaster removes every stacked discount buff. For every two
                // removed it removes one certain range buff, matching DrawCards, which adds one
                // range buff per second discount. Four discounts run the loop at i = 0 and 2, so
                // two range buffs go.
                if (useCardType != null && PropManager.IsSameKind(useCardType.id, EPropId.pi_assemblyQuartermaster_i))
                {
                    int removeNum = useCardType.buffInfos.RemoveAll(b => b.id == EBuffId.bf_quartermasterDiscount);
                    for (int i = 0; i < removeNum; i += 2)
                    {
                        var info = useCardType.buffInfos.Find(b =>
                            b.id == EBuffId.bdgbf_atkRange && b.ovrdPossibility == 1);
                        if (info != null)
                        {
                            useCardType.buffInfos.Remove(info);
                        }
                    }
                }


                BuildManager.Instance.DiscardCards.Add(BuildManager.Instance.InHandCards[useCardIndex]);
                BuildManager.Instance.InHandCards.RemoveAt(useCardIndex);
                // An emptied hand triggers the refresh button when it is interactable, before the
                // coin cost is taken.
                if (BuildManager.Instance.InHandCards.Count <= 0 && UIManager.Instance.UIBuildPanel.refreshBdBtn.IsInteractable())
                {
                    UIManager.Instance.UIBuildPanel.refreshBdBtn.OnClicked();
                }

                PlayerController.Instance.CostCoin(buildComp.GetPrice());
                if (BuildManager.Instance.InHandCards.Count == 0)
                {
                    OnUseLastCard?.Invoke();
                }

                TotalPlacedBdNum.Value += 1;
            }
            else if (useCardType != null)
            {
                useCardType.useCount--;
            }
        }

        // The fake home base reference is set here and cleared in OnPreRemoveBuilding.
        if (buildComp && buildComp.id == EPropId.pi_fakeHomeBase)
        {
            GameManager.Instance.FakeHomeBase = buildComp.transform;
        }

        // Build state is reset on every path, so the next OnBeginBuild starts clean.
        useCardIndex = -1;
        useCardType = null;
        UIManager.Instance.UIBuildPanel?.RefreshPanel();
    }

    #endregion

    #region special method

    #region action

    /// <summary>
    /// Gathers hand and discard into the draw pile. DrawCards calls it on the first draw only.
    /// </summary>
    public void InitializeDeck()
    {
        BuildManager.Instance.InPileCards.AddRange(BuildManager.Instance.InHandCards);
        BuildManager.Instance.InHandCards.Clear();
        BuildManager.Instance.InPileCards.AddRange(BuildManager.Instance.DiscardCards);
        BuildManager.Instance.DiscardCards.Clear();
        OnInitializeDeck?.Invoke();
    }

    /// <summary>
    /// Replaces the hand with DrawCount cards. It walks the pile in order, biased toward major
    /// buildings and away from duplicate kinds. It returns the old hand, tops up at random, and
    /// applies per-draw card upgrades.
    /// </summary>
    public virtual void DrawCards()
    {
        if (RefreshCount <= 0)
        {
            InitializeDeck();
        }

        RefreshCount++;

        float keepValue = 0.7f;
        float sameMajorValue = 0.1f;
        List<FCardInfo> newCards = new List<FCardInfo>();// the card to show in build panel
        foreach (FCardInfo card in BuildManager.Instance.InPileCards)
        {
            if (newCards.Count >= DrawCount)
            {
                break;
            }

            // A non-major card is skipped when Random.value is at least 0.7, a 30% chance. Major
            // cards are never skipped at this step.
            if (Random.value >= keepValue && !PropManager.IsMajorBd(card.id))
            {
                continue;
            }

            // Any card whose kind is already in the new or current hand is skipped unless
            // Random.value falls below 0.1, so about 90% of such duplicates are passed over.
            if (Random.value >= sameMajorValue &&
                (newCards.Any(c => PropManager.IsSameKind(c.id, card.id)) ||
                 BuildManager.Instance.InHandCards.Any(c => PropManager.IsSameKind(c.id, card.id))))
            {
                continue;
            }

            newCards.Add(card);
        }

        foreach (FCardInfo card in newCards)
        {
            BuildManager.Instance.InPileCards.Remove(card);
        }

        // Single-use cards from the old hand are discarded, and the rest go back to the pile
        // before the random top-up, so they can be drawn again.
        foreach (FCardInfo card in BuildManager.Instance.InHandCards)
        {
            if (card.bSingleUse)
            {
                BuildManager.Instance.DiscardCards.Add(card);
            }
            else
            {
                BuildManager.Instance.InPileCards.Add(card);
            }
        }

        BuildManager.Instance.InHandCards.Clear();

        // With DrawCount 3 and one card kept by the walk, RemoveRandoms takes 2 more from the
        // pile.
        if (newCards.Count < DrawCount)
        {
            newCards.AddRange(BuildManager.Instance.InPileCards.RemoveRandoms(DrawCount - newCards.Count));
        }

        // On the first draw only, if no major card came up, the first major card in the pile swaps
        // with a random new card.
        if (RefreshCount <= 1)
        {
            if (!newCards.Any(c => PropManager.IsMajorBd(c.id)))
            {
                FCardInfo card = BuildManager.Instance.InPileCards.Find(c => PropManager.IsMajorBd(c.id));
                if (card != null)
                {
                    BuildManager.Instance.InPileCards.Remove(card);
                    BuildManager.Instance.InPileCards.Add(newCards.RemoveRandom());
                    newCards.Add(card);
                }
            }
        }

        foreach (FCardInfo newCard in newCards)
        {
            // Temporary price offsets are cleared per draw. Values at or below -999 are kept as
            // they are.
            if (newCard.priceOffset > -999)
            {
                newCard.priceOffset = 0;
            }

            newCard.bTempRotatable = false;
            // A temporary space setting becomes the card's space for this hand and is then
            // cleared.
            if (newCard.tempSpace != ESpace.none)
            {
                newCard.space = newCard.tempSpace;
                newCard.tempSpace = ESpace.none;
            }
        }

        BuildManager.Instance.InHandCards.AddRange(newCards);

        List<int> advanceChangedCardIdx = new List<int>();
        for (int i = 0; i < BuildManager.Instance.InHandCards.Count; i++)
        {
            BuildManager.Instance.GetCardTypeInfo(BuildManager.Instance.InHandCards[i].id, out FCardTypeInfo typeInfo);
            // Each time a dodo rider is drawn, its type gets one more stacked buff with value 2.
            // The stack grows with every draw.
            if (PropManager.IsSameKind(BuildManager.Instance.InHandCards[i].id, EPropId.pi_assemblyDodoRider_i))
            {
                typeInfo.buffInfos.Add(new FBuffOvrdInfo()
                {
                    id  = EBuffId.bf_incDmgMDmgMaxHP, ovrdVal = 2
                });
                advanceChangedCardIdx.Add(i);
            }
            else if (PropManager.IsSameKind(BuildManager.Instance.InHandCards[i].id,
                         EPropId.pi_assemblyQuartermaster_i))
            {
                int discountBf = typeInfo.buffInfos.Count(b => b.id == EBuffId.bf_quartermasterDiscount);
                // The quartermaster gains a 5-point discount buff per draw, up to 4. Every second
                // one adds a certain range buff. The price drops by 5 × the count: at the third
                // draw it reaches 3, no range buff is added and the offset is -15.
                if (discountBf < 4)
                {
                    typeInfo.buffInfos.Add(new FBuffOvrdInfo()
                    {
                        id = EBuffId.bf_quartermasterDiscount, ovrdVal = 5
                    });
                    discountBf++;
                    if (discountBf%2 == 0)
                    {
                        typeInfo.buffInfos.Add(new FBuffOvrdInfo()
                        {
                            id  = EBuffId.bdgbf_atkRange, ovrdPossibility = 1
                        });
                    }
                }

                var info = typeInfo.buffInfos.Find(b => b.id == EBuffId.bf_quartermasterDiscount);
                if (info != null)
                {
                    BuildManager.Instance.InHandCards[i].priceOffset -= (int) info.ovrdVal*discountBf;
                    advanceChangedCardIdx.Add(i);
                }
            }
        }

        // After the first draw the panel gets true as its argument. The first draw passes null.
        UIManager.Instance.UIBuildPanel?.RefreshPanel(RefreshCount > 1 ? (object)true : null);

        foreach (int index in advanceChangedCardIdx)
        {
            // Relies on the panel's child order matching InHandCards indices to mark the upgraded
            // cards.
            UIManager.Instance.UIBuildPanel.content.GetChild(index).GetComponent<BuildBtn>().ShowImprove();
        }

        OnDrawCard?.Invoke();
    }

    /// <summary>
    /// Picks the mission to play and sets its enemy multipliers. Without an argument it takes the
    /// first unpassed mission in AvailMissionList. LINQ First throws if every mission is passed.
    /// </summary>
    public virtual void InitializeCurrentMission(FMission selectMission = null)
    {
        if (MissionManager.Instance.AvailMissionList.Count <= 0)
        {
            // An empty available list is filled from this advance and mission type first.
            MissionManager.Instance.AddMissionsToAvailList(thisAdvance, missionType);
        }

        if (selectMission == null)
        {
            currentMission =
                MissionManager.Instance.AvailMissionList.First(m => !m.bPassed);
        }
        else
        {
            currentMission = selectMission;
        }

        // A mission without a preset gets a random index among the presets of thisLv.
        if (currentMission.selectedLevelPreset == null)
        {
            //hack: index could not equals with lv(for preview)
            currentMission.selectedLevelPresetIndex = UnityEngine.Random.Range(0, LevelWaveEnemyDict[thisLv].Count);
        }

        AdvanceManager advanceManager = AdvanceManager.Instance;
        if (!bNodHpAtkMod && !advanceManager.imuneMultiplier)
        {
            // Multipliers come from AdvanceManager's encounter curves at the mission advance,
            // unless the override is positive. imuneMultiplier or bNodHpAtkMod fix both at 1.
            float hpMulti = ovrdHpMod <= 0 ? advanceManager.encounterHpCurve.Evaluate(currentMission.advance) : ovrdHpMod;
            currentMission.hpMultiMod = hpMulti;

            float atkMulti = ovrdAtkMod <= 0 ? advanceManager.encounterAtkCurve.Evaluate(currentMission.advance) : ovrdAtkMod;
            currentMission.atkMultiMod = atkMulti;
        }
        else
        {
            currentMission.hpMultiMod = 1;
            currentMission.atkMultiMod = 1;
        }

        if (WaveManager.Instance)
        {
            // WaveManager starts in breaking mode when the current wave is a boss wave.
            WaveManager.Instance.breaking = currentMission.selectedLevelPreset.GetEnmWaveInfo(WaveManager.Instance.WaveCount).bossWave;
        }

        Debug.Log($"{currentMission.Stage}:{currentMission.missionType}{currentMission.advance}-{currentMission.Lv}'s seed: {currentMission.Seed}");
    }

    /// <summary>
    /// Adds every saved skill and replays its upgrades. Each array slot i holds how many times
    /// upgrade i was taken, so [0, 2] upgrades slot 1 twice.
    /// </summary>
    public virtual void InitializeSkill()
    {
        foreach (ESkillId id in SkillManager.Instance.SkillIdWithUpgradeNumDict.Keys)
        {
            // Rally-flag skills are skipped while no barrack follows a rally flag.
            if (BuildManager.Instance.FollowRallyFlagBarrack.Count <= 0)
            {
                if (id == ESkillId.ps_setRallyFlag || id == ESkillId.ps_setRallyFlagNPC)
                {
                    continue;
                }
            }

            SkillManager.Instance.AddSkill(id);
            int ugNum = SkillManager.Instance.SkillIdWithUpgradeNumDict[id].Length;
            for (int i = 0; i < ugNum; i++)
            {
                int suitableUgNum = SkillManager.Instance.SkillIdWithUpgradeNumDict[id][i];
                PlayerSkill ps = SkillManager.Instance.GetSkillById(id);
                // Each upgrade is initialised before being applied, even when its count is zero.
                ps.pssblUpgrades[i].InitUpgrade(ps);
                for (int j = 0; j < suitableUgNum; j++)
                {
                    ps.pssblUpgrades[i].Upgrade();
                }
            }
        }

        // Skill cooldown modifier goes back to 1, then listeners are told skills are ready.
        SkillManager.Instance.CDMod = 1;
        OnInitializeSkill?.Invoke();
    }

    private void OnInstallationUse(EPropId id)
    {
        // AddOrDiscard keeps an existing count, so the increment accumulates.
        InstallationUseDict.AddOrDiscard(id, 0);
        InstallationUseDict[id]++;
    }

    protected virtual void OnDestroy()
    {
        // Flushes unscaled scene time into total play time, uploads the save, then zeroes the
        // counter so a later flush does not add it again.
        GameManager.Instance.TotalPlayTime.Value += startSceneTime;
        SdkManager.UploadSaveToServer("SceneManagerTowerDefense.OnDestroy");
        GameManager.Instance.AnalyticsTrackUserSetting();
        startSceneTime = 0;
    }

    protected virtual void OnApplicationPause(bool pause)
    {
        // Only going into pause flushes. Resuming does nothing.
        if (pause)
        {
            GameManager.Instance.TotalPlayTime.Value += startSceneTime;
            SdkManager.UploadSaveToServer("SceneManagerTowerDefense.OnApplicationPause");
            GameManager.Instance.AnalyticsTrackUserSetting();
            startSceneTime = 0;
        }
    }

    /// <summary>
    /// Increments the try count for (advance, Lv) in the dictionary for the mission type, then
    /// sends td_begin. The notifier receives a copied dictionary, not the mutated instance.
    /// </summary>
    public void TdBeginAnalyticsTrack()
    {
        if (GameManager.Instance && missionType == EMissionType.encounter && GameManager.Instance.AdvanceLvTryCount != null)
        {
            var dict = GameManager.Instance.AdvanceLvTryCount.Value;
            dict.AddOrDiscard(new Vector2Int(currentMission.advance, currentMission.Lv), 0);
            dict[new(currentMission.advance, currentMission.Lv)]++;
            GameManager.Instance.AdvanceLvTryCount.Value = dict.ToDictionary(entry => entry.Key, entry => entry.Value);
        }
        else if (GameManager.Instance && missionType == EMissionType.infinity && GameManager.Instance.InfinityAdvanceLvTryCount != null)
        {
            var dict = GameManager.Instance.InfinityAdvanceLvTryCount.Value;
            dict.AddOrDiscard(new Vector2Int(currentMission.advance, currentMission.Lv), 0);
            dict[new(currentMission.advance, currentMission.Lv)]++;
            GameManager.Instance.InfinityAdvanceLvTryCount.Value = dict.ToDictionary(entry => entry.Key, entry => entry.Value);
        }
        else if (GameManager.Instance && missionType == EMissionType.simulateTraining && GameManager.Instance.SimulateTrainingAdvanceLvTryCount != null)
        {
            var dict = GameManager.Instance.SimulateTrainingAdvanceLvTryCount.Value;
            dict.AddOrDiscard(new Vector2Int(currentMission.advance, currentMission.Lv), 0);
            dict[new(currentMission.advance, currentMission.Lv)]++;
            GameManager.Instance.SimulateTrainingAdvanceLvTryCount.Value = dict.ToDictionary(entry => entry.Key, entry => entry.Value);
        }

        var properties = GetBeginAnalyticsProperties();
        if (currentMission != null)
        {
            // is_retry is true once the mission has failed before.
            properties.Add("is_retry", currentMission.failCount > 0);
        }


        TDAnalytics.Track("td_begin", properties);
    }

    /// <summary>
    /// Sends td_end with the clear flag and total_advance_time. The total is the current GameTime
    /// plus each mission's stored gameTime, and only on a clear of the last available mission.
    /// Otherwise it is -1. GameOver calls this before adding GameTime to the mission, so the
    /// current run is counted once.
    /// </summary>
    public void TdEndAnalyticsTrack(bool gameClear)
    {
        var properties = GetQuitAnalyticsProperties();
        float totalTime = -1f;
        properties.Add("game_clear", gameClear);
        if (gameClear && currentMission.Lv >= MissionManager.Instance.AvailMissionList.Count)
        {
            totalTime = GameTime;
            foreach (var mission in MissionManager.Instance.AvailMissionList)
            {
                totalTime += mission.gameTime;
            }
        }

        properties.Add("total_advance_time", totalTime);

        TDAnalytics.Track("td_end", properties);
    }

    public void TdQuitAnalyticsTrack()
    {
        var properties = GetQuitAnalyticsProperties();

        TDAnalytics.Track("td_quit", properties);
    }

    /// <summary>
    /// Extends the begin properties with per-card, enchant, installation and skill statistics, and
    /// the end-of-run totals.
    /// </summary>
    protected Dictionary<string, object> GetQuitAnalyticsProperties()
    {
        var properties = GetBeginAnalyticsProperties();

        if (BuildManager.Instance.AllCards != null)
        {
            // Each list starts with one empty object, removed only when real entries follow. An
            // empty category is reported as a list with one empty object, not as an empty list.
            List<Dictionary<string, object>> cardInfo = new List<Dictionary<string, object>>() {new Dictionary<string, object>()};
            List<Dictionary<string, object>> enchantInfo = new List<Dictionary<string, object>>() {new Dictionary<string, object>()};
            foreach (var entry in BuildManager.Instance.AllCardTypeInfo)
            {
                var cardType = entry.Value;
                var kv = new Dictionary<string, object>();
                kv["prop_id"] = cardType.id.ToString();
                kv["get_count"] = cardType.getCount;
                kv["use_count"] = cardType.useCount;
                kv["damage"] = cardType.dmg;
                kv["take_damage"] = cardType.takeDmg;
                kv["knock_down"] = cardType.kill;
                kv["up_time"] = cardType.uptime;
                List<string> buffList = new List<string>();
                // Looks the type up again by id to read its buff list. Every buff becomes both a
                // name in enchants and a separate enchant_info row.
                if (BuildManager.Instance.GetCardTypeInfo(cardType.id, out FCardTypeInfo typeInfo))
                {
                    for (int i = 0; i < typeInfo.buffInfos.Count; i++)
                    {
                        buffList.Add(typeInfo.buffInfos[i].id.ToString());
                        var subKv = new Dictionary<string, object>();
                        subKv["enchant_id"] = typeInfo.buffInfos[i].id.ToString();
                        subKv["prop_id"] = cardType.id.ToString();
                        enchantInfo.Add(subKv);
                    }
                }

                kv["enchants"] = buffList;

                cardInfo.Add(kv);
            }

            if (cardInfo.Count > 1)
            {
                cardInfo.RemoveAt(0);
            }

            properties.Add("card_info", cardInfo);
            if (enchantInfo.Count > 1)
            {
                enchantInfo.RemoveAt(0);
            }

            properties.Add("enchant_info", enchantInfo);
        }
        else
        {
            Debug.LogError("all cards are null");
        }

        List<Dictionary<string, object>> installationInfo =
            new List<Dictionary<string, object>>() {new Dictionary<string, object>()};
        foreach (var entry in InstallationUseDict)
        {
            var kv = new Dictionary<string, object>();
            kv["installation_id"] = entry.Key.ToString();
            kv["use_count"] = entry.Value;
            installationInfo.Add(kv);
        }

        if (installationInfo.Count > 1)
        {
            installationInfo.RemoveAt(0);
        }

        properties.Add("installation_info", installationInfo);
        List<Dictionary<string, object>> skillInfo = new List<Dictionary<string, object>>() {new Dictionary<string, object>()};
        foreach (var entry in SkillManager.Instance.skillUseCount)
        {
            var kv = new Dictionary<string, object>();
            kv["skill_id"] = entry.Key.ToString();
            kv["use_count"] = entry.Value;
            skillInfo.Add(kv);
        }

        if (skillInfo.Count > 1)
        {
            skillInfo.RemoveAt(0);
        }

        properties.Add("skill_info", skillInfo);

        properties.Add("game_time", GameTime);
        if (currentMission != null)
        {
            properties.Add("wave_total", currentMission.TotalWaveCount);
        }

        if (WaveManager.Instance)
        {
            properties.Add("wave_count", WaveManager.Instance.WaveCount);
        }
        else
        {
            Debug.LogError("wave manager is null");
        }

        // enemy_leak is the number of enemies recorded as leaked into the home base.
        properties.Add("enemy_leak", HomeBaseController.Instance.LeakEnemy.Count);
        properties.Add("coin_get", TotalGetCoin.Value);
        properties.Add("coin_use", TotalUseCoin.Value);
        return properties;
    }

    /// <summary>
    /// Builds the properties shared by all run events: first-try flag, home base state, teams,
    /// treasures and mission ids. A missing GameManager gives an empty dictionary.
    /// </summary>
    protected Dictionary<string, object> GetBeginAnalyticsProperties()
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        if (!GameManager.Instance)
        {
            Debug.LogError("no game instance");
            return properties;
        }

        if (missionType == EMissionType.encounter && GameManager.Instance.AdvanceLvTryCount != null && currentMission != null)
        {
            var tryDict = GameManager.Instance.AdvanceLvTryCount.Value;
            var key = new Vector2Int(currentMission.advance, currentMission.Lv);
            if (tryDict.ContainsKey(key))
            {
                // TdBeginAnalyticsTrack increments before calling this, so the first attempt reads
                // 1 and is_first_try is true.
                properties.Add("is_first_try", tryDict[key] <= 1);
            }
        }
        else if (missionType == EMissionType.infinity && GameManager.Instance.InfinityAdvanceLvTryCount != null && currentMission != null)
        {
            var tryDict = GameManager.Instance.InfinityAdvanceLvTryCount.Value;
            var key = new Vector2Int(currentMission.advance, currentMission.Lv);
            if (tryDict.ContainsKey(key))
            {
                properties.Add("is_first_try", tryDict[new Vector2Int(currentMission.advance, currentMission.Lv)] <= 1);
            }
        }
        else if (missionType == EMissionType.simulateTraining && GameManager.Instance.SimulateTrainingAdvanceLvTryCount != null && currentMission != null)
        {
            var tryDict = GameManager.Instance.SimulateTrainingAdvanceLvTryCount.Value;
            var key = new Vector2Int(currentMission.advance, currentMission.Lv);
            if (tryDict.ContainsKey(key))
            {
                properties.Add("is_first_try", tryDict[new Vector2Int(currentMission.advance, currentMission.Lv)] <= 1);
            }
        }
        else
        {
            Debug.LogError("no advanceLvtry or currentmission");
        }

        if (HomeBaseController.Instance)
        {
            Dictionary<string, object> homeBaseInfo = new Dictionary<string, object>();
            homeBaseInfo["heart_num"] = HomeBaseController.Instance.Heart;
            homeBaseInfo["heart_total"] = HomeBaseController.Instance.MaxHeart;
            // shield_num is 1 when the current home base level can downgrade to another level, and
            // 0 when it downgrades to none.
            homeBaseInfo["shield_num"] = HomeBaseController.Instance.LvSettingDict[HomeBaseController.Instance.CurrentLevel].LvDowngradeTo == HomeBaseController.HomeBaseLevel.none ? 0 : 1;
            homeBaseInfo["hp_pctg"] = HomeBaseController.Instance.HpComp.GetHPPctg();
            properties.Add("homebase_status", homeBaseInfo);
        }
        else
        {
            Debug.LogError("no homebase");
        }

        List<Dictionary<string, object>> teamInfo = new List<Dictionary<string, object>>() {new Dictionary<string, object>()};
        if (TeamManager.Instance != null && TeamManager.Instance.SelectedTeams != null)
        {
            foreach (ETeamId id in TeamManager.Instance.SelectedTeams)
            {
                Dictionary<string, object> teamDict = new Dictionary<string, object>()
                    {{"team_id", id.ToString()}};
                teamInfo.Add(teamDict);
            }
        }

        if (teamInfo.Count > 1)
        {
            teamInfo.RemoveAt(0);
        }

        properties.Add("team_select", teamInfo);
        List<Dictionary<string, object>> treasureInfo = new List<Dictionary<string, object>>() { new Dictionary<string, object>() };
        if (BuffManager.Instance != null && BuffManager.Instance.OwnedTreasureBuff != null)
        {
            var bfInfo = BuffManager.Instance.OwnedTreasureBuff.Select(bf => bf.id);
            foreach (EBuffId id in bfInfo)
            {
                Dictionary<string, object> treasureDict = new Dictionary<string, object>() {{"treasure_id", id.ToString()}};
                treasureInfo.Add(treasureDict);
            }
        }
        else
        {
            Debug.LogError("no buffmanager or ownedtreasurebuff is null");
        }

        if (treasureInfo.Count > 1)
        {
            treasureInfo.RemoveAt(0);
        }

        properties.Add("treasure_hold", treasureInfo);

        properties.Add("lv_id", currentMission.Lv);
        properties.Add("advance_id", currentMission.advance);
        properties.Add("mission_type", missionType.ToString());
        // mission_id is the mission object's hash code, so the begin, end and pick events of one
        // run share it.
        properties.Add("mission_id", currentMission.GetHashCode());
        return properties;
    }

    /// <summary>
    /// Sends pick and appear counts for every offered card, enchant, skill upgrade and treasure.
    /// The lists use the same leading-empty-object rule as the quit properties.
    /// </summary>
    public void AnalyticsTrackPickReward()
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();
        List<Dictionary<string, object>> cardList = new List<Dictionary<string, object>>()
            {new Dictionary<string, object>()};
        foreach (var item in CardSelectRate)
        {
            var property = new Dictionary<string, object>();
            property["prop_id"] = item.Key.ToString();
            property["pick_time"] = item.Value.x;
            property["appear_time"] = item.Value.y;
            cardList.Add(property);
        }

        if (cardList.Count > 1)
        {
            cardList.RemoveAt(0);
        }
        properties["card_select_result"] = cardList;

        List<Dictionary<string, object>> EnchantList = new List<Dictionary<string, object>>() { new Dictionary<string, object>() };
        foreach (var item in EnchantSelectRate)
        {
            foreach (var it in item.Value)
            {
                var property = new Dictionary<string, object>();
                property["prop_id"] = item.Key.ToString();
                property["enchant_id"] = it.Key;
                property["pick_time"] = it.Value.x;
                property["appear_time"] = it.Value.y;
                EnchantList.Add(property);
            }
        }

        if (EnchantList.Count > 1)
        {
            EnchantList.RemoveAt(0);
        }
        properties["enchant_select_result"] = EnchantList;

        List<Dictionary<string, object>> skillUgList = new List<Dictionary<string, object>>() { new Dictionary<string, object>() };
        foreach (var item in SkillUgSelectRate)
        {
            foreach (var it in item.Value)
            {
                var property = new Dictionary<string, object>();
                property["skill_id"] = item.Key.ToString();
                property["ug_index"] = it.Key;
                property["pick_time"] = it.Value.x;
                property["appear_time"] = it.Value.y;
                skillUgList.Add(property);
            }
        }

        if (skillUgList.Count > 1)
        {
            skillUgList.RemoveAt(0);
        }
        properties["skill_select_result"] = skillUgList;


        List<Dictionary<string, object>> treasureList = new List<Dictionary<string, object>>() { new Dictionary<string, object>() };
        foreach (var item in TreasureSelectRate)
        {
            var property = new Dictionary<string, object>();
            property["treasure_id"] = item.Key.ToString();
            property["pick_time"] = item.Value.x;
            property["appear_time"] = item.Value.y;
            treasureList.Add(property);
        }

        if (treasureList.Count > 1)
        {
            treasureList.RemoveAt(0);
        }
        properties["treasure_select_result"] = treasureList;
        properties["mission_id"] = currentMission.GetHashCode();
        TDAnalytics.Track("pick_reward", properties);
    }
    #endregion

    /// <summary>
    /// Returns (rewards sent to the server, items shown to the player). Both contain the earned
    /// curse rewards. On a clear, the first contains birdfood too, and the second also receives
    /// first-clear and all-star rewards, which are recorded on the request.
    /// </summary>
    protected virtual System.ValueTuple<List<FPropNum>, List<FPropNum>> GetMatToEarn(bool bGameClear, ItemOperateRequest request)
    {
        #region bash game reward

        List<FPropNum> rwdList = new List<FPropNum>(), matToEarn = new List<FPropNum>();

        if (CurseManager.Instance.waveCurseReward != null && CurseManager.Instance.waveCurseReward.Count() > 0)
        {
            // Collects every curse reward whose wave key is at or below the cleared wave count and
            // removes it. i-- revisits the index after each removal shifts the entries.
            for (int i = 0; i < CurseManager.Instance.waveCurseReward.Count(); i++)
            {
                KeyValuePair<int, List<FPropNum>> entry = CurseManager.Instance.waveCurseReward.ElementAt(i);
                if (WaveManager.Instance.ClearedWaveCount >= entry.Key)
                {
                    foreach (FPropNum val in entry.Value)
                    {
                        rwdList.Add(val);
                    }

                    CurseManager.Instance.waveCurseReward.Remove(entry.Key);
                    i--;
                }
            }
        }


        if (!bGameClear)
        {
            matToEarn.AddRange(rwdList);
            return (rwdList, matToEarn);
        }

        // Birdfood = base per minute × bfRwdMultiplier × expectedClearMinutes × speed factor. The
        // speed factor maps the expected-to-actual time ratio, clamped to 0.7–1.3, onto 0.85–1.15.
        // Expecting 600 s and finishing in 400 s clamps 1.5 to 1.3, giving 1.15.
        float matNumFloat = AdvanceManager.basicBfRwdPerMinute;

        matNumFloat *= bfRwdMultiplier * expectedClearMinutes;

        float expectedClearSeconds = expectedClearMinutes * 60f * GetClearTimeMultiplier();
        matNumFloat *= (Mathf.Clamp(expectedClearSeconds / GameTime, 0.7f, 1.3f) - 1f) * 0.5f + 1f;
        FPropNum newEarn = new FPropNum() {id = EPropId.misc_birdfood};
        // A negative total gives 0. Otherwise it rounds to the nearest integer.
        newEarn.num = matNumFloat < 0 ? 0 : Mathf.RoundToInt(matNumFloat);
        rwdList.Add(newEarn);
        if (missionType == EMissionType.encounter)
        {
            if (MissionManager.Instance.BestAdvanceClearInfoDict.ContainsKey(currentMission.advance))
            {
                // Only records marked new by SaveBestClearRecord can grant the first-clear and
                // all-star bonuses, and each bonus is also logged on the request.
                foreach (var missionClearInfo in MissionManager.Instance.BestAdvanceClearInfoDict[currentMission.advance])
                {
                    if (missionClearInfo.bNewRecord)
                    {
                        if (missionClearInfo.bFirstClearRecord)
                        {
                            matToEarn.Add(AdvanceManager.Instance.encounterClearRewardList[currentMission.advance]);
                            request.PassedReward(
                                (EAdvPassedReward) currentMission.advance, 1);
                        }

                        if (missionClearInfo.bFirstAllStarRecord)
                        {
                            matToEarn.Add(
                                AdvanceManager.Instance.encounterAllStarRewardList[
                                    currentMission.advance]);
                            request.PassedReward(
                                (EAdvPassedReward) currentMission.advance, 2);
                        }
                    }
                }
            }
        }
        else if (missionType == EMissionType.simulateTraining)
        {
            if (MissionManager.Instance.BestSimulateTrainingAdClearInfoDict.ContainsKey(currentMission.advance))
            {
                foreach (var missionClearInfo in MissionManager.Instance.BestSimulateTrainingAdClearInfoDict[currentMission.advance])
                {
                    if (missionClearInfo.bNewRecord)
                    {
                        if (missionClearInfo.bFirstClearRecord)
                        {
                            // Simulate training bonuses are indexed by the current reward index
                            // and logged as Lv0.
                            matToEarn.Add(
                                AdvanceManager.Instance.simulationClearRewardList[
                                    AdvanceManager.Instance.simulateTrainingCurrentReward]);
                            request.PassedReward(
                                ESimPassedReward.Lv0, 1);
                        }

                        if (missionClearInfo.bFirstAllStarRecord)
                        {
                            matToEarn.Add(
                                AdvanceManager.Instance.simulationAllStarRewardList[
                                    AdvanceManager.Instance.simulateTrainingCurrentReward]);
                            request.PassedReward(
                                ESimPassedReward.Lv0, 2);
                        }
                    }
                }
            }
        }

        matToEarn.AddRange(rwdList);
        return (rwdList, matToEarn);

        #endregion
    }

    /// <summary>
    /// Scales the expected clear time by team strength. The mean card level across all selected
    /// teams, plus up to 0.28 for spread, is compared with expectedTeamMeanLv. Each level above it
    /// cuts 10%. Mean 7 with a 2.5 spread gives 1 - (7 + 0.14 - 5) / 10 = 0.786. No team gives 1.
    /// </summary>
    protected float GetClearTimeMultiplier()
    {
        if (TeamManager.Instance.SelectedTeams.Count == 0)
        {
            return 1;
        }

        if (meanLvCalcContainer == null)
        {
            meanLvCalcContainer = new List<float>();
        }

        meanLvCalcContainer.Clear();
        float mean = 0;
        int count = 0;
        foreach (ETeamId id in TeamManager.Instance.SelectedTeams)
        {
            foreach (EPropId propId in TeamManager.Instance.TeamPresetDict[id].cards)
            {
                var lv = PropManager.GetProp(propId).GetComponent<LevelComponent>().currentLv;
                meanLvCalcContainer.Add(lv);
                mean += lv;
                count++;
            }
        }

        mean /= count;
        // This is the standard deviation of the card levels. Lerp clamps spread / 5, so the bonus
        // stops growing at a spread of 5.
        float variance = Mathf.Sqrt(meanLvCalcContainer.Average(v => Mathf.Pow(v - mean, 2)));
        float weightLv = expectedTeamMeanLv;
        var y = 1f - ((mean + Mathf.Lerp(0, 0.28f, variance / 5f) - weightLv) / 10f);
        return y;
    }
    
    /// <summary>
    /// Builds a clear record for the finished advance and keeps it when it beats the stored record
    /// of the same team set. The rules are per mission type: stars and time for encounters and
    /// simulate training, waves for infinity.
    /// </summary>
    public void SaveBestClearRecord()
    {
        FMissionClearInfo newClearInfo = new FMissionClearInfo();
        foreach (var mission in MissionManager.Instance.AvailMissionList)
        {
            newClearInfo.lvClearTime.Add(mission.gameTime);
            newClearInfo.clearedWave += mission.TotalWaveCount;
        }

        if (this is SceneManagerBattle)
        {
            // In the battle subclass, clearedWave stores the battle panel's total coin reward
            // instead of the summed wave counts.
            newClearInfo.clearedWave = (this as SceneManagerBattle)!.UIBattlePickEnemyPanel.totalCoinReward;
        }


        newClearInfo.bNewRecord = true;
        newClearInfo.date = NtpEx.UtcNow;
        newClearInfo.pickedTeams = TeamManager.Instance.SelectedTeams.ToList();
        newClearInfo.pickedCards = BuildManager.Instance.AllCards.ToList();
        newClearInfo.pickedSkills = SkillManager.Instance.SkillList.Select(ps => ps.id).ToList();
        newClearInfo.pickedTechbuffs = BuffManager.Instance.OwnedTreasureBuff.Select(bf => bf.id).ToList();
        if (missionType == EMissionType.encounter)
        {
            if (currentMission.advance < AdvanceManager.Instance.encounterStarRequirementList.Count)
            {
                for (int i = 0;
                     i < AdvanceManager.Instance.encounterStarRequirementList[currentMission.advance].Count;
                     ++i)
                {
                    if (AdvanceManager.Instance.encounterStarRequirementList[currentMission.advance][i]
                        .IsSatisfy())
                    {
                        newClearInfo.satisfiedStar.Add(i);
                    }
                }
            }

            MissionManager.Instance.BestAdvanceClearInfoDict.AddOrDiscard(currentMission.advance,
                new List<FMissionClearInfo>());
            // It is a first clear when no record existed for the advance. It is a first all-star
            // when at least 3 stars are satisfied and no stored record already has 3.
            newClearInfo.bFirstClearRecord =
                MissionManager.Instance.BestAdvanceClearInfoDict[currentMission.advance].Count <= 0;
            newClearInfo.bFirstAllStarRecord =
                newClearInfo.satisfiedStar.Count >= 3 &&
                MissionManager.Instance.BestAdvanceClearInfoDict[currentMission.advance]
                    .Find(info => info.satisfiedStar.Count >= 3) == null;
            FMissionClearInfo info =
                MissionManager.Instance.BestAdvanceClearInfoDict[currentMission.advance]
                    .Find(m => m.pickedTeams.Identical(newClearInfo.pickedTeams));

            // Replaces the same-team record when there is no record, when stars rise, when a
            // battle run with no fewer stars has more waves, or when a run with no fewer stars is
            // faster.
            if (info == null || info.satisfiedStar.Count < newClearInfo.satisfiedStar.Count ||
                (info.satisfiedStar.Count <= newClearInfo.satisfiedStar.Count &&
                 this is SceneManagerBattle && newClearInfo.clearedWave > info.clearedWave) ||
                (info.satisfiedStar.Count <= newClearInfo.satisfiedStar.Count &&
                 info.totalClearTime > newClearInfo.totalClearTime))
            {
                if (info == null)
                {
                    MissionManager.Instance.BestAdvanceClearInfoDict[currentMission.advance]
                        .Add(newClearInfo);
                }
                else
                {
                    MissionManager.Instance.BestAdvanceClearInfoDict[currentMission.advance]
                            [MissionManager.Instance.BestAdvanceClearInfoDict[currentMission.advance]
                                .IndexOf(info)] =
                        newClearInfo;
                }

                GameManager.Instance.SaveBestAdvanceClearInfo();
            }
        }
        else if (missionType == EMissionType.infinity)
        {
            // Infinity records rank by cleared wave count only.
            newClearInfo.clearedWave = WaveManager.Instance.ClearedWaveCount;
            MissionManager.Instance.BestInfinityAdClearInfoDict.AddOrDiscard(currentMission.advance,
                new List<FMissionClearInfo>());

            FMissionClearInfo sampleRecord =
                MissionManager.Instance.BestInfinityAdClearInfoDict[currentMission.advance]
                    .Find(m => m.pickedTeams.Identical(newClearInfo.pickedTeams));

            // A run ending within 10 waves stamps the current time as beginDate and copies it onto
            // the stored same-team record. Longer runs inherit the stored beginDate when it is
            // set.
            if (newClearInfo.clearedWave <= 10)
            {
                newClearInfo.beginDate = NtpEx.UtcNow;
                if (sampleRecord != null)
                {
                    MissionManager.Instance.BestInfinityAdClearInfoDict[currentMission.advance]
                            [MissionManager.Instance.BestInfinityAdClearInfoDict[currentMission.advance]
                                .IndexOf(sampleRecord)]
                        .beginDate = newClearInfo.beginDate;
                }
            }
            else if (sampleRecord != null && MissionManager.Instance.BestInfinityAdClearInfoDict[currentMission.advance]
                [MissionManager.Instance.BestInfinityAdClearInfoDict[currentMission.advance].IndexOf(sampleRecord)]
                .beginDate != default(DateTime))
            {
                newClearInfo.beginDate = MissionManager.Instance.BestInfinityAdClearInfoDict[currentMission.advance]
                    [MissionManager.Instance.BestInfinityAdClearInfoDict[currentMission.advance].IndexOf(sampleRecord)]
                    .beginDate;
            }

            if (sampleRecord == null || sampleRecord.clearedWave < newClearInfo.clearedWave)
            {
                if (sampleRecord == null)
                {
                    MissionManager.Instance.BestInfinityAdClearInfoDict[currentMission.advance]
                        .Add(newClearInfo);
                }
                else
                {
                    MissionManager.Instance.BestInfinityAdClearInfoDict[currentMission.advance]
                            [MissionManager.Instance.BestInfinityAdClearInfoDict[currentMission.advance]
                                .IndexOf(sampleRecord)] =
                        newClearInfo;
                }

                GameManager.Instance.SaveBestAdvanceClearInfo();
            }


            // Advances 8 to 11 (advance / 4 == 2) report the score to the server when a beginDate
            // exists. Otherwise the player sees the version-update dialog once.
            if (currentMission.advance / 4 == 2)
            {
                if (newClearInfo.beginDate != default(DateTime))
                {
                    try
                    {
                        SdkManager.ReportScore(new ReportRequest()
                        {
                            Scene = currentMission.advance.ToString(),
                            Score = newClearInfo.clearedWave,
                            Items = newClearInfo.pickedTeams.Select(t => (int) t).ToList()
                        }).Subscribe();
                    }
                    catch (Exception e)
                    {
                        Debugger.Error(e);
                    }
                }
                else if (!bUpdateVersionAlreadyIndicated)
                {
                    bUpdateVersionAlreadyIndicated = true;
                    DialogController.instance.ShowDialog(Lang.T("UI/VersionUpdate/TipTitle", "版本更新"),
                        Lang.T("UI/RequireReplayIndicator", "由于版本更新，如需登陆世界排名需重新开始遭遇。"), Lang.T("Common/Confirm","确认"));
                }
            }
        }
        else if (missionType == EMissionType.simulateTraining)
        {
            // Simulate training counts the current star requirements, guarded by the list length.
            if (AdvanceManager.Instance.simulateTrainingCurrentStarRequirement <
                AdvanceManager.Instance.simulateTrainingStarRequirementList.Count)
            {
                for (int i = 0;
                     i < AdvanceManager.Instance.simulateTrainingStarRequirementList[
                             AdvanceManager.Instance.simulateTrainingCurrentStarRequirement]
                         .Count;
                     ++i)
                {
                    if (AdvanceManager.Instance.simulateTrainingStarRequirementList[
                                AdvanceManager.Instance.simulateTrainingCurrentStarRequirement][i]
                            .IsSatisfy())
                    {
                        newClearInfo.satisfiedStar.Add(i);
                    }
                }
            }

            MissionManager.Instance.BestSimulateTrainingAdClearInfoDict.AddOrDiscard(currentMission.advance,
                new List<FMissionClearInfo>());
            newClearInfo.bFirstClearRecord =
                MissionManager.Instance.BestSimulateTrainingAdClearInfoDict[currentMission.advance].Count <= 0;
            newClearInfo.bFirstAllStarRecord =
                newClearInfo.satisfiedStar.Count >= 3 &&
                MissionManager.Instance.BestSimulateTrainingAdClearInfoDict[currentMission.advance]
                    .Find(info => info.satisfiedStar.Count >= 3) == null;
            FMissionClearInfo sampleRecord =
                MissionManager.Instance.BestSimulateTrainingAdClearInfoDict[currentMission.advance]
                    .Find(m => m.pickedTeams.Identical(newClearInfo.pickedTeams));

            // Replaces the same-team record when there is none, when the run is faster without
            // losing stars, or when it has more stars.
            if (sampleRecord == null ||
                (sampleRecord.totalClearTime > newClearInfo.totalClearTime &&
                 sampleRecord.satisfiedStar.Count <= newClearInfo.satisfiedStar.Count) ||
                (sampleRecord.satisfiedStar.Count < newClearInfo.satisfiedStar.Count))
            {
                if (sampleRecord == null)
                {
                    MissionManager.Instance.BestSimulateTrainingAdClearInfoDict[currentMission.advance]
                        .Add(newClearInfo);
                }
                else
                {
                    MissionManager.Instance.BestSimulateTrainingAdClearInfoDict[currentMission.advance]
                            [MissionManager.Instance.BestSimulateTrainingAdClearInfoDict[currentMission.advance]
                                .IndexOf(sampleRecord)] =
                        newClearInfo;
                }

                GameManager.Instance.SaveBestAdvanceClearInfo();
            }
        }
    }

    public void PauseGameOverCoroutine()
    {
        bPauseOnClear = true;
    }

    public void ResumeGameOverCoroutine()
    {
        bPauseOnClear = false;
    }

    /// <summary>
    /// Coroutine run from Start, once per session. It waits for player control, offers team pairs
    /// until SelectTeamNum teams are chosen, grants team skills, deals the starting deck on a fresh
    /// run, draws the first hand and gives the level's initial rewards.
    /// </summary>
    public virtual IEnumerator<float> SelectTeamAndReward()
    {
        TeamManager tm = TeamManager.Instance;
        GameManager.Instance.LoadTeamInfo();

        yield return Timing.WaitUntilTrue(() => PlayerController.Instance.canInteract);

        while (tm.SelectedTeams.Count < SelectTeamNum)
        {
            List<ETeamId> teamIdList = tm.TeamInfoDict.Keys.ToList();
            foreach (var team in tm.SelectedTeams)
            {
                teamIdList.TryRemove(team);
            }

            teamIdList.TryRemove(ETeamId.none);
            // Offers two random unselected teams. With one team left it is added directly, and
            // with none the loop ends.
            List<ETeamId> teamSelectList = teamIdList.RandomItems(2, false);
            if (teamSelectList.Count == 1)
            {
                tm.SelectedTeams.AddNew(teamSelectList[0]);
                break;
            }
            else if (teamSelectList.Count <= 0)
            {
                break;
            }

            UIManager.Instance.UITeamSelectPanel.SetActive(true, teamSelectList);
            yield return Timing.WaitUntilTrue(() => !UIManager.Instance.UITeamSelectPanel.bActive);
        }

        foreach (ETeamId id in tm.SelectedTeams)
        {
            ESkillId skillId = TeamManager.Instance.TeamPresetDict[id].skill;
            SkillManager.Instance.AddSkill(skillId);
        }

        InitializeSkill();
        // Starting cards are dealt only when no card types were loaded and teams are used. Rounds
        // below majorCardNum offer team cards, and later rounds offer public cards.
        if (BuildManager.Instance.AllCardTypeInfo.Count <= 0 && SelectTeamNum > 0)
        {
            BuildManager.Instance.InPileCards.Clear();
            BuildManager.Instance.InHandCards.Clear();
            BuildManager.Instance.DiscardCards.Clear();
            var weights = currentMission.selectedLevelPreset.waveMajorShopRarity.LastAvailItem(WaveManager.Instance.WaveCount);
            int majorCardNum = InitMajorCardNum + GameManager.Instance.extraInitMajorCard.Value;
            int publicCardNum = InitPublicCardNum + GameManager.Instance.extraInitPublicCard.Value;
            for (int i = 0; i < majorCardNum + publicCardNum; i++)
            {
                var teamCardsList = tm.GetDiffTeamCardsByWeight(2, weights.rarityWeights);
                if (i >= majorCardNum)
                {
                    teamCardsList = tm.GetDiffPublicCardsByWeight(2,
                        weights.publicRarityWeights, ovrdPublicCardPool);
                }

                // ovrdInitCard adds every listed card on the first round and ends the deal loop.
                if (ovrdInitCard != null && ovrdInitCard.Count > 0)
                {
                    foreach (var id in ovrdInitCard)
                    {
                        var card = TeamManager.Instance.CreateCard(id);
                        AddCardToDeck(card, 0, card.GetMaxNum());
                    }
                    break;
                }
                else if (bInitCardRandom)
                {
                    var card = teamCardsList.RandomItem();
                    AddCardToDeck(card, 0, card.GetMaxNum());
                }
                else
                {
                    UIManager.Instance.UIMajorShopPanel.SetActive(true, teamCardsList);
                    // The shop panel's own selection is expected to add the chosen card. The loop
                    // resumes once the panel closes.
                    yield return Timing.WaitUntilTrue(() => !UIManager.Instance.UIMajorShopPanel.bActive);
                }
            }
        }

        // Skipped when cards were already drawn, so the starting hand is not redrawn.
        if (RefreshCount <= 0)
        {
            DrawCards();
        }

        //give init reward
        var initRewards = currentMission.selectedLevelPreset.initRewards;
        if (initRewards != null && initRewards.Count > 0)
        {
            foreach (var reward in initRewards)
            {
                UIManager.Instance.UIRewardPanel.SpawnReward(WaveManager.CreatePropIdData(reward), 0);
            }
        }
    }

    /// <summary>
    /// Iterates over a copy, since RemoveBuild changes PlacedBuildingsList. Neutral buildings stay,
    /// and the others go one every 0.05 s with a small camera shake.
    /// </summary>
    public IEnumerator<float> RemoveAllBd()
    {
        foreach (Building bd in BuildManager.Instance.PlacedBuildingsList.ToList())
        {
            if (PropManager.IsNeutralBuilding(bd.id))
            {
                continue;
            }

            BuildManager.Instance.RemoveBuild(bd.transform, false);
            GameManager.Instance.CameraShaker?.ShakeCamera(0.05f);
            yield return Timing.WaitForSeconds(0.05f);
        }
    }

    /// <summary>
    /// Spawns each listed prop on a free spot of the first land with id 0 or 1, spread as far apart
    /// as FindFarthestPoints allows, and establishes it.
    /// </summary>
    public virtual void SpawnRewardOnLand(List<EPropId> list)
    {
        List<Vector3> spawnPos = new List<Vector3>();
        foreach (KeyValuePair<Vector3, FLandInfo> kv in LandManager.Instance.posLandDict)
        {
            if (kv.Value.id != 0 && kv.Value.id != 1)
            {
                continue;
            }

            var points=LandManager.Instance.GetAllAvailableLandPosNonAlloc(kv.Value,true);
            spawnPos.AddRange(points);
            LandManager.Instance.ReleaseGetAllAvailableLandPos(points);
            break;
        }

        foreach (Building bd in BuildManager.Instance.PlacedBuildingsList)
        {
            // Drops spots within √0.5 ≈ 0.71 units of a building, and then those inside the 3×3
            // box around the home base.
            spawnPos.RemoveAll(p => Vector3.SqrMagnitude(p - bd.transform.position) < 0.5f);
        }

        spawnPos.RemoveAll(p =>
            new Bounds(HomeBaseController.Instance.transform.position, new Vector3(3, 3)).Contains(p));
        spawnPos = spawnPos.FindFarthestPoints(list.Count);
        foreach (EPropId id in list)
        {
            GameManager.Instance.Spawn(PropManager.GetPropGO(id), spawnPos.RemoveRandom())?.GetComponent<Building>()
                ?.Establish();
        }
    }

    /// <summary>
    /// Resets the random state of every shop so the next run starts over.
    /// </summary>
    protected void ResetRandomSeeds()
    {
        EnchantShop.ResetSeed();
        InfntSkillShelf.ResetRandom();
        MajorShop.ResetRandom();
        TreasureBuffShop.ResetSeed();
        CurseShop.ResetSeed();
    }

    public void PlayNextAdvance()
    {
        _ = currentMission.missionType;
    }

    /// <summary>
    /// Lists grid cells with neither land nor an occupying object, stepping by the mission's
    /// LandDist from its CenterPos. xLoop is half the number of steps across the background: 60 / 6
    /// / 2 = 5.
    /// </summary>
    protected void FindEmptyLandCenter()
    {
        Bounds terrainBounds = new Bounds(Vector3.zero, LandManager.Instance.BG.localScale);

        int xLoop = (int)terrainBounds.size.x / (int)currentMission.LandDist.x / 2;
        int yLoop = (int)terrainBounds.size.y / (int)currentMission.LandDist.y / 2;

        for (int i = -xLoop * (int)currentMission.LandDist.x; i <= xLoop; i += (int)currentMission.LandDist.x)
        {
            for (int j = -yLoop * (int)currentMission.LandDist.y; j <= yLoop; j += (int)currentMission.LandDist.y)
            {
                var p = new Vector3(i + currentMission.CenterPos.x,
                    j + currentMission.CenterPos.y);
                if (!LandManager.Instance.posLandDict.ContainsKey(p) &&
                    !LandManager.Instance.occupiedPos.Contains(p))
                {
                    emptyLandCenterList.Add(p);
                }
            }
        }
    }

    /// <summary>
    /// Timed decoration from Update. Place-once prefabs go on random chosen cells first, and then
    /// every remaining chosen cell gets a random repeatable prefab. These pieces are not flipped
    /// and are not stored in StageDecoPosDict.
    /// </summary>
    protected void SpawnWaveDecoration()
    {
        if (levelWaveDecoDict.Count <= 0)
        {
            return;
        }

        Bounds terrainBounds = new Bounds(LandManager.Instance.BG.position, LandManager.Instance.BG.localScale);

        List<GameObject> enDecoList = new List<GameObject>();
        List<GameObject> unDecoList = new List<GameObject>();
        Dictionary<GameObject, int> waveDeco = levelWaveDecoDict.LastAvailItem(thisLv);

        if (waveDeco.Count <= 0)
        {
            return;
        }

        foreach (KeyValuePair<GameObject, int> kv in waveDeco)
        {
            if (kv.Value > 0)
            {
                enDecoList.Add(kv.Key, kv.Value);
            }
            else
            {
                unDecoList.Add(kv.Key, -kv.Value);
            }
        }

        List<Vector3> innerDecoPosList = new List<Vector3>();
        float innerDecoRatio = LevelInnerDecoPortionDict.LastAvailItem(currentMission.Lv);
        float outDecoPortion = LevelOuterDecoPortionDict.LastAvailItem(currentMission.Lv);

        int sizeX = (int)currentMission.LandDist.x;
        // Bounds snap to LandDist multiples by truncation toward zero. An extent of 31 around 0
        // with step 6 gives -30 to 30, and the loop visits -30 to 24.
        int minOffsetX = (int)((terrainBounds.center.x - terrainBounds.extents.x) / sizeX) * sizeX;
        int maxOffsetX = (int)((terrainBounds.center.x + terrainBounds.extents.x) / sizeX) * sizeX;
        int sizeY = (int)currentMission.LandDist.y;
        int minOffsetY = (int)((terrainBounds.center.y - terrainBounds.extents.y) / sizeY) * sizeY;
        int maxOffsetY = (int)((terrainBounds.center.y + terrainBounds.extents.y) / sizeY) * sizeY;

        for (int offsetX = minOffsetX; offsetX < maxOffsetX; offsetX += sizeX)
        {
            for (int offsetY = minOffsetY; offsetY < maxOffsetY; offsetY += sizeY)
            {
                var p = new Vector3(offsetX + currentMission.CenterPos.x,
                    offsetY + currentMission.CenterPos.y);
                // Cells already holding stage decoration are skipped, so timed pieces do not stack
                // on them.
                if (StageDecoPosDict.ContainsKey(p))
                {
                    continue;
                }

                // A cell qualifies when it is an empty land cell and passes the inner chance, or
                // when it lies outside the mission's LandBound and passes the outer chance.
                if ((emptyLandCenterList.Contains(p) && Random.value <= innerDecoRatio) ||
                    !currentMission.LandBound.Contains(p) && Random.value <= outDecoPortion)
                {
                    innerDecoPosList.AddNew(p);
                }
            }
        }

        unDecoList.Shuffle();
        foreach (GameObject go in unDecoList)
        {
            if (innerDecoPosList.Count <= 0)
            {
                break;
            }

            SpawnDecoration(go, innerDecoPosList.RemoveRandom(), false, false);
        }

        foreach (Vector3 pos in innerDecoPosList)
        {
            if (enDecoList.Count <= 0)
            {
                break;
            }

            SpawnDecoration(enDecoList.RandomItem(), pos, false, false);
        }
    }

    /// <summary>
    /// Decorates the map once, when the initial land spawns, right after FindEmptyLandCenter. It
    /// uses the same cell rules as SpawnWaveDecoration without skipping stored cells. Pieces are
    /// flipped at random and stored in StageDecoPosDict.
    /// </summary>
    protected void SpawnLandDecoration()
    {
        if (LevelStageDecoDict.Count <= 0)
        {
            return;
        }

        Bounds terrainBounds = new Bounds(LandManager.Instance.BG.position,
            LandManager.Instance.BG.localScale);

        var enDecoList = new List<GameObject>();
        var unDecoList = new List<GameObject>();
        Dictionary<GameObject, int> stageDeco = LevelStageDecoDict.LastAvailItem(thisLv);

        if (stageDeco.Count <= 0)
        {
            return;
        }

        foreach (KeyValuePair<GameObject, int> kv in stageDeco)
        {
            if (kv.Value > 0)
            {
                enDecoList.Add(kv.Key, kv.Value);
            }
            else
            {
                unDecoList.Add(kv.Key, -kv.Value);
            }
        }

        List<Vector3> innerDecoPosList = new List<Vector3>();
        var innerDecoRatio = LevelInnerDecoPortionDict.LastAvailItem(currentMission.Lv);
        var outDecoPortion = LevelOuterDecoPortionDict.LastAvailItem(currentMission.Lv);

        var sizeX = (int)currentMission.LandDist.x;
        var minOffsetX = (int)((terrainBounds.center.x - terrainBounds.extents.x) / sizeX) * sizeX;
        var maxOffsetX = (int)((terrainBounds.center.x + terrainBounds.extents.x) / sizeX) * sizeX;
        var sizeY = (int)currentMission.LandDist.y;
        var minOffsetY = (int)((terrainBounds.center.y - terrainBounds.extents.y) / sizeY) * sizeY;
        var maxOffsetY = (int)((terrainBounds.center.y + terrainBounds.extents.y) / sizeY) * sizeY;

        for (int offsetX = minOffsetX; offsetX < maxOffsetX; offsetX += sizeX)
        {
            for (int offsetY = minOffsetY; offsetY < maxOffsetY; offsetY += sizeY)
            {
                var p = new Vector3(offsetX + currentMission.CenterPos.x,
                    offsetY + currentMission.CenterPos.y);
                if ((emptyLandCenterList.Contains(p) && Random.value <= innerDecoRatio) ||
                    !currentMission.LandBound.Contains(p) && Random.value <= outDecoPortion)
                {
                    innerDecoPosList.AddNew(p);
                }
            }
        }

        unDecoList.Shuffle();
        foreach (GameObject go in unDecoList)
        {
            if (innerDecoPosList.Count <= 0)
            {
                break;
            }

            SpawnDecoration(go, innerDecoPosList.RemoveRandom(), true);
        }

        foreach (Vector3 pos in innerDecoPosList)
        {
            if (enDecoList.Count <= 0)
            {
                break;
            }

            SpawnDecoration(enDecoList.RandomItem(), pos, true);
        }
    }

    /// <summary>
    /// Spawns go near pos, offset at random up to the average of the two half-cell margins left
    /// after the collider size. A 6-unit LandDist with a 1×1 collider gives (2 + 2) / 2 = 2.
    /// Without a BoxCollider2D, 1.5 is used per axis.
    /// </summary>
    protected void SpawnDecoration(GameObject go, Vector3 pos, bool randomDirection = true, bool addToDict = true)
    {
        var collider=go.GetComponent<BoxCollider2D>();
        float randomRadius =
            currentMission.LandDist.x / 2 - (collider==null? 1.5f:collider.size.x);
        randomRadius = (randomRadius + currentMission.LandDist.y / 2 - (collider==null? 1.5f:collider.size.y))/2;
        
        var decoTran = GameManager.Instance.Spawn(go, pos + (Vector3) Random.insideUnitCircle * randomRadius);

        // Solid decoration marks its cell in occupiedPos, which FindEmptyLandCenter checks.
        if (decoTran.CompareTag("SceneSolidDeco"))
        {
            LandManager.Instance.occupiedPos.Add(pos);
        }
        
        foreach (var sceneDecorationPair in StageDecoPosDict)
        {
            if (decoTran==null)
            {
                Debugger.Error("decoration is null");
                return;
            }
            if (!decoTran.GetComponent<Collider2D>() ||
                !sceneDecorationPair.Value.GetComponent<Collider2D>())
            {
                continue;
            }

            // Overlap is tested only when at least one of the two pieces is on layer 24.
            // Overlapping pieces despawn the new one.
            if (decoTran.gameObject.layer != 24 && sceneDecorationPair.Value.gameObject.layer != 24)
            {
                continue;
            }

            if (decoTran.GetComponent<Collider2D>().bounds
                .Intersects(sceneDecorationPair.Value.GetComponent<Collider2D>().bounds))
            {
                GameManager.Instance.Despawn(decoTran);
                return;
            }
        }

        if (randomDirection)
        {
            decoTran.localScale = Random.value < 0.5f ? new Vector3(-1, 1, 1) : Vector3.one;
        }

        if (addToDict)
        {
            // Dictionary.Add throws if this cell already has stored decoration.
            StageDecoPosDict.Add(pos, decoTran);
        }
    }

    /// <summary>
    /// Update counts GameTime and unscaled scene time. Each time the scaled countdown runs out, it
    /// schedules one decoration spawn after a random delay between 0 and waveDelay.
    /// </summary>
    protected virtual void Update()
    {
        if (!bGameOver && WaveManager.Instance.WaveCount > 0 &&
            !WaveManager.Instance.breaking)
        {
            GameTime += Time.deltaTime;
        }

        startSceneTime += Time.unscaledDeltaTime;

        if (waveTime > 0)
        {
            waveTime -= Time.deltaTime;
            return;
        }

        waveTime = waveInterval;
        var delayE = Random.Range(0f, waveDelay);
        // The delay runs in the realtime segment, so pausing time scale does not hold it.
        Timing.RunCoroutine(SpawnWave(delayE), Segment.RealtimeUpdate);
    }

    #endregion

    private IEnumerator<float> SpawnWave(float delay)
    {
        yield return Timing.WaitForSeconds(delay);
        SpawnWaveDecoration();
    }
    
    /// <summary>
    /// Loads saved data, takes the mission from the incoming scene manager and makes sure this
    /// instance matches the mission's registered scene manager. If it does not, it hands over to a
    /// fresh copy of that one.
    /// </summary>
    public override void SetupScene(GameSceneManager inScene)
    {
        //delete temp sceneManagerCamp
        GameManager.Instance.SceneManager_CMP = null;
        if (GameManager.Instance.SceneManager_TD == null)
        {
            // SceneManager_TD is set only if empty, so a replacement assigned below is not
            // overwritten.
            GameManager.Instance.SceneManager_TD = this;
        }

        GameManager.Instance.LoadPlayerUpgrade();
        GameManager.Instance.LoadBestAdvanceClearInfo();
        GameManager.Instance.LoadUnlockedEnemyList();
        GameManager.Instance.LoadUnlockedBtSvList();
        GameManager.Instance.LoadUnlockedNPC();
        GameManager.Instance.LoadTeamInfo();
        GameManager.Instance.LoadInstallationDict();
        GameManager.Instance.LoadTreasure();
        GameManager.Instance.LoadPiggyBank();
        GameManager.Instance.LoadCampSceneList();
        GameManager.Instance.LoadSeenCutsceneList();

        if (inScene is SceneManagerCamp campManager)
        {
            currentMission = campManager.selectMission;
        }
        else if (inScene is SceneManagerTowerDefense towerDefenseManager)
        {
            currentMission = towerDefenseManager.currentMission;
        }
        else if (inScene is SceneManagerEntrance entranceManager)
        {
            currentMission = entranceManager.selectMission;
        }
        else
        {
            // An unknown incoming scene type, or a mission still null after the handover, falls
            // back to InitializeCurrentMission.
            InitializeCurrentMission();
        }

        if (currentMission == null)
        {
            InitializeCurrentMission();
        }

        GameManager.Instance.LoadSelectedTeam(currentMission.missionType, currentMission.advance);
        GameManager.Instance.LoadMissionList(currentMission.missionType, currentMission.advance);
        GameManager.Instance.LoadOwnedTreasureBuff(currentMission.missionType, currentMission.advance);
        GameManager.Instance.LoadHomeBase(currentMission.missionType, currentMission.advance);
        // Level 1 of an encounter starts from an empty deck, skill set and curse list. Every other
        // case loads them for the mission type and advance.
        if (currentMission.missionType != EMissionType.encounter ||
            currentMission.Lv > 1)
            //2023.11.3 hotfix not loading relevant card and skill at first time
        {
            GameManager.Instance.LoadCardAndTypeInfo(currentMission.missionType, currentMission.advance);
            GameManager.Instance.LoadSkillIdList(currentMission.missionType, currentMission.advance);
            GameManager.Instance.LoadCurrentCurse(currentMission.missionType, currentMission.advance);
        }
        else
        {
            BuildManager.Instance.AllCardTypeInfo.Clear();
            BuildManager.Instance.InHandCards.Clear();
            BuildManager.Instance.InPileCards.Clear();
            BuildManager.Instance.DiscardCards.Clear();
            SkillManager.Instance.SkillIdWithUpgradeNumDict.Clear();
            SkillManager.Instance.SkillList.Clear();
            CurseManager.Instance.currentCurses.Clear();
        }

        //load another advance mission
        int advanceId = currentMission.advance;
        int sceneManagerIndex = currentMission.selectedSceneManagerIndex;

        SceneManagerTowerDefense td = AdvanceManager.GetTDManager(advanceId, sceneManagerIndex ,currentMission.missionType);

        // Scene managers are compared by their first level-1 preset. On a mismatch the registered
        // prefab is instantiated, takes the mission and becomes SceneManager_TD. This object is
        // destroyed, and setup continues inside the copy, skipping base setup here.
        if (td.LevelWaveEnemyDict[1][0] != LevelWaveEnemyDict[1][0])
        {
            var sceneE = Instantiate(td.gameObject).GetComponent<SceneManagerTowerDefense>();

            sceneE.currentMission = currentMission;
            GameManager.Instance.SceneManager_TD = sceneE;
            Destroy(gameObject);
            sceneE.SetupScene(inScene);
            return;
        }

        base.SetupScene(inScene);
        if (BuffManager.Instance)
        {
            // Active treasure buffs the player no longer owns are ended. Owned ones are ended and
            // started again, so each runs freshly in the new scene.
            foreach (var buff in BuffManager.Instance.BuffDict)
            {
                if (buff.Key.IsTreasureBuff() && BuffManager.Instance.OwnedTreasureBuff.Find(bf => bf.id == buff.Key) == null)
                {
                    BuffManager.Instance.EndTreasureBuff(buff.Key);
                }
            }

            for (int i = 0; i < BuffManager.Instance.OwnedTreasureBuff.Count; i++)
            {
                FBuff ot = BuffManager.Instance.OwnedTreasureBuff[i];
                BuffManager.Instance.EndTreasureBuff(ot.id);
                BuffManager.Instance.InitTreasureBuff(ot.id);
            }

            UIManager.Instance.UITopPanel.RefreshPanel();
        }
    }

    #region GameOver

    /// <summary>
    /// Reward wave count for challenge missions: one more than the cleared waves, capped at the
    /// total when the total is below 999. Otherwise 1. With 5 waves and 3 cleared it is 4.
    /// </summary>
    private int waveNum => GameManager.Instance.SceneManager_TD && GameManager.Instance.SceneManager_TD.currentMission is
    {
        TotalWaveCount: < 999
    }
        ? Mathf.Min(GameManager.Instance.SceneManager_TD.currentMission.TotalWaveCount,
            WaveManager.Instance.ClearedWaveCount + 1)
        : 1;

    /// <summary>
    /// A config applies when its trigger key lies between advance × 10 and end, inclusive.
    /// </summary>
    private bool CheckChallengeRewardConfigValid(Cfg.ServerConfig config, int end)
    {
        var start = GameManager.Instance.SceneManager_TD.currentMission.advance * 10;
        return config.trigger.key >= start && config.trigger.key <= end;
    }

    /// <summary>
    /// Sums the Reward beans of every ChallengeReward config in range into one FPropNum per prop.
    /// Advance 2 with 3 cleared waves accepts keys 20 to 23. Beans whose enum lookup is not an
    /// EPropId are skipped.
    /// </summary>
    private List<FPropNum> GetMatToEarn(int clearWaveNum)
    {
        #region Challenge GameOver

        List<FPropNum> result = new List<FPropNum>();
        var configs = ServerDataTable.GetConfigs("ChallengeReward");
        var rewards = new Dictionary<EPropId, int>();
        foreach (Cfg.ServerConfig config in configs)
        {
            var adv = GameManager.Instance.SceneManager_TD.currentMission.advance;
            if (config == null || !CheckChallengeRewardConfigValid(config, adv * 10 + clearWaveNum))
            {
                continue;
            }

            foreach (var bean in config.beans)
            {
                if (bean.configType != "Reward")
                {
                    continue;
                }

                if (EnumDataTable.instance.Get(bean.tid, bean.key).e is not EPropId propId)
                {
                    continue;
                }

                if (rewards.ContainsKey(propId))
                {
                    rewards[propId] += bean.cnt;
                }
                else
                {
                    rewards.Add(propId, bean.cnt);
                }
            }
        }

        foreach (var kv in rewards)
        {
            result.Add(new() {id = kv.Key, num = kv.Value});
        }
        return result;

        #endregion
    }

    /// <summary>
    /// End sequence for extra (challenge) missions. A loss plays the fail animation. The reward
    /// count follows waveNum: a win uses it, a give-up uses one less, a loss uses 0, and all are
    /// capped at 5. Then it shows the item display and result panels.
    /// </summary>
    private IEnumerator<float> ChallengeModeGameOverHandle(bool win, bool getReward, bool giveUp = false)
    {
        currentMission.bPassed = win;
        GameManager.Instance.SceneManager_TD.bGameOver = true;
        GameManager.Instance.GameResume(true);
        if (!win)
        {
            gameOverShowEnd = false;
            GameOverFailHandle();
        }

        yield return Timing.WaitUntilTrue(() => gameOverShowEnd);

        var showItemList = new Dictionary<object, int>();

        ItemOperateRequest request = new ItemOperateRequest("towerDefense_challenge");
        var waveNum = win ? giveUp ? (this.waveNum - 1) : this.waveNum : 0;
        waveNum = Mathf.Min(5, waveNum);
        // Each counted wave adds one challenge reward entry valued i + 10 × advance, so advance 2
        // with 3 waves sends 21, 22 and 23.
        for (int i = 1; i <= waveNum; ++i)
        {
            request.ChallengeReward(
                (EAdvanceEndGameWave)(0 + i + 10 * GameManager.Instance.SceneManager_TD.currentMission
                    .advance), 1);
        }

        if (waveNum > 0)
        {
            SdkManager.AdvanceGamePlay(request).Subscribe();
        }

        // Time scale is restored to 1 before the panels appear.
        if (Time.timeScale != 1)
        {
            Time.timeScale = 1;
        }



        var tidItems = GetMatToEarn(waveNum);

        // When there are items, it first waits for the display panel to open and then for it to
        // close.
        if (tidItems.Count > 0)
        {
            yield return Timing.WaitUntilTrue(()=>UIManager.Instance.UIItemDisplayPanel.bActive);
        }

        yield return Timing.WaitUntilTrue(()=>!UIManager.Instance.UIItemDisplayPanel.bActive);
        UIManager.Instance.UIDataPanel.SetActive(true, win, tidItems, showItemList);
        UIManager.Instance.UIGameOverPanel.SetActive(true);
        UIManager.Instance.UIGameOverPanel.dataBtn.gameObject.SetActive(false);
        BuffManager.Instance.RemoveAllOwnedTreasure();
        UIManager.Instance.UINextLevelPanel.SetActive(true);
        GameManager.Instance.GameResume(true);
        FoamManager.instance.ClearFoam();
    }

    /// <summary>
    /// Giving up ends a challenge as a win with one wave fewer counted.
    /// </summary>
    public void GiveUpHandle()
    {
        Timing.RunCoroutine(GameManager.Instance.SceneManager_TD.ChallengeModeGameOverHandle(true, true, true)
            .CancelWith(gameObject));
    }

    private void ChallengeModeGameOver(bool gameClear)
    {
        Timing.RunCoroutine(GameManager.Instance.SceneManager_TD.ChallengeModeGameOverHandle(gameClear, gameClear)
            .CancelWith(gameObject));
    }
    

    /// <summary>
    /// Ends the run once. It sends analytics, updates and saves the mission, waits for the end
    /// animation, requests rewards and opens the result panels. Extra missions go to the challenge
    /// path after the build is cancelled.
    /// </summary>
    public override IEnumerator<float> GameOver(bool gameClear = false)
    {
        if (bGameOver)
        {
            yield break;
        }

        BuildManager.Instance.CancelBuild();

        if (currentMission.extra)
        {
            ChallengeModeGameOver(gameClear);
            yield break;
        }

        GameManager.Instance.GameResume(true);
        bGameOver = true;
        gameOverNotifier.Value = new Vector3Int(currentMission.advance, 0, gameClear ? 1 : 0);
        OnGameOver?.Invoke(gameClear);

        ResetRandomSeeds();

        // Analytics run before GameTime is added to the mission, which TdEndAnalyticsTrack relies
        // on.
        TdEndAnalyticsTrack(gameClear);
        AnalyticsTrackPickReward();

        if (gameClear)
        {
            OnGameClear?.Invoke();
            yield return Timing.WaitUntilFalse(() => bPauseOnClear);
        }

        // Switches to the list entry with the same seed and level, so the updates below land in
        // AvailMissionList.
        foreach (var mission in MissionManager.Instance.AvailMissionList)
        {
            if (mission.Seed == currentMission.Seed && mission.Lv == currentMission.Lv)
            {
                currentMission = mission;
                break;
            }
        }

        currentMission.gameTime += GameTime;

        if (gameClear)
        {
            currentMission.bPassed = true;
            // Only clearing the last level counts a clear and saves a best record. It unlocks each
            // saved NPC bond found in NPCBondList and raises the event for the mission type.
            if (currentMission.Lv >= TotalLevel)
            {
                MissionManager.Instance.missionClearTimes.Value++;
                SaveBestClearRecord();
                
                foreach (var kv in GameManager.Instance.LoadUnlockedNPCBond())
                {
                    NpcManager.FNPCBond bond =
                        NpcManager.Instance.NPCBondList.Find(b => b.id == kv.Key);
                    if (bond != null)
                    {
                        NpcManager.Instance.UnlockedBondDict[kv.Key] = 1;
                        GameManager.Instance.SaveUnlockedNPCBond();
                    }
                }
                
                if (currentMission.missionType == EMissionType.encounter)
                {
                    OnClearAllLvOfEncounterAdvance?.Invoke(currentMission.advance);
                }
                else if (currentMission.missionType == EMissionType.infinity)
                {
                    OnClearWaveOfInfinityAdvance?.Invoke(new Vector2Int(currentMission.advance,
                        WaveManager.Instance.ClearedWaveCount));
                }
                else if (currentMission.missionType == EMissionType.simulateTraining)
                {
                    OnClearAllLvOfSimulateTrainingAdvance?.Invoke(currentMission.advance);
                }
                else
                {
                    Debug.LogError("not set mission type");
                }
            }

            GameManager.Instance.SaveHomeBase(currentMission.missionType, currentMission.advance);
        }
        else
        {
            currentMission.failCount++;
            // After a failure the home base collider is turned off.
            HomeBaseController.Instance.GetComponent<Collider2D>().enabled = false;
        }

        // Every UI panel is closed except the reward panel.
        UIManager.Instance.ClearAllUI(new() {UIManager.Instance.UIRewardPanel});
        if (!gameClear)
        {
            GameOverFailHandle();
        }

        // GameOverFailHandle sets gameOverShowEnd at the end of the fail animation.
        yield return Timing.WaitUntilTrue(() => gameOverShowEnd);
        if (gameClear)
        {
            HightlightPerformance.Instance.enabled = false;
        }

        var request = new ItemOperateRequest("towerDefense");
        
        // Only the first list goes on the server request. The second, which includes first-clear
        // bonuses, is shown to the player.
        var matToEarn = GetMatToEarn(gameClear, request);
        foreach (FPropNum prop in matToEarn.Item1)
        {
            request.Add(prop.id, prop.num);
        }

        SdkManager.AdvanceGamePlay(request).Subscribe();

        int targetAdv = AdvanceManager.maxEncounterAdvanceLv.Value.ToAdv();
        // Advance reward configs whose trigger count equals the highest encounter advance reached
        // are passed to the data panel.
        var objs = ServerDataTable.GetConfigs("AdvanceReward")
            .Where(t => t.trigger.cnt == targetAdv);
        var showItemList = new Dictionary<object, int>();
        foreach (var obj in objs)
        {
            showItemList.Add(obj,obj.trigger.cnt);
        }

        if (matToEarn.Item2.Count > 0)
        {
            yield return Timing.WaitUntilTrue(()=>UIManager.Instance.UIItemDisplayPanel.bActive);
        }

        yield return Timing.WaitUntilTrue(()=>!UIManager.Instance.UIItemDisplayPanel.bActive);
        UIManager.Instance.UIGameOverPanel.SetActive(true);
        // The last mission is the one whose Lv reaches the number of available missions. It, or a
        // failure, opens the data panel. Other clears open the level-clear panel.
        bool bLastMission = MissionManager.Instance.AvailMissionList.Count <= currentMission.Lv;
        UIManager.Instance.UINextLevelPanel.SetActive(true);
        if (bLastMission || !gameClear)
        {
            UIManager.Instance.UIDataPanel.SetActive(true, gameClear, matToEarn.Item2, showItemList);
        }
        else if (gameClear)
        {
            UIManager.Instance.UILvClearPanel.IndieIgnorePanel.AddNew(UIManager.Instance.UIRewardPanel);
            UIManager.Instance.UILvClearPanel.SetActive(true);
        }

        UIManager.Instance.UIGameOverPanel.dataBtn.gameObject.SetActive(bLastMission || !gameClear);
        if (currentMission.bPassed)
        {
            if (MissionManager.Instance.AvailMissionList.Count > currentMission.Lv)
            {
                //mark as recoverable
                MissionManager.Instance.AvailMissionList[currentMission.Lv].gameTime = 0.01f;
                GameManager.Instance.SaveMissionList(currentMission.missionType, currentMission.advance);
                SaveUpgrade();
            }
            else
            {
                if (MissionManager.Instance.extraMission == null)
                {
                    // After the last mission without an extra mission, the advance is reset
                    // instead of saved.
                    MissionManager.Instance.ResetMission(currentMission.missionType, currentMission.advance);
                }
                else
                {
                    SaveUpgrade();
                }
            }

            GameManager.Instance.SavePiggyBank();
        }
        else
        {
            UIManager.Instance.UIRewardPanel.SetActive(false);
        }

        // Treasures are kept only after a clear while an extra mission exists.
        if (MissionManager.Instance.extraMission == null || !gameClear)
        {
            BuffManager.Instance.RemoveAllOwnedTreasure();
        }

        GameManager.Instance.GameResume(true);
        FoamManager.instance.ClearFoam();
    }

    /// <summary>
    /// Saves the team, deck, skills, treasures and curses for the mission type and advance, so the
    /// next level resumes them.
    /// </summary>
    private void SaveUpgrade()
    {
        GameManager.Instance.SaveSelectedTeam(currentMission.missionType, currentMission.advance);
        GameManager.Instance.SaveCardAndTypeInfo(currentMission.missionType, currentMission.advance);
        GameManager.Instance.SaveSkillIdList(currentMission.missionType, currentMission.advance);
        GameManager.Instance.SaveOwnedTreasureBuff(currentMission.missionType, currentMission.advance);
        GameManager.Instance.SaveCurrentCurse(currentMission.missionType, currentMission.advance);
    }

    /// <summary>
    /// Fail animation. It sets time scale to 1, disables the Cinemachine brain and zooms the camera
    /// onto the home base. After the breakdown animation it zooms back, restores time scale and the
    /// brain, and sets gameOverShowEnd. The tween chain runs only when the main camera has a
    /// CinemachineBrain, and gameOverShowEnd is set only in its last callback.
    /// </summary>
    private void GameOverFailHandle()
    {
        _lastTimeScale = Time.timeScale;
        Time.timeScale = 1;
        Camera camera = Camera.main;
        CinemachineBrain brain = null;
        Transform target = HomeBaseController.Instance.transform;
        if (camera && camera.TryGetComponent(out brain))
        {
            if (brain)
            {
                brain.enabled = false;
            }

            UIManager.Instance.UILookAroundPanel.SetMouseFollowerPos(target.position);
            // DOKill(true) completes running camera tweens first, so the move starts from their
            // end state.
            camera.transform.DOKill(true);
            Vector3 endPos = target.transform.position;
            endPos.z = camera.transform.position.z;
            camera.transform.DOMove(endPos, duration);
            _lastOrthoSize = camera.orthographicSize;
            camera.DOOrthoSize(orthoSizeEndValue, duration).OnComplete(() =>
            {
                var anim = target.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
                if (anim)
                {
                    HomeBaseController.Instance.PlayAnim(HomeBaseController
                        .homeBaseBreakDownAnimName, false);
                    // The handler reacts only when the breakdown animation's track completes.
                    anim.AnimationState.Complete += (trackEntry) =>
                    {
                        if (trackEntry != null &&
                            trackEntry.Animation.Name == HomeBaseController.homeBaseBreakDownAnimName)
                        {
                            camera.DOOrthoSize(_lastOrthoSize, duration).OnComplete(() =>
                            {
                                Time.timeScale = _lastTimeScale;
                                if (brain)
                                {
                                    brain.enabled = true;
                                }

                                GameManager.Instance.SceneManager_TD.gameOverShowEnd = true;
                            });
                        }
                    };
                }
            });
        }
    }

    #endregion
}

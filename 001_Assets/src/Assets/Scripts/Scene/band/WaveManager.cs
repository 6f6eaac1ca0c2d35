/*
 * Runs the enemy wave cycle of a tower-defense mission. TickTimeClock counts down each frame and,
 * when the prep time runs out, starts BeginNextWave. That coroutine builds the wave's spawn data
 * (AddWaveData), spawns the cached lands and bridges, sets up spawners, schedules the next wave's
 * button or countdown, and marks the wave as started. SpawnEnemySquad and SpawnEnemy register each
 * enemy in EnemyWaveDict and WaveEnemyDict and scale it by its wave's multipliers. HandleEnemyDie
 * counts deaths per wave in WaveDeadNumDict; once a wave's count reaches its totalEnemyNum, it
 * removes that wave's spawners, recomputes ClearedWaveCount and raises the clear, break and
 * all-clear events. SetupWaveEnemyData draws each wave's squad, boss and reward picks from the
 * mission seed, carrying UnityEngine.Random's state from wave to wave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using MEC;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using TEngine;
using Random = UnityEngine.Random;

public class WaveManager : SerializedMonoBehaviour
{
    /// <summary>
    /// Set in Awake. SpawnNextWaveBtn reads WaveCount through it rather than through this.
    /// </summary>
    public static WaveManager Instance;
    [Range(0, 1)]
    public float PortionOfWaveNow = 0f;
    /// <summary>
    /// Countdown length in seconds. It comes from firstWavePrepTime for wave 1 and from each wave's
    /// nextWavePrepTime afterwards. TickTimeClock raises values of 0 or less to 0.1, and treats 999
    /// or more as "never start from the timer".
    /// </summary>
    public float WavePrepTime = 30f;
    /// <summary>
    /// Time.time at which the countdown begins. Zero means no countdown has been scheduled, so
    /// TickTimeClock stays idle. Adding 5 delays the countdown start by five seconds.
    /// </summary>
    private float _waveBtnCountDownTimestamp;

    /// <summary>
    /// Highest wave number that has started. Only BeginSpawningEnemy changes it, and only upward.
    /// </summary>
    public int WaveCount;
    /// <summary>
    /// Wave number whose data BeginNextWave last prepared and spawned. It moves up by one only when
    /// waveData has no entry yet for WaveCount + 1 and it is not ahead of WaveCount.
    /// </summary>
    public int enemySetWave;
    /// <summary>
    /// Boss wave that SpawnWaveBtnOnClearBossWave is waiting on before it shows the next button.
    /// </summary>
    private int bossWave;
    /// <summary>
    /// Only ever raised, in HandleEnemyDie, to the recomputed count of cleared waves.
    /// </summary>
    public int ClearedWaveCount;
    [HideInInspector]
    public bool bSpawningEnemy;

    /// <summary>
    /// Maps each live enemy to its wave. SpawnEnemy adds entries and HandleEnemyDie removes them. A
    /// dying enemy that is missing from this map is handled as a special enemy. Created in Awake.
    /// </summary>
    [HideInInspector] public Dictionary<Transform, int> EnemyWaveDict;

    /// <summary>
    /// Every enemy ever spawned for each wave; entries are not removed here. SpawnEnemy uses the
    /// list size to raise totalEnemyNum, and KillWaveEnemies kills from it.
    /// </summary>
    [HideInInspector] public Dictionary<int, List<Transform>> WaveEnemyDict = new Dictionary<int, List<Transform>>();

    /// <summary>
    /// Non-boss enemies spawned by SpawnEnemySquad, grouped by wave.
    /// </summary>
    public Dictionary<int, List<Transform>> WaveEnemyBySpawnerDict = new Dictionary<int, List<Transform>>();

    /// <summary>
    /// Boss enemies spawned by SpawnEnemySquad, grouped by wave.
    /// </summary>
    public Dictionary<int, List<Transform>> WaveBossBySpawnerDict = new Dictionary<int, List<Transform>>();
    
    /// <summary>
    /// Spawner transforms per wave. HandleEnemyDie removes a wave's key when that wave clears. Its
    /// emptiness and its smallest and largest keys decide the all-clear and bSpawningEnemy.
    /// </summary>
    public Dictionary<int, List<Transform>> WaveSpawnerDict = new Dictionary<int, List<Transform>>();
    /// <summary>
    /// Death count per wave number. A key's presence also marks a wave that has had at least one
    /// death, which the Min() checks in HandleEnemyDie depend on.
    /// </summary>
    public Dictionary<int, int> WaveDeadNumDict = new Dictionary<int, int>();
    /// <summary>
    /// Raised by BeginSpawningEnemy with the wave number, including repeated or skipped waves.
    /// </summary>
    [HideInInspector] public UnityAction<int> OnEnterNight;
    [HideInInspector] public UnityAction OnClearAllEnemy;
    /// <summary>
    /// Raised once per clearing death with the cleared wave number. SpawnWaveBtnOnClearBossWave
    /// subscribes to it only while a boss wave is pending.
    /// </summary>
    [HideInInspector] public UnityAction<int> OnClearEnemyOfWave;
    [HideInInspector] public UnityAction<Transform> OnEnemyDie, OnSpecialEnemyDie;
    [HideInInspector] public UnityAction<Transform> OnSpawnEnemy;
    /// <summary>
    /// Pair with breaking. HandleEnemyDie raises OnBeingBreak and sets the flag; the next
    /// BeginNextWave raises OnEndBreak and clears it.
    /// </summary>
    [HideInInspector] public UnityAction OnBeingBreak, OnEndBreak;
    [HideInInspector] public bool breaking = false;
    [HideInInspector] public UnityAction OnBeginFirstWave;

    public GameObject NextWaveBtnPrefab, NextWaveSpecialBtnPrefab, NextWaveBtnForSpawner;
    /// <summary>
    /// The two Click events fire only when BeginNextWave runs with bClicked true. The Pre events
    /// fire before the wave data is built; the other two fire after spawning has started.
    /// </summary>
    [HideInInspector] public UnityAction OnPreClickNextWaveBtn, OnPreBeginNextWave, OnClickNextWaveBtn, OnBeginNextWave;

    public float gameOverTimeScale = 0.6f;
    /// <summary>
    /// Marker objects made by CreateLight2DForNextPos. ClearAllLight2d destroys them whenever the
    /// buttons are rebuilt.
    /// </summary>
    private List<GameObject> _light2dList = new List<GameObject>();

    /// <summary>
    /// One squad: its enemy ids spawn one after another, interval seconds apart, and nxtInterval
    /// seconds then pass before the following squad.
    /// </summary>
    public class FEnemySquadInfo
    {
        public List<EPropId> enemies = new List<EPropId>();
        public float interval = 0.1f, nxtInterval;

        /// <summary>
        /// Total coins for the whole squad. SpawnEnemySquad splits them across the squad's enemies.
        /// </summary>
        public int coinNum;

        /// <summary>
        /// Filled in by AddWaveData. SetupSpawner matches squads to a spawner by this land's id and
        /// spawnPos.
        /// </summary>
        [HideInInspector] public FLandInfo spawnLand;
        [HideInInspector] public Vector2 spawnPos;
        /// <summary>
        /// A positive value is returned by BP as is, skipping the computation.
        /// </summary>
        [SerializeField] private float bpOvrd;
        /// <summary>
        /// With no positive override, a null or empty enemy list gives 0. Enemies without an
        /// AIController add nothing to the sum but still count in the average. With a short
        /// interval the result stays close to the plain sum; for example, BPs 100 and 200 at
        /// interval 0.1 give roughly 297.8.
        /// </summary>
        public float BP
        {
            get
            {
                if (bpOvrd > 0)
                {
                    return bpOvrd;
                }

                float bp = 0;
                if (enemies != null && enemies.Count > 0)
                {
                    foreach (EPropId id in enemies)
                    {
                        Prop prop = PropManager.GetProp(id);
                        if (prop?.GetComponent<AIController>())
                        {
                            bp += prop.GetComponent<AIController>().BP;
                        }
                    }

                    float avgBp = bp / enemies.Count;

                    // b = e^interval / avgBp. The result is sum / e^b plus avgBp * e^(-1/b). A
                    // larger interval or a smaller average raises b, which lowers the first term.
                    float f(float avgBp)
                    {
                        float b = Mathf.Exp(interval) / avgBp;
                        float g = Mathf.Exp(b);

                        return bp / g + avgBp * Mathf.Exp(-1f / b);
                    }

                    float fn = f(avgBp);
                    bp = fn;
                    // The squad's BP never drops below the average BP of its members.
                    if (bp < avgBp)
                    {
                        bp = avgBp;
                    }
                }

                return bp;
            }
        }

        /// <summary>
        /// Copies the enemy ids into a new list, so editing the clone's list leaves this squad
        /// unchanged. spawnLand is the same object in both.
        /// </summary>
        public FEnemySquadInfo Clone()
        {
            List<EPropId> copiedEnemies = new List<EPropId>();
            copiedEnemies.AddRange(enemies);

            return new FEnemySquadInfo()
            {
                enemies = copiedEnemies,
                interval = interval,
                nxtInterval = nxtInterval,
                coinNum = coinNum,
                spawnLand = spawnLand,
                spawnPos = spawnPos,
                bpOvrd = bpOvrd
            };
        }
    }

    /// <summary>
    /// Per-wave settings. The code here reads bossWave and noRwd through the preset's
    /// GetEnmWaveInfo.
    /// </summary>
    public class FEnemyWaveInfo
    {
        public int squadCount = 3;

        public int totalCoinNum = 16;

        public float nextWavePrepTime = 30;

        public float hpMul = 1f, atkMul = 1f, spdMul = 1f;

        public bool ovrdBp;
        public float bpDoublePsblt, bpTriplePsblt;
        public bool ovrdSqdCnt;
        public bool ovrdCoin;
        public bool ovrdInterval;
        public float nextWaveDelay, nextWaveCountDownDelay;
        public bool ovrdValMultiplier;

        /// <summary>
        /// Builds a new fixed 250 to 350 range on every read.
        /// </summary>
        public Vector2 BaseBpRange => new Vector2(250, 350);

        public List<EPropId> ovrdCardRwdPool;
        public List<EnchantData> ovrdEnchantRwdPool;
        public List<EBuffId> ovrdTreasureRwdPool;
        public bool noRwd;

        public bool bossWave;
        [Tooltip("Not show boss hint and get normal reward if check")]
        public bool useBossEnmOnly;
    }

    /// <summary>
    /// Pairs a card id with a buff id and an override value. Used as the entry type of
    /// ovrdEnchantRwdPool.
    /// </summary>
    [Serializable]
    public struct EnchantData {
        public EPropId cardId;
        public EBuffId buffId;
        public float ovrdVal;
    }

    /// <summary>
    /// One wave's list of squads, plus its timing and its HP, attack and speed multipliers.
    /// </summary>
    public class FSpawnInfo
    {
        public List<FEnemySquadInfo> spawnList = new List<FEnemySquadInfo>();
        /// <summary>
        /// Adds the gaps inside each squad plus the gaps between squads, leaving out the last
        /// squad's nxtInterval. This matches the waits in SpawnEnemySquad. Example: squads of 3
        /// enemies at interval 0.5 with nxtInterval 2, then 2 enemies at interval 1, give 0.5*2 + 2
        /// + 1*1 = 4 seconds.
        /// </summary>
        public float spawnDuration
        {
            get
            {
                float duration = 0;
                for (int i = 0; i < spawnList.Count; i++)
                {
                    FEnemySquadInfo squad = spawnList[i];
                    duration += squad.interval * (squad.enemies.Count - 1);

                    if (i < (spawnList.Count - 1))
                    {
                        duration += squad.nxtInterval;
                    }
                }

                return duration;
            }
        }

        public float nextWaveDelay;
        public float nextWaveCountDownDelay;
        public float nextWavePrepTime = 30;
        public float hpMul = 1f, atkMul = 1f, spdMul = 1f;
        /// <summary>
        /// When set on a wave's boss spawn info, HandleEnemyValue gives bosses this info's hpMul,
        /// atkMul and spdMul instead of the preset's per-wave curve.
        /// </summary>
        public bool ovrdCurve;

        public bool HasEnemy(EPropId enmId)
        {
            return spawnList.Any(
                sqdInfo => sqdInfo.enemies.Any(id => id == enmId)
            );
        }

        /// <summary>
        /// Deep-copies the squads through FEnemySquadInfo.Clone, so land and position assignments
        /// on the copy do not reach the stored preset data.
        /// </summary>
        public FSpawnInfo Clone()
        {
            List<FEnemySquadInfo> copiedSquadInfos = new List<FEnemySquadInfo>();
            foreach (FEnemySquadInfo squad in spawnList)
            {
                copiedSquadInfos.Add(squad.Clone());
            }

            return new FSpawnInfo()
            {
                spawnList = copiedSquadInfos,
                nextWaveDelay = nextWaveDelay,
                nextWaveCountDownDelay = nextWaveCountDownDelay,
                nextWavePrepTime = nextWavePrepTime,
                ovrdCurve = ovrdCurve,
                hpMul = hpMul,
                atkMul = atkMul,
                spdMul = spdMul
            };
        }
    }

    #region MonoBehaviour
    /// <summary>
    /// Keeps the newest instance: an existing Instance is logged and its GameObject destroyed
    /// before this one replaces it.
    /// </summary>
    private void Awake()
    {
        if (Instance)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }

        Instance = this;
        EnemyWaveDict = new Dictionary<Transform, int>();
    }

    /// <summary>
    /// Requires CutsceneManager.Instance to exist when this component is enabled. Cutscenes pause
    /// and resume spawning, and the first land spawn shows the wave 1 button.
    /// </summary>
    private void OnEnable()
    {
        CutsceneManager.Instance.OnCutsceneBegin += PauseSpawnEnemy;
        CutsceneManager.Instance.OnCutsceneEnd += ResumeSpawnEnemy;
        LandGenerator.OnSpawnInitLand += OnSpawnInitLand;
    }

    private void OnDisable()
    {
        CutsceneManager.Instance.OnCutsceneBegin -= PauseSpawnEnemy;
        CutsceneManager.Instance.OnCutsceneEnd -= ResumeSpawnEnemy;
        LandGenerator.OnSpawnInitLand -= OnSpawnInitLand;
    }

    private void Update()
    {
        TickTimeClock();
    }
    #endregion

    #region Tick

    /// <summary>
    /// Example: with the timestamp at 100 and prep time 30, the portion is 0.5 at time 115 and 1 at
    /// time 130, which starts the next wave if none is pending and waves remain.
    /// </summary>
    private void TickTimeClock()
    {
        if (Time.time < _waveBtnCountDownTimestamp || _waveBtnCountDownTimestamp == 0)
        {
            PortionOfWaveNow = 0;
            return;
        }

        // During game over the portion keeps its last value and no wave is started.
        if (GameManager.Instance.SceneManager_TD.bGameOver)
        {
            return;
        }

        FMission mission = GameManager.Instance.SceneManager_TD?.currentMission;

        // Keeps the division below from dividing by zero.
        if (WavePrepTime <= 0)
        {
            WavePrepTime = 0.1f;
        }

        PortionOfWaveNow = (Time.time - _waveBtnCountDownTimestamp) / WavePrepTime;

        // A prep time of 999 or more holds the portion at 0, so the timer never starts a wave.
        if (WavePrepTime >= 999)
        {
            PortionOfWaveNow = 0;
        }

        if (mission != null && WaveCount < mission.TotalWaveCount)
        {
            if (PortionOfWaveNow >= 1)
            {
                // A non-default handle means a BeginNextWave run is still pending, so no second
                // run is started.
                if (beginNextWaveCoroutineHandler == default)
                {
                    // Moving the start five seconds later drops the portion below 1 on the next
                    // frames while the new wave is set up.
                    _waveBtnCountDownTimestamp += 5;
                    int instanceID = GetInstanceID();
                    // Tagging the coroutine with the instance ID lets Pause, Resume and
                    // KillSpawnEnemy reach it. CancelWith ties it to this GameObject.
                    beginNextWaveCoroutineHandler = Timing.RunCoroutine(BeginNextWave().CancelWith(gameObject), instanceID);
                    PortionOfWaveNow = 0;
                }
            }
        }
    }

    /// <summary>
    /// Same launch as the timer path, but it does not check for a pending run or for remaining
    /// waves, and it overwrites the stored handle.
    /// </summary>
    public void StartExtraWave()
    {
        _waveBtnCountDownTimestamp += 5;
        int instanceID = GetInstanceID();
        beginNextWaveCoroutineHandler = Timing.RunCoroutine(BeginNextWave().CancelWith(gameObject), instanceID);
        PortionOfWaveNow = 0;
    }

    /// <summary>
    /// Starts up to count waves in a row. The count is clamped to the waves left; for example,
    /// WaveCount 3 of 10 with count 20 gives 7.
    /// </summary>
    public IEnumerator<float> SkipWaveCoroutine(int count)
    {
        FMission currentMission = GameManager.Instance.SceneManager_TD.currentMission;
        int beginWaveCount = WaveCount;
        if (count >= currentMission.TotalWaveCount - beginWaveCount)
        {
            count = currentMission.TotalWaveCount - beginWaveCount;
        }

        for (int i = 0; i < count; i++)
        {
            // Waves listed in waveLandCountDict go through the full BeginNextWave, then wait until
            // WaveSpawnerDict holds the wave before it (skipped for wave 0).
            if (currentMission.selectedLevelPreset.waveLandCountDict
                .ContainsKey(beginWaveCount + i + 1))
            {
                beginNextWaveCoroutineHandler = Timing.RunCoroutine(BeginNextWave().CancelWith(gameObject), GetInstanceID());
                yield return Timing.WaitUntilDone(beginNextWaveCoroutineHandler);
                yield return Timing.WaitUntilTrue(() =>
                    beginWaveCount + i <= 0 ||
                    WaveSpawnerDict.ContainsKey(beginWaveCount + i)
                );
            }
            else
            {
                // Other waves are only marked as started, and their enemies and spawners are
                // removed by KillWaveEnemies.
                BeginSpawningEnemy(beginWaveCount + i + 1);
                yield return KillWaveEnemies().WaitUntilDone();
            }
        }
    }

    /// <summary>
    /// The half-second wait comes first. After it, spawners of every wave up to WaveCount are
    /// despawned and their enemies are killed.
    /// </summary>
    public IEnumerator<float> KillWaveEnemies()
    {
        yield return Timing.WaitForSeconds(0.5f);

        foreach (KeyValuePair<int, List<Transform>> keyValuePair in WaveSpawnerDict)
        {
            if (keyValuePair.Key <= WaveCount)
            {
                foreach (Transform spawner in keyValuePair.Value)
                {
                    GameManager.Instance.Despawn(spawner, 0);
                }
            }
        }

        // Stops at the first entry in enumeration order whose wave is beyond WaveCount. Setting
        // totalEnemyNum to the number actually spawned lets the deaths that follow reach the
        // total.
        foreach (KeyValuePair<int, List<Transform>> keyValuePair in WaveEnemyDict)
        {
            if (keyValuePair.Key > WaveCount)
            {
                break;
            }

            GameManager.Instance.SceneManager_TD.currentMission.waveData[keyValuePair.Key - 1].totalEnemyNum = keyValuePair.Value.Count;
            foreach (Transform enemy in keyValuePair.Value)
            {
                enemy.GetComponent<HPComponent>().InstantKill(false);
            }
        }
    }

    /// <summary>
    /// Clears the old buttons and lights. Wave 0 or less resets the static spawner registry and
    /// spawns the initial lands; any later wave spawns the cached bridges and lands.
    /// </summary>
    public void SetupNextWave(int wave)
    {
        UIManager.Instance.UINextWavePanel.DespawnAllNextWaveBtn();
        ClearAllLight2d();

        PortionOfWaveNow = 0;
        
        FMission mission = GameManager.Instance.SceneManager_TD.currentMission;

        if (wave <= 0)
        {
            EnemySpawner.WaveSpawnerDict = new Dictionary<int, List<EnemySpawner>>();
            mission.selectedLevelPreset.landGenerator.SpawnInitialLands();
            return;
        }

        LandManager.Instance.SpawnAllCachedBridge();
        LandManager.Instance.SpawnAllCachedLand(null);
    }

    /// <summary>
    /// Shows the wave 1 button, using the special one when firstWavePrepTime is 999 or more. It
    /// does not set _waveBtnCountDownTimestamp, so while that is still zero the timer does not
    /// count toward wave 1.
    /// </summary>
    private void OnSpawnInitLand()
    {
        FMission mission = GameManager.Instance.SceneManager_TD.currentMission;
        SpawnNextWaveBtn(1, mission.selectedLevelPreset.firstWavePrepTime >= 999);
        WavePrepTime = mission.selectedLevelPreset.firstWavePrepTime;
    }

    /// <summary>
    /// Default when no BeginNextWave run is pending. Each run clears it when it finishes or exits
    /// early.
    /// </summary>
    [HideInInspector] public CoroutineHandle beginNextWaveCoroutineHandler;
    public IEnumerator<float> BeginNextWave(bool bClicked = false)
    {
        // Waits until the caller has stored the handle from Timing.RunCoroutine, so the later
        // reset of this field applies to this run.
        yield return Timing.WaitUntilTrue(() => beginNextWaveCoroutineHandler != default);

        FMission mission = GameManager.Instance.SceneManager_TD?.currentMission;
        // Exits, and frees the handle, when there is no mission or when waveData already holds
        // more entries than enemySetWave.
        if (mission == null || mission.waveData.Count > enemySetWave)
        {
            beginNextWaveCoroutineHandler = default;
            yield break;
        }

        if (breaking)
        {
            breaking = false;
            OnEndBreak?.Invoke();
        }

        if (bClicked)
        {
            OnPreClickNextWaveBtn?.Invoke();
        }

        OnPreBeginNextWave?.Invoke();

        LevelWaveEnemyPreset preset = mission.selectedLevelPreset;
        // For generated presets, picks two squad presets for the new wave and builds an FSpawnInfo
        // for each. These are stored in waveEnemyDataDict by preset, then by wave, where
        // AddWaveData looks them up.
        if (preset.automaticllyGenarateWaveSpawnInfo && mission.waveData.Count < (WaveCount + 1) && enemySetWave <= WaveCount)
        {
            enemySetWave++;
            List<EnemySquadPreset> squads = preset.wavePssbleEnemyList.LastAvailItem(enemySetWave).RandomItems(2, true);
            mission.waveSelectSquadDict[enemySetWave] = squads;
            foreach (var squadPreset in mission.waveSelectSquadDict[enemySetWave])
            {
                FSpawnInfo squadSpawnInfo = preset.GenerateOneWave(squadPreset, enemySetWave);

                mission.waveEnemyDataDict.AddOrDiscard(squadPreset, new Dictionary<int, FSpawnInfo>());
                mission.waveEnemyDataDict[squadPreset].AddOrDiscard(enemySetWave, squadSpawnInfo);
            }
        }
        else if (mission.waveData.Count < (WaveCount + 1) && enemySetWave <= WaveCount)
        {
            enemySetWave++;
        }

        // AddWaveData assigns each squad a land from GetLandsToSpawn before SetupNextWave spawns
        // the cached lands and bridges.
        AddWaveData(enemySetWave);
        SetupNextWave(enemySetWave);

        int spawnWave = LandManager.Instance.posLandDict.Last().Value.spawnWave;

        FMission.WaveEnemyData waveData = mission.waveData[enemySetWave - 1];
        Transform landTrans = waveData.spawnInfo.spawnList[0].spawnLand.transform;
        FLandInfo landInfo = waveData.spawnInfo.spawnList[0].spawnLand;
        Vector3 pos = waveData.spawnInfo.spawnList[0].spawnPos;
        // Snaps the first squad's spawn point to a landmark key. For example, (3.4, 7.6) gives (3,
        // round(7.4) + 0.5) = (3, 7.5). The indexer below throws if that key is not in
        // PosLandMarkDict.
        pos = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y - 0.2f) + 0.5f);
        EPropId landmarkId = landInfo.PosLandMarkDict[pos];

        // SetupSpawner indexes the static spawner registry by this wave, so this waits until the
        // wave has an entry there.
        yield return Timing.WaitUntilTrue(() => EnemySpawner.WaveSpawnerDict.ContainsKey(enemySetWave));

        SetupSpawner(landTrans, landInfo, pos, landmarkId);

        FSpawnInfo spawnInfo = waveData.spawnInfo;
        // Delay, never negative, before the next wave's button or the spawner wave buttons appear.
        float showNextBtnCoroutine = Mathf.Max(0f, spawnInfo.nextWaveDelay);
        // True only when the preset gives the next wave a positive land count.
        bool spawnNextWaveBtn = preset.waveLandCountDict.TryGetValue(
                                    enemySetWave + 1,
                                    out int v
                                ) && v > 0;

        // A boss wave sets no timer and shows a special button once the wave is cleared. A wave
        // followed by new lands starts the countdown after spawnDuration + nextWaveCountDownDelay;
        // for example, 4 + 2 at time 50 gives timestamp 56 and, with prep time 30, an automatic
        // start at 86.
        if (preset.GetBossWave(enemySetWave))
        {
            bossWave = enemySetWave;
            // The handler removes itself once the boss wave clears.
            OnClearEnemyOfWave += SpawnWaveBtnOnClearBossWave;
        }
        else if (spawnNextWaveBtn)
        {
            float nxtWaveCntDwnDelay = Mathf.Max(0, spawnInfo.spawnDuration + spawnInfo.nextWaveCountDownDelay);
            _waveBtnCountDownTimestamp = Time.time + nxtWaveCntDwnDelay;
            UpdateEx.DelayRun(showNextBtnCoroutine, () =>
            {
                SpawnNextWaveBtn(enemySetWave + 1, spawnInfo.nextWavePrepTime >= 999);
            }, UpdateEx.UpdateType.Default);
        }
        else
        {
            // With no new land for the next wave, the countdown is set the same way, but the
            // delayed action prepares the next wave's data and shows the wave buttons on that
            // wave's existing spawners instead.
            float nxtWaveCntDwnDelay = Mathf.Max(0, spawnInfo.spawnDuration + spawnInfo.nextWaveCountDownDelay);
            _waveBtnCountDownTimestamp = Time.time + nxtWaveCntDwnDelay;
            UpdateEx.DelayRun(showNextBtnCoroutine,
                () =>
                {
                    PortionOfWaveNow = 0;
                    // The delayed action reads enemySetWave when it runs, not when it was
                    // scheduled. The registry indexer below needs an entry for that wave.
                    SetupWaveEnemyData(enemySetWave + 1);

                    foreach (EnemySpawner spawner in EnemySpawner.WaveSpawnerDict[enemySetWave + 1])
                    {
                        spawner.GetComponent<EnemySpawner>().ShowWaveBtn();
                    }
                }, UpdateEx.UpdateType.Default
            );
        }

        // Raises WaveCount before the next prep time is applied, so TickTimeClock's WaveCount
        // limit sees the new wave.
        BeginSpawningEnemy(enemySetWave);

        WavePrepTime = spawnInfo.nextWavePrepTime;

        // Freeing the handle lets TickTimeClock start the next run.
        beginNextWaveCoroutineHandler = default;
        OnBeginNextWave?.Invoke();
        if (bClicked)
        {
            OnClickNextWaveBtn?.Invoke();
        }
    }

    /// <summary>
    /// Ignores clears of other waves. When the boss wave clears, it shows the special button for
    /// the next wave and unsubscribes.
    /// </summary>
    private void SpawnWaveBtnOnClearBossWave(int wave)
    {
        if (wave != bossWave)
        {
            return;
        }
        
        PortionOfWaveNow = 0;
        SpawnNextWaveBtn(enemySetWave + 1, true);
        OnClearEnemyOfWave -= SpawnWaveBtnOnClearBossWave;
    }

    /// <summary>
    /// The normal spawn info is the object stored in waveEnemyDataDict, chosen by the wave's first
    /// selected squad preset, so the land assignments below also land in that stored entry. Boss
    /// info is cloned first.
    /// </summary>
    public void AddWaveData(int wave)
    {
        FMission mission = GameManager.Instance.SceneManager_TD?.currentMission;
        List<FLandInfo> lands = mission.selectedLevelPreset.landGenerator.GetLandsToSpawn();
        FMission.WaveEnemyData waveData = new FMission.WaveEnemyData();

        int spawnWave = LandManager.Instance.posLandDict.Last().Value.spawnWave;
        waveData.spawnInfo = mission.waveEnemyDataDict[mission.waveSelectSquadDict.LastAvailItem(wave)[0]][wave];
        for (int i = 0; i < waveData.spawnInfo.spawnList.Count; i++)
        {
            // With no new lands, every squad reuses the last wave's first spawn land. Its position
            // is the landmark at index wave - spawnWave in the dictionary's order; for example,
            // wave 6 with spawnWave 4 takes the third entry. This requires at least one earlier
            // waveData entry.
            if (lands.Count == 0)
            {
                FLandInfo firstBeginLand = mission.waveData.Last().spawnInfo.spawnList[0].spawnLand;
                waveData.spawnInfo.spawnList[i].spawnLand = firstBeginLand;
                waveData.spawnInfo.spawnList[i].spawnPos =
                    firstBeginLand.PosLandMarkDict.ElementAt(wave - spawnWave).Key;
            }
            else
            {
                // Lands are handed out round robin: 5 squads over 2 lands get lands 0, 1, 0, 1, 0,
                // each at that land's first landmark.
                FLandInfo spawnLand = lands[i % lands.Count];
                waveData.spawnInfo.spawnList[i].spawnLand = spawnLand;
                waveData.spawnInfo.spawnList[i].spawnPos =
                    spawnLand.PosLandMarkDict.ElementAt(0).Key;
            }
        }

        // totalEnemyNum is the count HandleEnemyDie compares deaths against to decide a wave has
        // cleared.
        waveData.totalEnemyNum += waveData.spawnInfo.spawnList.Sum(s => s.enemies.Count);
        foreach (FEnemySquadInfo enemySquadInfo in waveData.spawnInfo.spawnList)
        {
            foreach (EPropId prop in enemySquadInfo.enemies)
            {
                // Each enemy adds MaxHP × the wave's hpMul × (1 + ShieldPoint / 10). For example,
                // 100 × 1.5 × (1 + 5/10) = 225.
                float hpMax = PropManager.GetProp(prop).TryGetComponent(out HPComponent hpComp) ? hpComp.MaxHP : 0;
                waveData.totalEnemyHp += hpMax * waveData.spawnInfo.hpMul * (1 + hpComp.ShieldPoint / 10f);
            }
        }

        // boss spawn info
        if (mission.waveSelectBossDict.TryGetValue(wave, out List<FSpawnInfo> fSpawnInfo))
        {
            // Only the first boss pick is used, cloned and placed on lands by the same rules as
            // the normal squads. Its enemies and HP add to the same totals.
            if (fSpawnInfo.Count > 0)
            {
                waveData.bossSpawnInfo = fSpawnInfo[0].Clone();
                for (int i = 0; i < waveData.bossSpawnInfo.spawnList.Count; i++)
                {
                    if (lands.Count == 0)
                    {
                        FLandInfo firstBeginLand = mission.waveData.Last().spawnInfo.spawnList[0].spawnLand;
                        waveData.bossSpawnInfo.spawnList[i].spawnLand = firstBeginLand;
                        waveData.bossSpawnInfo.spawnList[i].spawnPos =
                            firstBeginLand.PosLandMarkDict.ElementAt(wave - spawnWave).Key;
                    }
                    else
                    {
                        FLandInfo spawnLand = lands[i % lands.Count];
                        waveData.bossSpawnInfo.spawnList[i].spawnLand = spawnLand;
                        waveData.bossSpawnInfo.spawnList[i].spawnPos =
                            spawnLand.PosLandMarkDict.ElementAt(0).Key;
                    }
                }
                
                waveData.totalEnemyNum += waveData.bossSpawnInfo.spawnList.Sum(s => s.enemies.Count);
                foreach (FEnemySquadInfo enemySquadInfo in waveData.bossSpawnInfo.spawnList)
                {
                    foreach (EPropId prop in enemySquadInfo.enemies)
                    {
                        float hpMax = PropManager.GetProp(prop).TryGetComponent(out HPComponent hpComp) ? hpComp.MaxHP : 0;
                        waveData.totalEnemyHp += hpMax * waveData.bossSpawnInfo.hpMul * (1 + hpComp.ShieldPoint / 10f);
                    }
                }
            }
        }

        // Other methods read waveData[wave - 1] as this wave's entry.
        mission.waveData.AddNew(waveData);
    }

    /// <summary>
    /// Collects every normal and boss squad, across all waves, whose land id and position match.
    /// spawnerWave becomes the 1-based number of the last matching wave and stays -1 when nothing
    /// matches, which the registry indexer below needs to exist.
    /// </summary>
    private void SetupSpawner(Transform tempLand, FLandInfo newLandInfo, Vector3 pos, EPropId landmarkId)
    {
        int spawnerWave = -1;
        List<FEnemySquadInfo> squadInfoList = new List<FEnemySquadInfo>();
        List<FEnemySquadInfo> bossSquadInfoList = new List<FEnemySquadInfo>();
        for (int i = 0; i < GameManager.Instance.SceneManager_TD.currentMission.waveData.Count; i++)
        {
            FMission.WaveEnemyData waveData = GameManager.Instance.SceneManager_TD.currentMission.waveData[i];
            foreach (FEnemySquadInfo enemySquadInfo in waveData.spawnInfo.spawnList)
            {
                if (enemySquadInfo.spawnLand.id == newLandInfo.id
                    && enemySquadInfo.spawnPos == (Vector2)pos)
                {
                    squadInfoList.Add(enemySquadInfo);
                    spawnerWave = i + 1;
                }
            }

            if (waveData.bossSpawnInfo != null)
            {
                foreach (FEnemySquadInfo enemySquadInfo in waveData.bossSpawnInfo.spawnList)
                {
                    if (enemySquadInfo.spawnLand.id == newLandInfo.id
                        && enemySquadInfo.spawnPos == (Vector2)pos)
                    {
                        bossSquadInfoList.Add(enemySquadInfo);
                        spawnerWave = i + 1;
                    }
                }
            }
        }

        // Every spawner of that wave gets the same normal squad list and at most one boss squad,
        // taken from the end of the boss list, so each boss squad goes to a single spawner.
        foreach (EnemySpawner spawner in EnemySpawner.WaveSpawnerDict[spawnerWave])
        {
            List<FEnemySquadInfo> bossSquadInfoList1 = new List<FEnemySquadInfo>();
            FEnemySquadInfo head = bossSquadInfoList.RemoveLast();
            if (head != null)
            {
                bossSquadInfoList1.Add(head);
            }

            spawner.Setup(newLandInfo, squadInfoList, bossSquadInfoList1, spawnerWave);
        }
    }
    /// <summary>
    /// Ignores waves more than one past WaveCount; with WaveCount 2, wave 3 is set up and wave 4 is
    /// not. Cached bridges are spawned even when no land comes back, but then no buttons appear and
    /// the wave's enemy data is not prepared.
    /// </summary>
    public void SpawnNextWaveBtn(int setupWave, bool bSpecial = false)
    {
        if (setupWave - 1 > Instance.WaveCount)
        {
            return;
        }

        UIManager.Instance.UINextWavePanel.DespawnAllNextWaveBtn();
        ClearAllLight2d();
        FMission mission = GameManager.Instance.SceneManager_TD.currentMission;

        var newLandInfo = mission.selectedLevelPreset.landGenerator.SetupLandInfoOfCertainWave(setupWave);
        mission.selectedLevelPreset.landGenerator.SpawnAllConnectedCachedBridge();
        if (newLandInfo == null)
        {
            return;
        }

        GameObject btn = NextWaveBtnPrefab;
        if (bSpecial)
        {
            btn = NextWaveSpecialBtnPrefab;
            btn.GetComponent<NextWaveBtn>().bSpecial = true;
        }

        // One button per returned land, snapped to the grid at the land's center and colored by
        // whether the wave is a boss wave.
        foreach (var nxtLand in newLandInfo)
        {
            Transform panel = UIManager.Instance.UINextWavePanel.transform;
            Transform newBtn = GameManager.Instance.Spawn(btn, nxtLand.CenterPos, panel);
            newBtn.transform.position = LandManager.Instance.SnapToGridPos(nxtLand.CenterPos);
            newBtn.GetComponent<NextWaveBtn>()?.SetColor(
                mission.selectedLevelPreset.GetBossWave(setupWave)
            );

            CreateLight2DForNextPos(nxtLand, newBtn);
        }
        
        SetupWaveEnemyData(setupWave);
    }

    /// <summary>
    /// Only swamp stages get a light marker, placed half a unit left of and below the land center.
    /// </summary>
    private void CreateLight2DForNextPos(FLandInfo nxtLand, Transform newBtn)
    {
        if (GameManager.Instance.SceneManager_TD.currentMission.Stage == EStage.swamp)
        {
            GameObject go = new GameObject("nextBtnPos");
            go.transform.position = nxtLand.CenterPos - new Vector3(.5f, .5f);
            ShowLightMesh.SpawnLight2D(go.transform);
            _light2dList.Add(go);
        }
    }

    /// <summary>
    /// Walks backwards so removing items does not skip any. Entries whose object is already gone
    /// are removed as well.
    /// </summary>
    public void ClearAllLight2d()
    {
        for (int i = _light2dList.Count - 1; i >= 0; i--)
        {
            GameObject go = _light2dList[i];
            if (go)
            {
                Destroy(go);
            }

            _light2dList.Remove(go);
        }
    }

    /// <summary>
    /// Random state saved at the end of SetupWaveEnemyData and restored at the start of the next
    /// call. Draws made elsewhere between waves therefore do not change the wave picks.
    /// </summary>
    private UnityEngine.Random.State enemyGenerateRandomState;
    /// <summary>
    /// Wave 1 or below reseeds from mission.Seed. Later waves continue from the saved state, so the
    /// same seed and the same call order give the same squads, bosses and rewards. This replaces
    /// the global UnityEngine.Random state, which other callers then continue from.
    /// </summary>
    public void SetupWaveEnemyData(int waveIndex)
    {
        FMission mission = GameManager.Instance.SceneManager_TD.currentMission;
        if (waveIndex <= 1)
        {
            Random.InitState(mission.Seed);
        }
        else
        {
            Random.state = enemyGenerateRandomState;
        }
        if (mission.waveEnemyDataDict == null)
        {
            mission.waveEnemyDataDict = new Dictionary<EnemySquadPreset, Dictionary<int, FSpawnInfo>>();
        }

        LevelWaveEnemyPreset preset = mission.selectedLevelPreset;
        // Applies only to non-generated presets; the check breaks on the first entry. For each
        // squad preset, entry idx holds the candidates for wave idx + 1, and one is drawn at
        // random. Every call redraws picks for all waves.
        foreach (var enmWave in preset.waveSpawnInfoDict)
        {
            if (preset.automaticllyGenarateWaveSpawnInfo)
            {
                break;
            }
            
            for (int idx = 0; idx < enmWave.Value.Count; idx++)
            {
                List<FSpawnInfo> waveSpawnInfos = enmWave.Value[idx];
                mission.waveEnemyDataDict.AddOrDiscard(enmWave.Key, new Dictionary<int, FSpawnInfo>());

                if(waveSpawnInfos.Count > 0) mission.waveEnemyDataDict[enmWave.Key]
                    .AddOrEdit(idx + 1, waveSpawnInfos.RandomItem());
            }
        }

        if (!mission.landWaveIndex.Contains(waveIndex))
        {
            mission.landWaveIndex.Add(waveIndex);
        }

        // TryAdd keeps an existing list for the wave. The squad selection is then replaced by two
        // random picks from the last list available for this wave.
        mission.waveSelectSquadDict.TryAdd(waveIndex, new List<EnemySquadPreset>());
        mission.waveSelectBossDict.TryAdd(waveIndex, new List<FSpawnInfo>());
        mission.waveSelectRewardsDict.TryAdd(waveIndex, new List<List<FMission.PropIdData>>());
        List<EnemySquadPreset> squads = preset.wavePssbleEnemyList.LastAvailItem(waveIndex);
        mission.waveSelectSquadDict[waveIndex] = squads.RandomItems(2, true);

        bool isBossWave = preset.GetEnmWaveInfo(waveIndex).bossWave;
        List<FSpawnInfo> spawnInfos = preset.wavePssbleBossSpawnInfo.LastAvailItem(waveIndex);

        // Boss picks replace the list only for boss waves with candidates. Any other wave keeps
        // whatever list is already stored, which is empty the first time.
        if (isBossWave && spawnInfos != null && spawnInfos.Count > 0)
        {
            mission.waveSelectBossDict[waveIndex] = spawnInfos.RandomItems(2, true);
        }

        List<List<FMission.PropIdData>> pickRwds = null;
        bool noRwd = preset.GetEnmWaveInfo(waveIndex).noRwd;
        // Rewards are drawn only when a selection pool exists and the wave is not flagged noRwd;
        // otherwise an empty option list is stored.
        if (preset.waveSelectionPool != null && preset.waveSelectionPool.Count > 0 && !noRwd) {
            pickRwds = preset.GetRewardOptions(waveIndex, preset.GetBossWave(waveIndex));
        } else {
            pickRwds = new();
        }
        mission.waveSelectRewardsDict[waveIndex] = pickRwds;

        enemyGenerateRandomState = UnityEngine.Random.state;
    }

    /// <summary>
    /// Builds one entry per id, in order, through the single-id overload.
    /// </summary>
    public static List<FMission.PropIdData> CreatePropIdData(List<EPropId> propIds)
    {
        List<FMission.PropIdData> propIdData = new();
        foreach (EPropId propId in propIds)
        {
            propIdData.Add(CreatePropIdData(propId));
        }

        return propIdData;
    }

    /// <summary>
    /// The two supply ids take the first and second selected team, so those indexes must exist. Any
    /// other id gets a null teamId.
    /// </summary>
    public static FMission.PropIdData CreatePropIdData(EPropId propId)
    {
        ETeamId? tid = null;
        if (propId == EPropId.itr_majorBdShop_supply) tid = TeamManager.Instance.SelectedTeams[0];
        if (propId == EPropId.itr_minorBdShop_supply) tid = TeamManager.Instance.SelectedTeams[1];

        return new FMission.PropIdData()
        {
            propId = propId,
            teamId = tid
        };
    }

    /// <summary>
    /// Forwards to OnSpecialEnemyDie without any wave bookkeeping.
    /// </summary>
    public void HandleMonsterDie(Transform enemy)
    {
        OnSpecialEnemyDie?.Invoke(enemy);
    }

    public void HandleEnemyDie(Transform enemy)
    {
        #region TD Mission Wave Handler

        // Enemies not registered to a wave raise only the special event and skip the enemy-dead
        // GameEvent below.
        if (!EnemyWaveDict.ContainsKey(enemy))
        {
            OnSpecialEnemyDie?.Invoke(enemy);
            return;
        }

        if (enemy.GetComponent<Prop>() && PropManager.IsBoss(enemy.GetComponent<Prop>().id))
        {
            AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_boss_die);
        }

        FMission mission = GameManager.Instance.SceneManager_TD.currentMission;

        OnEnemyDie?.Invoke(enemy);

        // Removing the entry before counting means a repeated call for the same transform falls
        // into the special branch and is not counted twice.
        int enemyWave = EnemyWaveDict[enemy];
        EnemyWaveDict.Remove(enemy);
        if (WaveDeadNumDict.TryGetValue(enemyWave, out int i))
        {
            WaveDeadNumDict[enemyWave] = i + 1;
        }
        else
        {
            WaveDeadNumDict[enemyWave] = 1;
        }

        // Proceeds only for a wave numbered 1 to waveData.Count whose deaths have reached its
        // expected total.
        if (WaveDeadNumDict.ContainsKey(enemyWave)
            && !(mission.waveData.Count < enemyWave)
            && enemyWave > 0
            && mission.waveData.Count > enemyWave - 1
            && WaveDeadNumDict[enemyWave] >= mission.waveData[enemyWave - 1].totalEnemyNum
        )
        {
            if (WaveSpawnerDict.ContainsKey(enemyWave))
            {
                foreach (Transform spawner in WaveSpawnerDict[enemyWave])
                {
                    BuildManager.Instance.RemoveBuild(spawner);
                }
                WaveSpawnerDict.Remove(enemyWave);
            }

            // Starts just below the smallest wave with deaths and counts each wave from there
            // whose deaths reached its total. Example: deaths for waves 1 to 3, with waves 1 and 2
            // complete, give 0 + 1 + 1 = 2.
            int clearCount = WaveDeadNumDict.Keys.Min() - 1;
            clearCount = Mathf.Max(0, clearCount);
            for (int i1 = clearCount; i1 < mission.waveData.Count; i1++)
            {
                if (WaveDeadNumDict.ContainsKey(i1 + 1) 
                    && WaveDeadNumDict[i1 + 1] >= mission.waveData[i1].totalEnemyNum
                )
                {
                    clearCount++;
                }
            }

            if (clearCount > ClearedWaveCount)
            {
                ClearedWaveCount = clearCount;
            }
            
            OnClearEnemyOfWave?.Invoke(enemyWave);

            // The localized "UI/Wave/Clear" text receives the wave number through String.Format.
            if (mission.selectedLevelPreset.showWaveClearHint)
            {
                string str = LocalizationManager.GetTermTranslation("UI/Wave/Clear");
                str = String.Format(str, enemyWave);
                UIManager.Instance.ShowInfo(str);
            }

            if (GameManager.Instance.SceneManager_TD)
            {
                // A break starts only when no earlier wave has spawners left, no registered enemy
                // is alive, this wave's next prep time is 999 or more, the scene pauses on break,
                // waves remain and no break is already running.
                if (!WaveSpawnerDict
                        .Where((k) => k.Key < enemyWave)
                        .Any()
                    && EnemyWaveDict.Count <= 0
                    && mission.waveData[enemyWave - 1].spawnInfo.nextWavePrepTime >= 999
                    && GameManager.Instance.SceneManager_TD.pauseOnBreak
                    && ClearedWaveCount < mission.TotalWaveCount
                    && !breaking
                )
                {
                    OnBeingBreak?.Invoke();
                    breaking = true;
                    string str = LocalizationManager.GetTermTranslation("UI/Wave/Break");
                    UIManager.Instance.ShowInfo(str);
                }
            }

            // Reopens the next-wave panel once nothing is alive, deaths are recorded for at least
            // WaveCount waves, and no spawner is left.
            if (EnemyWaveDict.Count <= 0 && WaveDeadNumDict.Count >= WaveCount && WaveSpawnerDict.Count == 0)
            {
                UIManager.Instance.UINextWavePanel.SetActive(true);
            }

            int totalWave = mission.TotalWaveCount;
            // All-clear requires deaths on the final wave, or on waves only beyond it, and no
            // spawner left at or below the final wave. The end screen is flagged only when
            // _playing is false.
            if (WaveDeadNumDict.ContainsKey(totalWave) || WaveDeadNumDict.Keys.Min() > totalWave)
            {
                if (WaveSpawnerDict.Count() <= 0 || WaveSpawnerDict.Keys.Min() > totalWave)
                {
                    OnClearAllEnemy?.Invoke();
                    if (!_playing)
                    {
                        GameManager.Instance.SceneManager_TD.gameOverShowEnd = true;
                    }
                }
            }
        }

        #endregion

        GameEvent.Send(EventIds.event_enemyDead, enemy);
    }

    /// <summary>
    /// Handles only hit receivers on layers 12 or 19. Receivers not registered to a wave flag the
    /// end screen right away.
    /// </summary>
    private void CheckGameOver(FHitInfo info)
    {
        if (!info.reciever)
        {
            return;
        }

        FMission mission = GameManager.Instance.SceneManager_TD.currentMission;
        Transform enemy = info.reciever;
        bool defeated = enemy.gameObject.layer == 12 ||
                        enemy.gameObject.layer == 19;
        if (!defeated)
        {
            return;
        }

        // Since defeated is already true here, this reduces to the receiver not being registered.
        if (!EnemyWaveDict.ContainsKey(enemy) & defeated)
        {
            GameManager.Instance.SceneManager_TD.gameOverShowEnd = true;
            return;
        }


        int enemyWave = EnemyWaveDict[enemy];
        int d;
        // Writes the current count back, or 0 when the wave has none. This creates a key that
        // later Min() checks in HandleEnemyDie will see.
        WaveDeadNumDict[enemyWave] = WaveDeadNumDict.TryGetValue(enemyWave, out d) ? d : 0;

        // The + 1 treats the hit enemy as already dead, so it checks whether this death would
        // clear its wave and the mission.
        if (WaveDeadNumDict.ContainsKey(enemyWave)
            && !(mission.waveData.Count < enemyWave)
            && enemyWave > 0
            && mission.waveData.Count > enemyWave - 1
            && WaveDeadNumDict[enemyWave] + 1 >= mission.waveData[enemyWave - 1].totalEnemyNum
        )
        {
            int clearCount = WaveDeadNumDict.Keys.Min() - 1;
            clearCount = Mathf.Max(0, clearCount);
            for (int i1 = clearCount; i1 < mission.waveData.Count; i1++)
            {
                if (WaveDeadNumDict.ContainsKey(i1 + 1)
                    && WaveDeadNumDict[i1 + 1] + 1 >= mission.waveData[i1].totalEnemyNum
                )
                {
                    clearCount++;
                }
            }

            int totalWave = mission.TotalWaveCount;
            if (WaveDeadNumDict.ContainsKey(totalWave))
            {
                if (!WaveSpawnerDict.Any() || clearCount >= totalWave)
                {
                    PlayGameOverAnimation(enemy, info);
                }
            }
        }
    }

    /// <summary>
    /// Read by HandleEnemyDie; while false, an all-clear flags the end screen.
    /// </summary>
    private bool _playing;

    private void PlayGameOverAnimation(Transform enemy, FHitInfo info)
    {
        GameManager.Instance.SceneManager_TD.gameOverShowEnd = true;
    }

    /// <summary>
    /// WaveCount is raised and never lowered, so replaying an older wave keeps it. OnBeginFirstWave
    /// fires every time wave 1 is passed in.
    /// </summary>
    public void BeginSpawningEnemy(int wave)
    {
        if (WaveCount < wave)
        {
            WaveCount = wave;
        }

        OnEnterNight?.Invoke(wave);

        if (wave == 1)
        {
            OnBeginFirstWave?.Invoke();
        }
    }

    /// <summary>
    /// Boss squads are placed among the normal squads at round(total × 0.6), or at the start if the
    /// preset says so. Example: normal squads A to D and one boss squad give A, B, C, boss, D.
    /// </summary>
    public IEnumerator<float> SpawnEnemySquad(int waveIndex, List<FEnemySquadInfo> squads,
        List<FEnemySquadInfo> bossSquads, Transform spawner)
    {
        yield return Timing.WaitUntilTrue(() => !CutsceneManager.Instance.bOnCutscene);

        bSpawningEnemy = true;

        int bossSqdCount = bossSquads == null ? 0 : bossSquads.Count;
        int bossBeginIndex = Mathf.RoundToInt((bossSqdCount + squads.Count) * 0.6f);
        if (GameManager.Instance.SceneManager_TD.currentMission.selectedLevelPreset.bossSpawnAtBegin) {
            bossBeginIndex = 0;
        }

        for (int i = 0; i < bossSqdCount + squads.Count; i++)
        {
            bool isBoss = bossBeginIndex <= i && i < bossBeginIndex + bossSqdCount;
            FEnemySquadInfo squad;
            if (i < (bossBeginIndex + bossSqdCount))
            {
                squad = isBoss ? bossSquads[i - bossBeginIndex] : squads[i];
            }
            else
            {
                squad = squads[i - bossSqdCount];
            }

            for (int j = 0; j < squad.enemies.Count; j++)
            {
                EPropId enemyPrefab = squad.enemies[j];
                Transform enemy = SpawnEnemy(enemyPrefab, spawner.GetCenter(), waveIndex);
                if (!WaveEnemyBySpawnerDict.ContainsKey(waveIndex) || WaveEnemyBySpawnerDict[waveIndex] == null)
                {
                    WaveEnemyBySpawnerDict[waveIndex] = new List<Transform>();
                }

                if (isBoss)
                {
                    if (!WaveBossBySpawnerDict.ContainsKey(waveIndex) || WaveBossBySpawnerDict[waveIndex] == null)
                    {
                        WaveBossBySpawnerDict[waveIndex] = new List<Transform>();
                    }
                }

                if (isBoss)
                {
                    WaveBossBySpawnerDict[waveIndex].Add(enemy);
                    GameManager.Instance.CameraShaker?.ShakeCamera(0.5f);
                }
                else
                {
                    WaveEnemyBySpawnerDict[waveIndex].Add(enemy);
                }

                Enemy e = enemy.GetComponent<Enemy>();
                if (e != null)
                {
                    e.spawnWave = waveIndex;
                    // Spreads coinNum over the squad with a random round. For example, 5 coins
                    // over 2 enemies give a rate of 2.5, so each enemy gets 3 coins with chance
                    // 0.5 and 2 otherwise. Whole-number rates give exactly that many coins.
                    float rate = (float)squad.coinNum / squad.enemies.Count;
                    e.spawnCoin = Random.value < rate - Mathf.Floor(rate) ? Mathf.CeilToInt(rate) : Mathf.FloorToInt(rate);

                    e.spawner = spawner;
                }

                // Waits between enemies and between squads, but not after the last one, matching
                // FSpawnInfo.spawnDuration.
                if (j < squad.enemies.Count - 1)
                {
                    yield return Timing.WaitForSeconds(squad.interval);
                }
            }

            if (i < bossSqdCount + squads.Count - 1)
            {
                yield return Timing.WaitForSeconds(squad.nxtInterval);
            }
        }

        // Only a run for the highest spawner wave, or one finishing with no spawners registered,
        // clears the flag.
        if (WaveSpawnerDict.Count <= 0 || waveIndex >= WaveSpawnerDict.Keys.Max())
        {
            bSpawningEnemy = false;
        }
    }

    /// <summary>
    /// Returns null, with no spawn, for waves that have no waveData entry. The first sighting of an
    /// enemy id is added to the unlocked list and saved.
    /// </summary>
    public Transform SpawnEnemy(EPropId id, Vector3 spawnPos, int wave)
    {
        FMission mission = GameManager.Instance.SceneManager_TD.currentMission;
        if (mission.waveData.Count < wave)
        {
            return null;
        }

        if (!MissionManager.Instance.UnlockedEnemyList.Contains(id))
        {
            MissionManager.Instance.UnlockedEnemyList.Add(id);
            GameManager.Instance.SaveUnlockedEnemyList();
        }

        Vector3 pos = spawnPos;

        Transform enemy = GameManager.Instance.Spawn(PropManager.GetPropGO(id), pos);

        // Enemies with a DirectorController start a cutscene under CutsceneManager unless the
        // preset hides boss cutscenes. While the cutscene runs, OnCutsceneBegin pauses spawning.
        if (enemy.GetComponent<DirectorController>())
        {
            if (!GameManager.Instance.SceneManager_TD || GameManager.Instance.SceneManager_TD.currentMission == null
                || !(GameManager.Instance.SceneManager_TD.currentMission.selectedLevelPreset) 
                || !GameManager.Instance.SceneManager_TD.currentMission.selectedLevelPreset.bHideBossCutscene) {
                enemy.transform.position = spawnPos;
                enemy.transform.SetParent(CutsceneManager.Instance.transform);
                CutsceneManager.Instance.BeginCutscene(enemy.GetComponent<DirectorController>());
            }
        }

        EnemyWaveDict.AddOrEdit(enemy, wave);

        WaveEnemyDict.AddOrDiscard(wave, new List<Transform>());
        WaveEnemyDict[wave].Add(enemy);

        // If more enemies spawn for a wave than expected, the total grows to match; an 11th spawn
        // against a total of 10 sets it to 11, so the wave does not clear early.
        if (wave > 0 && WaveEnemyDict.ContainsKey(wave)
                     && !(mission.waveData.Count < wave)
                     && WaveEnemyDict[wave].Count > mission.waveData[wave - 1].totalEnemyNum)
        {
            mission.waveData[wave - 1].totalEnemyNum = WaveEnemyDict[wave].Count;
        }

        HandleEnemyValue(id, enemy, wave);

        OnSpawnEnemy?.Invoke(enemy);

        if (PropManager.IsBoss(id))
        {
            AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_boss_spawn);
        }
        else
        {
            AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_enemy_spawn);
        }

        return enemy;
    }

    /// <summary>
    /// Does nothing for waves outside 1 to waveData.Count. Every buff lasts 999. For example, hpMul
    /// 1.2 with hpMultiMod 1.5 gives a max-HP scale of 1.8.
    /// </summary>
    private void HandleEnemyValue(EPropId id, Transform enemy, int wave)
    {
        FMission mission = GameManager.Instance.SceneManager_TD.currentMission;
        if (wave <= 0 || wave > mission.waveData.Count)
        {
            return;
        }

        var bossInfo = mission.waveData[wave - 1].bossSpawnInfo;
        var spawnInfo = mission.waveData[wave - 1].spawnInfo;

        if (spawnInfo != null)
        {
            BuffComponent buffComp = enemy.GetComponent<BuffComponent>();
            if (bossInfo != null)
            {
                // Bosses in a wave with boss info take the preset's per-wave curve, or the boss
                // info's own values under ovrdCurve, and return before the normal multipliers are
                // added. Speed is not scaled by a mission modifier.
                if (PropManager.IsBoss(id) || PropManager.IsBossSv(id))
                {
                    // 敌人应用 HP 乘数
                    float hpMul = mission.selectedLevelPreset.GetHpMul(wave);
                    if(bossInfo.ovrdCurve)
                    {
                        hpMul = bossInfo.hpMul;
                    }
                    buffComp.AddBuff(new FBuffOvrdInfo()
                    {
                        id = EBuffId.basebf_maxHpScale,
                        ovrdVal = hpMul * mission.hpMultiMod,
                        ovrdDuration = 999,
                    });
                    // 敌人应用 Atk 乘数
                    float atkMul = mission.selectedLevelPreset.GetAtkMul(wave);
                    if(bossInfo.ovrdCurve)
                    {
                        atkMul = bossInfo.atkMul;
                    }
                    buffComp.AddBuff(new FBuffOvrdInfo()
                    {
                        id = EBuffId.bf_modDmg,
                        ovrdVal = atkMul * mission.atkMultiMod,
                        ovrdDuration = 999,
                    });
                    // 敌人应用 Spd 乘数
                    float spdMul = mission.selectedLevelPreset.GetSpdMul(wave);
                    if(bossInfo.ovrdCurve)
                    {
                        spdMul = bossInfo.spdMul;
                    }
                    buffComp.AddBuff(new FBuffOvrdInfo()
                    {
                        id = EBuffId.basebf_moveSpdMod,
                        ovrdVal = spdMul,
                        ovrdDuration = 999,
                    });
                    return;
                }
            }

            // All other enemies take the wave's spawn-info multipliers, with HP and attack scaled
            // by the mission modifiers.
            buffComp.AddBuff(new FBuffOvrdInfo()
            {
                id = EBuffId.basebf_maxHpScale,
                ovrdVal = spawnInfo.hpMul * mission.hpMultiMod,
                ovrdDuration = 999,
            });
            buffComp.AddBuff(new FBuffOvrdInfo()
            {
                id = EBuffId.bf_modDmg,
                ovrdVal = spawnInfo.atkMul * mission.atkMultiMod,
                ovrdDuration = 999,
            });
            buffComp.AddBuff(new FBuffOvrdInfo()
            {
                id = EBuffId.basebf_moveSpdMod,
                ovrdVal = spawnInfo.spdMul,
                ovrdDuration = 999,
            });
        }
    }

    /// <summary>
    /// Stops each registered spawner's spawn coroutine and every coroutine tagged with this
    /// instance, including any pending BeginNextWave.
    /// </summary>
    public void KillSpawnEnemy()
    {
        foreach (KeyValuePair<int, List<Transform>> spawner in WaveSpawnerDict)
        {
            foreach (Transform tempSpawner in spawner.Value)
            {
                Timing.KillCoroutines(tempSpawner.GetComponent<EnemySpawner>().spawnCoroutineHandler);
            }
        }

        Timing.KillCoroutines(GetInstanceID());
    }

    /// <summary>
    /// Hooked to cutscene start in OnEnable. It pauses the same coroutines that KillSpawnEnemy
    /// stops.
    /// </summary>
    public void PauseSpawnEnemy()
    {
        foreach (KeyValuePair<int, List<Transform>> spawner in WaveSpawnerDict)
        {
            foreach (Transform tempSpawner in spawner.Value)
            {
                Timing.PauseCoroutines(tempSpawner.GetComponent<EnemySpawner>().spawnCoroutineHandler);
            }
        }

        Timing.PauseCoroutines(GetInstanceID());
    }

    /// <summary>
    /// Hooked to cutscene end. It resumes what PauseSpawnEnemy paused.
    /// </summary>
    public void ResumeSpawnEnemy()
    {
        foreach (KeyValuePair<int, List<Transform>> spawner in WaveSpawnerDict)
        {
            foreach (Transform tempSpawner in spawner.Value)
            {
                Timing.ResumeCoroutines(tempSpawner.GetComponent<EnemySpawner>().spawnCoroutineHandler);
            }
        }

        Timing.ResumeCoroutines(GetInstanceID());
    }

    /// <summary>
    /// Only active spawners that have an EnemySpawner component begin updating their paths.
    /// </summary>
    public void BeginUpdateAllPath()
    {
        if (WaveSpawnerDict.Keys == null) return;
        foreach (int wave in WaveSpawnerDict.Keys)
        {
            foreach (Transform spawner in WaveSpawnerDict[wave])
            {
                EnemySpawner spawnerCmp = spawner.GetComponent<EnemySpawner>();
                if (spawnerCmp != null && spawner.gameObject.activeSelf)
                {
                    spawnerCmp.BeginUpdatePath();
                }
            }
        }
    }

    /// <summary>
    /// Ends path updates on the same set of spawners that BeginUpdateAllPath reaches.
    /// </summary>
    public void EndUpdateAllPath()
    {
        if (WaveSpawnerDict.Keys == null) return;
        foreach (int wave in WaveSpawnerDict.Keys)
        {
            foreach (Transform spawner in WaveSpawnerDict[wave])
            {
                EnemySpawner spawnerCmp = spawner.GetComponent<EnemySpawner>();
                if (spawnerCmp != null && spawner.gameObject.activeSelf)
                {
                    spawnerCmp.EndUpdatePath();
                }
            }
        }
    }

    #endregion

    #region Temp
    private float _lastOrthoSize = 60;
    private float _lastTimeScale = 1;

    public float orthoSizeEndValue = 3f;
    public float duration = .5f;

    #endregion

}

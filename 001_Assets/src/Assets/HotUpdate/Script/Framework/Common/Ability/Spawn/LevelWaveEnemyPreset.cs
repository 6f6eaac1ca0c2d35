/*
 * Holds one level's wave tuning as an asset. It keeps curves evaluated at the wave number, an
 * authored per-wave list whose ovrd flags pin specific values, boss-wave rules, UI timing,
 * starting resources, and reward and installation pools. GetEnmWaveInfo is the hub: it returns the
 * authored record for a wave or builds one from the curves and bossWaveInterval. The other getters
 * read that record and fall back to the curves when a flag is off. GenerateOneWave ties these to
 * an EnemySquadPreset's BP-sorted squad list and produces one wave's randomized spawn list with
 * its multipliers, coins and delays.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(fileName = "LevelWaveEnemyPreset", menuName = "ScriptableObjects/LevelWaveEnemyPreset")]
public class LevelWaveEnemyPreset : SerializedScriptableObject
{
    public LandGenerator landGenerator;
    public bool bossSpawnAtBegin = false;

    [Space(10)]
    public AnimationCurve hpMulCurve;

    public AnimationCurve atkMulCurve;
    public AnimationCurve spdMulCurve;
    [Tooltip("Use late game curve from this wave, 0 means never use")]
    public int lateGameWave;
    public AnimationCurve lateGameHpCurve;
    public AnimationCurve lateGameAtkCurve;

    [Space(3)]
    public AnimationCurve doubleBpSqdPsbltCurve;
    public AnimationCurve tripleBpSqdPsbltCurve;
    [Space(3)]
    public AnimationCurve coinCurve;
    [Space(3)]
    public AnimationCurve squadCountCurve;
    [Space(3)]
    [Tooltip("use for desert")]
    public AnimationCurve extraHpCurve;
    [Tooltip("use for desert")]
    public AnimationCurve extraAtkCurve;
    [Space(3)]
    [Tooltip("use for infinit TD")]
    public bool ovrdBossWaveCurve;

    public AnimationCurve squadCountCurveBossWv;

    public AnimationCurve doubleBpSqdPsbltCurveBossWv;
    public AnimationCurve tripleBpSqdPsbltCurveBossWv;
    [Tooltip("Mod boss wave's enemy move spd and squads' interval")]
    public float spdMulBossMod;

    [Tooltip("Use for ifnt mode, 0 means not use. This value will ovrd by waveEnemyInfoList's bossWave value")]
    public int bossWaveInterval = 0;

    [Space(3)]
    public List<WaveSelectionPreset> waveSelectionPool;

    [Tooltip("times squads count than add to nextWaveBtnDelay after mod by bossWaveMul")]
    public float extraWvBtnDelayEachSquad;

    [Tooltip("interval between wave begin to show next wave btn")]
    public float nextWaveBtnDelay;

    [Tooltip("interval between wave end spawn to next wave count down")]
    public float nextWaveCountDownDelay;

    [Tooltip("interval of next wave count down")]
    public float nextWavePrepTime;

    public float firstWavePrepTime = 999;
    /// <summary>
    /// Multiplies both the next-wave button delay and the prep time of the wave just before a boss
    /// wave.
    /// </summary>
    public float bossWavePrepTimeMul;
    public bool automaticllyGenarateWaveSpawnInfo;
    public bool bHideBossCutscene;


    public int initCoin = 10;
    public int initFreeRefreshCount = 1;

    public List<EPropId> initRewards;

    public EPropId[] lvClearRewards;

    public bool showWaveClearHint;

    /// <summary>
    /// Wave past rounds difficulty setting
    /// </summary>
    public Dictionary<int, List<EnemySquadPreset>> wavePssbleEnemyList = new Dictionary<int, List<EnemySquadPreset>>();


    /// <summary>
    /// Custom wave enemy setting
    /// </summary>
    public List<WaveManager.FEnemyWaveInfo> waveEnemyInfoList = new List<WaveManager.FEnemyWaveInfo>();
    /// <summary>
    /// Extra wave enemy setting, actions will do after normal wave set
    /// </summary>
    public List<WaveManager.FEnemyWaveInfo> extreEnemyInfoList = new List<WaveManager.FEnemyWaveInfo>();
    public Dictionary<int, List<WaveManager.FSpawnInfo>> wavePssbleBossSpawnInfo = new Dictionary<int, List<WaveManager.FSpawnInfo>>();



    /// <summary>
    /// Generate spawn info
    /// </summary>
    [Space(10)]
    public Dictionary<int, int> waveLandCountDict = new Dictionary<int, int>();
    public Dictionary<EnemySquadPreset, List<List<WaveManager.FSpawnInfo>>> waveSpawnInfoDict = new Dictionary<EnemySquadPreset, List<List<WaveManager.FSpawnInfo>>>();

    /// <summary>
    /// About Installations
    /// </summary>
    public bool canSelectEnemy = true;

    public Dictionary<int, MajorShopRarity> waveMajorShopRarity = new Dictionary<int, MajorShopRarity>();
    /// <summary>
    /// Pairs two lists of float weights, stored per int key in waveMajorShopRarity.
    /// </summary>
    public struct MajorShopRarity
    {
        public List<float> publicRarityWeights;
        public List<float> rarityWeights;
    }
    public Dictionary<int, EPropId> waveFixInstallationDict = new Dictionary<int, EPropId>();
    public List<EPropId> installationPool = new List<EPropId>();
    public float installationPssblt = .5f;

    public List<EPropId> enemyInstallationPool = new List<EPropId>();
    public float enemyInstallationPssblt = .2f;

    public List<EPropId> prespawnedBdPool = new List<EPropId>();
    public float prespawnedBdPssblt = .25f;

    /// <summary>
    /// Some enemy in list won't show bp, with difficult enemy preset, avoid this, use each wave preset to show bp
    /// </summary>
    public Dictionary<int, EnemyShowMode[]> enemyShowModes = new Dictionary<int, EnemyShowMode[]>();
    public enum EnemyShowMode
    {
        WaveTogether,
        WaveSeparate
    }


    /// <summary>
    /// Precedence: an authored ovrdBp value wins. Otherwise, a boss wave with ovrdBossWaveCurve set
    /// and a non-null boss curve uses that curve. Otherwise the regular curve is used, or 0 if it
    /// is null.
    /// </summary>
    public float GetDoubleBpPsblt(int wave)
    {
        var waveInfo = GetEnmWaveInfo(wave);
        if (waveInfo.ovrdBp)
            return waveInfo.bpDoublePsblt;
        else
        {
            if (GetBossWave(wave) && ovrdBossWaveCurve && doubleBpSqdPsbltCurveBossWv != null)
                return doubleBpSqdPsbltCurveBossWv.Evaluate(wave);
            else
                return doubleBpSqdPsbltCurve == null ? 0 : doubleBpSqdPsbltCurve.Evaluate(wave);
        }
    }

    /// <summary>
    /// Uses the same precedence as GetDoubleBpPsblt, with the triple fields and curves.
    /// </summary>
    public float GetTripleBpPsblt(int wave)
    {
        var waveInfo = GetEnmWaveInfo(wave);
        if (waveInfo.ovrdBp)
            return waveInfo.bpTriplePsblt;
        else
        {
            if (GetBossWave(wave) && ovrdBossWaveCurve && tripleBpSqdPsbltCurveBossWv != null)
                return tripleBpSqdPsbltCurveBossWv.Evaluate(wave);
            else
                return tripleBpSqdPsbltCurve == null ? 0 : tripleBpSqdPsbltCurve.Evaluate(wave);
        }
    }

    public int GetSquadCount(int wave)
    {
        // The cast truncates, so a curve value of 3.8 gives 3 squads. An authored ovrdSqdCnt
        // replaces the result, and on boss waves so does the boss curve.
        int squadCount = (int)squadCountCurve.Evaluate(wave);
        var waveInfo = GetEnmWaveInfo(wave);
        if (waveInfo.ovrdSqdCnt)
            squadCount = waveInfo.squadCount;
        else if (GetBossWave(wave) && ovrdBossWaveCurve)
            squadCount = (int)squadCountCurveBossWv.Evaluate(wave);
        return squadCount;
    }

    /// <summary>
    /// Example: nextWaveBtnDelay 10, next wave a boss wave, bossWavePrepTimeMul 2,
    /// extraWvBtnDelayEachSquad 0.5 and 6 squads gives 10*2 + 3 = 23. An authored ovrdInterval
    /// discards all of that and uses nextWaveDelay.
    /// </summary>
    public float GetNextWaveBtnDelay(int wave)
    {
        float delay = nextWaveBtnDelay;
        var waveInfo = GetEnmWaveInfo(wave);
        
        if (GetBossWave(wave + 1))
            delay *= bossWavePrepTimeMul;
        delay += extraWvBtnDelayEachSquad * GetSquadCount(wave);


        if (waveInfo.ovrdInterval)
            delay = waveInfo.nextWaveDelay;
        return delay;
    }
    public float GetNextWavePrepTime(int wave)
    {
        var waveInfo = GetEnmWaveInfo(wave);
        // A boss wave starts from the fixed 999. If the following wave is a boss wave, whichever
        // base applies is scaled; for example, prep 5 with multiplier 3 gives 15.
        float time = GetBossWave(wave) ? 999 : nextWavePrepTime;
        if (GetBossWave(wave + 1))
            time *= bossWavePrepTimeMul;
        if (waveInfo.ovrdInterval)
            time = waveInfo.nextWavePrepTime;
        return time;
    }

    /// <summary>
    /// An authored ovrdCoin returns totalCoinNum directly; otherwise the coinCurve value is
    /// truncated to int.
    /// </summary>
    public int GetTotalCoin(int wave)
    {
        var waveInfo = GetEnmWaveInfo(wave);
        int totalCoin = waveInfo.totalCoinNum;
        if (waveInfo.ovrdCoin)
            return totalCoin;
        else
            totalCoin = (int)coinCurve.Evaluate(wave);
        return totalCoin;
    }

    /// <summary>
    /// Built records come back with ovrdValMultiplier true and extraHpCurve already applied. The
    /// extra multiplier below is therefore limited to authored wave numbers, so it is not applied
    /// twice. For an authored wave with hpMul 1.5 and extraHpCurve 2, the result is 3. A
    /// non-positive extra value leaves hpMul unchanged.
    /// </summary>
    public float GetHpMul(int wave)
    {
        var waveInfo = GetEnmWaveInfo(wave);
        float hpMul = waveInfo.hpMul;
        if (waveInfo.ovrdValMultiplier)
            hpMul = waveInfo.hpMul;
        else
        {
            if (lateGameWave > 0 && wave >= lateGameWave)
                hpMul = lateGameHpCurve.Evaluate(wave);
            else
                hpMul = hpMulCurve.Evaluate(wave);
        }
        if (extraHpCurve != null && extraHpCurve.Evaluate(wave) > 0 && waveEnemyInfoList.Count >= wave && wave > 0)
            hpMul *= extraHpCurve.Evaluate(wave);
        return hpMul;
    }

    /// <summary>
    /// Mirrors GetHpMul with the attack curves, including the authored-range guard on
    /// extraAtkCurve.
    /// </summary>
    public float GetAtkMul(int wave)
    {
        var waveInfo = GetEnmWaveInfo(wave);
        float atkMul = waveInfo.atkMul;
        if (waveInfo.ovrdValMultiplier)
            atkMul = waveInfo.atkMul;
        else
        {
            if (lateGameWave > 0 && wave >= lateGameWave)
                atkMul = lateGameAtkCurve.Evaluate(wave);
            else
                atkMul = atkMulCurve.Evaluate(wave);
        }
        if (extraAtkCurve != null && extraAtkCurve.Evaluate(wave) > 0 && waveEnemyInfoList.Count >= wave && wave > 0)
            atkMul *= extraAtkCurve.Evaluate(wave);
        return atkMul;
    }

    /// <summary>
    /// The boss speed modifier only enters through the curve branch. Built records already carry it
    /// in spdMul.
    /// </summary>
    public float GetSpdMul(int wave)
    {
        var waveInfo = GetEnmWaveInfo(wave);
        float spdMul = waveInfo.spdMul;
        if (waveInfo.ovrdValMultiplier)
            spdMul = waveInfo.spdMul;
        else
        {
            if (GetBossWave(wave) && spdMulBossMod > 0)
                spdMul = spdMulCurve.Evaluate(wave) * spdMulBossMod;
            else
                spdMul = spdMulCurve.Evaluate(wave);
        }
        return spdMul;
    }


    public List<List<FMission.PropIdData>> GetRewardOptions(int waveIndex, bool bossWave)
    {
        // Without a GameManager, a TD scene manager or a current mission, callers get an empty
        // list. Otherwise the mission's selectionPoolIndex picks the preset from
        // waveSelectionPool.
        if (!GameManager.Instance || !GameManager.Instance.SceneManager_TD || GameManager.Instance.SceneManager_TD.currentMission == null)
            return new List<List<FMission.PropIdData>>();
        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        return waveSelectionPool[mission.selectionPoolIndex].GetRewardOptions(waveIndex, bossWave, 0);
    }
    /// <summary>
    /// A record with bossWave set but useBossEnmOnly also set does not count as a boss wave here.
    /// </summary>
    public bool GetBossWave(int waveIndex)
    {
        var waveInfo = GetEnmWaveInfo(waveIndex);
        bool bossWave = false;
        if (waveInfo.bossWave && !waveInfo.useBossEnmOnly)
            bossWave = true;
        return bossWave;
    }

    public WaveManager.FEnemyWaveInfo GetEnmWaveInfo(int wave)
    {
        // The authored list is one-based: wave 1 reads index 0. Waves at 0 or below, or past the
        // end of the list, are built from the curves.
        if (waveEnemyInfoList.Count >= wave && wave > 0)
        {
            return waveEnemyInfoList[wave - 1];
        }
        else
        {
            float hpMul = lateGameWave > 0 && wave >= lateGameWave ? lateGameHpCurve.Evaluate(wave) : hpMulCurve.Evaluate(wave);
            bool bossWave = false;
            // Wave 0 and negative waves are never boss waves, which also stops 0 % interval from
            // marking wave 0.
            if (wave <= 0)
                bossWave = false;
            else
                bossWave = bossWaveInterval != 0 && wave % bossWaveInterval == 0;
            // Only used to scale this record's prep time. For example, with bossWaveInterval 5,
            // wave 4's prep time is multiplied by bossWavePrepTimeMul.
            bool nxtWvBossWv = false;
            if (wave + 1 <= 0)
                nxtWvBossWv = false;
            else
                nxtWvBossWv = bossWaveInterval != 0 && (wave + 1) % bossWaveInterval == 0; ;

            if (extraHpCurve != null && extraHpCurve.Evaluate(wave) > 0)
                hpMul *= extraHpCurve.Evaluate(wave);
            float atkMul = lateGameWave > 0 && wave >= lateGameWave ? lateGameAtkCurve.Evaluate(wave) : atkMulCurve.Evaluate(wave);
            if (extraAtkCurve != null && extraAtkCurve.Evaluate(wave) > 0)
                atkMul *= extraAtkCurve.Evaluate(wave);
            float spdMul = spdMulCurve.Evaluate(wave);
            if (bossWave && spdMulBossMod > 0)
                spdMul *= spdMulBossMod;
            float nextWavePrepTime = this.nextWavePrepTime;
            if (nxtWvBossWv)
                nextWavePrepTime *= bossWavePrepTimeMul;
            int squadCount = (int)squadCountCurve.Evaluate(wave);
            if (bossWave && ovrdBossWaveCurve)
                squadCount = (int)squadCountCurveBossWv.Evaluate(wave);
            float bpDoublePsblt = doubleBpSqdPsbltCurve.Evaluate(wave);
            if (bossWave && ovrdBossWaveCurve)
                bpDoublePsblt = doubleBpSqdPsbltCurveBossWv.Evaluate(wave);
            float bpTriplePsblt = tripleBpSqdPsbltCurve.Evaluate(wave);
            if (bossWave && ovrdBossWaveCurve)
                bpTriplePsblt = tripleBpSqdPsbltCurveBossWv.Evaluate(wave);
            // ovrdValMultiplier is set so that GetHpMul, GetAtkMul and GetSpdMul take these
            // precomputed values instead of evaluating the curves again. The record is built fresh
            // on every call, so changes to it are not stored.
            return new WaveManager.FEnemyWaveInfo
            {
                squadCount = squadCount,
                bpDoublePsblt = bpDoublePsblt,
                bpTriplePsblt = bpTriplePsblt,
                hpMul = hpMul,
                atkMul = atkMul,
                spdMul = spdMul,
                ovrdValMultiplier = true,
                bossWave = bossWave,
                nextWavePrepTime = bossWave ? 999 : nextWavePrepTime,
                totalCoinNum = (int)coinCurve.Evaluate(wave),
            };
        }
    }

    /// <summary>
    /// Builds one wave's spawn info from preset by picking squadCount squads by BP, then attaches
    /// the multipliers, coin shares and timings from the getters above.
    /// </summary>
    public WaveManager.FSpawnInfo GenerateOneWave(EnemySquadPreset preset, int wave)
    {
        WaveManager.FEnemyWaveInfo waveInfo = GetEnmWaveInfo(wave);
        WaveManager.FSpawnInfo spawnInfo = new WaveManager.FSpawnInfo();
        List<WaveManager.FEnemySquadInfo> normalSquads = new List<WaveManager.FEnemySquadInfo>();
        List<WaveManager.FEnemySquadInfo> doubleBpSquads = null;
        List<WaveManager.FEnemySquadInfo> tripleBpSquads = null;
        float BPRange = 50;
        //Generate normal list
        var range = waveInfo.BaseBpRange;
        // These chances decide whether the double and triple lists are built at all. Those lists
        // use the final widened range, doubled and quadrupled: (50,250) gives 100–500 and
        // 200–1000.
        var doublePsblt = GetDoubleBpPsblt(wave);
        var triplePsblt = GetTripleBpPsblt(wave);
        // Widens the base range by 50 on each side before the first search, and keeps widening
        // until some squad matches. For example, base (100,200) searches (50,250), then (0,300),
        // and so on.
        while (normalSquads.Count <= 0)
        {
            range.x -= BPRange;
            range.y += BPRange;
            normalSquads = preset.enemySquadList.FindAll((WaveManager.FEnemySquadInfo s) => s.BP >= range.x && s.BP <= range.y);
        }

        //Generate double list
        if (doublePsblt > 0)
            doubleBpSquads = preset.enemySquadList.FindAll((WaveManager.FEnemySquadInfo s) => s.BP >= range.x * 2 && s.BP <= range.y * 2);
        //Generate triple list
        if (triplePsblt > 0)
            tripleBpSquads = preset.enemySquadList.FindAll((WaveManager.FEnemySquadInfo s) => s.BP >= range.x * 4 && s.BP <= range.y * 4);

        // The coin total follows the same rule as GetTotalCoin: the authored ovrdCoin value, or
        // else the truncated coin curve.
        int coin = (int)coinCurve.Evaluate(wave);
        if (waveInfo.ovrdCoin)
            coin = waveInfo.totalCoinNum;
        var squadCount = GetSquadCount(wave);
        for (int i = 0; i < squadCount; i++)
        {
            WaveManager.FEnemySquadInfo squadPick = new WaveManager.FEnemySquadInfo();
            // These rolls use the record's chances and only apply when no WaveManager instance
            // exists. Otherwise PseudoRandomManager decides, using the getter values and keys
            // derived from the manager's instance ID; for example, ID 7 gives key 68 for double
            // and 67 for triple.
            var randomIsDouble = Random.value < waveInfo.bpDoublePsblt;
            var randomIsTriple = Random.value < waveInfo.bpTriplePsblt;
            WaveManager.FEnemySquadInfo tmpSquad = new();

            if (WaveManager.Instance != null)
            {
                int doublePsbltIdx = (WaveManager.Instance.GetInstanceID() * 10) - 2;
                int triplePsbltIdx = (WaveManager.Instance.GetInstanceID() * 10) - 3;
                randomIsDouble = PseudoRandomManager.GetPseudoResult(doublePsbltIdx, doublePsblt);
                randomIsTriple = PseudoRandomManager.GetPseudoResult(triplePsbltIdx, triplePsblt);
            }

            // Triple takes priority over double. Either one falls back to the normal list when its
            // list is missing or empty, or when its roll failed.
            if (tripleBpSquads != null && tripleBpSquads.Count > 0 && randomIsTriple)
                tmpSquad = tripleBpSquads.RandomItem();
            else if (doubleBpSquads != null && doubleBpSquads.Count > 0 && randomIsDouble)
                tmpSquad = doubleBpSquads.RandomItem();
            else
                tmpSquad = normalSquads.RandomItem();


            squadPick.enemies = tmpSquad.enemies;
            squadPick.interval = tmpSquad.interval;
            // Dividing by the wave's spdMul shrinks the interval; for example, 2 with spdMul 1.25
            // becomes 1.6.
            squadPick.interval /= waveInfo.spdMul;
            float coinAvg = (float)coin / squadCount;
            // Each squad gets the average share, rounded up with a probability equal to its
            // fractional part, and at least 1. For example, 10 coins over 4 squads gives 3 half
            // the time and 2 otherwise, about 10 in total.
            squadPick.coinNum = Mathf.Max(1, Random.value < coinAvg - Mathf.Floor(coinAvg) ? Mathf.CeilToInt(coinAvg) : Mathf.FloorToInt(coinAvg));
            squadPick.nxtInterval = tmpSquad.nxtInterval;
            // On boss waves with a positive spdMulBossMod, nxtInterval is divided by it as well.
            if (GetBossWave(wave))
            {
                if (spdMulBossMod > 0)
                    squadPick.nxtInterval /= spdMulBossMod;
            }
            spawnInfo.spawnList.Add(squadPick);
        }
        // Sorted by ascending BP, so the list order no longer reflects the order in which squads
        // were picked.
        spawnInfo.spawnList.Sort((WaveManager.FEnemySquadInfo a, WaveManager.FEnemySquadInfo b) => a.BP.CompareTo(b.BP));
        spawnInfo.hpMul = GetHpMul(wave);
        spawnInfo.atkMul = GetAtkMul(wave);
        spawnInfo.spdMul = GetSpdMul(wave);
        spawnInfo.nextWaveDelay = GetNextWaveBtnDelay(wave);
        spawnInfo.nextWaveCountDownDelay = nextWaveCountDownDelay;
        spawnInfo.nextWavePrepTime = GetNextWavePrepTime(wave);
        // An authored ovrdInterval replaces the shared countdown delay with the wave's own value.
        if (waveInfo.ovrdInterval)
            spawnInfo.nextWaveCountDownDelay = waveInfo.nextWaveCountDownDelay;
        return spawnInfo;
    }
}

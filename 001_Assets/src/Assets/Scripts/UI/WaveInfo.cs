/*
 * Drives the wave header of a tower-defense mission: a localized wave label, a progress bar with
 * boss-wave markers, an enemy count and a boss indicator button. The first instance to wake
 * registers itself in the static instance field used by the static helpers. Start subscribes the
 * refresh methods to WaveManager and GameEvent notifications, OnDestroy removes them, and Update
 * also repolls the bar periodically. Clicking toggles status between 0, where the bar blends squad
 * and wave progress, and 1, where it shows the remaining share of hit points across the waves in
 * play.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using FilterSystem;
using TEngine;
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine.EventSystems;
using Framework.Language;

public class WaveInfo : MonoBehaviour, IPointerClickHandler
{
    #region 引用

    BossIndicateBtn bossIndicator;

    RectTransform rectTransform;

    #endregion
    public static WaveInfo instance;

    public Text waveText;

    #region SliderBar

    public GameObject slider;

    public RectTransform sliderBar;

    public Text sliderBarText;

    public RectTransform bossHint;

    /// <summary>
    /// Boss-wave markers spawned by RefreshBossIndicator; they are despawned and rebuilt on every
    /// refresh.
    /// </summary>
    List<Transform> _bossHintList = new List<Transform>();

    int _status;

    /// <summary>
    /// 0: 展示当前波的进度
    /// 1: 展示后续波伤害累计的进度
    /// </summary>
    public int status { get => _status; set { _status = value; ChangeState(); } }

    #endregion

    /// <summary>
    /// False when no WaveInfo has registered itself; otherwise mirrors whether the boss indicator
    /// object is active.
    /// </summary>
    public static bool ShowBossIndicator => instance == null ? false : instance.bossIndicator.gameObject.activeSelf;

    /// <summary>
    /// Never below 1, so the label reads wave 1 before any wave count is reported.
    /// </summary>
    public int LastWave => Mathf.Max(1, WaveManager.Instance.WaveCount);

    void Awake()
    {
        // Only the first WaveInfo to wake becomes instance; later ones still run, but the static
        // helpers never see them.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.LogWarning("has more than one WaveInfo instance, may cause unexpected error.");
        }
        if (!bossIndicator)
        {
            bossIndicator = GetComponentInChildren<BossIndicateBtn>(true);
        }
        if (!rectTransform)
        {
            rectTransform = GetComponent<RectTransform>();
        }
    }

    protected void Start()
    {
        WaveManager.Instance.OnClearEnemyOfWave += RefreshWaveInfo;
        // Draws the label once right away; RefreshWaveInfo ignores its int argument.
        RefreshWaveInfo(0); 

        WaveManager.Instance.OnClearEnemyOfWave += UpdateSliderBar;

        // These sources call the parameterless overload, which forwards to RefreshWaveInfo(1).
        WaveManager.Instance.OnEnterNight += RefreshWaveInfo;
        GameEvent.AddEventListener(EventIds.event_selectEnemyEnd, RefreshWaveInfo);

        GameEvent.AddEventListener(EventIds.event_changeLanguage, ChangeState);
    }

    void RefreshWaveInfo()
    {
        RefreshWaveInfo(1);
    }

    void Update()
    {
        // Limits polling to frames where fixedFrameCount is a multiple of 33, in addition to the
        // refresh on each wave clear.
        if (GameManager.Instance.fixedFrameCount % 33 == 0)
        {
            UpdateSliderBar(0);
        }
    }

    void OnDestroy()
    {
        WaveManager.Instance.OnClearEnemyOfWave -= RefreshWaveInfo;
        WaveManager.Instance.OnClearEnemyOfWave -= UpdateSliderBar;
        WaveManager.Instance.OnEnterNight -= RefreshWaveInfo;

        GameEvent.RemoveEventListener(EventIds.event_selectEnemyEnd, RefreshWaveInfo);
        GameEvent.RemoveEventListener(EventIds.event_changeLanguage, ChangeState);
    }

    /// <summary>
    /// Status 0 goes to the squad and wave blend; any other value goes to the hit-point view.
    /// </summary>
    void UpdateSliderBar(int a)
    {
        if (status == 0)
        {
            UpdateSliderBar1(a);
            return;
        }
        UpdateSliderBar2(a);
    }


    void UpdateSliderBar1(int a)
    {
        if (GameManager.Instance.SceneManager_TD == null || !slider.activeSelf) { return; }

        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        if (mission == null)
        { return; }

        // Infinity missions hide the slider, and because both bar updaters return early while it
        // is inactive, the bar stays hidden afterwards.
        if (mission.missionType == EMissionType.infinity)
        {
            UpdateSliderBarForIfnt();
            return;
        }

        UpdateSliderBarForEncounter();
    }

    void UpdateSliderBarForEncounter()
    {
        float animTime = 0.8f;

        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        if (mission == null || mission.selectedLevelPreset == null) { return; }
        var list = mission.selectedLevelPreset.waveEnemyInfoList;
        float allSquadCount = list.Sum(d => d.squadCount);
        float enemyUsed = 0;
        float waveCounter = 0;
        // Waves are 1-based. Waves below truelyCleared count as cleared, waves from it up to
        // WaveCount count as in progress, and later waves add nothing.
        int truelyCleared = WaveManager.Instance.ClearedWaveCount + 1;
        int lastWave = WaveManager.Instance.WaveCount;

        for (int i = 1; i <= mission.TotalWaveCount; i++)
        {
            if (i < truelyCleared)
            {
                // cleared
                enemyUsed += mission.selectedLevelPreset.GetSquadCount(i);
                waveCounter += 1;
            }
            else
            {
                // An in-progress wave counts only if its first spawner has an EnemySpawner; it
                // then adds the unspent share (1 - ProgressPctg) of its squads and of one wave.
                if (i <= lastWave)
                {
                    // in progress
                    if (WaveManager.Instance.WaveSpawnerDict.ContainsKey(i) && WaveManager.Instance.WaveSpawnerDict[i] != null && WaveManager.Instance.WaveSpawnerDict[i].Count > 0 && WaveManager.Instance.WaveSpawnerDict[i][0] != null && WaveManager.Instance.WaveSpawnerDict[i][0].TryGetComponent<EnemySpawner>(out var enemySpawner))
                    {
                        enemyUsed += list[i - 1].squadCount * (1 - enemySpawner.ProgressPctg);
                        waveCounter += (1 - enemySpawner.ProgressPctg);
                    }
                }
            }
        }
        enemyUsed = Mathf.Clamp(enemyUsed, 0, allSquadCount);
        waveCounter = Mathf.Clamp(waveCounter, 0, mission.TotalWaveCount);

        Vector3 enemyProgress = sliderBar.localScale;
        enemyProgress.x = allSquadCount > 0 ? enemyUsed / allSquadCount : 0;
        Vector3 waveProgress = sliderBar.localScale;
        waveProgress.x = mission.TotalWaveCount > 0 ? waveCounter / mission.TotalWaveCount : 0;

        // A Lerp weight of 0.8 gives the wave fraction 80% and the squad fraction 20%, and only x
        // differs between the two vectors. Example: 10 waves of 5 squads, 3 cleared and wave 4 at
        // ProgressPctg 0.5 gives 17.5/50 = 0.35 and 3.5/10 = 0.35, so x = 0.35.
        sliderBar.localScale = Vector3.Lerp(enemyProgress, waveProgress, animTime);

        // Refreshes the counters read by UpdateEnemyText for waves from truelyCleared up to the
        // lower of WaveCount and waveData.Count; the text itself is not redrawn here.
        totalEnemyNum = 0;
        killEnemyNum = 0;
        for (int i = truelyCleared; i <= Mathf.Min(lastWave, mission.waveData.Count); i++)
        {
            totalEnemyNum += mission.waveData[i - 1].totalEnemyNum;
            int thisWaveDead = WaveManager.Instance.WaveDeadNumDict.TryGet(i);
            killEnemyNum += thisWaveDead;
        }
    }


    void UpdateSliderBarForIfnt()
    {
        slider.SetActive(false);
    }


    void UpdateSliderBar2(int a)
    {
        if (GameManager.Instance.SceneManager_TD == null || !slider.activeSelf) { return; }

        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        if (mission == null)
        { return; }
        int truelyCleared = WaveManager.Instance.ClearedWaveCount + 1;
        int lastWave = LastWave;

        // Taken when waveData has no entry for the next uncleared wave or that wave has no
        // enemies. The count then shows zero remaining, and the bar ends with x = 0 and y and z at
        // 1.
        if (mission.waveData.Count <= truelyCleared - 1 || mission.waveData[truelyCleared - 1].totalEnemyNum <= 0)
        {
            // 已经打完所有wave了
            sliderBar.localScale = Vector3.one;

            sliderBarText.gameObject.SetActive(false);
            killEnemyNum = totalEnemyNum;
            // 尚未开始下一波
            var emptyScale = sliderBar.localScale;
            emptyScale.x = 0;
            sliderBar.localScale = emptyScale;
            UpdateEnemyText();
            return;
        }

        totalEnemyNum = 0;
        killEnemyNum = 0;
        sliderBarText.gameObject.SetActive(false);
        float totalEnemyHp = 0;

        // Sums full hit points, enemy totals and recorded deaths from the next uncleared wave up
        // to LastWave; waveData must hold at least LastWave entries.
        for (int i = truelyCleared; i <= lastWave; i++)
        {
            // 满状态+还没生成出来的怪物的血量
            totalEnemyHp += mission.waveData[i - 1].totalEnemyHp;
            totalEnemyNum += mission.waveData[i - 1].totalEnemyNum;
            int thisWaveDead = WaveManager.Instance.WaveDeadNumDict.TryGet(i);
            killEnemyNum += thisWaveDead;
        }

        float killedEnemyHp = 0;

        // CalcDmg gives the hit points already removed from each wave, so this is damage dealt,
        // measured against totalEnemyHp.
        for (int i = truelyCleared; i <= lastWave; i++)
        {
            killedEnemyHp += CalcDmg(i);
        }

        killedEnemyHp = Mathf.Clamp(killedEnemyHp, 0, totalEnemyHp);

        killEnemyNum = Mathf.Clamp(killEnemyNum, 0, totalEnemyNum);
        var barScale = sliderBar.localScale;
        // x is the remaining share of hit points: 1000 total with 250 dealt gives 0.75. A zero
        // total leaves x unchanged.
        if (totalEnemyHp > 0)
        {
            barScale.x = (totalEnemyHp - killedEnemyHp) / totalEnemyHp;
        }
        sliderBar.localScale = barScale;
        UpdateEnemyText();
    }
    private void UpdateEnemyText()
    {
        if (waveText)
        {
            // Lang.T gets a fallback template. The count shown is remaining over total and never
            // negative: 12 total with 5 killed shows 7/12.
            string textContent = Lang.T("UI/Wave/CurrentEnemyNum", "当前敌人：{0}/{1}");
            waveText.text = string.Format(textContent, Mathf.Max(0, totalEnemyNum - killEnemyNum), totalEnemyNum);
        }
    }
    /// <summary>
    /// Totals the damage already dealt to one wave's tracked enemies and bosses, scaled by the
    /// wave's hp multipliers; returns 0 when WaveManager tracks neither list for that wave.
    /// </summary>
    float CalcDmg(int wave)
    {
        float num = 0f;
        var wmgr = WaveManager.Instance;
        var scene = GameManager.Instance.SceneManager_TD;
        if (!wmgr.WaveEnemyBySpawnerDict.ContainsKey(wave) && !wmgr.WaveBossBySpawnerDict.ContainsKey(wave))
        {
            return 0f;
        }

        float allEnemyHp = 0;
        float allBossHp = 0;
        int bossCount = wmgr.WaveBossBySpawnerDict.ContainsKey(wave) && wmgr.WaveBossBySpawnerDict[wave] != null ? wmgr.WaveBossBySpawnerDict[wave].Count : 0;
        int enemyCount = wmgr.WaveEnemyBySpawnerDict.ContainsKey(wave) && wmgr.WaveEnemyBySpawnerDict[wave] != null ? wmgr.WaveEnemyBySpawnerDict[wave].Count : 0;
        // One pass covers both lists: indexes below enemyCount read the enemy list, and the rest
        // read the boss list offset by enemyCount.
        for (int i = 0; i < enemyCount + bossCount; i++)
        {
            bool isEnemy = i < enemyCount;
            Transform enm = null;
            if (isEnemy)
            {
                enm = wmgr.WaveEnemyBySpawnerDict[wave][i];
            }
            else
            {
                enm = wmgr.WaveBossBySpawnerDict[wave][i - enemyCount];
            }


            if (enm.TryGetComponent<HPComponent>(out var hpComp))
            {
                // An entry that is inactive in the hierarchy, or recorded under another wave,
                // counts as fully depleted: its whole MaxHP plus the shield share MaxHP *
                // ShieldPoint / 10.
                bool unstoped = !enm.gameObject.activeInHierarchy || (wmgr.EnemyWaveDict.ContainsKey(enm) && wmgr.EnemyWaveDict[enm] != wave);
                // sameCount is how often this transform appears in the enemy list, and it is
                // checked for bosses too. Entries without an HPComponent add nothing.
                int sameCount = enemyCount > 0 ? wmgr.WaveEnemyBySpawnerDict[wave].Count(e => e == enm) : 0;
                if (unstoped)
                {
                    if (isEnemy)
                    {
                        allEnemyHp += hpComp.MaxHP;
                        allEnemyHp += hpComp.MaxHP * (hpComp.ShieldPoint / 10f);
                    }
                    else
                    {
                        allBossHp += hpComp.MaxHP;
                        allBossHp += hpComp.MaxHP * (hpComp.ShieldPoint / 10f);
                    }
                }
                else if (sameCount > 1)
                {
                    // 合并怪物
                    if (isEnemy)
                    {
                        // Each of the sameCount entries adds 1/sameCount of the loss, so together
                        // they add MaxHP * (sameCount - HP fraction). Example: sameCount 3 at half
                        // health adds 2.5/3 three times, for 2.5 * MaxHP.
                        allEnemyHp += hpComp.MaxHP * (sameCount - hpComp.GetHPPctg()) / sameCount;
                        allEnemyHp += hpComp.MaxHP * (hpComp.ShieldPoint / 10f) * (sameCount - hpComp.GetShieldPctg()) / sameCount;
                    }
                    else
                    {
                        allBossHp += hpComp.MaxHP * (sameCount - hpComp.GetHPPctg()) / sameCount;
                        allBossHp += hpComp.MaxHP * (hpComp.ShieldPoint / 10f) * (sameCount - hpComp.GetShieldPctg()) / sameCount;
                    }
                }
                else
                {
                    if (isEnemy)
                    {
                        allEnemyHp += hpComp.MaxHP * (1 - hpComp.GetHPPctg());
                        allEnemyHp += hpComp.MaxHP * (hpComp.ShieldPoint / 10f) * (1 - hpComp.GetShieldPctg());
                    }
                    else
                    {
                        allBossHp += hpComp.MaxHP * (1 - hpComp.GetHPPctg());
                        allBossHp += hpComp.MaxHP * (hpComp.ShieldPoint / 10f) * (1 - hpComp.GetShieldPctg());
                    }
                }

            }
        }
        // Enemy damage is scaled by spawnInfo.hpMul. Boss damage is scaled only when the wave has
        // bossSpawnInfo and is left unscaled otherwise.
        allEnemyHp *= scene.currentMission.waveData[wave - 1].spawnInfo.hpMul;
        if (scene.currentMission.waveData[wave - 1].bossSpawnInfo != null)
        {
            allBossHp *= scene.currentMission.waveData[wave - 1].bossSpawnInfo.hpMul;
        }
        num += allEnemyHp;
        num += allBossHp;
        return num;
    }

    void RefreshWaveInfo(int value)
    {
        // The label is written only in status 0, while the boss indicator below is refreshed in
        // either status.
        if (waveText && status == 0)
        {
            string keyText = I2.Loc.LocalizationManager.GetTranslation("UI/Wave/Wave");
            FMission currentMission = GameManager.Instance.SceneManager_TD.currentMission;
            // Totals of 999 or more show only the current wave number; below that the label reads
            // current/total, e.g. 3/10.
            if (currentMission != null && currentMission.TotalWaveCount < 999f)
            {
                string waveProgress = $"{LastWave}/{currentMission.TotalWaveCount}";
                keyText = string.Format(keyText, waveProgress);
            }
            else
            {
                keyText = string.Format(keyText, LastWave);
            }
            waveText.text = keyText;
        }

        RefreshBossIndicator();
    }

    public void RefreshBossIndicator()
    {
        float animTime = 0.8f;

        var mission = GameManager.Instance.SceneManager_TD.currentMission;
        if (mission == null || mission.selectedLevelPreset == null) { return; }
        var preset = mission.selectedLevelPreset;

        // Clears the markers from the previous refresh before rebuilding them.
        _bossHintList.ForEach(t => GameManager.Instance.Despawn(t, 0));
        _bossHintList.Clear();

        if (status == 0)
        {
            float allSquadCount = preset.waveEnemyInfoList.Sum(d => d.squadCount);
            float enemyUsed = 0;
            float waveCounter = 0;
            for (int i = 0; i < preset.waveEnemyInfoList.Count; i++)
            {
                var info = preset.waveEnemyInfoList[i];
                // A marker is made for each boss wave not yet cleared. It pulses between scale 1
                // and 2 once the wave has been reached and otherwise stays at scale 1, with DOKill
                // stopping any tween left on the spawned object.
                if (preset.GetBossWave(i + 1) && i + 1 > WaveManager.Instance.ClearedWaveCount)
                {
                    var v = GameManager.Instance.Spawn(bossHint.gameObject, bossHint.parent);
                    v.rotation = Quaternion.identity;
                    v.localPosition = Vector3.zero;
                    v.gameObject.SetActive(true);
                    if (WaveManager.Instance.WaveCount >= i + 1)
                    {
                        v.DOScale(2f * Vector3.one, 0.7f).SetLoops(-1, LoopType.Yoyo);
                    }
                    else
                    {
                        v.DOKill();
                        v.transform.localScale = Vector3.one;
                    }
                    _bossHintList.Add(v);
                    // Places the marker with the same 20/80 blend as the bar, using the squads
                    // before this wave and the waves before it plus half a wave. Example: 10 waves
                    // of 5 squads with a boss on wave 5 blends 0.4 and 0.45 to 0.44.
                    float seg1 = enemyUsed / allSquadCount;
                    float seg2 = waveCounter / mission.TotalWaveCount + 0.5f / mission.TotalWaveCount;
                    float progress = Mathf.Lerp(seg1, seg2, animTime);
                    // Equal min and max anchors pin the marker to a point at that fraction of the
                    // parent's width, vertically centered.
                    v.GetComponent<RectTransform>().anchorMin = new Vector2(progress, 0.5f);
                    v.GetComponent<RectTransform>().anchorMax = new Vector2(progress, 0.5f);
                    v.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

                }
                enemyUsed += info.squadCount;
                waveCounter += 1;
            }
        }

        // Hidden first, then shown only when NextAvailPair for LastWave returns a positive key.
        bossIndicator.gameObject.SetActive(false);

        if (bossIndicator && preset.wavePssbleBossSpawnInfo.Count > 0)
        {
            var everyBoss = preset.wavePssbleBossSpawnInfo.NextAvailPair(LastWave);
            if (everyBoss.Key > 0)
            {
                bossIndicator.SetupBtn(everyBoss);
                bossIndicator.gameObject.SetActive(true);
            }
        }
    }

    private void ChangeState()
    {
        // Each status has its own bar tint. This method is also the language-change handler, so it
        // re-localizes the label and redraws the bar.
        sliderBar.GetComponent<Image>().color = status == 0
            ? new Color(0.396f, 0.750f, 0.750f)
            : new Color(0.976f, 0.459f, 0.514f);
        RefreshWaveInfo();
        UpdateSliderBar(0);
    }

    /// <summary>
    /// Enemy count and kills for the waves in play; both bar updaters write them and
    /// UpdateEnemyText reads them.
    /// </summary>
    int totalEnemyNum;
    int killEnemyNum;

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks are ignored in infinity missions; otherwise they alternate 0 and 1, and the
        // status setter redraws.
        if(GameManager.Instance.SceneManager_TD.currentMission.missionType != EMissionType.infinity)
        status = (status + 1) % 2;
    }

    /// <summary>
    /// Requires instance to be set and the indicator to have a child named detailPanel.
    /// </summary>
    public static bool ShowDetailPanel => instance.bossIndicator.transform.Find("detailPanel").gameObject.activeSelf;
    public static RectTransform BossIndicatorRect => instance.bossIndicator.GetComponent<RectTransform>();
}

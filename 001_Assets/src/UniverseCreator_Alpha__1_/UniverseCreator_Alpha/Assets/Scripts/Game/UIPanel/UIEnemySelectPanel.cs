/*
 * Lets the player choose one of several enemy-squad options for a group of upcoming waves. Each
 * option shows its enemies, rewards, curse and reroll button. OnActivate takes the wave index list
 * and an optional close flag, gathers the j-th squad, boss and reward entry of every related wave
 * into option j, and fills one reused child of contentPanel per option. Confirming an option calls
 * OnBtnClick, which trims each related wave's lists in the current mission down to that option and
 * adds its curse. RefreshOption rerolls the first wave's rewards and runs OnActivate again. While
 * shown, the game is paused and player interaction is off; OnDeactivateComplete undoes both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Factory;
using I2.Loc;
using MEC;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

public class UIEnemySelectPanel : UIPanel
{
    public static string path = "Assets/Prefabs/UI/TowerDefenseUI/UIEnemySelectPanel.prefab";
    public Text titleTxt;
    public RectTransform content;
    public RectTransform contentPanel;
    
    public RectTransform panelBtnInfo;
    public RectTransform btnInfoEnemyInfo;
    public Text enemyInfoNameTxt;
    public AvoidPunctuationText enemyInfoInfoTxt;

    public RectTransform btnInfoEmyImgs;
    public RectTransform emyImgsImg;
    public Image imgDetailPanelImg;
    public AvoidPunctuationText detailPanelNameTxt0;
    public AvoidPunctuationText detailPanelInfoTxt0;

    public RectTransform emyImgsImg1;
    public Image img1DetailPanelImg;
    public AvoidPunctuationText detailPanelNameTxt1;
    public AvoidPunctuationText detailPanelInfoTxt1;

    public RectTransform btnInfoTitle;
    public Text titleNameTxt;

    public RectTransform btnInfoRewards;
    public Image btnInfoEliteIcon;
    public RectTransform btnInfoDetail;
    public ScrollableText detailText;
    public RectTransform btnInfoBtn1;
    public RectTransform btn1TextTsf;
    /// <summary>
    /// Wave indices this selection covers. The first entry sets the option count, the curse list
    /// and the level-2 check. The last entry is compared with TotalWaveCount.
    /// </summary>
    List<int> relatedWave;
    /// <summary>
    /// Set from the second activation argument. While false, the close button does nothing.
    /// </summary>
    protected bool bClicked = false;
    /// <summary>
    /// Rerolls used. It is set to 0 only in Start, so it carries across activations.
    /// </summary>
    protected int refreshCount;

    protected override void Start()
    {
        base.Start();
        transform.Find("closeBtn").GetComponent<Button>().onClick.AddListener(OnClickBgBtn);
        refreshCount = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        transform.Find("closeBtn").GetComponent<Button>().onClick.RemoveListener(OnClickBgBtn);
    }

    /// <summary>
    /// Closing works only when bClicked is true. It kills the pending begin-next-wave coroutine, on
    /// the infinity scene manager or on WaveManager, and stores a fresh default handle.
    /// </summary>
    private void OnClickBgBtn()
    {
        if (!bClicked) return;
        var sceneMana = GameManager.Instance.SceneManager_TD;
        SetActive(false);
        if (sceneMana.MissionType == EMissionType.infinity || sceneMana is SceneManagerInfinity) {
            Timing.KillCoroutines((sceneMana as SceneManagerInfinity).beginNextWaveCoroutineHandler);
            (sceneMana as SceneManagerInfinity).beginNextWaveCoroutineHandler = new();
        } else {
            Timing.KillCoroutines(WaveManager.Instance.beginNextWaveCoroutineHandler);
            WaveManager.Instance.beginNextWaveCoroutineHandler = new();
        }
    }

    public override void OnActivate(params object[] objs)
    {
        var gm = GameManager.Instance;
        var m = gm.SceneManager_TD.currentMission;
        var preset = m.selectedLevelPreset;
        if (objs.Length >= 1) {
            // objs[0] must be a List<int>; any other type leaves null here.
            var waveInfo = (objs[0] as List<int>);
            if(relatedWave == null || !relatedWave.Identical(waveInfo))
                relatedWave = waveInfo;
        }
        // The second argument must be a bool, or the cast throws.
        if (objs.Length >= 2) bClicked = (bool)objs[1];
        base.OnActivate(objs);

        var preSpawnInfos = new List<List<WaveManager.FSpawnInfo>>();
        var partSquads = new List<List<EnemySquadPreset>>();
        var allRewards = new List<List<FMission.PropIdData>>();

        // 敌方详情
        for (var j = 0; j < m.waveSelectSquadDict[relatedWave[0]].Count; ++j)
        {
            // The option count equals the squad count of relatedWave[0]. Option j takes entry j
            // from every related wave that has one. Example: for waves [3,4] with two squads each,
            // option 0 gets squads [3][0] and [4][0].
            preSpawnInfos.AddNew(new List<WaveManager.FSpawnInfo>());
            partSquads.AddNew(new List<EnemySquadPreset>());
            allRewards.AddNew(new List<FMission.PropIdData>());

            foreach (var i in relatedWave)
            {
                if (m.waveSelectSquadDict[i].Count > j)
                    partSquads[j].Add(m.waveSelectSquadDict[i][j]);
                if (m.waveSelectBossDict[i].Count > j)
                    preSpawnInfos[j].AddNew(m.waveSelectBossDict[i][j]);
                if (m.waveSelectRewardsDict[i].Count > j)
                    allRewards[j].AddRange(m.waveSelectRewardsDict[i][j]);
            }
        }

        // When the last related wave is at or beyond TotalWaveCount, the title reads as the last
        // wave and the option outline is set to width 5 further down.
        if (relatedWave.Last() >= m.TotalWaveCount) {
            titleTxt.text = LocalizationManager.GetTranslation("UI/Wave/LastWave");
        } else {
            titleTxt.text = LocalizationManager.GetTranslation("UI/Mission/EnemySelect");
        }

        contentPanel.DeactivateAllChild();

        for (var i = 0; i < partSquads.Count; i++)
        {
            // Option panels are reused. A new one is cloned from panelBtnInfo only when fewer
            // children exist than options.
            if (contentPanel.childCount <= i)
                gm.Spawn(panelBtnInfo.gameObject, contentPanel);

            var childBase = contentPanel.GetChild(i);

            var partSquad = partSquads[i];
            List<EPropId> enemyIds = new List<EPropId>();

            // Boss enemies come first: the first enemy of the first spawn group of each boss
            // entry. Squad x's enemy is then read at wave relatedWave[0] + x.
            if (preSpawnInfos.Count > i)
                foreach (var _ in preSpawnInfos[i]) enemyIds.AddNew(_.spawnList[0].enemies[0]);

            for (var x = 0; x < partSquad.Count; x++)
            {
                var preSquadInfo = m.waveEnemyDataDict[partSquad[x]][relatedWave[0] + x].spawnList[0].enemies[0];
                enemyIds.Add(preSquadInfo,1);
            }

            // More than six ids are collapsed to distinct ones.
            if (enemyIds.Count > 6)
                enemyIds = enemyIds.Distinct().ToList();

            //敌人图

            var enemyImgsPrs = childBase.GetChild(1);
            enemyImgsPrs.DeactivateAllChild();
            // 敌人数据
            var detailString = "";
            for (int ind = 0; ind < enemyIds.Count; ind++)
            {
                // Child 0 is the template for enemy images; more are cloned from it as needed.
                if (enemyImgsPrs.childCount <= ind)
                    gm.Spawn(enemyImgsPrs.GetChild(0).gameObject, enemyImgsPrs);
                var enemyImg = enemyImgsPrs.GetChild(ind);
                // When GetDoubleBpPsblt for the first wave is at least 0.9, the button shows the
                // level-2 variant of the enemy from GetCertainLvId.
                if (m.selectedLevelPreset.GetDoubleBpPsblt(relatedWave[0]) >= 0.9f)
                    SetupEnemyBtn(enemyImg, PropManager.GetCertainLvId(enemyIds[ind],2));
                else SetupEnemyBtn(enemyImg, enemyIds[ind]);

                var l = PropManager.GetProp(enemyIds[ind]).GetTranslatedName();
                var info = PropManager.GetProp(enemyIds[ind]).GetTranslatedInfoSim();
                // Builds one "name: info" line per enemy, joined by newlines with none after the
                // last.
                detailString = detailString + l + ": " + info;
                if (ind < enemyIds.Count - 1)
                    detailString += "\n";
            }
            childBase.GetChild(2).GetComponentInChildren<ScrollableText>().text = detailString;

            //奖励详情

            var rewardsPrs = childBase.GetChild(4);
            rewardsPrs.gameObject.SetActive(false);
            rewardsPrs.DeactivateAllChild();
            // Rewards show only when this option has entries, the scene does not hide wave
            // rewards, and enemyRewardSelectStat is above 0. Entries that are none or 0 are
            // skipped and leave their slot inactive.
            if (allRewards != null && allRewards.Count > i && allRewards[i] != null && allRewards[i].Count>0
                && !gm.SceneManager_TD.bHideWaveReward && GameManager.Instance.enemyRewardSelectStat.Value > 0)
            {
                for (int ind = 0; ind < allRewards[i].Count; ind++)
                {
                    var eId = allRewards[i][ind].propId;
                    var tId = allRewards[i][ind].teamId;
                    if (eId == EPropId.none)
                    {
                        continue;
                    }
                    if (eId == 0)
                    {
                        Debug.Log("bughere");
                        continue;
                    }
                    if (rewardsPrs.childCount <= ind)
                        gm.Spawn(rewardsPrs.GetChild(0).gameObject, rewardsPrs);
                    SetupRewardBtn(rewardsPrs.GetChild(ind), eId, tId);
                }

                rewardsPrs.gameObject.SetActive(true);
            }
            childBase.GetComponent<Outline>().OutlineWidth =
                relatedWave.Last() >= m.TotalWaveCount ? 5 : 0;

            //详情确认
            var confirmBtn = childBase.GetChild(6);
            // Listeners are cleared because panels are reused. The handler removes itself after
            // its first click, so an option cannot be confirmed twice.
            confirmBtn.GetComponent<Button>().onClick.RemoveAllListeners();
            confirmBtn.GetComponent<Button>().onClick.AddListener(() =>{
                OnBtnClick(childBase);
                confirmBtn.GetComponent<Button>().onClick.RemoveAllListeners();
            });

            var rerollBtn = childBase.GetChild(7);
            // Rerolls are allowed while refreshCount is below enemyRewardSelectStat - 1. For
            // example, a stat of 3 allows two rerolls.
            if (GameManager.Instance.enemyRewardSelectStat.Value > 1 &&
                refreshCount < GameManager.Instance.enemyRewardSelectStat.Value - 1)
            {
                rerollBtn.gameObject.SetActive(true);
                rerollBtn.GetComponent<Button>().onClick.RemoveAllListeners();
                rerollBtn.GetComponent<Button>().onClick.AddListener(() => {
                    RefreshOption();
                });
            }
            else
            {
                rerollBtn.gameObject.SetActive(false);
            }

            var curseTsf = childBase.GetChild(8);
            // Without a waveSelectionPool, OnActivate returns here. The remaining options, the
            // layout pass, disabling interaction and the pause are all skipped.
            if (preset.waveSelectionPool == null) {
                Debug.LogError("need add generalSelectionA to preset.waveSelectionPool ");
                return;
            }
            // Option i's curse is taken from the curse list of relatedWave[0].
            if (m.waveSelectCursesDict.ContainsKey(relatedWave[0]) &&
                i < m.waveSelectCursesDict[relatedWave[0]].Count) {
                var curse = m.waveSelectCursesDict[relatedWave[0]][i];
                curseTsf.GetChild(0).GetComponent<Image>().sprite = curse.icon;
                curseTsf.GetChild(1).GetComponent<Text>().text = curse.GetName();
                curseTsf.GetChild(2).GetComponent<Text>().text = curse.GetInfo();
                curseTsf.gameObject.SetActive(true);
            } else {
                curseTsf.gameObject.SetActive(false);
            }

            childBase.gameObject.SetActive(true);
        }

        // The content is rebuilt first so its height is current. That height is then copied to the
        // parent LayoutElement, and the parent is rebuilt with it.
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentPanel.GetComponent<RectTransform>());
        contentPanel.parent.GetComponent<LayoutElement>().preferredHeight =
            contentPanel.GetComponent<RectTransform>().sizeDelta.y;
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentPanel.parent.GetComponent<RectTransform>());

        // Turned back on in OnDeactivateComplete.
        PlayerController.Instance.canInteract = false;

        gm.GamePause("indiePanel");
    }

    protected override void OnDeactivateComplete()
    {
        base.OnDeactivateComplete();
        PlayerController.Instance.canInteract = true;
        GameManager.Instance.GameResume(false, "indiePanel");
    }

    void OnEnable() {
        DualKawaseBlurCommandBuffer.Register(this.gameObject);
    }
    void OnDisable() {
        DualKawaseBlurCommandBuffer.UnRegister(this.gameObject);
    }
    /// <summary>
    /// Copies the prop's skeleton data and skin, and takes the idle animation from its
    /// AIController. Clear then Initialize(true) rebuilds the graphic with the new data, and the
    /// PropBtn gets the id before GetComps is called.
    /// </summary>
    public void SetupEnemyBtn(Transform enemyImg, EPropId id) {
        var graphic = enemyImg.GetComponent<SkeletonGraphic>();
        var aIC = PropManager.GetProp(id);
        var eData = aIC.skeleAnim;
        graphic.skeletonDataAsset = eData.skeletonDataAsset;
        graphic.initialSkinName = eData.initialSkinName;
        graphic.startingAnimation = PropManager.GetProp(id).GetComponent<AIController>().IdleAnimName;

        graphic.Clear();
        graphic.Initialize(true);

        var limitId = id;
        var propBtn = enemyImg.GetComponent<PropBtn>();
        propBtn.id = limitId;
        propBtn.GetComps();
        
        enemyImg.gameObject.SetActive(true);
    }

    /// <summary>
    /// Fills a reward slot: child 0 hidden, child 1 the name, and child 2 the team image only when
    /// a teamId is given.
    /// </summary>
    public void SetupRewardBtn(Transform child, EPropId propId, ETeamId? teamId) {
        child.GetComponent<Image>().sprite = PropManager.GetProp(propId).Image;
        child.gameObject.SetActive(true);
        child.GetChild(0).gameObject.SetActive(false);
        child.GetChild(1).GetComponent<Text>().text = PropManager.GetProp(propId).GetTranslatedName();
        var childImg = child.GetChild(2).GetComponent<Image>();
        childImg.gameObject.SetActive(teamId.HasValue);
        if (teamId.HasValue)
            childImg.sprite = TeamManager.Instance.TeamPresetDict[teamId.Value].img;
    }

    /// <summary>
    /// The option's sibling index matches the j used when building it. Each related wave's squad
    /// list is replaced by a one-item list holding the chosen squad. Rewards and boss are narrowed
    /// the same way when present. The option's curse from the first wave is then added before the
    /// panel closes.
    /// </summary>
    public void OnBtnClick(Transform btn)
    {
        var gm = GameManager.Instance;
        var ind = btn.GetSiblingIndex();
        var m = gm.SceneManager_TD.currentMission;
        for (int i = 0; i < relatedWave.Count; i++)
        {
            var idx = relatedWave[i];
            var preset = m.waveSelectSquadDict[idx][ind];
            m.waveSelectSquadDict[idx] = new List<EnemySquadPreset>();
            m.waveSelectSquadDict[idx].Add(preset);

            //reward
            if (m.waveSelectRewardsDict.ContainsKey(idx) && m.waveSelectRewardsDict[idx].Count > ind)
            {
                var reward = m.waveSelectRewardsDict[idx][ind];
                m.waveSelectRewardsDict[idx] = new List<List<FMission.PropIdData>>();
                m.waveSelectRewardsDict[idx].Add(reward);
            }

            //boss
            if (m.waveSelectBossDict.TryGetValue(idx, out var preDataList) && preDataList.Count>0)
            {
                var bossPre = preDataList[ind];
                m.waveSelectBossDict[idx] = new List<WaveManager.FSpawnInfo> { bossPre };
            }
        }
        //curse
        if (m.waveSelectCursesDict.ContainsKey(relatedWave[0]) &&
            ind < m.waveSelectCursesDict[relatedWave[0]].Count) {
            var curse = m.waveSelectCursesDict[relatedWave[0]][ind];
            CurseManager.Instance.AddCurse(curse);
        }

        SetActive(false);
    }

    /// <summary>
    /// The reroll is counted before the empty check, so an early return still spends it. Only the
    /// rewards of relatedWave[0] are regenerated, using its boss wave. OnActivate then rebuilds the
    /// panel with the same arguments.
    /// </summary>
    public void RefreshOption()
    {
        refreshCount++;
        var m = GameManager.Instance.SceneManager_TD.currentMission;
        int waveind = relatedWave[0];
        if (m.waveSelectRewardsDict[relatedWave[0]].Count == 0)
            return;
        var boss = m.selectedLevelPreset.GetBossWave(waveind);
        var newOptions = m.selectedLevelPreset.GetRewardOptions(relatedWave[0], boss);
        m.waveSelectRewardsDict[relatedWave[0]] = newOptions;

        OnActivate(new object[] { relatedWave, bClicked });
    }
}

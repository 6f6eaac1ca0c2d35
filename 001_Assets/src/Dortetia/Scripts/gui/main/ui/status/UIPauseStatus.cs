/*
 * Fills a pause status view with team portraits, skill buttons, mission info, a cleared-wave
 * count, a level progress strip and a tabbed list of card and treasure buttons. Selecting a button
 * shows its details in DetailInfo. Init snapshots owned treasure buffs and card type info, then
 * EnterStatusPanel refreshes each section from those snapshots and the live managers. The
 * snapshots change only when Init runs again. Four switch flags decide which sections appear. List
 * buttons come from SetupPrepBtns, which reuses panel children and clones the first child when
 * more are needed, so each list panel needs one template child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Extensions;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIPauseStatus : MonoBehaviour
{
    [Header("Card and Treasure")]
    public Button treasureBtn;

    public Button cardBtn;
    public Transform cardPanel;
    public Transform treasurePanel;
    /// <summary>
    /// None keeps the snapshot's order. Damage sorts the cards by dmg, highest first.
    /// </summary>
    public CardSortType sortType;
    [Header("Team and Skill")]
    public Transform selectedTeamsList;
    public Transform skillPanel;
    public RectTransform teamTsf;
    public Image teamBg;
    [Header("Detail")]
    public DetailInfo detailInfo;
    [Header("Round")]
    public Text roundNum;
    [Header("Level")]
    public Transform lv;
    public Transform horizontalGroup;
    [Header("Mission")]
    public MissionInfoCmp missionInfoCmp;
    /// <summary>
    /// Snapshots taken in Init. The tab handlers rebuild their buttons from these lists, not from
    /// the managers.
    /// </summary>
    private List<FBuff> _buffList = new();
    private List<FCardTypeInfo> _cardTypeInfoList = new List<FCardTypeInfo>();

    /// <summary>
    /// Colors for lit and unlit level segments, followed by selected and unselected tab background
    /// and text colors.
    /// </summary>
    private Color _lvFinishColor = new(200f / 255f, 217f / 255f, 59f / 255f);
    private Color _lvUnFinishColor = new(1f, 1f, 1f);
    private Color _listTabSelectColor = new(236f / 255f, 1f, 69f / 255f);
    private Color _listTabUnSelectColor = new(0 / 255f, 0 / 255f, 0 / 255f);
    private Color _listTabTextSelectColor = new(16f / 255f, 18f / 255f, 4f / 255f);
    private Color _listTabTextUnSelectColor = new(218f / 255f, 215f / 255f, 207f / 255f);

    public enum CardSortType
    {
        /// <summary>
        /// 挨个显示
        /// </summary>
        None,

        /// <summary>
        /// 按伤害
        /// </summary>
        Damage
    }

    /// <summary>
    /// True only until the first ResumeShowCard runs, so only that first card list preselects and
    /// details its first card.
    /// </summary>
    private bool _showCardFirst = true;

    #region 状态面板

    /// <summary>
    /// Section toggles. When false, the matching section is hidden and its refresh is skipped.
    /// </summary>
    public bool teamAndSkillSwitch = true;
    public bool roundSwitch = true;
    public bool levelSwitch = true;
    public bool missionSwitch = true;

    /// <summary>
    /// Callbacks are removed before being added, so calling Init again does not stack duplicate
    /// listeners or event handlers.
    /// </summary>
    public void Init()
    {
        _buffList = BuffManager.Instance.OwnedTreasureBuff.ToList();
        _cardTypeInfoList = BuildManager.Instance.AllCardTypeInfo.Values.ToList();

        InitStatusPanel();
        RemoveStatusCallBack();
        AddStatusCallBack();
    }

    /// <summary>
    /// Unsubscribes so missionInfoCmp's events no longer reference this component after it is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        RemoveStatusCallBack();
    }

    public void InitStatusPanel()
    {
        missionInfoCmp.ShowMission();
        // 初始化面板
        EnterStatusPanel();
    }

    /// <summary>
    /// 进入状态面板，刷新数据
    /// </summary>
    public void EnterStatusPanel()
    {
        gameObject.SetActive(true);

        // The treasure tab appears only when the snapshot holds buffs. If BuffManager is absent,
        // the button keeps its current state.
        if (BuffManager.Instance)
        {
            // 宝物
            treasureBtn.gameObject.SetActive(_buffList.Count > 0);
        }

        SetTeamAndSkill();

        // 任务
        missionInfoCmp.gameObject.SetActive(missionSwitch);
        if (missionSwitch)
        {
            // In a TD scene the current mission is shown. Otherwise the first available mission is
            // shown. With neither, the mission info is left unchanged.
            if (GameManager.Instance.SceneManager_TD)
            {
                missionInfoCmp.UpdateMissionInfo(GameManager.Instance.SceneManager_TD.currentMission.advance,
                    GameManager.Instance.SceneManager_TD.currentMission.missionType);
            }
            else if (MissionManager.Instance.AvailMissionList.Count > 0)
            {
                missionInfoCmp.UpdateMissionInfo(MissionManager.Instance.AvailMissionList[0].advance
                    , MissionManager.Instance.AvailMissionList[0].missionType);
            }
        }

        // 波数
        UpdateRoundNum();

        UpdateLevel();
        ResumeShowCard();
    }

    /// <summary>
    /// The level strip appears only in a TD scene whose TotalLevel is 2. In that case the first
    /// child gets a localized term and is moved to y = 10.
    /// </summary>
    private void UpdateLevel()
    {
        lv.gameObject.SetActive(levelSwitch);
        if (!levelSwitch)
        {
            return;
        }
        
        // 等级
        if (GameManager.Instance.SceneManager_TD)
        {
            lv.gameObject.SetActive(true);
            // 如果不是口袋深渊,则隐藏
            if (GameManager.Instance.SceneManager_TD.TotalLevel != 2)
            {
                lv.gameObject.SetActive(false);
                return;
            }
            
            Transform childTransform = lv.GetChild(0);
            var localize = childTransform.GetComponent<Localize>();
            if (!localize)
            {
                localize = childTransform.gameObject.AddComponent<Localize>();
            }
            localize.Term = "UI/GamePause/EncounteringProgress";
            childTransform.localPosition = childTransform.localPosition.SetY(10);
            
            int curLevel = GameManager.Instance.SceneManager_TD.currentMission.Lv;
            // Level 1 lights 1 segment. Level 2 gives 1 + 3 = 4, which lights all four.
            // horizontalGroup needs at least four Image children.
            int curProgress = 1 + (curLevel - 1) * 3;
            for (int i = 0; i < 4; i++)
            {
                horizontalGroup.GetChild(i).GetComponent<Image>().color = i < curProgress ? _lvFinishColor : _lvUnFinishColor;
            }
        }
        else
        {
            lv.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The parent follows roundSwitch. Text is written only in a TD scene. Infinity missions show
    /// only the cleared count, while other missions show cleared/total, such as 3/10. Both forms
    /// are preceded by a newline and passed as the single format argument.
    /// </summary>
    private void UpdateRoundNum()
    {
        roundNum.transform.parent.gameObject.SetActive(roundSwitch);
        if (!roundSwitch)
        {
            return;
        }
        
        if (!GameManager.Instance ||
            !GameManager.Instance.SceneManager_TD)
        {
            return;
        }

        if (roundNum)
        {
            if (GameManager.Instance.SceneManager_TD.MissionType == EMissionType.infinity)
            {
                roundNum.text = string.Format(LocalizationManager.GetTranslation("UI/Mission/ClearedWave"),
                    $"{Environment.NewLine}" +
                    $"{WaveManager.Instance.ClearedWaveCount}");
            }
            else
            {
                roundNum.text = string.Format(LocalizationManager.GetTranslation("UI/Mission/ClearedWave"),
                    $"{Environment.NewLine}" +
                    $"{WaveManager.Instance.ClearedWaveCount}/" +
                    $"{GameManager.Instance.SceneManager_TD.currentMission.TotalWaveCount}");
            }
        }
    }

    /// <summary>
    /// 开启回调
    /// </summary>
    public void AddStatusCallBack()
    {
        // 集成面板中
        cardBtn.onClick.AddListener(ResumeShowCard);
        // Card and treasure tab clicks rebuild their lists through the handlers below. Mission
        // show and hide events slide the team block.
        treasureBtn.onClick.AddListener(ResumeShowTreasure);

        missionInfoCmp.OnShowMission += OnShowMissionInfo;
        missionInfoCmp.OnHideMission += OnHideMissionInfo;
    }
    /// <summary>
    /// 关闭回调
    /// </summary>
    public void RemoveStatusCallBack()
    {
        // 集成面板中
        cardBtn.onClick.RemoveAllListeners();
        // RemoveAllListeners clears every listener added from script to these buttons, not only
        // the two added here.
        treasureBtn.onClick.RemoveAllListeners();
        
        missionInfoCmp.OnShowMission -= OnShowMissionInfo;
        missionInfoCmp.OnHideMission -= OnHideMissionInfo;
    }
    #endregion
    
    public void OnShowMissionInfo()
    {
        var time = 0.5f;
        // DOKill(true) completes any running move first, so showing and hiding never fight.
        // SetUpdate(true) runs the tween on unscaled time, so it still moves when the game is
        // paused. The block goes to y 120 here and to y 45 on hide.
        teamTsf.DOKill(true);
        teamTsf.DOLocalMoveY(120,
                time,
                false)
            .SetEase(Ease.OutBack)
            .SetUpdate(true);
    }
    
    public void OnHideMissionInfo()
    {
        var time = 0.5f;
        teamTsf.DOKill(true);
        teamTsf.DOLocalMoveY(45,
                time,
                false)
            .SetEase(Ease.OutBack)
            .SetUpdate(true);
    }
    
    /// <summary>
    /// Setting outline width 0 unmarks a child, and the loop does this for every child. Children
    /// without an Outline are skipped.
    /// </summary>
    private void HideAllOutline(Transform panel)
    {
        for (int i = 0; i < panel.childCount; ++i)
        {
            Outline outline = panel.GetChild(i).GetComponent<Outline>();
            if (outline)
            {
                outline.OutlineWidth = 0;
            }
        }
    }

    /// <summary>
    /// Binds one child button per list item. T is the item type, and U is the component fetched
    /// from each child, which is cast to PropBtn. Each click clears outlines in both card and
    /// treasure panels, outlines the clicked button at width 5, punches its scale and shows the
    /// item's detail. Children beyond the list are left as they are, so callers deactivate them all
    /// first.
    /// </summary>
    public void SetupPrepBtns<T, U>(Transform panel, List<T> list, bool firstSign = false)
    {
        int count = 0;
        foreach (var id in list)
        {
            if (panel.childCount <= count)
            {
                // When the panel has fewer children than items, the first child is cloned as a
                // template. The clone's outline is cleared so it does not appear selected.
                var spawn = GameManager.Instance.Spawn(panel.GetChild(0).gameObject, panel);
                var spawnOutline = spawn.GetComponent<Outline>();
                if (spawnOutline)
                {
                    spawnOutline.OutlineWidth = 0;
                }
            }

            PropBtn btn = panel.GetChild(count).GetComponent<U>() as PropBtn;
            btn.transform.localScale = Vector3.one;
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() => {
                HideAllOutline(cardPanel);
                HideAllOutline(treasurePanel);

                var outline = btn.GetComponent<Outline>();
                if (outline)
                {
                    outline.OutlineWidth = 5;
                }
                btn.transform.DOPunchScale(Vector3.one * 0.1f, 0.1f, 10, 1f)
                    .SetUpdate(true)
                    .OnComplete(() =>
                    {
                        // Scale returns to exactly one after the punch. Setup also resets it, so a
                        // rebuilt button starts at normal size.
                        btn.transform.localScale = Vector3.one;
                    });
                ShowDetail(id);
            });
            btn.SetupBtn(id);

            // Activation waits until the next frame through UpdateEx.
            UpdateEx.NextFrameRun(() =>
            {
                btn.gameObject.SetActive(true);
            });

            count++;
        }

        // Outlines the first child. For cards this matches ResumeShowCard showing the details of
        // list[0].
        if (firstSign)
        {
            panel.GetChild(0).GetComponent<Outline>().OutlineWidth = 5;
        }
    }

    public void ShowDetail<T>(T obj)
    {
        detailInfo.ShowDetail(obj);
    }

    public void RefreshDetail()
    {
        detailInfo.Refresh();
    }

    public void SetSelectStyle(Image image, Text text, Color imgColor, Color textColor)
    {
        if (!image || !text)
        {
            return;
        }

        image.color = imgColor;
        text.color = textColor;
    }

    /// <summary>
    /// Team portraits reuse existing children without cloning, so selectedTeamsList needs at least
    /// as many children as selected teams. Team clicks clear the list outlines but do not outline
    /// themselves.
    /// </summary>
    private void SetTeamAndSkill()
    {
        skillPanel.parent.gameObject.SetActive(teamAndSkillSwitch);
        if (!teamAndSkillSwitch)
        {
            return;
        }
        
        selectedTeamsList.DeactivateAllChild();
        int tSCount = TeamManager.Instance.SelectedTeams.Count;
        for (int i = 0; i < tSCount; i++)
        {
            ETeamId id = TeamManager.Instance.SelectedTeams[i];
            Transform child = selectedTeamsList.GetChild(i);
            child.GetChild(0).GetComponent<Image>().sprite = TeamManager.Instance.TeamPresetDict[id].img;
            child.gameObject.SetActive(true);
            
            Button btn = child.GetChild(0).GetComponent<Button>();
            if (btn)
            {
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => {
                    HideAllOutline(cardPanel);
                    HideAllOutline(treasurePanel);

                    btn.transform.DOPunchScale(Vector3.one * 0.1f, 0.1f, 10, 1f)
                        .SetUpdate(true)
                        .OnComplete(() =>
                        {
                            btn.transform.localScale = Vector3.one;
                        });

                    ShowDetail(id);
                });
            }
        }

        if (SkillManager.Instance)
        {
            skillPanel.DeactivateAllChild();
            List<ESkillId> idList = SkillManager.Instance.SkillIdWithUpgradeNumDict.Keys.ToList();
            SetupPrepBtns<ESkillId, SkillPrepBtn>(skillPanel, idList);

            // The layout is rebuilt in the next frame's late update, after the skill buttons have
            // activated and can affect sizes.
            UpdateEx.NextFrameRun(() => {
                teamTsf.transform.ForceChildLayoutUpdates(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(teamTsf.rectTransform());
            }, UpdateEx.UpdateType.Late);
        }
        
        // With no selected teams, the team and skill block is hidden regardless of
        // teamAndSkillSwitch, and the mission info gets a 60 offset.
        skillPanel.parent.gameObject.SetActive(tSCount != 0);
        missionInfoCmp._missionInfoYOffset = tSCount == 0 ? 60 : 0;

        // Width is 45 + n*45 + (n-1)*10. For example, 3 teams give 45 + 135 + 20 = 200, and 0
        // teams give 35.
        var size = new Vector2(45 + (tSCount * 45 + (tSCount - 1) * 10), teamBg.rectTransform.sizeDelta.y);
        teamBg.rectTransform.sizeDelta = size;
    }

    public void ResumeShowCard()
    {
        // The active tab's button is made non-interactable, so clicking it again cannot rebuild
        // the same list.
        cardBtn.interactable = false;
        treasureBtn.interactable = true;

        cardPanel.parent.gameObject.SetActive(true);
        treasurePanel.parent.gameObject.SetActive(false);

        SetSelectStyle(treasureBtn.GetComponent<Image>(), 
            treasureBtn.transform.GetChild(0).GetComponent<Text>(), 
            _listTabUnSelectColor,
            _listTabTextUnSelectColor);
        SetSelectStyle(cardBtn.GetComponent<Image>(), 
            cardBtn.transform.GetChild(0).GetComponent<Text>(), 
            _listTabSelectColor,
            _listTabTextSelectColor);

        cardPanel.DeactivateAllChild();
        var list = new List<FCardTypeInfo>();
        switch (sortType)
        {
            case CardSortType.Damage:
                {
                    // Sorting builds a new list. The default case uses the snapshot list itself.
                    list = _cardTypeInfoList.OrderByDescending(v => v.dmg).ToList();
                }
                break;
            default:
                {
                    list = _cardTypeInfoList;
                }
                break;
        }

        SetupPrepBtns<FCardTypeInfo, BuildPrepBtn>(cardPanel, list, _showCardFirst);
        
        // Details stay visible only when there are cards to describe. Preselection happens only on
        // the first call.
        if (list.Count > 0)
        {
            if (_showCardFirst)
            {
                ShowDetail(list[0]);
            }
            detailInfo.gameObject.SetActive(true);
        }
        else
        {
            detailInfo.gameObject.SetActive(false);
        }
        
        _showCardFirst = false;
    }

    /// <summary>
    /// Starts false and is only ever set to false, so the treasure tab opens with no preselected
    /// item and no change to the details.
    /// </summary>
    private bool _showTreasureFirst = false;

    public void ResumeShowTreasure()
    {
        cardBtn.interactable = true;
        treasureBtn.interactable = false;

        cardPanel.parent.gameObject.SetActive(false);
        treasurePanel.parent.gameObject.SetActive(true);

        SetSelectStyle(treasureBtn.GetComponent<Image>(), 
            treasureBtn.transform.GetChild(0).GetComponent<Text>(), 
            _listTabSelectColor,
            _listTabTextSelectColor);
        
        SetSelectStyle(cardBtn.GetComponent<Image>(), 
            cardBtn.transform.GetChild(0).GetComponent<Text>(), 
            _listTabUnSelectColor,
            _listTabTextUnSelectColor);

        treasurePanel.DeactivateAllChild();
        // Treasure buttons are keyed by buff id alone, so the buttons and the details they show
        // receive ids, not buff objects.
        var bufList = _buffList.Select(bf => bf.id).ToList();
        SetupPrepBtns<EBuffId, BuffPrepBtn>(treasurePanel, bufList, _showTreasureFirst);
        _showTreasureFirst = false;
    }
}

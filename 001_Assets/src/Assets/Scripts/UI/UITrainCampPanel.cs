/*
 * Drives a training-camp panel where the player picks a team, browses that team's cards and
 * upgrades the selected card by holding a long-press button. Activation builds the team list from
 * TeamManager and reselects the remembered team. SelectTeam fills the card list and, one frame
 * later, selects the first card. SelectCard refreshes the portrait, level icon, stat lines on the
 * right-hand DetailInfo and material costs. The long-press button feeds hold progress into
 * Upgrade, which moves the progress bar until progress reaches 1, then sends a server request; on
 * success it writes the new level into every team holding the card, saves and reselects the card.
 * selectingCard and selectingTeam are the state these steps share, and bSwitchTeamMode records
 * whether the team list or the card list is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroNia.Services.Core;
using DG.Tweening;
using Extensions;
using I2.Loc;
using Spine.Unity;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = System.Random;

public class UITrainCampPanel : UIInteractivePanel
{
    /// <summary>
    /// Assigned in Awake, so it points at the most recently awakened panel.
    /// </summary>
    public static UITrainCampPanel instance;
    public ButtonLongPress layoutBgBtn;
    public ExtendImage progressBgProgressBarImg;
    public RectTransform progressBgMaskParent;
    public RectTransform layoutMaterialsLayout;
    public Text layoutUgBtnTextText;
    public Image imgPanelImg;
    public SkeletonGraphic imgPanelSkeleImgSg;
    public RectTransform imgPanelLvBgTsf;
    public Image lvBgLvImg;
    public RectTransform imgPanelNamePanel;
    public RectTransform namePanelBgTsf;
    public Text namePanelNameTxt;
    public GameObject ugBtnMask;

    public DetailInfo rightDetailInfo;
    /// <summary>
    /// EPropId.none means no card is selected. OnActivate reselects any other value, so a card
    /// chosen before the panel closed is restored on reopen unless CloseWindow cleared it.
    /// </summary>
    EPropId _selectingCard = EPropId.none;

    /// <summary>
    /// The setter mirrors every change into rightDetailInfo so the detail view follows the
    /// selection; the null check lets the panel run without one assigned.
    /// </summary>
    protected EPropId selectingCard
    {
        get => _selectingCard;
        set
        {
            _selectingCard = value;
            if (rightDetailInfo) {
                rightDetailInfo.selectingCard = value;
            }
        }
    }
    /// <summary>
    /// SelectCard uses none to choose a flat sprite portrait; any other team gets a Spine portrait
    /// with that team's skin.
    /// </summary>
    protected ETeamId selectingTeam = ETeamId.none;
    /// <summary>
    /// Set in SelectCard, then possibly replaced by an assembly item's first product or by a
    /// related prop that has level data, so ShowPropertyInfo reads stats from that resolved prop
    /// rather than always from the clicked card.
    /// </summary>
    protected Prop prop;
    public RectTransform propertiesLayout;
    
    public Text hpValTxt;
    public Text healValTxt;
    
    public Text atkSpdValTxt;
    public Text dmgValTxt;
    
    public Text defValTxt;
    public Text mdmgValTxt;
    
    public Text mdefValTxt;
    public Text rangeValTxt;

    private readonly Dictionary<EPropId, Text> _propertyTexts = new Dictionary<EPropId, Text>();

    public Text layoutTitleTxt;
    public Button layoutLeftBtn;
    public Button layoutRightBtn;
    public AvoidPunctuationText layoutUnlockTxt;
    public AvoidPunctuationText layoutEnchantTxt;
    public Image contentLvImg;
    public RectTransform levelProgressBlocks;
    /// <summary>
    /// True while the team list is showing; SwitchTeam uses it to decide whether a press opens the
    /// list or confirms the current team.
    /// </summary>
    protected bool bSwitchTeamMode;
    public Button switchBgBtn;
    public Text switchNameTxt;
    public Image switchImage;
    public Image switchQuestionImg;
    public Image switchIcon;
    public Text switchInfoTxt;

    /// <summary>
    /// Team id to its entry under teamList; built by ShowTeamList and used for outlines and to
    /// reject unknown ids in SelectTeamWithIndex.
    /// </summary>
    private Dictionary<ETeamId, Transform> _teamTransforms;

    public RectTransform cardPanelCard;
    public RectTransform cardList;
    public RectTransform cardPanelTeam;
    public RectTransform teamList;

    public Button backgroundBtn;
    public Text centerText;
    public Text textInfoTxt;

    private int _enchantOffset;

    private void Awake()
    {
        instance = this;
        switchBgBtn.onClick.AddListener(SwitchTeam);
        layoutLeftBtn.onClick.AddListener(SwitchPreEnchant);
        layoutRightBtn.onClick.AddListener(SwitchNextEnchant);
        backgroundBtn.onClick.AddListener(HideEnchantBackground);
    }

    /// <summary>
    /// Both scroll rects stay disabled until OnActivateComplete re-enables them. The panel always
    /// opens on the card list: the card list is at full scale and the team list is collapsed to
    /// zero width, the state ScaleSwitchAnimation expands it back from.
    /// </summary>
    public override void OnActivate(params object[] objs)
    {
        cardPanelCard.GetComponent<ScrollRect>().enabled = false;
        cardPanelTeam.GetComponent<ScrollRect>().enabled = false;
        base.OnActivate(objs);
        ShowTeamList();
        InitPropertyItems();
        cardList.localScale = Vector3.one;
        teamList.localScale = new Vector3(0f, 1f, 0f);
        cardList.parent.gameObject.SetActive(true);
        // Rebuilds the cards for the last team shown.
        SelectTeam(selectingTeam);

        if (selectingCard != EPropId.none) {
            SelectCard(selectingCard);
        }

        bSwitchTeamMode = false;

        // These two fades undo the ones SwitchTeam plays, so the team image and the switch icon
        // are visible again even if the panel closed in team mode.
        FadeSwitchAnimation(switchQuestionImg, switchImage);
        FadeSwitchAnimation(null, switchIcon);
    }

    protected override void OnActivateComplete()
    {
        base.OnActivateComplete();
        cardPanelCard.GetComponent<ScrollRect>().enabled = true;
        cardPanelTeam.GetComponent<ScrollRect>().enabled = true;
    }

    private void SwitchTeam()
    {
        // A second press while the team list is open confirms the current team and animates back
        // to the cards.
        if (bSwitchTeamMode) {
            SelectTeamWithIndex(selectingTeam);
            return;
        }

        //队伍切换
        bSwitchTeamMode = true;
        ShowSelectedTeamOutline();
        ScaleSwitchAnimation(cardList, teamList);
        FadeSwitchAnimation(switchImage, switchQuestionImg);
        FadeSwitchAnimation(switchIcon, null);
        switchNameTxt.text = LocalizationManager.GetTranslation("UI/TrainCamp/TeamList");
        switchInfoTxt.text = LocalizationManager.GetTranslation("UI/TrainCamp/SelectTeam");
    }

    private void ShowSelectedTeamOutline()
    {
        // The selected team gets an outline width of 3 and all others 0, so only one entry is
        // highlighted at a time.
        foreach (var (id, transform) in _teamTransforms) {
            var e = id;
            transform.Find("image").GetComponent<Outline>().OutlineWidth = e == selectingTeam ? 3 : 0;
        }
    }

    private void SwitchPreEnchant() { SwitchEnchant(-1); }
    private void SwitchNextEnchant() { SwitchEnchant(1); }
    private void HideEnchantBackground() { backgroundBtn.gameObject.SetActive(false); }

    /// <summary>
    /// Forwards -1 or +1 from the arrow buttons; SelectCard calls it with 0 after resetting the
    /// offset so the detail view starts at the card's own entry.
    /// </summary>
    private void SwitchEnchant(int offset)
    {
        rightDetailInfo.SwitchEnchant(offset);
    }

    /// <summary>
    /// Collapses hide to scale X 0 over 0.1s, then swaps which parent is active and runs switching,
    /// then expands show over 0.1s, for 0.2s in total. complete fires only after both halves. hide
    /// and show need separate parents, because the parents are what get toggled.
    /// </summary>
    public static Sequence ScaleSwitchAnimation(RectTransform hide, RectTransform show, TweenCallback switching = null, TweenCallback complete = null)
    {
        var seq = DOTween.Sequence();
        seq.Append(hide.DOScaleX(0, 0.1f));
        seq.AppendCallback(() => {
            hide.parent.gameObject.SetActive(false);
            show.parent.gameObject.SetActive(true);
            switching?.Invoke();
        });
        seq.Append(show.DOScaleX(1, 0.1f));
        seq.OnComplete(complete);
        return seq;
    }

    /// <summary>
    /// A missing graphic is replaced by a 0.1s interval, so every call lasts 0.2s and stays in step
    /// with ScaleSwitchAnimation. For example, FadeSwitchAnimation(null, switchIcon) waits 0.1s and
    /// then fades the icon in.
    /// </summary>
    public static Sequence FadeSwitchAnimation(Graphic hide, Graphic show, TweenCallback switching = null, TweenCallback complete = null)
    {
        var seq = DOTween.Sequence();
        if (hide) {
            seq.Append(hide.DOFade(0, 0.1f));
        } else {
            seq.AppendInterval(0.1f);
        }

        seq.AppendCallback(switching);
        if (show) {
            seq.Append(show.DOFade(1, 0.1f));
        } else {
            seq.AppendInterval(0.1f);
        }

        seq.OnComplete(complete);

        return seq;
    }

    public void CloseWindow()
    {
        // Clearing the selection here stops the next OnActivate from restoring this card.
        selectingCard = EPropId.none;
        PlayerController.Instance.Interact(null);
    }

    public override void RefreshPanel(params object[] objs)
    {
    }

    /// <summary>
    /// Ids that are not in the team list are ignored. SelectTeam runs in the switching callback,
    /// after the team list has collapsed, so the cards are refilled before they expand.
    /// bSwitchTeamMode clears only when the animation ends, so a press during the animation still
    /// takes the team-mode branch.
    /// </summary>
    public void SelectTeamWithIndex(ETeamId id)
    {
        if (!_teamTransforms.ContainsKey(id)) {
            return;
        }

        ScaleSwitchAnimation(teamList, cardList, () => { SelectTeam(id); }, () => { bSwitchTeamMode = false; });
        FadeSwitchAnimation(switchQuestionImg, switchImage);
        FadeSwitchAnimation(null, switchIcon);
    }

    /// <summary>
    /// The list is rebuilt only when there is no cache or the count of TeamInfoDict keys differs
    /// from the cached count. Teams are sorted by enum order, existing children are reused, and
    /// child 0 is passed to Spawn as the template whenever there are fewer children than teams, so
    /// teamList needs at least one child.
    /// </summary>
    private void ShowTeamList()
    {
        var keys = TeamManager.Instance.TeamInfoDict.Keys.ToList();
        if (_teamTransforms == null || _teamTransforms.Count != keys.Count) {
            _teamTransforms = new Dictionary<ETeamId, Transform>(keys.Count);
            keys.RemoveAll(t => t == ETeamId.none);
            keys.Sort();
            for (var i = 0; i < keys.Count; i++) {
                var id = keys[i];
                if (teamList.childCount <= i) {
                    GameManager.Instance.Spawn(teamList.GetChild(0).gameObject, teamList);
                }

                var t = teamList.GetChild(i);
                var image = t.Find("image").GetComponent<Image>();
                var nameTxt = t.Find("name").GetComponent<Text>();
                image.sprite = TeamManager.Instance.TeamPresetDict[id].img;
                nameTxt.text = LocalizationManager.GetTranslation(
                    ETranslateType.ETeamId + "/" + id);
                // Listeners are cleared before one is added, so a reused entry never carries
                // handlers from an earlier build.
                t.GetComponent<Button>().onClick.RemoveAllListeners();
                t.GetComponent<Button>().onClick.AddListener(() => { SelectTeamWithIndex(id); });
                _teamTransforms.Add(id, t);
            }
        }
    }

    /// <summary>
    /// Needs preset.cards to be non-empty, because the deferred step selects cardPresets[0]. Every
    /// card child is deactivated first, so children beyond the preset count stay hidden.
    /// </summary>
    public void SelectTeam(ETeamId teamId)
    {
        selectingTeam = teamId;
        ShowSelectedTeamOutline();
        var preset = TeamManager.Instance.TeamPresetDict[selectingTeam];
        var cardPresets = preset.cards;
        switchImage.sprite = preset.img;
        switchNameTxt.text = LocalizationManager.GetTranslation(
            ETranslateType.ETeamId + "/" + teamId);
        switchInfoTxt.text = LocalizationManager.GetTranslation("UI/TrainCamp/SwitchTeam");
        cardList.DeactivateAllChild();
        for (var i = 0; i < cardPresets.Count; i++) {
            var id = cardPresets[i];
            if (cardList.childCount <= i) {
                // Child 0 is the template for any missing card slot, as in ShowTeamList.
                GameManager.Instance.Spawn(cardList.GetChild(0).gameObject, cardList);
            }

            var t = cardList.GetChild(i);
            var bp = t.GetComponent<BuildPrepBtn>();
            bp.SetupBtn(id);
            // exist holds the negation of Exist, so a value of true marks a card the player lacks;
            // those cards get the 0.2 grey tint on both image and skeleton.
            var exist = !SdkManager.Player.Exist(id);
            bp.image.color = exist ? new Color(.2f, .2f, .2f) : Color.white;
            bp.skeleImgSkeletonGraphic.color = exist ? new Color(.2f, .2f, .2f) : Color.white;
            bp.onClick.RemoveAllListeners();
            bp.onClick.AddListener(() => { SelectCard(id); });
            // The buttons stay non-interactable until the next frame, when the deferred step
            // enables them and selects the first card.
            bp.interactable = false;
            t.GetComponent<Outline>().OutlineWidth = 0;
            t.gameObject.SetActive(true);
        }

        UpdateEx.NextFrameRun(() => {
            for (var j = 0; j < cardList.childCount; j++) {
                cardList.GetChild(j).GetComponent<Button>().interactable = true;
            }

            SelectCard(cardPresets[0]);
        });
    }


    /// <summary>
    /// keepHold is passed by Upgrade after a successful upgrade of the same card; it shortens the
    /// hold time for the next press instead of rebinding the handlers.
    /// </summary>
    public void SelectCard(EPropId id, bool keepHold = false)
    {
        // Restores the portrait and properties layout that ShowPropertyInfo hides.
        HidePropertyInfo();

        for (var i = 0; i < cardList.childCount; i++) {
            var child = cardList.GetChild(i);
            var bp = child.GetComponent<BuildPrepBtn>();
            child.GetComponent<Outline>().OutlineWidth = 0;
            if (bp.id == id) {
                child.GetComponent<Outline>().OutlineWidth = 5;
                // The punch runs on unscaled update, and the completion resets the scale to
                // exactly 1 so repeated clicks cannot leave the card resized.
                child.DOPunchScale(Vector2.one * 0.1f, 0.1f).SetUpdate(true).OnComplete(() => {
                    child.localScale = Vector3.one;
                });
            }
        }

        // Selecting a different card rebinds the long-press handler to Upgrade and the exit
        // handler to reset the bar. Reselecting the same card with keepHold multiplies holdTime by
        // 0.8 and restarts the hold, so consecutive upgrades speed up: 1.0s, then 0.8s, then
        // 0.64s.
        if (selectingCard != id) {
            layoutBgBtn.OnLongPress = null;
            layoutBgBtn.OnLongPress += Upgrade;
            layoutBgBtn.OnExitPress = null;
            layoutBgBtn.OnExitPress += () => {
                progressBgProgressBarImg.fillAmount = 0;
                progressBgMaskParent.DOLocalMove(Vector3.zero, 0.2f);
            };
        } else if (selectingCard == id & keepHold && layoutBgBtn.OnLongPress != null) {
            layoutBgBtn.holdTime *= 0.8f;
            layoutBgBtn.ResetHold();
        }

        // Resets the enchant view to offset 0 and empties the progress bar for the new selection.
        selectingCard = id;
        _enchantOffset = 0;
        rightDetailInfo.ResetEnChantOffset();
        SwitchEnchant(0);
        progressBgProgressBarImg.fillAmount = 0;
        progressBgMaskParent.DOLocalMove(Vector3.zero, 0.2f);
        prop = PropManager.GetProp(id);
        namePanelNameTxt.text = prop.GetTranslatedName();
        // The layout is rebuilt first so the rect width reflects the new name. The width is then
        // divided by the background's X scale so that the scaled background matches it: a 300-wide
        // panel with a 1.5 scale gives a sizeDelta of 200.
        LayoutRebuilder.ForceRebuildLayoutImmediate(imgPanelNamePanel);
        var width = imgPanelNamePanel.rect.width / namePanelBgTsf.localScale.x;
        namePanelBgTsf.sizeDelta = new Vector2(width, namePanelBgTsf.sizeDelta.y);
        var skeleGraph = imgPanelSkeleImgSg;
        if (selectingTeam == ETeamId.none) {
            skeleGraph.gameObject.SetActive(false);
            imgPanelImg.gameObject.SetActive(true);
            imgPanelImg.sprite = prop.Image;
        } else {
            // "i" is the skin used when the team has no TeamInfoDict entry; otherwise the team's
            // currentSkin is used.
            var skin = "i";
            if (TeamManager.Instance.TeamInfoDict.TryGetValue(selectingTeam, out var val)) {
                skin = val.currentSkin;
            }

            imgPanelImg.gameObject.SetActive(false);
            skeleGraph.gameObject.SetActive(true);
            // The skeleton comes from the prop itself. For a CraftBarrack it comes from the first
            // product in PropTimeNumDict, and if neither applies the flat sprite is shown instead.
            if (prop.skeleAnim) {
                skeleGraph.skeletonDataAsset = prop.skeleAnim.skeletonDataAsset;
            } else if (prop.GetComponent<CraftBarrack>()) {
                var craftProp =
                    PropManager.GetProp(prop.GetComponent<CraftBarrack>().PropTimeNumDict.First().Key);
                skeleGraph.skeletonDataAsset = craftProp.skeleAnim.skeletonDataAsset;
            } else {
                imgPanelImg.gameObject.SetActive(true);
                skeleGraph.gameObject.SetActive(false);
                imgPanelImg.sprite = prop.Image;
            }

            // The controller and graphic are disabled while the skeleton is reinitialised with the
            // new skin and fitted to its bounds. The next-frame step re-enables them and starts
            // the idle loop, using unscaled time so Time.timeScale does not hold it back.
            skeleGraph.GetComponent<SkeletonAnimationController>().Clear();
            skeleGraph.GetComponent<SkeletonAnimationController>().enabled = false;
            skeleGraph.initialSkinName = skin;
            skeleGraph.Clear();
            skeleGraph.Initialize(true);
            skeleGraph.enabled = false;
            skeleGraph.MatchRectTransformWithBounds();
            skeleGraph.rectTransform.localScale = Vector3.one * 0.8f;

            // The bone centre is used as a fraction of the scaled width. With a width of 400 and a
            // centre of 0.5, the x position is -400 * 0.8 * 0.5 = -160.
            var center = SpineUtility.FindBonesCenter(skeleGraph.skeletonDataAsset);
            skeleGraph.rectTransform.anchoredPosition = new Vector2(
                -skeleGraph.rectTransform.sizeDelta.x * 0.8f * center, skeleGraph.rectTransform.anchoredPosition.y);
            UpdateEx.NextFrameRun(() => {
                skeleGraph.enabled = true;
                skeleGraph.GetComponent<SkeletonAnimationController>().enabled = true;
                skeleGraph.GetComponent<SkeletonAnimationController>().SetSingleLoopAnimation("idle");
            }, UpdateEx.UpdateType.Default, UpdateEx.TimeType.Unscaled);
        }


        // Assembly items take their level data from their first product.
        if (PropManager.IsAssemblyItem(prop.id)) {
            prop = PropManager.GetProp(prop.GetComponent<CraftBarrack>().PropTimeNumDict.First().Key);
        }

        var levelComponent = prop.GetComponent<LevelComponent>();
        // Without level data, the first related prop that has levelInfos is used instead, and prop
        // is replaced with it.
        if (!levelComponent || levelComponent.levelInfos.Count <= 0) {
            foreach (var extendCard in prop.relatedProp) {
                var relatedProp = PropManager.GetProp(extendCard);
                if (relatedProp.GetComponent<LevelComponent>() &&
                    relatedProp.GetComponent<LevelComponent>().levelInfos.Count > 0) {
                    prop = relatedProp;
                    levelComponent = relatedProp.GetComponent<LevelComponent>();
                    break;
                }
            }
        }

        // Level visuals and detail lines are cleared before being refilled, so a card without
        // level data shows none.
        lvBgLvImg.gameObject.SetActive(false);
        imgPanelLvBgTsf.gameObject.SetActive(false);
        propertiesLayout.DeactivateAllChild();
        layoutTitleTxt.gameObject.SetActive(true);
        rightDetailInfo.ShowDetail<UnityEngine.Object>(null);
        if (levelComponent && levelComponent.levelInfos.Count > 0) {
            var lv = levelComponent.currentLv;
            // currentLv -1, which Upgrade writes after each successful upgrade, is displayed as
            // level 0 here; lvSprites needs an entry for every reachable level.
            if (lv == -1) {
                lv = 0;
            }

            rightDetailInfo.SetPropertyLevelIcon(TeamManager.Instance.lvSprites[lv]);
            contentLvImg.sprite = TeamManager.Instance.lvSprites[lv];
            contentLvImg.gameObject.SetActive(true);
            contentLvImg.SetNativeSize();
            rightDetailInfo?.UpdateProgress(lv);
            rightDetailInfo.DeactivateAllChild();
            // Only the entry at the current level produces output.
            for (var i = 0; i < levelComponent.levelInfos.Count; i++) {
                if (lv == i) {
                    var info = levelComponent.levelInfos[i];
                    // At the last level the absolute values are shown.
                    if (lv == levelComponent.levelInfos.Count - 1) {
                        rightDetailInfo.ModifyPropertyDesc(EProperty.hp, info.maxHp);
                        rightDetailInfo.ModifyPropertyDesc(EProperty.dmg, info.baseAtk);
                        rightDetailInfo.ModifyPropertyDesc(EProperty.atkSpd, info.baseAtkSpd);
                        layoutTitleTxt.text = LocalizationManager.GetTranslation("UI/TrainCamp/MaximumLevel");
                    } else {
                        // Below the last level, each stat that grows at the next level is shown
                        // with its increase: maxHp 100 going to 120 gives (hp, 100, 20). Stats
                        // that do not grow are shown plain, and only if they are positive.
                        var afterInfo = levelComponent.levelInfos[i + 1];
                        var diff = afterInfo.maxHp - info.maxHp;
                        if (diff > 0) {
                            rightDetailInfo.ModifyPropertyDesc(EProperty.hp, info.maxHp, diff);
                        } else if (info.maxHp > 0) {
                            rightDetailInfo.ModifyPropertyDesc(EProperty.hp, info.maxHp);
                        }

                        diff = afterInfo.baseAtk - info.baseAtk;
                        if (diff > 0) {
                            rightDetailInfo.ModifyPropertyDesc(EProperty.dmg, info.baseAtk, diff);
                        } else if (info.baseAtk > 0) {
                            rightDetailInfo.ModifyPropertyDesc(EProperty.dmg, info.baseAtk);
                        }

                        diff = afterInfo.baseAtkSpd - info.baseAtkSpd;
                        if (diff > 0) {
                            rightDetailInfo.ModifyPropertyDesc(EProperty.atkSpd, info.baseAtkSpd, diff);
                        } else if (info.baseAtkSpd > 0) {
                            rightDetailInfo.ModifyPropertyDesc(EProperty.atkSpd, info.baseAtkSpd);
                        }

                        layoutTitleTxt.text = LocalizationManager.GetTranslation("UI/TrainCamp/ThisUpgrade");
                    }

                    // Armour, magic defence, heal and range come from the clicked id's prop, or
                    // from an assembly's first product, rather than from the level entries.
                    var p = PropManager.GetProp(id);
                    var hpCom = p.GetComponent<HPComponent>();
                    var aiCom = p.GetComponent<AIController>();
                    if (PropManager.IsAssemblyItem(id) && p) {
                        var key = p.GetComponent<CraftBarrack>().PropTimeNumDict.First().Key;
                        hpCom = PropManager.GetProp(key).GetComponent<HPComponent>();
                        aiCom = PropManager.GetProp(key).GetComponent<AIController>();
                    }

                    if (hpCom) {
                        // Armour is rounded to one decimal place, so 3.46 shows as 3.5; magic
                        // defence is scaled by 100, so 0.25 shows as 25.
                        if (hpCom.Armor + hpCom.armorOffset != 0) {
                            rightDetailInfo.ModifyPropertyDesc(EProperty.def,
                                Mathf.Round(hpCom.Armor * 10) / 10);
                        }

                        if (hpCom.MDef > 0) {
                            rightDetailInfo.ModifyPropertyDesc(EProperty.mdef, hpCom.MDef * 100);
                        }
                    }

                    if (aiCom) {
                        // Heal appears only above 0.5 and range only from 1 upward.
                        if (aiCom.GetHeal() > 0.5) {
                            rightDetailInfo.ModifyPropertyDesc(EProperty.heal, aiCom.GetHeal());
                        }

                        if (aiCom.GetRange() >= 1) {
                            rightDetailInfo.ModifyPropertyDesc(EProperty.range, aiCom.GetRange());
                        }
                    }
                }
            }

            // max is true once lv reaches the length of the cost list. Max level counts as
            // upgradeable so the lock mask stays hidden. Otherwise CanUpgrade is asked about lv +
            // 1 and fills level, which is formatted into the lock message.
            var max = TeamManager.Instance.lvUpgradeCost.Count <= lv;
            var level = 0;
            var canUpgrade = TeamManager.Instance.CanUpgrade(lv + 1, ref level);
            canUpgrade |= max;
            ugBtnMask.SetActive(!canUpgrade);
            if (!canUpgrade) {
                var mask = LocalizationManager.GetTranslation("UI/TrainCamp/UgLvUnlockAdv");
                mask = string.Format(mask, level);
                ugBtnMask.GetComponentInChildren<Text>().text = mask;
            }

            // At max level the last cost row is shown with "-" for every amount. Each cost entry i
            // is drawn into child i of layoutMaterialsLayout, so the layout needs at least as many
            // children as there are cost entries.
            var cost = max
                ? TeamManager.Instance.lvUpgradeCost.Last()
                : TeamManager.Instance.lvUpgradeCost[lv];
            var canAfford = true;
            for (var i = 0; i < cost.Count; i++) {
                var l = cost[i];
                var l1 = layoutMaterialsLayout.GetChild(i);
                var l2 = l1.GetChild(0);
                var l3 = l1.GetChild(1);
                l2.GetComponent<Image>().sprite = PropManager.GetProp(l.id).Image;
                if (max) {
                    l3.GetComponent<Text>().text = "-";
                    l3.GetComponent<Text>().color = Color.white;
                } else {
                    // Bird food is checked against ItemManager.birdFood and every other material
                    // against the player's stored value; any shortfall turns the amount red and
                    // clears canAfford.
                    if (l.id != EPropId.misc_birdfood) {
                        var value = SdkManager.Player.GetValue(
                            new FItemStatus() { bShowRequirement = FItemStatus.EShowRequirementMethod.CurrentDivideTotal, id = l.id, num = l.num }.id);
                        if (value < l.num) {
                            canAfford = false;
                        }

                        l3.GetComponent<Text>().text = l.num.ToString();
                        l3.GetComponent<Text>().color = value < l.num ? Color.red : Color.white;
                    } else {
                        if (ItemManager.birdFood.Value < l.num) {
                            canAfford = false;
                        }

                        l3.GetComponent<Text>().text = l.num.ToString();
                        l3.GetComponent<Text>().color = ItemManager.birdFood.Value < l.num
                            ? Color.red
                            : Color.white;
                    }

                    l1.gameObject.SetActive(true);
                }
            }

            // The button works only when the card is owned, affordable, below max level and
            // unlocked.
            layoutBgBtn.interactable = SdkManager.Player.Exist(selectingCard) && canAfford && !max && canUpgrade;
            layoutUgBtnTextText.text = LocalizationManager.GetTranslation(max
                ? "UI/TrainCamp/MaximumLevel"
                : "UI/TrainCamp/PressToUpgrade");
        }
    }

    [SerializeField]
    private readonly Color _enchantColor = new Color(0.77254903f, 0.8901961f, 0.1764706f);

    [SerializeField]
    private readonly Color _normalColor = new Color(1, 0.68235296f, 0.2901961f);

    [SerializeField]
    private readonly Color _unlockColor = new Color(0.45490196f, 0.45490196f, 0.45490196f);

    /// <summary>
    /// Maps each unlock level to its translated buff text, skipping entries with unlockLv 0.
    /// Returns null when the card has no buffs; ToDictionary throws if two entries share an unlock
    /// level.
    /// </summary>
    public Dictionary<int, string> GetEnchantInfoDict(EPropId id)
    {
        if (BuffManager.Instance.CardBuffsDict.TryGetValue(id, out var cardBuff)) {
            return cardBuff
                .Where(t => t.unlockLv != 0)
                .ToDictionary(
                    buffData => buffData.unlockLv,
                    buffData => BuffManager.GetBuffByInfo(buffData.buffOvrdInfo).GetTranslatedInfo());
        }

        return null;
    }


    public void InitPropertyItems()
    {
    }

    public void SetPropertyItems()
    {
        // Writes the player's current value for each id into its text.
        foreach (var (id, text) in _propertyTexts) {
            text.text = SdkManager.Player.GetValue(id).ToString();
        }
    }

    /// <summary>
    /// Called repeatedly by the long-press button. Below 1, progress only drives the bar: 0.4 fills
    /// 40% and moves the mask to x = 114 (0.4 of 285) over one frame's deltaTime.
    /// </summary>
    public void Upgrade(float progress)
    {
        if (progress >= 1) {
            if (!SdkManager.Player.Exist(selectingCard)) {
                return;
            }

            var curLv = PropManager.GetProp(selectingCard).GetComponent<LevelComponent>().currentLv;
            // Out-of-range or negative levels, including the -1 written after each upgrade, are
            // resynced from the player item's level into the team's cardLvDict; if the level is
            // still out of range the card is at max and nothing is sent.
            if (curLv >= TeamManager.Instance.lvUpgradeCost.Count || curLv < 0) {
                var team = TeamManager.Instance.GetTeamByCard(selectingCard);
                var item = SdkManager.Player.GetItem(selectingCard);
                TeamManager.Instance.TeamInfoDict[team].cardLvDict.AddOrEdit(selectingCard,
                    new IntNotifier($"{team}.{selectingCard}", item.Level));
                Debug.LogWarning(selectingCard + ":lv is :" + curLv);
                curLv = item.Level;
                if (curLv >= TeamManager.Instance.lvUpgradeCost.Count || curLv < 0) {
                    return;
                }
            }

            var level = TeamManager.Instance.lvUpgradeCost[curLv];
            // On failure a retry dialog appears and no local state changes.
            SdkManager.TrainCampUpgrade(new ItemOperateRequest("trainCampUpgrade"), selectingCard).Subscribe(
                result => {
                    if (!result.IsOk()) {
                        DialogController.ShowLostConnectRetryDialog(null);
                        return;
                    }

                    var flag = false;
                    // Each team holding the card takes the item's new level. If that level unlocks
                    // an enchant, the popup is shown and flag suppresses hold acceleration.
                    // currentLv is then set to -1 so the next read falls back to the item level.
                    foreach (var t in TeamManager.Instance.TeamInfoDict) {
                        if (t.Value.cardLvDict.ContainsKey(selectingCard)) {
                            t.Value.cardLvDict[selectingCard].Value =
                                SdkManager.Player.GetItem(selectingCard).Level;
                            var intNotifier = t.Value.cardLvDict[selectingCard];
                            var enchantInfos = GetEnchantInfoDict(selectingCard);
                            if (enchantInfos != null && enchantInfos.TryGetValue(intNotifier.Value, out var buffStr)) {
                                backgroundBtn.gameObject.SetActive(true);
                                centerText.text = string.Format(LocalizationManager.GetTranslation("UI/TrainCamp/UnlockLevelEnchant"),
                                    intNotifier);
                                textInfoTxt.text = buffStr;
                                flag = true;
                            }

                            PropManager.GetProp(selectingCard).GetComponent<LevelComponent>().currentLv =
                                -1;
                        }
                    }

                    GameManager.Instance.SaveTeamInfo();
                    // Refreshes only the button for the upgraded card.
                    for (var j = 0; j < cardList.childCount; j++) {
                        var child = cardList.GetChild(j);
                        if (child.GetComponent<BuildPrepBtn>().id == selectingCard) {
                            child.GetComponent<BuildPrepBtn>().SetupBtn(selectingCard);
                        }
                    }

                    // keepHold is !flag, so hold acceleration continues unless an enchant popup
                    // appeared.
                    SelectCard(selectingCard, !flag);
                    SetPropertyItems();
                    if (imgPanelLvBgTsf && imgPanelLvBgTsf.gameObject.activeSelf) {
                        imgPanelLvBgTsf.DOPunchScale(Vector3.one * 0.1f, 0.2f).SetUpdate(true).OnComplete(() => {
                            imgPanelLvBgTsf.localScale = Vector3.one;
                        });
                    }

                    // curLv is the level before the upgrade, so the punched block is the one just
                    // completed.
                    var childLvTransform = levelProgressBlocks.GetChild(curLv);
                    if (childLvTransform) {
                        childLvTransform.DOPunchScale(Vector3.one * 0.1f, 0.2f)
                            .SetUpdate(true)
                            .OnComplete(() => {
                                childLvTransform.localScale = Vector3.one;
                            });
                    }


                    // Empties the bar for the next hold before notifying listeners through
                    // TrainCamp.OnUpgrade.
                    progressBgMaskParent.DOLocalMove(Vector3.zero, 0.2f);
                    progressBgProgressBarImg.fillAmount = 0;
                    TrainCamp.OnUpgrade?.Invoke(selectingTeam, selectingCard);
                    AudioManager.Instance.PlaySFX(AudioManager.AudioType.sfx_ui_simple_click);
                });
        } else {
            progressBgProgressBarImg.fillAmount = progress;
            var maskPos = Vector3.Lerp(Vector3.zero, Vector3.right * 285, progress);
            progressBgMaskParent.DOLocalMove(maskPos, Time.deltaTime);
        }
    }

    /// <summary>
    /// Brings back whichever portrait type matches the team mode, plus the properties layout.
    /// </summary>
    public void HidePropertyInfo()
    {
        if (selectingTeam == ETeamId.none) {
            imgPanelImg.gameObject.SetActive(true);
        } else {
            imgPanelSkeleImgSg.gameObject.SetActive(true);
        }

        propertiesLayout.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides both portraits and the layout, then shows only the child rows whose stat applies to
    /// the resolved prop. For example, ModedAtkSpd 1.26 with Interval 0.79 gives "1.3(0.8s)", and
    /// Armor 3.46 with DmgResist 0.257 gives "3.5(25.7%)".
    /// </summary>
    public void ShowPropertyInfo()
    {
        imgPanelImg.gameObject.SetActive(false);
        imgPanelSkeleImgSg.gameObject.SetActive(false);
        propertiesLayout.gameObject.SetActive(false);
        var hpCom = prop.GetComponent<HPComponent>();
        var aiCom = prop.GetComponent<AIController>();
        var rect = propertiesLayout;
        if (rect) {
            for (var i = 0; i < rect.childCount; i++) {
                var child = rect.GetChild(i);
                child.gameObject.SetActive(true);

                if (child.name == "hp" && hpCom && hpCom.ModedMaxHP > 1) {
                    hpValTxt.text = hpCom.ModedMaxHP.ToString();
                } else if (child.name == "atkSpd" && aiCom && aiCom.ModedAtkSpd > 0) {
                    var atkSpd = Mathf.Round(aiCom.ModedAtkSpd * 10) / 10;
                    atkSpdValTxt.text = $"{atkSpd}({Mathf.Round(aiCom.Interval * 10) / 10:0.#}s)";
                } else if (child.name == "dmg" && aiCom && aiCom.ModedBaseAtk > 0.5) {
                    dmgValTxt.text = aiCom.ModedBaseAtk.ToString();
                } else if (child.name == "def" && hpCom && hpCom.Armor + hpCom.armorOffset != 0) {
                    defValTxt.text =
                        $"{Mathf.Round(hpCom.Armor * 10) / 10}({hpCom.DmgResist * 100:0.#}%)";
                } else if (child.name == "range" && aiCom && aiCom.GetRange() >= 1) {
                    rangeValTxt.text = aiCom.GetRange().ToString();
                } else {
                    // Rows whose name is not matched, or whose stat is zero or missing, are
                    // hidden.
                    child.gameObject.SetActive(false);
                }
            }
        }
    }

    private void ShowPropertyInfo(Text text, float baseValue, float addValue = 0f)
    {
        text.text = addValue != 0 ? $"{baseValue:0.#}<color=#BFFF9E>+{addValue:0.#}</color>" : $"{baseValue:0.#}";
        text.color = Color.white;
        text.transform.parent.gameObject.SetActive(true);
    }
}

/*
 * A table cell that shows one achievement: its stages as numbered nodes on a track, a counter bar
 * toward the current stage's target, and the reward of the current or tapped stage. Refresh stores
 * the model's stage list and rebuilds the nodes. It then sets the expanded layout, stage number,
 * progress and claimable look; every later helper reads that stored list, so Refresh must run
 * first. Tapping the cell or a node claims when any stage is claimable: a light flash plays, a
 * claim request is sent, and the cell refreshes on success. Otherwise a cell tap toggles
 * expansion, and a node tap shows that stage's info.
 */
using System.Collections.Generic;
using System.Linq;
using Proxima;
using Framework;
using UnityEngine;
using UnityEngine.UI;
using System;
using BraroNia.Services.Core;
using DG.Tweening;
using Extensions;
using Framework.Factory;
using Framework.Language;
using UIKit;
using UniRx;

public class Achievement : UITableViewCell
{
    [SerializeField]
    private float duration = 0.1f;
    /// <summary>
    /// Bottom bar height while collapsed; bottomHideHeight below is applied while expanded.
    /// </summary>
    [SerializeField]
    private float bottomHeight = 35;
    [SerializeField]
    private float bottomHideHeight = -15;
    /// <summary>
    /// Middle section height while expanded; midHideHeight below is applied while collapsed.
    /// </summary>
    [SerializeField]
    private float midHeight = 50;
    [SerializeField]
    private float midHideHeight = -10;

    //光效属性
    [SerializeField]
    private float styleLightDuration = 2f;
    /// <summary>
    /// Start offset between the three light sweeps: delays of 0, 0.7 and 1.4 seconds.
    /// </summary>
    [SerializeField]
    private float styleLightInterval = 0.7f;

    [SerializeField]
    private float doColorDuration = 0.3f;

    [SerializeField]
    private float claimedDelay = 0.1f;
    [SerializeField]
    private float claimedDuration = 0.5f;

    public Button bgBtn;
    public RectTransform bgMaskTsf;
    public RectTransform maskStyleLight;
    public RectTransform bgExpand;
    public RectTransform top;
    public Text nameTxt;
    public Text infoTxt;
    public RectTransform mid;

    public RectTransform nodes;
    //进度条背景
    public Image nodesLineImg;
    //进度条
    public Slider nodesProgressSlider;
    //这个进度条刚好和nodes差距半个小红点，兼容单个小红点：好处是nodes的圈不会在load是闪烂一下背景图
    //主要是为了添加动画
    public Slider progressProgressBgSlider;
    public RectTransform nodesContent;
    public HorizontalLayoutGroup nodesContentHorizontalLayoutGroup;

    public RectTransform midReward;
    public RectTransform contentReward;
    public ObjectItem contentObjectItem;
    public Text contentInfoTxt;
    public Image contentLockImg;
    public Image contentClaimedImg1;

    public RectTransform bottom;
    public Slider progressSlider;
    public Text progressText;
    public Text contentNumberTxt2;
    public Image progressAllDoneImg;

    public RectTransform claimedMaskAxis;
    public Image axisStyleLightImg;
    [SerializeField]
    private Color textNormalColor;
    [SerializeField]
    private Color textDoneColor;
    [SerializeField]
    private Color normalColor;
    [SerializeField]
    private Color tinyColor;
    [SerializeField]
    private Color doneColor;

    /// <summary>
    /// Heights applied by SetSelf: kExpandHeight when expanded, kHeight otherwise.
    /// </summary>
    public const float kExpandHeight = 100;
    public const float kNodeHeight = 50;
    public const float kHeight = 75;

    private AchievementTableView.AchieveModel _model;
    private List<IServerConfig> _nodeModels;
    private List<AchievementNode> _nodes;

    public Action<Achievement> onClaimedCallback;

    /// <summary>
    /// Reads the model's flag when a model is set and falls back to the local field otherwise; the
    /// setter writes both so the two never disagree.
    /// </summary>
    public bool isExpanded
    {
        get => _model?.isExpanded ?? _isExpanded;
        set
        {
            if (_model != null)
            {
                _model.isExpanded = value;
            }

            _isExpanded = value;
        }
    }

    //下面状态不做序列化，带到data保存
    private bool _nonAnimation;
    private bool _isExpanded;

    public void Awake()
    {
        bgBtn.onClick.AddListener(OnClick);
    }

    public void Refresh(AchievementTableView.AchieveModel achieveModel)
    {
        _model = achieveModel;
        _nodeModels = achieveModel.nodeModels;
        _nodes = new List<AchievementNode>(_nodeModels.Count);
        // Hides every existing child first; the loop then fetches one node per stage by index.
        nodesContent.transform.DeactivateAllChild();
        for (int i = 0; i < _nodeModels.Count; i++)
        {
            var nodeModel = _nodeModels[i];
            var isClaimed = nodeModel.IsClaimed();
            var isClaimable = nodeModel.IsClaimable();
            // True only for the first unclaimed stage, or the last stage when all are claimed;
            // GetUnclaimedIndex reads _nodeModels, so the assignment above must come first.
            var isCur = GetUnclaimedIndex() == i;
            // Written on each pass, so the last stage's name is the one shown.
            nameTxt.text = nodeModel.GetAchievementIdName();
            var node = SpawnFactory.EasyGet<AchievementNode>(i, nodesContent);
            node.model = nodeModel;
            node.index = i;
            node.onClaim = ClaimNode;
            node.numberTxt.text = (i + 1).ToString();
            node.claimedImg.gameObject.SetActive(isClaimed);
            // isCur goes in as the first argument, so the current stage takes claimableColor even
            // if already claimed.
            node.SetClaimed(isCur, isClaimed);
            _nodes.Add(node);
        }

        // Applies the expanded or collapsed layout at once without tweens, then clears the flag so
        // later taps animate.
        _nonAnimation = true;
        CheckExpand();
        _nonAnimation = false;
        SetCur(_nodeModels);
        SetProgressWithType(_nodeModels);
        SetClaimableState(_nodeModels);
    }

    public void SetNonAnimation(bool nonAnimation)
    {
        _nonAnimation = nonAnimation;
    }

    /// <summary>
    /// Stage number is the claimed count plus one, capped at the count: with 3 stages and 1 claimed
    /// it shows 2, and with all 3 claimed it shows 3.
    /// </summary>
    private void SetCur(List<IServerConfig> nodeModels)
    {
        //当前阶段
        var i = nodeModels.Count((t) => t.IsClaimed()) + 1;
        if (i > nodeModels.Count)
        {
            i = nodeModels.Count;
        }

        contentNumberTxt2.text = i.ToString();
    }

    private void SetProgressWithType(List<IServerConfig> nodeModels)
    {
        if (nodeModels == null || nodeModels.Count == 0)
        {
            return;
        }

        // All stages share one counter, read through the first stage's trigger key.
        var cur = SdkManager.Player.GetValue(nodeModels.First().trigger.e);
        // Target is the first unclaimed stage's count, or the last stage's when all are claimed.
        // With a counter of 7, targets 5/10/20 and the first claimed, the text reads "7 / 10" and
        // the bar 0.7.
        var totle = (nodeModels.Find((t) => !t.IsClaimed()) ?? nodeModels.Last()).trigger.cnt;
        var progress = (float)cur / totle;
        progressSlider.value = progress;
        progressSlider.interactable = false;
        progressText.text = $"{cur} / {totle}";

        ChangeInfo();

        // The node track fills by claimed fraction: 1 of 3 claimed gives 0.333.
        var temp = (float)nodeModels.Count((t) => t.IsClaimed()) / nodeModels.Count;
        nodesProgressSlider.value = temp;
        progressProgressBgSlider.value = progress;
        // The track line only shows when there is more than one stage.
        nodesLineImg.SetVisible(nodeModels.Count > 1);
    }

    private void SetClaimableState(List<IServerConfig> nodeModels)
    {
        var claimable = nodeModels.Any((t) => t.IsClaimable());
        var allClaimed = nodeModels.All((t) => t.IsClaimed());
        // The debug flag swaps the colors for the all-claimed and still-in-progress cases; a
        // claimable achievement uses tinyColor either way.
        if (ValueDebug.achievementTinyColor)
        {
            bgBtn.image.color = claimable ? tinyColor : allClaimed ? normalColor : doneColor;
        }
        else
        {
            bgBtn.image.color = claimable ? tinyColor : allClaimed ? doneColor : normalColor;
        }

        infoTxt.color = Color.white;
        nameTxt.color = claimable ? textDoneColor : textNormalColor;
        progressAllDoneImg.SetVisible(allClaimed);
        if (claimable)
        {
            ShowLightAnimation();
        }
        else
        {
            StopLightAnimation();
        }
    }

    /// <summary>
    /// Claims through the achievement id taken from the first node's trigger key. A failed reply
    /// opens a retry dialog that calls this method again. Success notifies the owner and redraws
    /// from the same model.
    /// </summary>
    private void SendRequest()
    {
        SdkManager.AchievementClaim(new ItemOperateRequest("achievementReward"), (EAchievement)_nodes.First().model.trigger.e)
            .Subscribe(t =>
            {
                if (!t.IsOk())
                {
                    DialogController.ShowLostConnectRetryDialog(SendRequest);
                    return;
                }

                onClaimedCallback?.Invoke(this);
                Refresh(_model);
            });
    }

    /// <summary>
    /// The claim does not depend on which node was tapped: if any stage is claimable, the flash
    /// sequence runs and ends in SendRequest. If nothing is claimable, the tap only previews stage
    /// i's info.
    /// </summary>
    private void ClaimNode(int i)
    {
        var claimSequence = DOTween.Sequence();
        var anyClaimable = _nodes.Any((t) => t.model.IsClaimable());
        if (anyClaimable)
        {
            StopLightAnimation();
            claimSequence.Append(axisStyleLightImg.Visible(true, 0.2f, false))
                .AppendCallback(() => { bgBtn.image.color = normalColor; })
                .Append(axisStyleLightImg.Visible(false, 0.2f, false))
                .OnComplete(SendRequest);
        }
        else if (!anyClaimable)
        {
            // Tapping the current stage cancels any pending restore; tapping another stage
            // schedules a return to the current stage's info.
            if (i == GetUnclaimedIndex())
            {
                infoTxt.DOKill(false);
            }
            else
            {
                ResumeToDefaultInfo();
            }
        }

        // Runs in both branches, so the tapped stage's text and reward show right away.
        ChangeInfo(i);

        infoTxt.transform.EasyPunch();
        contentReward.transform.EasyPunch();
    }

    /// <summary>
    /// After 5 seconds, fades the info text out, switches it to the current stage, and fades it
    /// back in. The sequence targets infoTxt, so each call and every infoTxt.DOKill cancels a
    /// pending restore.
    /// </summary>
    private void ResumeToDefaultInfo()
    {
        infoTxt.DOKill(false);
        DOTween.Sequence().SetDelay(5).Append(infoTxt.Visible(false))
                .AppendCallback(() => { ChangeInfo(); })
                .Append(infoTxt.Visible(true))
                .SetTarget(infoTxt);
    }

    /// <summary>
    /// Returns the first unclaimed index, or the last index when all are claimed: for 3 fully
    /// claimed stages it returns 2.
    /// </summary>
    private int GetUnclaimedIndex()
    {
        var i = _nodeModels.FindIndex((t) => !t.IsClaimed());
        if (i == -1)
        {
            i = _nodeModels.Count - 1;
        }

        return i;
    }

    /// <summary>
    /// With the default -1, the text describes the current stage but the reward shown is the last
    /// stage's.
    /// </summary>
    private void ChangeInfo(int i = -1)
    {
        var index = i == -1 ? GetUnclaimedIndex() : i;
        // A single stage shows only its info. Otherwise the text is prefixed with the localized
        // step label and number, e.g. step 2 for index 1.
        var tip = _nodeModels.Count == 1 ? _nodeModels[index].GetInfo() : $"{Lang.T("Common/Step")}{Lang.T($"Common/Number/{index + 1}")} : {_nodeModels[index].GetInfo()}";
        infoTxt.text = tip;

        var last = i == -1 ? _nodeModels.Count - 1 : i;
        var model = _nodeModels[last];
        var t = model.trigger;
        // Takes the Achievement config entries with this trigger key, skips 'last' of them to
        // reach this stage's entry in table order, and uses its first reward whose key is an
        // EPropId.
        var item = ServerDataTable.GetConfigs("Achievement").Where((_t) => _t.trigger.e.Equals(t.e)).Skip(last).First().itemRewards.First((_t) => _t.e is EPropId);
        contentObjectItem.SetData(item.e, item.cnt, false);
        // The claimed mark shows unless EqualOther reports that the player's item equals the
        // stage's first condition.
        contentClaimedImg1.SetVisible(!SdkManager.Player.GetItem(model.conditions.First().e).EqualOther(model.conditions.First(), null));
        // The last stage gets the final-reward label; every earlier stage gets the step-reward
        // label.
        contentInfoTxt.text = last == _nodeModels.Count - 1 ? Lang.T("UI/Achieve/LastReward") : Lang.T("UI/Achieve/StepReward");
    }

    /// <summary>
    /// A claimable stage turns the tap into a claim; otherwise the tap toggles expansion and
    /// reports the cell's index through onExpand before applying the layout.
    /// </summary>
    private void OnClick()
    {
        var i = _model.nodeModels.FindIndex((t) => t.IsClaimable());
        if (i != -1)
        {
            ClaimNode(i);
        }
        else
        {
            isExpanded = !isExpanded;
            _model.onExpand?.Invoke(_model.index);
            CheckExpand();
        }
    }

    public void CheckExpand()
    {
        // Stops any pending info restore so it cannot bring the text back while the layout
        // changes.
        infoTxt.DOKill(false);
        if (isExpanded)
            Expand();
        else
            UnExpand();
    }

    private void Expand()
    {
        isExpanded = true;
        ShowBottom();
        ShowMid();
        SetSelf();
    }

    public void UnExpand()
    {
        isExpanded = false;
        ShowBottom();
        ShowMid();
        SetSelf();
    }

    /// <summary>
    /// Returns at once in play mode, so the cell's own height is only set here outside play.
    /// </summary>
    private void SetSelf()
    {
        if (Application.isPlaying)
        {
            return;
        }

        var rectTransform = transform.rectTransform();
        var size = rectTransform.sizeDelta;
        size.y = isExpanded ? kExpandHeight : kHeight;
        transform.rectTransform().sizeDelta = size;
    }

    /// <summary>
    /// Expanding shrinks the bottom bar to its negative height and hides the name; collapsing
    /// restores both. The change tweens in play mode unless animation is suppressed.
    /// </summary>
    private void ShowBottom()
    {
        var temp = bottom.rectTransform().sizeDelta;
        temp.y = !isExpanded ? bottomHeight : bottomHideHeight;
        if (Application.isPlaying && !_nonAnimation)
        {
            bottom.rectTransform().DOSizeDelta(temp, duration);
            nameTxt.EasyVisible(!isExpanded, duration);
        }
        else
        {
            bottom.rectTransform().sizeDelta = temp;
            nameTxt.SetVisible(!isExpanded, false);
        }
    }

    private void ShowMid()
    {
        if (_nodeModels != null)
        {
            // Spreads the nodes across the content width: 300 wide with 4 stages gives spacing
            // 100. A single stage is centred with no spacing.
            if (_nodeModels.Count > 1)
            {
                nodesContentHorizontalLayoutGroup.childAlignment = TextAnchor.MiddleRight;
                nodesContentHorizontalLayoutGroup.spacing = nodesContent.rect.width / (_nodeModels.Count - 1);
            }
            else
            {
                nodesContentHorizontalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                nodesContentHorizontalLayoutGroup.spacing = 0;
            }
        }

        var temp = mid.sizeDelta;
        temp.y = isExpanded ? midHeight : midHideHeight;
        if (Application.isPlaying && !_nonAnimation)
        {
            mid.DOSizeDelta(temp, duration);
            bgExpand.EasyVisible(isExpanded, duration);
            infoTxt.EasyVisible(isExpanded, duration);
            midReward.EasyVisible(isExpanded, duration);
        }
        else
        {
            mid.sizeDelta = temp;
            bgExpand.SetVisible(isExpanded, false);
            infoTxt.SetVisible(isExpanded, false);
            midReward.SetVisible(isExpanded, false);
        }
    }

    /// <summary>
    /// Three sweep copies are fetched by index under the light's parent and take its rotation
    /// before animating.
    /// </summary>
    private void ShowLightAnimation()
    {
        for (var i = 0; i < 3; ++i)
        {
            var styleLight = SpawnFactory.EasyGet<Transform>(i, maskStyleLight.parent);
            styleLight.localRotation = maskStyleLight.localRotation;
            SetStyleLightAnimation(styleLight, i * styleLightInterval, styleLightDuration);
        }
    }

    /// <summary>
    /// Resets the same three copies to their start position without restarting a tween.
    /// </summary>
    private void StopLightAnimation()
    {
        for (var i = 0; i < 3; ++i)
        {
            var styleLight = SpawnFactory.EasyGet<Transform>(i, maskStyleLight.parent);
            styleLight.localRotation = maskStyleLight.localRotation;
            SetStyleLightAnimation(styleLight, i * styleLightInterval, styleLightDuration, false);
        }
    }

    /// <summary>
    /// Kills earlier tweens on the light and parks it at -l, with l half of the cell width plus two
    /// light widths: a 600 cell and a 50 light give l = 350. The light therefore starts and ends
    /// fully outside the cell. The tween then loops forever to +l, and the delay only offsets its
    /// first run.
    /// </summary>
    private void SetStyleLightAnimation(Component styleLight, float delay, float moveDuration, bool bAnimation = true)
    {
        DOTween.Kill(styleLight, false);
        var l = (transform.rectTransform().sizeDelta.x + maskStyleLight.rectTransform().sizeDelta.x * 2) / 2;
        var position = styleLight.transform.localPosition;
        position.x = -l;
        styleLight.transform.localPosition = position;
        if (bAnimation)
        {
            styleLight.transform.DOLocalMoveX(l, moveDuration).SetDelay(delay).SetLoops(-1);
        }
    }
}

/// <summary>
/// One stage button on the track; a tap forwards its index to onClaim, and its color reflects its
/// state.
/// </summary>
public class AchievementNode : BaseMonoBehaviour
{
    public float startScale = 3;
    public float scaleDuration = 0.1f;
    public float rotateDelay = 0.07f;
    public float rotateDuration = 0.05f;
    public float rotateAngle = 5f;
    public float punchScale = 0.2f;

    public float grayDelay = 0.1f;
    public float grayDuration = 0.1f;
    public float interval = 0.3f;
    
    public Button bgBtn;
    public Text numberTxt;
    public Image claimedImg;
    public IServerConfig model;
    public int index;
    public Color normalColor;
    public Color claimableColor;
    public Color doneColor;
    public Action<int> onClaim;

    private void Awake()
    {
        bgBtn.onClick.AddListener(OnClaim);
    }

    private void OnClaim()
    {
        onClaim?.Invoke(index);
    }

    /// <summary>
    /// The first argument picks claimableColor and wins over claimed; the scale reset clears any
    /// size left by an earlier punch.
    /// </summary>
    public void SetClaimed(bool isClaimable, bool claimed)
    {
        claimedImg.transform.localScale = Vector3.one;
        claimedImg.SetVisible(claimed, false);
        bgBtn.image.color = isClaimable ? claimableColor : claimed ? doneColor : normalColor;
    }

    /// <summary>
    /// Pulses to 1.2x across four yoyo half-loops, pauses 0.5 seconds, and repeats forever; it
    /// targets the transform so the DOKill above stops it.
    /// </summary>
    private void ClaimableAnimation(bool isClaimable)
    {
        bgBtn.transform.DOKill(false);
        bgBtn.transform.localScale = Vector3.one;
        if (isClaimable)
        {
            DOTween.Sequence().Append(bgBtn.transform.DOScale(Vector3.one * 1.2f, 0.1f).SetLoops(4, LoopType.Yoyo))
                .AppendInterval(0.5f)
                .SetLoops(-1, LoopType.Yoyo)
                .SetTarget(bgBtn.transform);
        }
    }

    /// <summary>
    /// Adds a punch rotation and a punch scale at rotateDelay past delay, and a fade to doneColor
    /// at grayDelay past delay. It then advances the shared delay by interval, so with delay 0 the
    /// next node starts 0.3 seconds later.
    /// </summary>
    public void PlayClaimedAnimation(Sequence sequence, ref float delay)
    {
        sequence.Insert(
                rotateDelay + delay,
                transform.DOPunchRotation(Vector3.forward * rotateAngle, rotateDuration, 10)
        );
        sequence.Insert(
                rotateDelay + delay,
                transform.DOPunchScale(Vector3.one * punchScale, rotateDuration, 10)
        );
        sequence.Insert(
                grayDelay + delay,
                bgBtn.image.DOColor(doneColor, grayDuration)
        );
        delay += interval;
    }
}

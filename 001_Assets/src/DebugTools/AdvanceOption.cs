/*
 * Drives a two-sided option card. One side is a mask face with star, unlock and name overlays; the
 * other is a detail or record face. Update fades the mask overlays according to the card's current
 * x scale. ShowRecord and HideRecord flip between the two faces by scaling each face along x in
 * 0.1 s steps, and every tween carries the GameObject as its id. ShowPassedAnimation builds a
 * sequence that pops in the active star icons and then invokes the given callback.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Extensions;
using UI;

public class AdvanceOption : BaseMonoBehaviour
{
    public RectTransform maskTsf;
    public Image maskImage;
    public RectTransform maskStarPanel;
    public Image nameMaskImg;
    public Text nameMaskNameTxt;
    public Text nameMaskInfoTxt;
    public RectTransform maskUnlockRequire;
    
    public RectTransform detail;
    public Text nameMaskNameTxt1;
    public Text nameMaskInfoTxt1;
    public RectTransform detailStarPanel;
    public Text bestTopTxt;
    public RectTransform recordPanelRecords;

    public Vector2 scaleRange = new Vector2(0.5f, 1f);
    public Vector2 colorGrayRange = new Vector2(0.85f, 1f);
    
    const string kCommonHex = "#FFFFFF";
    const string kRareHex   = "#9FD437";
    const string kLegendHex = "#9FD437";
    
    [SerializeField] Sprite teamCardRewardIcon;
    [SerializeField] Sprite teamRewardIcon;

    public bool debug;
    public float debugValue;
    bool bShowingRecord;
    private void Update()
    {
        if (!debug)
        {
            // Maps the x scale onto 0–1 across scaleRange. For example, a scale of 0.75 gives 0.5
            // alpha and a white value of 0.925; scales at or below 0.5 clamp to 0.
            float value = Mathf.InverseLerp(scaleRange.x, scaleRange.y, transform.localScale.x);
            nameMaskImg.SetAlpha(value);
            maskStarPanel.SetAlpha(value);
            maskUnlockRequire.SetAlpha(value);
            maskImage.SetColorWhiteValue(Mathf.Lerp(colorGrayRange.x, colorGrayRange.y, value));
        }

        // In debug mode the scale-driven fading is skipped, and debugValue sets the mask's gray
        // value instead.
        if (debug)
        {
            maskImage.SetGrayValue(debugValue);
        }
    }

    public void SwitchOptionFace()
    {
        if (bShowingRecord)
        {
            HideRecord();
        }
        else
        {
            ShowRecord();
        }
    }

    public void ShowRecord()
    {
        // Completing every tween with this id first snaps any flip in progress to its end, running
        // its OnComplete so that bShowingRecord matches the face shown. If a tween with this id
        // still remains, the call returns early.
        DOTween.Kill(gameObject, true);
        if (DOTween.IsTweening(gameObject))
        {
            return;
        }

        {
            // The mask shrinks in 0.1 s while the detail face waits 0.1 s and then grows, so the
            // two faces do not show at the same time.
            maskTsf.DOScaleX(0, 0.1f).OnComplete(() => { maskTsf.localScale = new Vector3(0, 1, 1); })
                .SetId(gameObject);
        }
        {
            detail.DOScaleX(1, 0.1f).SetDelay(0.1f).OnComplete(() =>
            {
                detail.localScale = Vector3.one;
                // The flag changes only when the second half of the flip finishes.
                bShowingRecord = true;
            }).SetId(gameObject);
        }
    }

    public void HideRecord()
    {
        DOTween.Kill(gameObject, true);
        if (DOTween.IsTweening(gameObject))
        {
            return;
        }

        {
            maskTsf.DOScaleX(1, 0.1f).SetDelay(0.1f).OnComplete(() =>
            {
                maskTsf.localScale = Vector3.one;
                bShowingRecord = false;
            }).SetId(gameObject);
        }
        {
            detail.DOScaleX(0, 0.1f).OnComplete(() => { detail.localScale = new Vector3(0, 1, 1); })
                .SetId(gameObject);
        }
    }

    [Header("开始缩放延迟")]
    public float  scaleDelay         = 0.2f;
    [Header("开始缩放值")]
    public float  scaleStartValue    = 4f;
    [Header("结束缩放值")]
    public float  scaleEndValue      = 0.6f;
    [Header("缩放时间")]
    public float  scaleDuration      = 0.2f;
    [Header("回调延迟")]
    public float  callbackDelay      = 0.5f;
    [Header("移动延迟")]
    public float  moveDelay          = 0.2f;
    [Header("移动时间")]
    public float  moveDuration       = 0.2f;
    [Header("移动缓动")]
    public Ease   moveEase           = Ease.OutBounce;
    public float  hideDelay          = 0.7f;

    /// <summary>
    /// Only stars whose first child is active take part. Each one adds a 0.1 s scale-up from zero
    /// plus a 0.1 s pause. After that, the moveDelay and callbackDelay intervals (0.2 s and 0.5 s
    /// by default) pass before the callback runs.
    /// </summary>
    public void ShowPassedAnimation(TweenCallback callback)
    {
        Sequence sequence = DOTween.Sequence();
        {
            sequence.SetDelay(scaleDelay);
            for (int i = 0; i < maskStarPanel.childCount; i++)
            {
                Transform child = maskStarPanel.GetChild(i);
                if (child.GetChild(0).gameObject.activeSelf)
                {
                    float duration = 0.1f;
                    child.GetChild(0).localScale = Vector3.zero;
                    sequence.Append(child.GetChild(0).DOScale(Vector3.one, duration)).SetDelay(i * duration)
                        .SetEase(Ease.OutBounce);
                    sequence.AppendInterval(duration);
                }
            }

            sequence.AppendInterval(moveDelay);
            sequence.AppendInterval(callbackDelay);
            sequence.AppendCallback(callback);
        }
    }
    
    public void HidePassedAnimation()
    {
    }
    
    public void HidePassed()
    {
    }

    public void ShowPassed()
    {

    }
}

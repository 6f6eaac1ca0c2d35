/*
 * Shows dialog text together with at most one portrait, chosen from four slots: a left or right
 * static sprite, or a left or right Spine animation. Every portrait setter turns the other three
 * slots off, so the last call decides which portrait is showing. A null sprite or a failed
 * animation lookup leaves no portrait visible. Non-looping animations are slowed to a freeze by an
 * MEC coroutine. Its handle, _slowerHandle, is shared by both skeleton slots, so starting any
 * animation cancels a slowdown that is still pending.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;
using AnimationState = Spine.AnimationState;
using MEC;

public class UIDialogPanel : UIPanel
{
    [SerializeField] private Text textContent;
    [SerializeField] private Image image;
    [SerializeField] private Image rightImage;
    [SerializeField] private SkeletonGraphic skeletonComp;
    [SerializeField] private SkeletonGraphic rightSkeletonComp;
    CoroutineHandle _slowerHandle;

    public void SetContent(string content)
    {
        if (textContent == null)
        {
            Debug.LogError("losing dialog text comp ");
            return;
        }

        if (bActive)
        {
            // The shake only plays when the panel is already visible. The text's parent is pushed
            // 10 units down for 0.5s. SetUpdate(true) keeps the tween running even when
            // Time.timeScale is zero.
            textContent.transform.parent.DOPunchPosition(Vector2.down * 10, 0.5f).SetUpdate(true);
        }

        textContent.text = content;
    }

    public void SetImage(Sprite sprite)
    {
        if (image == null)
        {
            Debug.LogError("losing dialog image comp");
            return;
        }

        image.sprite = sprite;
        // A null sprite hides this slot as well, so SetImage(null) leaves no portrait visible.
        image.gameObject.SetActive(sprite != null);
        rightImage.gameObject.SetActive(false);
        skeletonComp.gameObject.SetActive(false);
        rightSkeletonComp.gameObject.SetActive(false);
    }

    public void SetRightImage(Sprite sprite)
    {
        if (rightImage == null)
        {
            Debug.LogError("losing dialog image comp");
            return;
        }

        rightImage.sprite = sprite;
        rightImage.gameObject.SetActive(sprite != null);
        image.gameObject.SetActive(false);
        skeletonComp.gameObject.SetActive(false);
        rightSkeletonComp.gameObject.SetActive(false);
    }

    public void DisableImage()
    {
        image.gameObject.SetActive(false);
        rightImage.gameObject.SetActive(false);
        skeletonComp.gameObject.SetActive(false);
        rightSkeletonComp.gameObject.SetActive(false);
    }

    public void SetAnim(SkeletonDataAsset skeletonData, string animName, string skinName, bool loop = false)
    {
        SetupAnimComp(skeletonComp, skeletonData, animName, skinName, loop);
        image.gameObject.SetActive(false);
        rightImage.gameObject.SetActive(false);
        rightSkeletonComp.gameObject.SetActive(false);
    }

    public void SetRightAnim(SkeletonDataAsset skeletonData, string animName, string skinName, bool loop = false)
    {
        SetupAnimComp(rightSkeletonComp, skeletonData, animName, skinName, loop);
        rightImage.gameObject.SetActive(false);
        image.gameObject.SetActive(false);
        skeletonComp.gameObject.SetActive(false);
    }

    void SetupAnimComp(SkeletonGraphic skeletonComp, SkeletonDataAsset skeletonData, string animName, string skinName,
        bool loop = false)
    {
        // The old coroutine is killed first and timeScale is reset to 1. Without this, an
        // unfinished Slower from an earlier call would keep changing the speed of the new
        // animation, or leave it frozen at 0.
        Timing.KillCoroutines(_slowerHandle);
        skeletonComp.timeScale = 1;
        skeletonComp.skeletonDataAsset = skeletonData;
        Spine.Animation animation = null;
        Spine.Skin skin = null;
        if (skeletonData == null)
        {
            Debug.LogError("Invalid skeleton data");
            skeletonComp.gameObject.SetActive(false);
            return;
        }

        // Initialize(true) rebuilds the skeleton from the data asset that was just assigned, so
        // the lookups below search the new data.
        skeletonComp.Initialize(true);
        foreach (var anim in skeletonComp.SkeletonData.Animations.Items)
        {
            if (anim.Name == animName)
            {
                animation = anim;
                break;
            }
        }

        // Names are matched exactly. A missing animation hides the slot, but a missing skin only
        // skips SetSkin and keeps the current skin.
        if (animation == null)
        {
            Debug.LogError("Not found target animation");
            skeletonComp.gameObject.SetActive(false);
            return;
        }

        foreach (var s in skeletonComp.SkeletonData.Skins.Items)
        {
            if (s.Name == skinName)
            {
                skin = s;
                break;
            }
        }

        skeletonComp.gameObject.SetActive(true);

        skeletonComp.AnimationState.SetAnimation(0, animation, loop);
        if (skin != null)
        {
            skeletonComp.Skeleton.SetSkin(skin);
        }

        // Looping animations keep playing at normal speed. Only one-shot animations get slowed
        // down.
        if (loop == false)
        {
            _slowerHandle = Timing.RunCoroutine(Slower(skeletonComp));
        }
    }

    IEnumerator<float> Slower(SkeletonGraphic skeletonComp)
    {
        // The interval is 30% of the clip on track 0. For a 2s clip the interval is 0.6s. The clip
        // plays at full speed for 0.6s, then at half speed and quarter speed for 0.6s each, then
        // stops. That is about 52.5% of the clip before it freezes.
        float interval = skeletonComp.AnimationState.Tracks.Items[0].Animation.Duration * 0.3f;
        yield return Timing.WaitForSeconds(interval);
        skeletonComp.timeScale = 0.5f;
        yield return Timing.WaitForSeconds(interval);
        skeletonComp.timeScale = 0.25f;
        yield return Timing.WaitForSeconds(interval);
        skeletonComp.timeScale = 0f;
    }
}

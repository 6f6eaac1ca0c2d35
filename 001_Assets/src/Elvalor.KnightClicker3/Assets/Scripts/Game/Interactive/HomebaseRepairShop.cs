/*
 * Reward shop at the home base that restores hearts or raises the heart cap. Slot 0 heals rcvHeart
 * hearts, and slot 1 raises MaxHeart by incMaxHeart and heals that same amount. Of the three
 * reported slots, only slot 0 is active. After each use, the home base is saved if the current
 * mission has passed. The building is then removed once CheckInteractable fails; otherwise the
 * panel is refreshed.
 */
using Coffee.UIEffects;
using I2.Loc;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = System.Random;

public class HomebaseRepairShop : RewardShop
{
    public static UnityAction OnBeginInteract;

    public float maxHpOffset = 60f;
    public int rcvHeart = 4;
    public bool bNoUpgradeMaxHP = false;

    public int incMaxHeart;

    /// <summary>
    /// The Spine handlers are hooked here and unhooked in OnDestroy; without a SkeletonAnimation
    /// neither happens.
    /// </summary>
    protected override void Start()
    {
        if (!skeleAnim)
        {
            skeleAnim = GetComponent<SkeletonAnimation>();
        }

        if (skeleAnim)
        {
            skeleAnim.AnimationState.Event += AnimationState_Event;
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
        }
    }

    protected override void OnDestroy()
    {
        if (skeleAnim)
        {
            skeleAnim.AnimationState.Event -= AnimationState_Event;
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
        }
    }

    public override int GetBtnNum()
    {
        return 3;
    }

    public override bool IsBtnActive(Transform btn = null)
    {
        if (btn.parent.GetSiblingIndex() == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Without a button, returns the slot-0 interactive-name term; with one, returns the Prop's
    /// translated name.
    /// </summary>
    public override string GetName(Transform btn = null)
    {
        if (!btn)
        {
            return LocalizationManager.GetTermTranslation($"{ETranslateType.Prop}/{GetComponent<Prop>().id}/0/{ETranslateType.PropInteractiveName}");
        }

        return GetComponent<Prop>().GetTranslatedName();
    }

    public override string GetInfo(Transform btn = null)
    {
        if (!btn)
        {
            return base.GetInfo(btn);
        }

        // The translated info is a format string whose placeholder receives rcvHeart.
        if (btn.parent.GetSiblingIndex() == 0)
        {
            return string.Format((LocalizationManager.GetTermTranslation($"{ETranslateType.Prop}/{GetComponent<Prop>().id}/0/{ETranslateType.PropInteractiveInfo}")), rcvHeart);
        }
        if (btn.parent.GetSiblingIndex() == 1)
        {
            return string.Format((LocalizationManager.GetTermTranslation($"{ETranslateType.Prop}/{GetComponent<Prop>().id}/0/{ETranslateType.PropInteractiveInfo}")), rcvHeart);
        }

        return "";
    }

    public override void BeginInteract()
    {
        base.BeginInteract();
        OnBeginInteract?.Invoke();
    }

    public override void OnInteract(Transform btn = null)
    {
        if (btn.parent.GetSiblingIndex() == 0)
        {
            HomeBaseController.Instance.RecoverHeart(rcvHeart);
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            HomeBaseController.Instance.MaxHeart += incMaxHeart;
            HomeBaseController.Instance.RecoverHeart(incMaxHeart);// 要先于使用GameManager的其他函数，因为其他函数会改内容而不保存，提高在关卡还没结束就退出的自走棋概率
        }
        // The save runs only after the mission is passed, and the heart change above is already
        // applied when it does.
        if (GameManager.Instance.SceneManager_TD.currentMission.bPassed)
        {
            GameManager.Instance.SaveHomeBase(GameManager.Instance.SceneManager_TD.currentMission.missionType, GameManager.Instance.SceneManager_TD.currentMission.advance);
        }

        // base.OnInteract counts the use and may end the interaction; the building is then
        // removed, or the panel is redrawn with the new values.
        base.OnInteract(btn);
        if (!CheckInteractable())
        {
            BuildManager.Instance.RemoveBuild(transform);
        }
        else
        {
            InteractUIPanel.RefreshPanel(this);
        }
    }

    protected override void AnimationState_Complete(TrackEntry trackEntry)
    {
        // When "hi" finishes, track 0 returns to a looping idle.
        if (trackEntry.Animation.Name == "hi")
        {
            skeleAnim.AnimationState.SetAnimation(0, "idle", true);
        }
    }

    private void AnimationState_Event(TrackEntry trackEntry, Spine.Event e)
    {
    }
}

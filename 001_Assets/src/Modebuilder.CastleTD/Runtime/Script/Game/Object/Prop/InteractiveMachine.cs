/*
 * A building prop that can be used a limited number of times and reacts through Spine animations.
 * Using it blocks further use, charges its price (zero here), plays the click animation and raises
 * the scene's installation-used event with the building id. When the click animation completes,
 * interaction is allowed again. If the use limit has been reached, the turnoff animation plays
 * instead, and when that completes the building is removed.
 */
using UnityEngine;
using UnityEngine.Events;
using Spine.Unity;
using I2.Loc;
using Spine;

public class InteractiveMachine : Interactable
{
    /// <summary>
    /// Values of 999 or more make the number of uses unlimited.
    /// </summary>
    public int MaxInteractNum = 1;
    public string clickAnim = "click";
    public string turnoffAnim = "turnoff";
    protected SkeletonAnimation skeleAnim;
    protected Building thisBuilding;

    #region Event Func
    public override void OnEnable()
    {
        base.OnEnable();
        // The animation reference is normally still unset on the first enable because Start looks
        // it up, so this reset to idle only takes effect when the object is enabled again.
        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            skeleAnim.AnimationState.SetAnimation(0, "idle", true);
        }
        if (!thisBuilding)
        {
            thisBuilding = GetComponent<Building>();
        }
    }

    protected virtual void Start()
    {
        if (!skeleAnim)
        {
            skeleAnim = GetComponent<SkeletonAnimation>();
        }
        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            skeleAnim.AnimationState.SetAnimation(0, "idle", true);
            // Completion of the click and turnoff animations drives both re-enabling and removal.
            // OnDestroy unsubscribes this handler.
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
        }
    }

    protected virtual void OnDestroy()
    {
        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
        }
    }

    /// <summary>
    /// 检查当前是否可交互
    /// </summary>
    public override bool CheckInteractable()
    {
        // For example, with MaxInteractNum 1 the machine stays usable only while interactCount is
        // still 0.
        return base.CheckInteractable() && (interactCount < MaxInteractNum || MaxInteractNum >= 999);
    }
    #endregion
    #region API Func
    /// <summary>
    /// 获取交互价格
    /// </summary>
    public override int GetPrice(Transform btn = null)
    {
        return 0;
    }

    /// <summary>
    /// 交互时触发函数
    /// </summary>
    public override void OnInteract(Transform btn = null)
    {
        InteractUIPanel.RefreshPanel(this);
        // Interaction stays blocked until AnimationState_Complete sees the click animation finish.
        canInteract = false;
        PlayerController.Instance.CostCoin(GetPrice(btn));
        base.OnInteract(btn);
        if (clickAnim != "")
        {
            skeleAnim?.AnimationState.SetAnimation(0, clickAnim, false);
        }
        GameManager.Instance.SceneManager_TD.OnUseInstallation?.Invoke(thisBuilding.id);
    }
    #endregion
    #region Sub Func
    protected virtual void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == clickAnim)
        {
            canInteract = true;
            // The turnoff animation plays only when the use limit is now reached and a turnoff
            // animation is named. Otherwise the track is cleared.
            if (!CheckInteractable() && turnoffAnim != "")
            {
                skeleAnim.AnimationState.SetAnimation(0, turnoffAnim, false);
            }
            else
            {
                skeleAnim.AnimationState.SetEmptyAnimation(0, 0);
            }
        }
        else if (trackEntry.Animation.Name == turnoffAnim)
        {
            // Removal waits for the turnoff animation to end, so it is visible before the building
            // disappears.
            BuildManager.Instance.RemoveBuild(transform);
        }
    }
    #endregion
}

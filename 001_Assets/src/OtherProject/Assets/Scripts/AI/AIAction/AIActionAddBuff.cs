/*
 * Applies one buff per run of the action, after playing an animation, to the recipients chosen by
 * buffTo. BeginAction clears bAdded, and then up to three triggers call AddBuff: a Spine "shoot"
 * event on this action's animation, completion of that animation, and ExitAction. The first
 * trigger to run applies the buff and sets bAdded, which turns the later ones into no-ops. The two
 * in-range modes collect recipients from colliders inside the owner's search bound.
 */
using cfg.common;
using Spine;
using UnityEngine;

/// <summary>
/// 添加buff
/// </summary>
public class AIActionAddBuff : AIActionPlayAnim
{
    public EBuffId buffId = EBuffId.none;
    public EBuffPos buffTo = EBuffPos.self;
    /// <summary>
    /// Passed unchanged as the value and duration arguments of every AddBuff call below.
    /// </summary>
    public float ovrdVal;
    public float ovrdDuration;
    /// <summary>
    /// Guard that limits the buff to once per run; BeginAction clears it.
    /// </summary>
    protected bool bAdded = false;
    /// <summary>
    /// Only the sameKindInRange mode reads this flag and overrideLayers.
    /// </summary>
    public bool useOverrideLayers = false;
    public LayerMask overrideLayers;

    public override void BeginAction()
    {
        // Cleared before the base begin so each new run can apply the buff again.
        bAdded = false;
        base.BeginAction();
    }
    protected override void AnimationState_Event(TrackEntry trackEntry, Spine.Event e)
    {
        // Events from other animations on the same skeleton are ignored.
        if (trackEntry.Animation.Name == AnimationName)
        {
            if (e.Data.Name == "shoot")
            {
                AddBuff();
            }
        }
    }

    protected override void AnimationState_Complete(TrackEntry trackEntry)
    {
        // Fallback for animations without a "shoot" event; if the event already fired, bAdded
        // makes this do nothing.
        if (aiInfo.ownerSkeleAnim && trackEntry.Animation.Name == AnimationName)
        {
            AddBuff();
        }

        base.AnimationState_Complete(trackEntry);
    }

    public override void ExitAction()
    {
        base.ExitAction();
        // Last fallback, so an action that exits before either animation trigger still applies its
        // buff.
        AddBuff();
    }
    protected virtual void AddBuff()
    {
        if (!bAdded)
        {
            if (buffTo == EBuffPos.self)
            {
                aiInfo.ownerBuff.AddBuff(buffId, ovrdVal, ovrdDuration, 0, default(FHitInfo));
            }
            else if (buffTo == EBuffPos.target && aiInfo.target)
            {
                aiInfo.target.ai.aiInfo.ownerBuff.AddBuff(buffId, ovrdVal, ovrdDuration, 0, default(FHitInfo));
            }
            else if (buffTo == EBuffPos.rallyFlagFollower)
            {
                foreach (var barrack in BuildManager.Instance.FollowRallyFlagBarrack)
                {
                    // Barracks without a BuffComponent are skipped by the null-conditional call.
                    barrack.GetComponent<BuffComponent>()?.AddBuff(buffId, ovrdVal,ovrdDuration,0,default(FHitInfo ));
                }
            }
            else if (buffTo == EBuffPos.friendInRange)
            {
                Transform selfT = aiInfo.owner.transform;
                AIController own = aiInfo.owner;
                Bounds bound = own.GetSearchBound();
                Collider2D[] cols = Framework.Physics.EasyPhysics.OverlapBoxAll(bound.center, bound.size, 0, own.HealLayers);
                foreach (var col in cols)
                {
                    // Skips the collider whose transform is the owner's own, so the owner does not
                    // buff itself in this mode.
                    if (col && col.transform != selfT)
                    {
                        col.GetComponent<BuffComponent>()?.AddBuff(buffId, ovrdVal, ovrdDuration, 0, default(FHitInfo));
                    }
                }
            }
            else if (buffTo == EBuffPos.sameKindInRange)
            {
                Transform selfT = aiInfo.owner.transform;
                AIController own = aiInfo.owner;
                Bounds bound = own.GetSearchBound();
                var healLayers = useOverrideLayers ? overrideLayers: own.HealLayers;
                Collider2D[] cols = Framework.Physics.EasyPhysics.OverlapBoxAll(bound.center, bound.size, 0, healLayers);
                Prop prop = own.GetComponent<Prop>();
                foreach (var col in cols)
                {
                    if (col == null)continue;
                    Prop tarProp;
                    // Colliders without a Prop cannot be compared and are skipped.
                    if (!col.TryGetComponent<Prop>(out tarProp)) continue;
                    // Unlike friendInRange, the owner is not skipped here, so its own collider is
                    // buffed too if it lies in the bound on these layers.
                    bool sameKind = PropManager.IsSameKind(prop.id, tarProp.id);

                    if (col && sameKind)
                    {
                        col.GetComponent<BuffComponent>()?.AddBuff(buffId, ovrdVal, ovrdDuration, 0, default(FHitInfo));
                    }
                }
            }
            // Set even when no recipient was found.
            bAdded = true;
        }
    }

    public enum EBuffPos
    {
        self,
        target,
        rallyFlagFollower,
        friendInRange,
        sameKindInRange,
    }
}

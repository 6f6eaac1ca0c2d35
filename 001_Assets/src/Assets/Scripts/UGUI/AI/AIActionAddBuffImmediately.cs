/*
 * Adds one buff to a chosen set of receivers when the action begins: the owner, its target, every
 * barrack following the rally flag, or BuffComponents found in the owner's search box. BeginAction
 * clears bAdded and calls AddBuff. AddBuff picks receivers by buffTo and then sets bAdded, so any
 * further AddBuff call does nothing until the next BeginAction.
 */
using Framework.Physics;
using UnityEngine;

public class AIActionAddBuffImmediately : AIAction
{
    public enum EBuffPos
    {
        self,
        target,
        rallyFlagFollower,
        friendInRange,
        sameKindInRange
    }

    public EBuffPos buffTo;
    public EBuffId buffId = EBuffId.none;
    /// <summary>
    /// These override values go to AddBuff together with buffId, and this class passes them on
    /// unchanged to every receiver.
    /// </summary>
    public float ovrdVal;
    public float ovrdDuration;
    /// <summary>
    /// This guard makes AddBuff run its switch at most once between BeginAction calls.
    /// </summary>
    protected bool bAdded;

    /// <summary>
    /// When true, only the sameKindInRange case searches overrideLayers instead of the owner's
    /// HealLayers. The friendInRange case always uses HealLayers.
    /// </summary>
    public bool useOverrideLayers;
    public LayerMask overrideLayers;

    public override void BeginAction()
    {
        bAdded = false;
        AddBuff();
        base.BeginAction();
    }

    protected virtual void AddBuff()
    {
        if (!bAdded)
        {
            switch (buffTo)
            {
                case EBuffPos.self:
                    // The self and target cases pass an FHitInfo that names the owner as sender,
                    // with a stack argument of 1. The rally-flag and range cases call the
                    // three-argument AddBuff instead.
                    var hitInfo_self = new FHitInfo
                    {
                        sender = aiInfo.owner.transform,
                        reciever = aiInfo.owner.transform
                    };
                    aiInfo.ownerBuff.AddBuff(buffId, ovrdVal, ovrdDuration, 1, hitInfo_self);
                    break;
                case EBuffPos.target:
                    if (aiInfo.target)
                    {
                        var hitInfo_t = new FHitInfo
                        {
                            sender = aiInfo.owner.transform,
                            reciever = aiInfo.target.transform
                        };
                        // The buff goes on the target's own AI buff component, reached through
                        // target.ai.aiInfo. With no target nothing is added, but bAdded is still
                        // set below.
                        aiInfo.target.ai.aiInfo.ownerBuff.AddBuff(buffId, ovrdVal, ovrdDuration, 1, hitInfo_t);
                    }

                    break;
                case EBuffPos.rallyFlagFollower:
                    // Every barrack in the follow list gets the buff, and barracks without a
                    // BuffComponent are skipped.
                    foreach (var barrack in BuildManager.Instance.FollowRallyFlagBarrack)
                    {
                        var go = barrack.transform;
                        var buffc = go.GetComponent<BuffComponent>();
                        if (buffc == null) continue;
                        buffc.AddBuff(buffId, ovrdVal, ovrdDuration);
                    }

                    break;
                case EBuffPos.friendInRange:

                    var tCheck = aiInfo.owner.transform;
                    var ai = aiInfo.owner;
                    var bound = ai.GetSearchBound();
                    // Receivers are colliders on HealLayers inside the owner's search bound,
                    // tested with zero rotation. The owner's own transform is skipped.
                    var cols = EasyPhysics.OverlapBoxAll(bound.center, bound.size, 0, ai.HealLayers);
                    foreach (var c in cols)
                    {
                        if (!c) continue;
                        if (c.transform == tCheck) continue;
                        var buffc = c.transform.GetComponent<BuffComponent>();
                        if (buffc == null) continue;
                        buffc.AddBuff(buffId, ovrdVal, ovrdDuration);
                    }

                    break;
                case EBuffPos.sameKindInRange:

                    var aiKind = aiInfo.owner;
                    var boundKind = aiKind.GetSearchBound();
                    var layer = useOverrideLayers ? overrideLayers : aiKind.HealLayers;
                    var colsKind = EasyPhysics.OverlapBoxAll(boundKind.center, boundKind.size, 0, layer);
                    var selfProp = aiKind.GetComponent<Prop>();
                    foreach (var c in colsKind)
                    {
                        if(!c) continue;
                        if (!c.TryGetComponent<Prop>(out var anotherProp)) continue;
                        // Only colliders carrying a Prop that PropManager counts as the same kind
                        // as the owner's Prop get the buff. Unlike friendInRange, this case does
                        // not explicitly skip the owner.
                        var sameKind = PropManager.IsSameKind(selfProp.id, anotherProp.id);
                        if (!c || !sameKind) continue;
                        var buffc = c.transform.GetComponent<BuffComponent>();
                        if (buffc == null) continue;
                        buffc.AddBuff(buffId, ovrdVal, ovrdDuration);
                    }

                    break;
            }

            // Set after the switch whatever branch ran, including a target branch that found no
            // target.
            bAdded = true;
        }
    }
}

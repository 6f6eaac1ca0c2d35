/*
 * Switches the drone between its two forms. It faces right before the base transform runs.
 * Transform then sets the flag, swaps the idle, run and die animation names, and matches the
 * collider and shadow to the form.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;

public class AIActionDroneTransform : AIActionTransform
{
    public override void BeginAction()
    {
        aiInfo.owner.transform.LookRight2D(Vector2.right);
        base.BeginAction();
    }
    public override void Transform()
    {
        aiInfo.owner.bTransformer = !bRestore;
        aiInfo.owner.IdleAnimName = ovrdIdleAnimName;
        aiInfo.owner.RunAnimName = ovrdRunAnimName;
        aiInfo.owner.DieAnimName = ovrdDieAnimName;

        aiInfo.ownerCollider.enabled = aiInfo.owner.bTransformer;
        aiInfo.ownerShadow.gameObject.SetActive(!aiInfo.owner.bTransformer);

        // Leaving the transformed form removes the HP component from its sender-receiver
        // bookkeeping and clears rotation. Entering it resets scale and turns the drone along the
        // line from the master's center to the target.
        if (!aiInfo.owner.bTransformer)
        {
            aiInfo.owner.GetComponent<HPComponent>().RemoveFromSenderReciverDict();
            aiInfo.owner.transform.rotation = Quaternion.identity;
        }
        else
        {
            aiInfo.owner.transform.localScale = Vector3.one;
            aiInfo.owner.transform.LookRight2D(
                (Vector2)(aiInfo.targetCenter - aiInfo.ownerSSv.master.transform.GetCenter()).normalized);
        }
    }
}

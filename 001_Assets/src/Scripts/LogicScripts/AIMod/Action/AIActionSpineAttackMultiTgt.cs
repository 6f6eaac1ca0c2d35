/*
 * Extends the spine attack so a "shoot" or numbered "firePoint" event also fires one extra attack
 * prop at each of the owner's additional targets. The base handler runs first. Then, per non-null
 * additional target, a prop is spawned and set up with that target, the hit count rises, the
 * optional begin effect is spawned and a dash impulse is applied.
 */
using Spine;
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Animations;
using Event = Spine.Event;

public class AIActionSpineAttackMultiTgt : AIActionSpineAttack
{

    protected override void AnimationState_Event(TrackEntry trackEntry, Event e)
    {
        // The base handler still fires its own prop for the main target before the extra ones.
        base.AnimationState_Event(trackEntry, e);
        var specialFirepoint = false;

        // Aim point for the dash; zero marks that no fPTarget exists.
        var fptargetPos = aiInfo.fPTarget ? aiInfo.fPTarget.position : Vector3.zero;
        if (e.Data.Name.StartsWith("firePoint", StringComparison.Ordinal))
        {
            // For "firePoint2" the suffix is "2", so the fallback aim point is the "ikTarget2"
            // child.
            var fpNumber = e.Data.Name.Replace("firePoint", "");
            if (fptargetPos == Vector3.zero) fptargetPos = aiInfo.owner.transform.FindDeepChild("ikTarget" + fpNumber).position;
            // The fire point transform is looked up again only when it differs from the event's
            // name.
            if (aiInfo.firePoint == null || aiInfo.firePoint.name != e.Data.Name)
                aiInfo.firePoint = aiInfo.owner.transform.FindDeepChild(e.Data.Name);
            specialFirepoint = true;
        }

        for (int idx = 0; idx < aiInfo.additionalTargets.Count; idx++)
        { 
            // The single | binds tighter than &&, so this reads (shoot or fire-point event) and
            // target not null.
            if (e.Data.Name == "shoot" | specialFirepoint && aiInfo.additionalTargets[idx]!=null)
            {
                eventBeenFired = true;

                // Props flagged bNoChildOfFP, or owners without a fire point, spawn at the owner's
                // position.
                var fpGOPos = aiInfo.firePoint && !AtkProp.GetComponent<AttackProp>().bNoChildOfFP
                                                ? aiInfo.firePoint.position
                                                : aiInfo.owner.transform.position;
                var atkProp = GameManager.Instance.Spawn(AtkProp,fpGOPos).GetComponent<AttackProp>();

                // Attack parameters are rebuilt before each prop.
                SetAtkPrm();
                atkProp?.SetupAllProp(aiInfo.owner.transform, AtkPrm, aiInfo.additionalTargets[idx].transform);

                aiInfo.hitCount++;
                OnSpawnAtkProp?.Invoke(atkProp);

                // beginFX
                if (beginFX)
                {
                    // The effect's x scale copies the owner's, so it mirrors with the owner's
                    // facing.
                    fx = GameManager.Instance.Spawn(beginFX, aiInfo.owner.transform.position);
                    fx.localScale = new Vector3(aiInfo.owner.transform.localScale.x, 1, 1);
                }

                // The impulse is applied once per additional target, so three targets push the
                // owner three times.
                if (aiInfo.ownerRigid && !Mathf.Approximately(dashForce, 0))
                { 
                    aiInfo.ownerRigid.AddForce((fptargetPos-aiInfo.owner.transform.position).normalized *dashForce, ForceMode2D.Impulse); 
                }
            }
        }

    }

}

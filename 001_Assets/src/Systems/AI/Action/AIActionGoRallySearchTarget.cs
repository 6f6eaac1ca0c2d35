/*
 * Moves toward the rally point like its base class while searching for targets, and ends the
 * action as soon as a living target is found. Searches run only on the owner's throttled frame, in
 * TargetOrderList order, by closest or least HP within range. focusHomebase tries home base first
 * and suppresses the hit search. SetHomebaseAsTarget applies only to units on enemy layers that
 * can hit or block layer 26.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIActionGoRallySearchTarget : AIActionGoRally
{
    private const int HomebaseLayer = 26;

    public enum ETargetObj
    {
        homebase,
        block,
        hit,
        heal
    }
    public List<ETargetObj> TargetOrderList = new List<ETargetObj> { ETargetObj.hit };
    public bool bIncludeFullHealth;
    public float range;
    public bool bLeastHpTarget;

    public override void TickAction(float tick)
    {
        var updateFreqMod = GameManager.Instance.frameSkipCount * 2;
        // Off-turn frames just keep walking; frameSkipCount 3 gives modulus 6, so each unit
        // searches one frame in six.
        if (GameManager.Instance.fixedFrameCount % updateFreqMod != aiInfo.owner.updateId % updateFreqMod)
        {
            base.TickAction(tick);
            return;
        }

        if(aiInfo.owner.focusHomebase)
        {
            SetHomebaseAsTarget();
            if (aiInfo.target && aiInfo.target.IsAlive())
            {
                isDone = true;
                return;
            }
        }

        for (var i = 0; i < TargetOrderList.Count; ++i)
        {
            var tofind = TargetOrderList[i];
            if(tofind == ETargetObj.homebase)
            {
                SetHomebaseAsTarget();
            }
            else if (tofind == ETargetObj.block)
            {
                if (bLeastHpTarget)
                {
                    aiInfo.owner.SetLeastHpTarget(aiInfo.owner.BlockLayers, false, range);
                }
                else
                {
                    aiInfo.owner.SetClosestTarget(aiInfo.owner.BlockLayers, false, range);
                }
            }
            else if (tofind == ETargetObj.hit 
                && !aiInfo.owner.focusHomebase)
            {
                if (bLeastHpTarget)
                {
                    aiInfo.owner.SetLeastHpTarget(aiInfo.owner.HitLayers, false, range);
                }
                else
                {
                    aiInfo.owner.SetClosestTarget(aiInfo.owner.HitLayers, false, range);
                }
            }
            else if (tofind == ETargetObj.heal)
            {
                if (bLeastHpTarget)
                {
                    aiInfo.owner.SetLeastHpTarget(aiInfo.owner.HealLayers, bIncludeFullHealth, range);
                }
                else
                {
                    aiInfo.owner.SetClosestTarget(aiInfo.owner.HealLayers, bIncludeFullHealth, range);
                }
            }

            // The first entry that yields a living target wins; later entries are not tried.
            if (aiInfo.target && aiInfo.target.IsAlive())
            {
                isDone = true;
                return;
            }
        }

        // Nothing found this turn, so the unit continues along the rally path.
        base.TickAction(tick);
    }


    private void SetHomebaseAsTarget()
    {
        var homebase = HomeBaseController.Instance;
        var instance = GameManager.Instance;
        // Layer 26 in either the hit or block mask is required for any home base choice.
        var bHit = aiInfo.owner.HitLayers.Contains(HomebaseLayer);
        var bBlock = aiInfo.owner.BlockLayers.Contains(HomebaseLayer);
        Vector3 homebaseSize = homebase ? homebase.GetComponent<Collider2D>().bounds.size : Vector3.zero;
        // A living FakeHomeBase takes priority over the real home base and needs no range check.
        if (GameManager.Instance.EnemyLayers.Contains(aiInfo.owner.gameObject.layer) &&
            instance.FakeHomeBase && instance.FakeHomeBase.GetComponent<HPComponent>().IsAlive() && (bHit || bBlock))
        {
            aiInfo.owner.SetTarget(instance.FakeHomeBase.GetComponent<HPComponent>());
        }
        else if (instance.EnemyLayers.Contains(aiInfo.owner.gameObject.layer) &&
            homebase && homebase.HpComp.IsAlive() && (bHit || bBlock))
        {
            // The real home base is chosen only when inside search range or focused, and only if
            // the nearest land has an id below 2; a null land makes the comparison false.
            if (aiInfo.owner.InsideSearchRange(homebase.transform.GetCenter(), homebaseSize) || aiInfo.owner.focusHomebase)
            {
                if (LandManager.Instance.GetClosestLand(aiInfo.ownerCenter)?.id < 2)
                    aiInfo.owner.SetTarget(homebase.HpComp);
            }
        }
    }
}

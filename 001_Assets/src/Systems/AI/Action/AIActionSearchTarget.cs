/*
 * Picks a target for the owner by trying each TargetOrderList entry in order and stopping at the
 * first living target found. Work happens only on the owner's throttled frame; other frames return
 * without finishing, and the throttled frame always finishes the action, found or not. Home base
 * needs an enemy-layer unit that can hit or block layer 26, takes the fake home base first, and
 * takes the real one only in range and on land with id below 2.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class AIActionSearchTarget : AIAction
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
    public bool inFourDir;
    public bool bIncludeFullHealth;
    public float range;

    public override void TickAction(float tick)
    {
        var updateFreqMod = GameManager.Instance.frameSkipCount * 2;
        // frameSkipCount 1 gives modulus 2, so units with even and odd updateId search on
        // alternate frames.
        if (GameManager.Instance.fixedFrameCount % updateFreqMod != aiInfo.owner.updateId % updateFreqMod)
            return;

        for (var i = 0; i < TargetOrderList.Count; i++)
        {
            switch (TargetOrderList[i])
            {
                case ETargetObj.homebase:
                    if (GameManager.Instance.EnemyLayers.Contains(aiInfo.owner.gameObject.layer) &&
                        GameManager.Instance.FakeHomeBase && GameManager.Instance.FakeHomeBase.GetComponent<HPComponent>().IsAlive() &&
                        (aiInfo.owner.HitLayers.Contains(HomebaseLayer) ||
                        aiInfo.owner.BlockLayers.Contains(HomebaseLayer)))
                    {
                        aiInfo.owner.SetTarget(GameManager.Instance.FakeHomeBase.GetComponent<HPComponent>());
                    }
                    else if (GameManager.Instance.EnemyLayers.Contains(aiInfo.owner.gameObject.layer) &&
                        HomeBaseController.Instance && HomeBaseController.Instance.HpComp.IsAlive() &&
                        (aiInfo.owner.HitLayers.Contains(HomebaseLayer) ||
                        aiInfo.owner.BlockLayers.Contains(HomebaseLayer)))
                    {
                        if (aiInfo.owner.InsideSearchRange(HomeBaseController.Instance.transform.GetCenter(), HomeBaseController.Instance.GetComponent<Collider2D>().bounds.size)
                            && LandManager.Instance.GetClosestLand(aiInfo.ownerCenter).id < 2)
                            aiInfo.owner.SetTarget(HomeBaseController.Instance.HpComp);
                    }
                    break;
                // Block, hit and heal always use the closest target within range; only heal passes
                // bIncludeFullHealth.
                case ETargetObj.block:
                    aiInfo.owner.SetClosestTarget(aiInfo.owner.BlockLayers, false, range);
                    break;
                case ETargetObj.hit:
                    aiInfo.owner.SetClosestTarget(aiInfo.owner.HitLayers, false, range);
                    break;
                case ETargetObj.heal:
                    aiInfo.owner.SetClosestTarget(aiInfo.owner.HealLayers, bIncludeFullHealth, range);
                    break;
            }
            if (aiInfo.target && aiInfo.target.IsAlive())
            {
                isDone = true;
                return;
            }
        }
        // Reached when no entry produced a living target; the action still ends.
        isDone = true;
    }
}

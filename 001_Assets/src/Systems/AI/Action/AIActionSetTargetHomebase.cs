/*
 * On begin, aims the owner at home base if it can hit or block layer 26, preferring a living
 * FakeHomeBase over the real one.
 */
using Newtonsoft.Json;
using UnityEngine;

public class AIActionSetTargetHomebase : AIAction
{
    private const int HomebaseLayer = 26;

    public override void BeginAction()
    {
        if (GameManager.Instance.FakeHomeBase && GameManager.Instance.FakeHomeBase.GetComponent<HPComponent>().IsAlive()
            && (aiInfo.owner.HitLayers.Contains(HomebaseLayer) ||
            aiInfo.owner.BlockLayers.Contains(HomebaseLayer)))
        {
            aiInfo.owner.SetTarget(GameManager.Instance.FakeHomeBase.GetComponent<HPComponent>());
        }
        else if (HomeBaseController.Instance && HomeBaseController.Instance.HpComp.IsAlive()
            && (aiInfo.owner.HitLayers.Contains(HomebaseLayer) ||
            aiInfo.owner.BlockLayers.Contains(HomebaseLayer)))
        {
            aiInfo.owner.SetTarget(HomeBaseController.Instance.HpComp);
        }
        base.BeginAction();
    }
}

/*
 * Jump attack that targets the building placed on the parent land of the land nearest the owner.
 * The target is the building's HPComponent, or else a random servant in an assembly barrack.
 * BeginAction scales attack speed, turns the collider off and starts tweens tagged "jumpAttack".
 * ExitAction reverses all three.
 */
using DG.Tweening;
using UnityEngine;

public class AIActionFrogJumpAtack : AIActionSpineAttack
{
    public override void BeginAction()
    {
        // Paired with the division in ExitAction, so the modifier returns to its prior value.
        aiInfo.owner.AtkSpeedMod *= BaseAtkSpdMod;

        Building building = null;
        FLandInfo closeLand = LandManager.Instance.GetClosestLand(aiInfo.owner.transform.position);
        // Without a parent land there is nothing to jump to, so the action ends at once.
        if(closeLand.parentLandInfo != null){
            building = BuildManager.Instance.PlacedBuildingsList.Find(b => b.OnLand == closeLand.parentLandInfo);
        }else{
            isReady = true;
            isDone = true;
            return;
        }
        if (building && building.GetComponent<HPComponent>())
        {
            aiInfo.owner.SetTarget(building.GetComponent<HPComponent>());
        }
        else if (building && PropManager.IsAssemblyItem(building.id) && building.GetComponent<CraftBarrack>() && building.GetComponent<CraftBarrack>().containServants.Count > 0)
        {
            aiInfo.owner.SetTarget(building.GetComponent<CraftBarrack>().containServants.RandomItem().GetComponent<HPComponent>());
        }
        aiInfo.ownerCollider.enabled = false;
        // 跳跃动作拆分为2段：目标点附近停顿、到达
        float duration = aiInfo.ownerSkeleAnim.AnimationState.Data.SkeletonData.FindAnimation(AnimationName).Duration / BaseAtkSpdMod;
        
        // Example: a 1.2 s animation at BaseAtkSpdMod 1 gives a 0.18 s pause, then 1.02 s of
        // flight. The flight splits into 0.51 s growing to 1.5x scale and 0.51 s shrinking back,
        // while the rigidbody moves linearly the whole time.
        float firstDelay = duration*.15f;
        float flyTime = duration - firstDelay;
        // 转向
        aiInfo.owner.SetFacing(building ? building.transform.position.x : aiInfo.target != null ? aiInfo.target.transform.position.x : 0);        // 进跳
        Vector3 oriScale = aiInfo.owner.transform.localScale;
        aiInfo.owner.transform.DOScale(oriScale*1.5f,flyTime*.5f).SetEase(Ease.OutSine).SetDelay(firstDelay).SetId("jumpAttack");
        // 到达
        aiInfo.owner.transform.DOScale(oriScale,flyTime*.5f).SetEase(Ease.InSine).SetDelay(firstDelay + flyTime*.5f).SetId("jumpAttack");
        aiInfo.ownerRigid.DOMove(LandManager.Instance.GetClosestAvailLandPos(closeLand.parentLandInfo.CenterPos),flyTime).SetEase(Ease.Linear).SetDelay(firstDelay).SetId("jumpAttack");
        base.BeginAction();
    }
    public override void ExitAction()
    {
        aiInfo.owner.AtkSpeedMod /= BaseAtkSpdMod;
        DOTween.Kill("jumpAttack");
        aiInfo.ownerCollider.enabled = true;
        base.ExitAction();
    }
}

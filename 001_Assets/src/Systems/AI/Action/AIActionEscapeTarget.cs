/*
 * Makes the unit run from its living target, or from home base when it has none, using a FleePath
 * whose aim blends escape directions. BeginAction scales MoveForce by MoveForceMod and caches the
 * unscaled value in orgMoveForce, which ExitAction restores and resets to -1. TickAction ends the
 * action each time refreashPathTime elapses so the flight can be recomputed.
 */
using Framework.Physics;
using Pathfinding;
using Spine;
using UnityEngine;

public class AIActionEscapeTarget : AIActionGoPath
{
    public int SearchLength = 3;
    public Transform ovrdTarget;
    public float MoveForceMod = 1f;
    public bool awayFromHomebase;

    /// <summary>
    /// -1 marks no cached value, so repeated starts scale the original force rather than
    /// compounding the scale.
    /// </summary>
    protected float orgMoveForce = -1f;

    public override void BeginAction()
    {
        if (orgMoveForce <= 0)
        {
            orgMoveForce = aiInfo.owner.MoveForce;
        }
        aiInfo.owner.MoveForce = orgMoveForce * MoveForceMod;
        if (aiInfo.target && aiInfo.target.IsAlive())
        {
            // 甪敵人位置,計算path
            Vector3 targetCenter = ovrdTarget == null ? aiInfo.targetCenter : ovrdTarget.position;
            aiInfo.path = FleePath.Construct(aiInfo.ownerCenter, targetCenter, SearchLength);

            // 調整躲藏目標
            // 背離家背離敵人
            Vector3 aim = aiInfo.ownerCenter + (aiInfo.ownerCenter - aiInfo.targetCenter).normalized * 5f;
            HomeBaseController controller = HomeBaseController.Instance;
            if (awayFromHomebase && controller != null)
            {
                float distToHomebase = (controller.transform.position - aiInfo.ownerCenter).magnitude;
                Vector3 away = aiInfo.ownerCenter + (aiInfo.ownerCenter - controller.transform.position).normalized * 5f;
                // Vector3.Lerp clamps its weight to 0..1, so the push from home base fades to
                // nothing at 15 units; at 6 units the blend is 60% the point away from home base.
                aim = Vector3.Lerp(aim, away, 1f - distToHomebase / 15f);
            }
            (aiInfo.path as FleePath).aim = aim;
            (aiInfo.path as FleePath).aimStrength = 0.5f;
            (aiInfo.path as FleePath).spread = 100000; // 要躲遠一點，這邊搜尋角度最大

            aiInfo.path.nnConstraint.constrainArea = bConstraintArea;
            aiInfo.ownerSeeker.StartPath(aiInfo.path);
        }
        else if (awayFromHomebase && HomeBaseController.Instance != null)
        {
            // With no living target, flight starts from the inherited targetPos and aims at a
            // random point within 5 units, bent away from home base by the same blend.
            aiInfo.path = FleePath.Construct(aiInfo.ownerCenter, targetPos, SearchLength);

            Vector3 aim = aiInfo.ownerCenter + (Vector3)Random.insideUnitCircle * 5f;
            HomeBaseController controller = HomeBaseController.Instance;
            float distToHomebase = (controller.transform.position - aiInfo.ownerCenter).magnitude;
            Vector3 away = aiInfo.ownerCenter + (aiInfo.ownerCenter - controller.transform.position).normalized * 5f;
            aim = Vector3.Lerp(aim, away, 1f - distToHomebase / 15f);
            (aiInfo.path as FleePath).aim = aim;
            (aiInfo.path as FleePath).aimStrength = 0.5f;
            (aiInfo.path as FleePath).spread = 100000; // 要躲遠一點，這邊搜尋角度最大

            aiInfo.path.nnConstraint.constrainArea = bConstraintArea;
            aiInfo.ownerSeeker.StartPath(aiInfo.path);
        }

        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
        }

        lastTime = Time.fixedTime;
        canMove = true;
        isReady = true;
        exctEachFrame = true;
    }

    public override void TickAction(float tick)
    {
        // Ending instead of ticking once refreashPathTime passes lets the action start again with
        // a fresh path; zero or less turns this off.
        if (refreashPathTime > 0 && Time.fixedTime - lastTime > refreashPathTime)
        {
            lastTime = Time.fixedTime;
            isDone = true;
        }
        else
        {
            base.TickAction(tick);
        }
    }

    public override void ExitAction()
    {
        aiInfo.owner.MoveForce = orgMoveForce;
        orgMoveForce = -1f;
        base.ExitAction();
    }
}

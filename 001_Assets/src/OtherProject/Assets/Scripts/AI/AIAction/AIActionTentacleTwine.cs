/*
 * Holds a target with the owner's tentacle. Begin aims the tentacle's IK at the target, moves the
 * fire point to the target's centre, and sets the target's MoveForce to 0 after saving the
 * original. The base tick runs only after interval seconds. Exit restores MoveForce if the target
 * is still active, clears the saved state, and returns the tentacle to its animation target.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// 缠绕动作
/// </summary>
public class AIActionTentacleTwine : AIAction
{
    public float interval = 3f;
    protected float beginTime = 0f;
    protected Cubequad.Tentacles2D.Tentacle tentacle;
    protected AIController targetAI;
    /// <summary>
    /// The value -1 means nothing is saved. The &lt;= 0 check keeps the first saved value if begin
    /// runs twice without an exit.
    /// </summary>
    protected float orgMoveForce = -1;

    public override void BeginAction()
    {
        base.BeginAction();
        // The tentacle is looked up once and cached.
        if (!tentacle) tentacle = aiInfo.owner.GetComponent<Cubequad.Tentacles2D.Tentacle>();
        tentacle.SetikTarget();

        if (aiInfo.target && aiInfo.target.IsAlive())
        {
            targetAI = aiInfo.target.ai;
            if (aiInfo.fPTarget != null)
                aiInfo.fPTarget.position = targetAI.transform.GetCenter();
            if (orgMoveForce <= 0)
                orgMoveForce = targetAI.MoveForce;
            targetAI.MoveForce = 0;
        }
        beginTime = Time.fixedTime;
    }

    public override void TickAction(float tick)
    {
        if (Time.fixedTime - beginTime > interval)
        {
            base.TickAction(tick);
        }
    }

    public override void ExitAction()
    {
        if (targetAI && targetAI.gameObject.activeSelf)
        {
            // Skipped for a deactivated target, but the saved value is cleared below in any case.
            targetAI.MoveForce = orgMoveForce;
        }
        targetAI = null;
        orgMoveForce = -1f;
        tentacle.SetanimTarget();
        base.ExitAction();
    }
}

/*
 * Spawns one AttackProp at the owner's position plus SpawnOffset when the action begins and
 * despawns it on exit, so the prop exists for the action's whole lifetime. TickAction is empty, so
 * something outside this class must end the action.
 */
using UnityEngine;

/// <summary>
/// 显示攻击道具--退出时回收
/// </summary>
public class AIActionShowAtkProp : AIActionBaseAttack
{
    public Vector3 SpawnOffset = new Vector3(0f, 0f, 0f);

    /// <summary>
    /// Kept between BeginAction and ExitAction so the same instance is despawned.
    /// </summary>
    private AttackProp atkProp;

    public override void BeginAction()
    {
        Vector3 spawnPos = aiInfo.owner.transform.position + SpawnOffset;
        atkProp = GameManager.Instance.Spawn(AtkProp, spawnPos).GetComponent<AttackProp>();
        atkProp.ignoreExtraAtkProp = ignoreExtraAtkProp;
        atkProp.spawnBySpAct = bSpecialAtk;
        atkProp.SetupAllProp(aiInfo.owner.transform, AtkPrm);
        aiInfo.hitCount++;
        base.BeginAction();
    }

    /// <summary>
    /// Overrides the base tick without calling it, so the base's own tick logic does not run here.
    /// </summary>
    public override void TickAction(float tick)
    {
    }

    public override void ExitAction()
    {
        GameManager.Instance.Despawn(atkProp.transform);
        base.ExitAction();
    }
}

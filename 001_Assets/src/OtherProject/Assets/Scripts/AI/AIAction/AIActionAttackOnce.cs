/*
 * Runs a normal attack and, after it exits, removes the owner once dieDelay seconds have passed.
 * The owner is despawned directly if bDirectDespawn is set, and otherwise killed through its
 * HPComponent.
 */
using UnityEngine;

/// <summary>
/// 单次攻击类--会销毁自身
/// </summary>
public class AIActionAttackOnce : AIActionAttack
{
    public bool bDirectDespawn = false;
    public float dieDelay = 0;

    public override void ExitAction()
    {
        base.ExitAction();

        UpdateEx.DelayRun(dieDelay, (() =>
        {
            if (bDirectDespawn)
            {
                GameManager.Instance.Despawn(aiInfo.owner.transform, 0f);
            }
            else
            {
                aiInfo.owner.GetComponent<HPComponent>()?.InstantKill(false);
            }
        }));
    }
}

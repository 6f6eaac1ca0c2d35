/*
 * When the owner is flagged bTransformer, its exit clears the flag and swaps in the override idle,
 * run and die animation names and the override armor. The normal death exit then runs.
 */
using Spine.Unity;
using UnityEngine;


public class AIActionDieRestore : AIActionDie
{
    public string ovrdIdleAnim;
    public string ovrdRunAnim;
    public string ovrdDieAnim;
    public float ovrdArmor;
    public override void ExitAction()
    {
        if (aiInfo.owner.bTransformer)
        {
            Restore();
        }
        base.ExitAction();
    }

    public virtual void Restore()
    {
        aiInfo.owner.bTransformer = false;
        aiInfo.owner.IdleAnimName = ovrdIdleAnim;
        aiInfo.owner.RunAnimName = ovrdRunAnim;
        aiInfo.owner.DieAnimName = ovrdDieAnim;
        aiInfo.owner.GetComponent<HPComponent>().Armor = ovrdArmor;
    }
}

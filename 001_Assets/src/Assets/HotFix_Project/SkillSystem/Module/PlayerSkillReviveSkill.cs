/*
 * Revives the servants of every placed building that has a CraftBarrack when cast, then starts the
 * normal cooldown; nothing is undone when the skill ends.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 提供建筑重生动物技能
/// </summary>
public class PlayerSkillAllRevive : PlayerSkill
{
    /// <summary>
    /// 技能开始协助动物复生
    /// </summary>
    public override void BeginSkill()
    {
        //找到现存的所有兵营类建筑，恢复动物
        foreach (var bd in BuildManager.Instance.PlacedBuildingsList)
        {
            bd.GetComponent<CraftBarrack>()?.ReviveAllServant(true);
        }

        base.BeginSkill();
    }
}

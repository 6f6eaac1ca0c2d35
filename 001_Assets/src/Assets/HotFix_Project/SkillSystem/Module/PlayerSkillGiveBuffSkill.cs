/*
 * Applies one buff to every placed building that has a BuffComponent and to the home base when the
 * skill starts. It removes exactly those buff instances when the skill ends. AffectedDict maps
 * each target transform to the FBuff returned by AddBuff, so EndSkill can hand the same instance
 * back to RemoveBuff.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// 提供所有建筑Buff技能
/// </summary>
public class PlayerSkillAllBuff : PlayerSkill
{
    public EBuffId buffId; //赋予建筑Buff技能类型（ 如：EBuffId.skbf_modbf_mars-火星货物补给技能）

    public float ovrdVal; //覆盖原本Buff值（默认-1:为原本Buff值）
    public float ovrdDrtn; //覆盖原本Buff时间（默认-1:为原本Buff时间）

    //数据管理：buff添加到对象 《=》对象对buff的调用 《=》最后删除效果
    public Dictionary<Transform, FBuff> AffectedDict = new();

    public override void BeginSkill()
    {
        if (AffectedDict == null)
            AffectedDict = new Dictionary<Transform, FBuff>();

        foreach (var bd in BuildManager.Instance.PlacedBuildingsList)
        {
            if (bd && bd.GetComponent<BuffComponent>())
            {
                // Dictionary.Add throws on a repeated key, so the dictionary must be empty here;
                // EndSkill clears it after every run.
                AffectedDict.Add(bd.transform,
                    bd.GetComponent<BuffComponent>().AddBuff(buffId, ovrdVal, ovrdDrtn));
            }
        }

        AffectedDict.Add(HomeBaseController.Instance.transform, HomeBaseController.Instance.GetComponent<BuffComponent>()
            ?.AddBuff(buffId, ovrdVal, ovrdDrtn));

        base.BeginSkill();
    }

    public override void EndSkill()
    {
        foreach (var item in AffectedDict)
        {
            if (item.Key)
                item.Key.GetComponent<BuffComponent>()?.RemoveBuff(item.Value);
        }

        AffectedDict.Clear();
        base.EndSkill();
    }
}

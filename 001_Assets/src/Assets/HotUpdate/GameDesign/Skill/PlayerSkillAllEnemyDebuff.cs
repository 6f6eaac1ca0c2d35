/*
 * While the skill is active, gives each active enemy in the current waves that has a BuffComponent
 * and is not yet buffed every buff in buffList, and strips those buffs when the skill ends.
 * TickSkill rescans the wave enemies on each tick, so enemies that appear mid-skill are buffed
 * too. EndSkill removes the buffs tracked in both collections and clears them before running the
 * base end logic.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;


public class PlayerSkillAllEnemyDebuff : PlayerSkill
{
    public List<FBuffOvrdInfo> buffList = new List<FBuffOvrdInfo>();
    /// <summary>
    /// Keyed by enemy transform; an enemy's presence here is what marks it as already buffed in
    /// this activation, and its value is the first buff it received.
    /// </summary>
    protected Dictionary<Transform, FBuff> buffedEnemies = new Dictionary<Transform, FBuff>();
    private List<KeyValuePair<Transform, FBuff>> extraBuffs = new List<KeyValuePair<Transform, FBuff>>();

    public override void BeginSkill()
    {
        base.BeginSkill();

        buffedEnemies = new Dictionary<Transform, FBuff>();
    }

    public override void TickSkill()
    {
        if (!bActive)
        {
            base.TickSkill();
            return;
        }

        foreach (var kv in WaveManager.Instance.WaveEnemyDict)
        {
            foreach (var enemy in kv.Value)
            {
                if (enemy && enemy.gameObject.activeSelf && enemy.GetComponent<BuffComponent>() && !buffedEnemies.ContainsKey(enemy))
                {
                    foreach (var buffInfo in buffList)
                    {
                        var buff = enemy.GetComponent<BuffComponent>().AddBuff(buffInfo.id, buffInfo.ovrdVal, buffInfo.ovrdDuration, buffInfo.ovrdPossibility);
                        // The dictionary can hold one buff per enemy, so with three entries in
                        // buffList the first buff goes here and the other two go to extraBuffs.
                        if (!buffedEnemies.ContainsKey(enemy))
                            buffedEnemies.Add(enemy, buff);
                        else
                            extraBuffs.Add(new KeyValuePair<Transform, FBuff>(enemy, buff));
                    }
                }
            }
        }

        base.TickSkill();
    }

    public override void EndSkill()
    {
        foreach (var kv in buffedEnemies)
        {
            kv.Key.GetComponent<BuffComponent>().RemoveBuff(kv.Value);
        }
        buffedEnemies.Clear();
        foreach (var kv in extraBuffs)
        {
            kv.Key.GetComponent<BuffComponent>().RemoveBuff(kv.Value);
        }
        extraBuffs.Clear();

        base.EndSkill();
    }
}

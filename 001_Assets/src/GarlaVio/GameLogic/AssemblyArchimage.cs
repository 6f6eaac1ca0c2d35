/*
 * Records the latest place-type skills the player casts onto a magic circle inside this building's
 * range, keeping at most mimicSkillNum of them. Card buffs raise or lower that limit, which starts
 * at 1, and each accepted cast appends the skill and its cast position to two lists kept in step
 * by index.
 */
using System.Collections.Generic;
using Framework.Physics;
using UnityEngine;

public class AssemblyArchimage : MonoBehaviour
{
    /// <summary>
    /// 使用過的最後一段生成城牆技能
    /// </summary>
    public List<PlayerSkillPlaceSkill> lastPlaceSkill = new();

    public List<Vector3> lastSkillPos = new();
    private int mimicSkillNum = 1;
    private BuffComponent buffComp;
    private CraftBarrack barrack;

    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        barrack = GetComponent<CraftBarrack>();
        buffComp.OnAddBuff += OnAddBuff;
        buffComp.OnRemoveBuff += OnRemoveBuff;
        SkillManager.Instance.OnSkillBegin += OnSkillBegin;
    }

    private void OnDestroy()
    {
        buffComp.OnAddBuff -= OnAddBuff;
        buffComp.OnRemoveBuff -= OnRemoveBuff;
        SkillManager.Instance.OnSkillBegin -= OnSkillBegin;
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_mimicSkillNum)
        {
            mimicSkillNum += (int)buff.val;
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_mimicSkillNum)
        {
            mimicSkillNum -= (int)buff.val;
        }
    }

    private void OnSkillBegin(PlayerSkill skill)
    {
        // This handler listens to a global skill event, so it returns once this Unity object has
        // been destroyed.
        if (!transform) return;

        if (skill is PlayerSkillPlaceSkill && skill is not PlayerSkillSuicide)
        {
            var cicrlePos = PlayerController.Instance.skillCircle.transform.position;
            // Bounds takes a centre and a size, so the box is centred on the bottom-left point: a
            // search range of (6, 4) with range mod 1 gives size (6.5, 4.5), reaching 3.25 and
            // 2.25 units each way.
            Bounds b = new Bounds(transform.GetBottomL(),
                barrack.GetSearchRange() + Vector2.one * barrack.GetAtkRangeMod() - Vector2.one * 0.5f);

            if (!b.Contains(cicrlePos)) return;

            var cols = EasyPhysics.OverlapPointAll(cicrlePos, 1);
            bool hasMagicCircle = false;
            foreach (var col in cols)
            {
                // The cast counts only if some collider at the circle position has a name
                // containing MagicCircle.
                if (col && col.name.Contains("MagicCircle"))
                {
                    hasMagicCircle = true;
                    break;
                }
            }

            if (!hasMagicCircle) return;

            // Drops the oldest entry from both lists together: with a limit of 2, a third cast
            // removes the first and keeps the two latest.
            if (lastPlaceSkill.Count >= mimicSkillNum)
            {
                lastPlaceSkill.RemoveAt(0);
                lastSkillPos.RemoveAt(0);
            }

            lastPlaceSkill.Add(skill as PlayerSkillPlaceSkill);
            lastSkillPos.Add(cicrlePos);
        }
    }
}

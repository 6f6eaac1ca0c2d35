/*
 * Places torches using stored charges, one at a time. TickSkill remembers the torch being placed
 * in bd. OnEndBuild adds the optional max-HP buff to it, ties it to this skill and consumes a
 * charge. The cooldown section refills charges one timer at a time.
 */
using UnityEngine;

/// <summary>
/// 放置火把技能 发放加移动速度buff
/// </summary>
public class PlayerSkillPlaceTorch : PlayerSkillPlaceItem, IStackableSkill
{
    public int maxReadyNum = 2; //可预备火把数
    public int readyNum = -1; //预备火把数

    public float hpOffset; //火把增减血量

    protected Transform bd; //火把当前绑定建筑

    public override bool AbleToCast()
    {
        //火把特殊技能可用判断
        return (base.AbleToCast() || GetReadyNum() > 0) &&
               (PlacedNum < maxPlaceNum || maxPlaceNum <= 0);
    }

    public int GetMaxReadyNum()
    {
        return maxReadyNum;
    }

    public int GetReadyNum()
    {
        // -1 marks the first read, which starts the match with full charges.
        if (readyNum == -1) //第一次取代表刚开局
            readyNum = maxReadyNum;
        return readyNum;
    }

    public override void TickSkill()
    {
        //监控是否绑定建筑

        if (!bCooldown || GetReadyNum() > 0)
            if (bd == null && BuildManager.Instance.newBuilding && BuildManager.Instance.newBuildingId == itemId)
                bd = BuildManager.Instance.newBuilding;

        if (bCooldown)
        {
            //减少技能时间(波次进行时)
            if ((WaveManager.Instance.WaveCount > 0 && !WaveManager.Instance.breaking) ||
                (GameManager.Instance.SceneManager_TD != null &&
                 GameManager.Instance.SceneManager_TD is SceneManagerTest))
                lastUseTime -= Time.deltaTime;

            //结束技能
            if (coolDown*SkillManager.Instance.CDMod - lastUseTime >= duration * durationScale && bActive &&
                duration < 999)
                EndSkill();

            //重置技能
            if (CDPctg() >= 1 && GetReadyNum() < maxReadyNum)
            {
                // Adds one charge per finished timer and keeps cooling until the charges are full
                // again.
                readyNum++;
                lastUseTime = coolDown * SkillManager.Instance.CDMod;
                bCooldown = GetReadyNum() < maxReadyNum;
                OnSkillCdEnd?.Invoke();
            }
        }
    }

    public override void BeginSkill()
    {
        // Does not call base.BeginSkill. The OnEndBuild override here does not call the base
        // handler either, so placeItem and cdAfterDespawn play no part.
        bActive = true;
        BuildManager.Instance.OnEndBuild += OnEndBuild;
    }

    public override void EndSkill()
    {
        base.EndSkill();
        bActive = GetReadyNum() > 0;
    }

    public override void OnEndBuild(Building buildComp)
    {
        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        if (buildComp) //成功放置并绑定火把
        {
            var ctrl = bd.GetComponent<AIController>();
            if (hpOffset != 0)
                ctrl.aiInfo.ownerBuff.AddBuff(new FBuff
                {
                    id = EBuffId.basebf_maxHpOffset, val = hpOffset, duration = 999
                });
            buildComp.inSkill = this;

            readyNum--;
            bCooldown = true;
            // The timer restarts only when this use dropped the charges from full; otherwise the
            // running timer continues.
            if (GetReadyNum() == maxReadyNum - 1)
                lastUseTime = coolDown * SkillManager.Instance.CDMod;
            SkillManager.Instance.OnSkillBegin?.Invoke(this);
        }
        else //放置非火把（如取消）
        {
            bActive = false;
        }

        // Cleared so the next placement captures a fresh torch.
        bd = null;
    }
}

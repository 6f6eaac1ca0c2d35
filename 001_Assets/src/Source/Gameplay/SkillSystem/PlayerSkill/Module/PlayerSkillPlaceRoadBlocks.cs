/*
 * Places stacks of roadblocks using stored charges. While a charge or a finished timer is
 * available, TickSkill takes the roadblock being placed as the lead and spawns bdNum - 1 extras.
 * It parents them in a square grid under the lead and refreshes colours and path graphs whenever
 * the lead moves. DragAdditionalBdToNewGrid forwards drags to the extras. OnEndBuild buffs every
 * block, confirms extras that fit, consumes a charge, and starts or keeps the recharge timer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 放置路障技能 发放伤害反弹、降低伤害
/// </summary>
public class PlayerSkillPlaceRoadBlocks : PlayerSkillPlaceItem, IStackableSkill
{
    public int bdNum = 1; //堆叠路障布置数量
    public int maxReadyNum = 2; //可预备路障数
    public int readyNum = -1; //预备路障数
    [HideInInspector] public bool autoRcv; //路障自动恢复生命值
    public float dmgRtOffset; //伤害反弹增量
    public float hpOffset;
    public bool bomb; //路障伤害集中
    [SerializeField] private float _bombDmgHpRatio; //路障伤害吸收血量比例

    protected List<Transform> bdList = new(); //路障堆叠列表
    protected Vector3 lastPos;

    /// <summary>
    /// Castable when the timer is done or a charge is stored, and while fewer than maxPlaceNum are
    /// placed; a maxPlaceNum of 0 or less means no limit.
    /// </summary>
    public override bool AbleToCast()
    {
        //路障特殊技能可用判断
        return (base.AbleToCast() || GetReadyNum() > 0) &&
               (PlacedNum < maxPlaceNum || maxPlaceNum <= 0);
    }

    public int GetMaxReadyNum()
    {
        return maxReadyNum;
    }

    public int GetReadyNum()
    {
        // -1 marks the first read, which fills the charges to maxReadyNum.
        if (readyNum == -1) //第一次取代表刚开局
            readyNum = maxReadyNum;
        return readyNum;
    }

    public override void TickSkill()
    {
        if (!bCooldown || GetReadyNum() > 0)
        {
            bdList ??= new List<Transform>();
            // Only runs while a roadblock of this itemId is being placed and the stack is not yet
            // full; the placing building becomes bdList[0].
            if (bdList.Count < bdNum && BuildManager.Instance.newBuilding &&
                BuildManager.Instance.newBuildingId == itemId) //路障放置结束后
            {
                bdList.Add(BuildManager.Instance.newBuilding);
                // Extras are spawned onto the build layer so they preview like the lead; for bdNum
                // 3, two are added.
                for (int i = bdList.Count; i < bdNum; i++)
                {
                    var addition = GameManager.Instance.Spawn(PropManager.GetPropGO(itemId));
                    addition.GetComponent<Building>().ToBuildLayer();
                    bdList.Add(addition);
                }
            }

            if (bdList.Count >= bdNum)
            {
                if ((bdList[0].position != lastPos)) //启动路障--传送额外生成物到放置物位置
                {
                    for (int i = 1; i < bdList.Count; i++)
                    {
                        var item = bdList[i];

                        if (item.parent == null || item.parent != bdList[0]) //挂载在建造完成的物品上
                        {
                            item.SetParent(bdList[0]);
                            // Square layout: bdNum 4 gives edge 2, so i = 1, 2, 3 sit at (1,0),
                            // (0,1), (1,1) relative to the lead.
                            int edge = Mathf.CeilToInt(Mathf.Sqrt(bdNum)); //确定边长
                            item.localPosition = new Vector3(i % edge,
                                Mathf.FloorToInt(i / edge)); //确定位置
                        }

                        if (BuildManager.Instance.IsAvailBuildPos(item.GetComponent<Building>(), item.position))
                            BuildManager.Instance.SetBdColor(ref item, Color.white);
                        else
                            BuildManager.Instance.SetBdColor(ref item, Color.red);

                        var bound = item.GetComponent<Building>().GetBound();
                        //获取当前额外路障占据的位置并刷新
                        LandManager.Instance.UpdateGraphs(bound);
                        //获取最新位置
                        bound.center += lastPos - bdList[0].position;
                        LandManager.Instance.UpdateGraphs(bound);
                    }

                    // Remembered so the block above only reruns when the lead actually moves.
                    lastPos = bdList[0].position;
                }
            }
        }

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
                // Recharge example: with maxReadyNum 2 and 0 charges, each finished timer adds one
                // and restarts. After the second, bCooldown turns false and the timer stops.
                readyNum++;
                lastUseTime = coolDown * SkillManager.Instance.CDMod;
                bCooldown = GetReadyNum() < maxReadyNum;
                OnSkillCdEnd?.Invoke();
            }
        }
    }

    public override void BeginSkill()
    {
        bActive = true;
        BuildManager.Instance.OnEndBuild += OnEndBuild;
        // Does not call base.BeginSkill; the charge and timer are handled in OnEndBuild.
        BuildManager.Instance.OnDragBuildingToNewGrid += DragAdditionalBdToNewGrid;
    }

    public override void EndSkill()
    {
        base.EndSkill();
        // The skill stays active while charges remain.
        bActive = GetReadyNum() > 0;
    }

    public override void OnEndBuild(Building buildComp)
    {
        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        BuildManager.Instance.OnDragBuildingToNewGrid -= DragAdditionalBdToNewGrid;

        // bSet counts blocks actually placed; a null buildComp means the placement was withdrawn.
        int bSet = buildComp ? 1 : 0;
        bool bCancel = bSet == 0; //放置被撤回
        for (int i = 0; i < bdList.Count; i++)
        {
            //成功放置并绑定路障
            var bdTsf = bdList[i];
            var ctrl = bdTsf.GetComponent<AIController>();
            //设置buff
            if (dmgRtOffset != 0)
            {
                var buff = BuffManager.Instance.GetBuffById(EBuffId.bf_dmgReturn).Clone();
                buff.val = dmgRtOffset;
                buff.duration = 999;
                ctrl.aiInfo.ownerBuff.AddBuff(buff);
            }

            if (hpOffset != 0)
                ctrl.aiInfo.ownerBuff.AddBuff(new FBuff
                {
                    id = EBuffId.basebf_maxHpPctgOffset, val = hpOffset, duration = 999
                });

            if (bomb)
            {
                // Adds attack equal to the block's modified max HP times _bombDmgHpRatio; for
                // example, 200 HP at 0.5 gives 100.
                ctrl.aiInfo.ownerBuff.AddBuff(new FBuff
                    {id = EBuffId.basebf_atkOffset, val = ctrl.hpComp.ModedMaxHP * _bombDmgHpRatio, duration = 999});
            }

            if (autoRcv)
            {
                ctrl.aiInfo.ownerBuff.AddBuff(new FBuff
                    {id = EBuffId.skbf_roadBlockAutoRcv, duration = 999, bExistAfterDie = true});
            }

            //技能关联
            var bd = bdTsf.GetComponent<Building>();
            if (i == 0 && bSet > 0)
            {
                // 第一个建造位置关联
                bd.inSkill = this;
            }
            else //增加建造位置
            {
                // Extras are detached from the lead. Each is confirmed as its own building only if
                // the lead was placed and its spot is valid; otherwise it is removed. Example: a
                // placed lead plus one valid and one blocked extra gives bSet 2.
                bdTsf.SetParent(null);
                if (!bCancel && BuildManager.Instance.IsAvailBuildPos(bd, bdTsf.position))
                {
                    bd.inSkill = this;
                    // 临时建筑位置添加到列表末
                    BuildManager.Instance.SetNewBuilding(bdTsf, false, true);
                    bd.ToOrgLayer(); // 修改beginBuild中对buildLayer的修改
                    BuildManager.Instance.ConfirmBuild(bdTsf, true);
                    bSet++;
                }
                else
                {
                    BuildManager.Instance.RemoveBuild(bdTsf);
                }
            }
        }

        bdList.Clear();
        lastPos = Vector3.zero;

        //根据建造结果设置技能信息
        if (bSet > 0)
        {
            readyNum--;
            bCooldown = true;
            // The timer restarts only when this use left the charges one below full; later uses
            // leave the running timer alone. With max 2, going from 2 to 1 restarts it and going
            // from 1 to 0 does not.
            if (GetReadyNum() == maxReadyNum - 1)
                lastUseTime = coolDown * SkillManager.Instance.CDMod;
            SkillManager.Instance.OnSkillBegin?.Invoke(this);
        }
        else
        {
            // Nothing placed, so no charge is consumed.
            bActive = false;
        }
    }

    
    
    /// <summary>
    /// 路障在放置确定前（即撤回前）增生的路障移动到指定放置位置
    /// </summary>
    /// <param name="buildComp"></param>
    /// <param name="gridPos"></param>
    private void DragAdditionalBdToNewGrid(Building buildComp, Vector3 gridPos)
    {
        // Only reacts to drags of the lead building. The extras forwarded below fail this check,
        // so the re-raised event does not recurse.
        if (bdList == null || bdList.Count == 0 || !bdList[0].TryGetComponent<Building>(out var bd) || bd != buildComp)
            return;

        for (int i = 1; i < bdList.Count; i++)
        {
            var item = bdList[i];
            if (item.TryGetComponent<Building>(out var addiBd))
            {
                // Each extra's position is raised half a unit and snapped to the grid before being
                // raised as its own drag.
                var pos = item.position + Vector3.up * 0.5f;
                pos = LandManager.Instance.SnapToGridPos(pos);
                BuildManager.Instance.OnDragBuildingToNewGrid?.Invoke(addiBd, pos);
            }
        }
    }
}

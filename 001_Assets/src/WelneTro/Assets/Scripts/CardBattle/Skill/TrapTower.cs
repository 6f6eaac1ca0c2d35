/*
 * Drives a tower with a normal and a special spine attack. Card buffs tune trap chances, duration,
 * size, armor, jumps and energy recovery. Each normal attack prop rolls every chance in
 * atkTrapPsblt, and one or more successes spawn a single extra special prop with longer buff
 * duration. That prop and the special action's own props both pass through InitSpecialAtkProp,
 * which adds the size mod, a delayed armor-offset debuff and the jump count. Nearby units, except
 * props of the same kind, have their energy spending hooked, and each spend recovers energy for
 * this tower.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TrapTower : MonoBehaviour
{
    // config
    #region config
    public int atkActionId;
    /// <summary>
    /// Base energy recovered each time a tracked nearby unit spends energy; energyRcvOffset is
    /// added on top.
    /// </summary>
    public float energyRcvByOtherCostEnergy;
    public int specialAtkActionId;
    #endregion

    #region runtime
    /// <summary>
    /// Each entry is its own roll. Equal values may repeat, and Remove drops only the first match.
    /// </summary>
    List<float> atkTrapPsblt = new List<float>(); // 给陷阱加状态概率
    EnergyComponent energyComp;
    BuffComponent buffComp;
    AIController aiCtrl;
    AIActionSpineAttack atkAction;
    AIActionSpineAttack specialAtkAction;
    SurroundUnitCounter unitConter;
    float energyRcvOffset;
    /// <summary>
    /// Sets parabolaJumpNum only while positive.
    /// </summary>
    int jumpTimes;
    /// <summary>
    /// Added to AtkPropModBuffList only while val &gt; 0, so size cards must push the total above
    /// zero.
    /// </summary>
    FBuff atkPropScaleOffset;
    /// <summary>
    /// ovrdVal sums armor-offset cards and is applied only while negative. ovrdDuration is
    /// overwritten for each prop from its owner's buffDuration.
    /// </summary>
    FBuffOvrdInfo trapedArmorOffsetBf;
    #endregion

    #region message
    private void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        buffComp = GetComponent<BuffComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }

        atkPropScaleOffset = new FBuff()
        {
            id = EBuffId.basebf_atkPropScaleOffset,
            val = 0f
        };
        trapedArmorOffsetBf = new FBuffOvrdInfo()
        {
            id = EBuffId.bf_armorOffset,
            ovrdVal = 0,
            ovrdDuration = 0,
        };

        aiCtrl = GetComponent<AIController>();
        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp += OnSpawnAtkProp;
        specialAtkAction = aiCtrl.GetActionById(specialAtkActionId) as AIActionSpineAttack;
        specialAtkAction.OnSpawnAtkProp += OnSpawnSpecialAtkProp;

        // OnDestroy unsubscribes from it without a check, so this unit needs a
        // SurroundUnitCounter.
        unitConter = GetComponent<SurroundUnitCounter>();
        unitConter.OnUnitEnter += OnSurroundingUnitEnter;
        unitConter.OnUnitExit += OnSurroundingUnitExit;
    }

    private void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
        unitConter.OnUnitEnter -= OnSurroundingUnitEnter;
        unitConter.OnUnitExit -= OnSurroundingUnitExit;
        atkAction.OnSpawnAtkProp -= OnSpawnAtkProp;
        specialAtkAction.OnSpawnAtkProp -= OnSpawnSpecialAtkProp;
    }
    #endregion

    #region define
    /// <summary>
    /// 攻击放下特殊道具，按概率增加道具持续时间和增加状态
    /// </summary>
    /// <param name="atkProp"></param>
    private void OnSpawnAtkProp(AttackProp atkProp)
    {
        // With [0.5, 0.5] and both rolls passing, specialCount is 2 and extraAtkParam.buffDuration
        // equals one base duration. A single success adds no extra duration.
        int specialCount = 0;
        foreach (var p in atkTrapPsblt)
        {
            if (Random.value < p)
                specialCount++;
        }
        if (specialCount > 0)
        {
            FAtkParam extraAtkParam = new FAtkParam(0);
            extraAtkParam.buffDuration = specialAtkAction.AtkPrm.buffDuration * (specialCount - 1);
            FAIInfo aiInfo = aiCtrl.aiInfo;
            // Spawns at the fire point when there is one and the prop is not marked bNoChildOfFP;
            // otherwise it spawns at the owner's position.
            var specialProp = GameManager.Instance.Spawn(specialAtkAction.AtkProp, aiInfo.firePoint && !specialAtkAction.AtkProp.GetComponent<AttackProp>().bNoChildOfFP ? aiInfo.firePoint.position : aiInfo.owner.transform.position).GetComponent<AttackProp>();
            // Runs before SetupAllProp in the same frame, unlike the special action's own props,
            // which arrive through OnSpawnSpecialAtkProp.
            InitSpecialAtkProp(specialProp);
            specialProp?.SetupAllProp(aiInfo.owner.transform, specialAtkAction.AtkPrm + extraAtkParam, aiInfo.target?.transform, Vector3.zero);
        }
    }

    /// <summary>
    /// 生成特殊道具后，统一追加别的增益状态
    /// </summary>
    /// <param name="atkProp"></param>
    private void OnSpawnSpecialAtkProp(AttackProp atkProp)
    {
        InitSpecialAtkProp(atkProp);
    }

    private void InitSpecialAtkProp(AttackProp atkProp)
    {
        if (atkPropScaleOffset.val > 0)
            atkProp.AtkPropModBuffList.Add(atkPropScaleOffset);
        // Runs one frame later, so on the path through OnSpawnAtkProp, OwnerAtkPrm is read after
        // SetupAllProp has run.
        UpdateEx.NextFrameRun(() =>
        {
            // A zero or positive armor total adds nothing. The same FBuffOvrdInfo instance is
            // shared by every prop that passes.
            if (trapedArmorOffsetBf.ovrdVal < 0)
            {
                trapedArmorOffsetBf.ovrdDuration = atkProp.OwnerAtkPrm.buffDuration;
                atkProp.ExtraAtkPropBuffInfoList.Add(trapedArmorOffsetBf);
            }
        });
        if (jumpTimes > 0)
        {
            atkProp.parabolaJumpNum = jumpTimes;
        }
    }

    private void OnSurroundingUnitEnter(GameObject tgtUnit)
    {
        // Ignores props of the same kind as this tower's own Prop; enter and exit use the same
        // filter, so subscriptions stay paired.
        if (tgtUnit.TryGetComponent<Prop>(out var prop) && PropManager.IsSameKind(prop.id, GetComponent<Prop>().id))
            return;
        if (tgtUnit.TryGetComponent<EnergyComponent>(out var otherEnergyComp))
        {
            otherEnergyComp.OnCostEnergy += OnOtherCostEnergy;
        }
    }

    private void OnSurroundingUnitExit(GameObject tgtUnit)
    {
        if (tgtUnit.TryGetComponent<Prop>(out var prop) && PropManager.IsSameKind(prop.id, GetComponent<Prop>().id))
            return;
        if (tgtUnit.TryGetComponent<EnergyComponent>(out var otherEnergyComp))
        {
            otherEnergyComp.OnCostEnergy -= OnOtherCostEnergy;
        }
    }

    private void OnOtherCostEnergy()
    {
        // For example, a base of 2 and an offset of 1 recover 3 energy per spend.
        energyComp.RecoverEnergy(energyRcvByOtherCostEnergy + energyRcvOffset, false);
    }

    /// <summary>
    /// Each id moves one field; OnRemoveBuff reverses it with the same val.
    /// </summary>
    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_trapTowerEnergyRcvOffset)
        {
            energyRcvOffset += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_trapTowerAtkPsbltTrap)
        {
            atkTrapPsblt.Add(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_trapTowerDurationOffset)
        {
            specialAtkAction.AtkPrm.buffDuration += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_trapTowerSizeOffset)
        {
            atkPropScaleOffset.val += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_trapTowerArmorOffset)
        {
            trapedArmorOffsetBf.ovrdVal += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_trapTowerJump)
        {
            // The cast truncates, so a val of 1.7 adds 1, and removal truncates the same way.
            jumpTimes += (int)buff.val;
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_trapTowerEnergyRcvOffset)
        {
            energyRcvOffset -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_trapTowerAtkPsbltTrap)
        {
            atkTrapPsblt.Remove(buff.val);
        }
        else if (buff.id == EBuffId.cardbf_trapTowerDurationOffset)
        {
            specialAtkAction.AtkPrm.buffDuration -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_trapTowerSizeOffset)
        {
            atkPropScaleOffset.val -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_trapTowerArmorOffset)
        {
            trapedArmorOffsetBf.ovrdVal -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_trapTowerJump)
        {
            jumpTimes -= (int)buff.val;
        }
    }
    #endregion
}

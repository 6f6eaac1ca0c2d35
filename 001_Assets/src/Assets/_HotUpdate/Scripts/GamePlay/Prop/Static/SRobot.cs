/*
 * Tracks this servant's level in an ordered upgrade chain and reacts whenever any building is
 * about to be removed. If the removed building is its own barrack, the barrack's purchase record
 * is reset to the first robot in the chain. Otherwise, while the servant is alive, it gains
 * energy, swaps itself for the next level once energy is full, gives itself an attack-speed buff
 * and fires fists. Card buffs change the energy bonus, speed bonus and fist count through
 * OnAddBuff and OnRemoveBuff.
 */
using System.Collections.Generic;
using System.Linq;
using Framework.Physics;
using MEC;
using UnityEngine;
using Sirenix.OdinInspector;

public class SRobot:MonoBehaviour
{
    /// <summary>
    /// Id of the spine attack on the AIController; its attack parameters are reused for every fist
    /// fired.
    /// </summary>
    public int atkActionId;
    
    /// <summary>
    /// Ordered upgrade chain: this servant's level is the index of its own id here, and entry 0 is
    /// what the barrack reverts to.
    /// </summary>
    public List<EPropId> sRobotList = new List<EPropId>();

    public AttackProp machineFist;
    
    /// <summary>
    /// Duration passed as the override on the attack-speed buff added after each building removal.
    /// </summary>
    public float atkSpdOffsetDuration = 10f;

    private AIActionSpineAttack atkAction;
    
    private BuffComponent buffComp;

    private EnergyComponent energyComp;

    private HPComponent hpComp;

    private AIController aiCtrl;

    private Servant servant;

    private int currentLv;

    /// <summary>
    /// Extra energy added on each building removal, summed from card buffs.
    /// </summary>
    private float energyRcvOffset;

    private float atkSpdOffset;

    /// <summary>
    /// Number of fists fired per building removal; the buff value is truncated to int, so 1.7
    /// counts as 1.
    /// </summary>
    private int fistCount;

    private void Awake()
    {
        energyComp = GetComponent<EnergyComponent>();
        hpComp = GetComponent<HPComponent>();
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        servant = GetComponent<Servant>();
        if (buffComp)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        
        atkAction = aiCtrl.GetActionById(atkActionId) as AIActionSpineAttack;
        // IndexOf gives -1 when the servant's id is not in the chain.
        currentLv = sRobotList.IndexOf(servant.id);
    }

    private void OnEnable()
    {
        BuildManager.Instance.OnPreRemoveBuilding += OnPreRemoveBuilding;
    }

    private void OnDisable()
    {
        BuildManager.Instance.OnPreRemoveBuilding -= OnPreRemoveBuilding;
    }

    /// <summary>
    /// Each matched id adds its value here, and OnRemoveBuff subtracts the same amount, so the
    /// totals return to their old values when a card buff ends.
    /// </summary>
    private void OnAddBuff(FBuff buff, BuffComponent _)
    {
        if (buff.id == EBuffId.cardbf_sRobotEnergyRcvOffset)
        {
            energyRcvOffset += buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_sRobotRmvBdAtkSpdOffset)
        {
            atkSpdOffset += buff.val;
            return;
        }

        if (buff.id == EBuffId.cardbf_sRobotRmvBdFist)
        {
            fistCount += (int)buff.val;
        }
    }
    
    private void OnRemoveBuff(FBuff buff, BuffComponent _)
    {
        if (buff.id == EBuffId.cardbf_sRobotEnergyRcvOffset)
        {
            energyRcvOffset -= buff.val;
            return;
        }
        
        if (buff.id == EBuffId.cardbf_sRobotRmvBdAtkSpdOffset)
        {
            atkSpdOffset -= buff.val;
            return;
        }
        
        if (buff.id == EBuffId.cardbf_sRobotRmvBdFist)
        {
            fistCount -= (int)buff.val;
        }
    }

    private void OnPreRemoveBuilding(Building buildComp, bool bReturnMat)
    {
        // The building being removed is this servant's own barrack: its single purchase entry is
        // rekeyed to the level-0 robot, keeping its info, and no energy, buff or fist logic runs.
        if (servant.barrack != null && buildComp.transform == servant.barrack.transform)
        {
            // First() throws on an empty dictionary, so the barrack must hold at least one
            // purchase entry.
            var firstId = servant.barrack.PropTimeNumDict.First().Key;
            var propPurchaseInfo = servant.barrack.PropTimeNumDict[firstId];
            servant.barrack.PropTimeNumDict.Clear();
            servant.barrack.PropTimeNumDict.Add(sRobotList[0], propPurchaseInfo);
            return;
        }

        if (!hpComp.IsAlive())
        {
            return;
        }
        
        // Only below the top level, e.g. a building priced 5 with no card bonus gives 5*2+3 = 13
        // energy.
        if (currentLv < sRobotList.Count - 1)
        {
            energyComp.RecoverEnergy(buildComp.GetPrice() * 2f + 3f + energyRcvOffset, false);
            if (energyComp.Energy >= energyComp.MaxEnergy)
            {
                SwapServants();
                energyComp.Energy = 0f;
            }
        }

        if (atkSpdOffset > 0f)
        {
            buffComp.AddBuff(new FBuffOvrdInfo()
            {
                id = EBuffId.basebf_atkSpdOffset,
                ovrdVal = atkSpdOffset,
                ovrdDuration = atkSpdOffsetDuration
            });
        }

        if (fistCount > 0)
        {
            Timing.RunCoroutine(FireFist());
        }
    }

    /// <summary>
    /// Fires fistCount fists 0.2 s apart, each aimed at a random collider inside the AI's search
    /// box on its hit layers.
    /// </summary>
    private IEnumerator<float> FireFist()
    {
        var fireInterval = .2f;
        
        // The limit is fistCount as it stands at each check, so a card buff ending mid-volley
        // shortens it.
        for (int i = 0; i < fistCount; i++)
        {
            var cols = EasyPhysics.OverlapBoxAll(transform.position, aiCtrl.GetSearchRange(), 0f, (int)aiCtrl.HitLayers);
            var tTarget = EasyPhysics.TryRandomItem(cols);

            // With no target found, the fist is skipped but the interval is still waited.
            if (tTarget && tTarget.transform)
            {
                GameManager.Instance.Spawn(machineFist.gameObject, transform.position).TryGetComponent(out AttackProp atkProp);
                atkProp.SetupAllProp(transform, atkAction.AtkPrm, tTarget.transform);
            }
            
            // Hands the overlap result back to EasyPhysics once the target has been picked.
            EasyPhysics.Release(cols);
            yield return Timing.WaitForSeconds(fireInterval);
        }
    }
    
    /// <summary>
    /// Also callable as an inspector button; needs currentLv+1 to be a valid index and a barrack
    /// with at least one purchase entry.
    /// </summary>
    [Button]
    public void SwapServants()
    {
        // Spawns the next-level prefab at this position under the same parent.
        GameManager.Instance.Spawn(PropManager.GetPropGO(sRobotList[currentLv + 1]), transform.position, transform.parent)
            .TryGetComponent(out Servant newOne);

        // The barrack's servant list swaps this instance for the new one.
        servant.barrack.containServants.Remove(servant);
        servant.barrack.containServants.Add(newOne);
        
        var firstId = servant.barrack.PropTimeNumDict.First().Key;
        var propPurchaseInfo = servant.barrack.PropTimeNumDict[firstId];
        servant.barrack.PropTimeNumDict.Clear();
        servant.barrack.PropTimeNumDict.Add(sRobotList[currentLv + 1], propPurchaseInfo);
        
        // Carries the health fraction over, e.g. 40% of the old HP on a new MaxHP of 500 gives
        // 200.
        if (newOne.TryGetComponent(out HPComponent hpComp))
        {
            hpComp.HP = GetComponent<HPComponent>().GetHPPctg() * hpComp.MaxHP;
        }

        // Copies this servant's buffs onto the new one.
        newOne.GetComponent<BuffComponent>().AddAllBuffFromComp(buffComp, false);

        newOne.barrack = servant.barrack;
        energyComp.CostEnergy(energyComp.MaxEnergy);
        // Clearing the barrack after handing it over means the despawned instance no longer counts
        // as belonging to it.
        servant.barrack = null;
        GameManager.Instance.Despawn(transform);
    }
}

/*
 * Turns card buffs into live tuning values for this unit's ivsb spine attack, then uses them
 * whenever that attack spawns a prop: it rolls the number of targets, attaches the bounty mark and
 * starts tracking the enemies it hits. Each tracked enemy that dies while poisoned can spread its
 * poison through a new diffusionAtkProp spawned where it died. OnAddBuff and OnRemoveBuff change
 * the same fields in opposite directions. Leaving the ivsb action charges invisibleEnergyCost
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Thief : MonoBehaviour
{
    // config
    #region config
    public AttackProp diffusionAtkProp;
    /// <summary>
    /// Resolved in Awake with an as-cast, so an id that names no AIActionSpineAttack leaves
    /// ivsbAtkAction null.
    /// </summary>
    public int ivsbAtkActionId;
    /// <summary>
    /// Card buffs of type cardbf_atkCostEnergyScale multiply this value on add and divide it on
    /// remove. Two 0.5 buffs give 0.25x, and removing them in either order brings it back.
    /// </summary>
    public float invisibleEnergyCost; // 隐身每秒消耗的能量值
    /// <summary>
    /// Read only once, into bounty.ovrdVal in Awake; later offsets change bounty rather than this
    /// field.
    /// </summary>
    public float bountyPsblt; // 击杀敌人，额外掉落的概率
    #endregion
    // runtime
    #region runtime
    float diffusionPsblt; // 污毒扩散概率
    /// <summary>
    /// Each entry is its own roll. Equal values may repeat, and List.Remove drops only the first
    /// match.
    /// </summary>
    List<float> extraTgtPsblt = new List<float>(); // 刺杀/虚荫额外打击目标数量概率
    AIActionSpineAttack ivsbAtkAction;
    BuffComponent buffComp;
    EnergyComponent energyComp;
    AIController aiCtrl;
    /// <summary>
    /// A single instance built in Awake and added to every ivsb and diffusion prop's buff list.
    /// </summary>
    FBuffOvrdInfo bounty;
    /// <summary>
    /// Enemies already subscribed to OnDie; the set stops a second subscription when the same enemy
    /// is hit again.
    /// </summary>
    HashSet<Transform> hitEnemy;
    #endregion

    #region message
    private void Awake()
    {
        buffComp = GetComponent<BuffComponent>();
        aiCtrl = GetComponent<AIController>();
        energyComp = GetComponent<EnergyComponent>();
        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }
        if (aiCtrl != null)
        {
            aiCtrl.OnExitAction += OnExitAction;
        }
        // Must run after aiCtrl is fetched, since it looks the action up through the controller.
        ivsbAtkAction = aiCtrl.GetActionById(ivsbAtkActionId) as AIActionSpineAttack;
        bounty = new FBuffOvrdInfo()
        {
            id = EBuffId.bf_thiefBountyMark,
            ovrdVal = bountyPsblt
        };
        // 虚荫攻击攻击道具回调
        if (ivsbAtkAction != null)
            ivsbAtkAction.OnSpawnAtkProp += OnSpawnIvsbAtkProp;
        // 初始化被击中列表
        if (hitEnemy == null)
            hitEnemy = new HashSet<Transform>();
    }

    private void OnDestroy()
    {
        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }
        if (ivsbAtkAction != null)
            ivsbAtkAction.OnSpawnAtkProp -= OnSpawnIvsbAtkProp;
        if (hitEnemy != null)
        {
            // Detaches the death handler from tracked enemies that still exist, so their later
            // deaths do not call back into this component.
            foreach (var e in hitEnemy)
            {
                if (e != null && e.TryGetComponent<HPComponent>(out var hp))
                    hp.OnDie -= OnHitEnemyDie;
            }
            hitEnemy.Clear();
        }
    }
    #endregion

    #region define
    /// <summary>
    /// Each matching buff id moves one runtime value. OnRemoveBuff applies the inverse, so an add
    /// and its remove must carry the same val.
    /// </summary>
    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_thiefBountyPsbltOffset)
        {
            bounty.ovrdVal += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_thiefPoisonDurationOffset)
        {
            // Changes the action's own AtkPrm, so it affects later ivsb props and the diffusion
            // prop, which is set up with that same AtkPrm.
            ivsbAtkAction.AtkPrm.buffDuration += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            invisibleEnergyCost *= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_thiefPsbltPoisonDiffusion)
        {
            diffusionPsblt += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_thiefPsbltIvsbExtraTgt)
        {
            extraTgtPsblt.Add(buff.val);
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_thiefBountyPsbltOffset)
        {
            bounty.ovrdVal -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_thiefPoisonDurationOffset)
        {
            ivsbAtkAction.AtkPrm.buffDuration -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_atkCostEnergyScale)
        {
            invisibleEnergyCost /= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_thiefPsbltPoisonDiffusion)
        {
            diffusionPsblt -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_thiefPsbltIvsbExtraTgt)
        {
            extraTgtPsblt.Remove(buff.val);
        }
    }

    /// <summary>
    /// 虚荫被击中时增加的buff
    /// </summary>
    /// <param name="atkProp"></param>
    private void OnSpawnIvsbAtkProp(AttackProp atkProp)
    {
        // Starts from one base target and adds one per passed roll. With [0.3, 0.5], MaxTargetNum
        // ends up 1, 2 or 3.
        int extraNum = 1;
        foreach (var p in extraTgtPsblt)
        {
            if (Random.value < p)
                extraNum++;
        }
        atkProp.MaxTargetNum = extraNum;
        atkProp.ExtraAtkPropBuffInfoList.Add(bounty);
        atkProp.OnHitTarget += OnHitEnemy;
    }

    void OnHitEnemy(FHitInfo hitInfo)
    {
        // Skips enemies that are already tracked and receivers that lack an HPComponent or a
        // BuffComponent.
        if (hitEnemy.Contains(hitInfo.reciever)
            || !hitInfo.reciever.TryGetComponent<HPComponent>(out var hpComp)
            || !hitInfo.reciever.TryGetComponent<BuffComponent>(out var buffComp))
            return;

        hitEnemy.Add(hitInfo.reciever);
        hpComp.OnDie += OnHitEnemyDie;
    }

    void OnHitEnemyDie(FHitInfo hitInfo)
    {
        if (!hitInfo.reciever.TryGetComponent<HPComponent>(out var hpComp))
            return;
        // Unsubscribes before any other check, so each subscription fires at most once.
        hpComp.OnDie -= OnHitEnemyDie;
        if (!hitEnemy.Contains(hitInfo.reciever)
            || !hitInfo.reciever.TryGetComponent<BuffComponent>(out var buffComp))
            return;
        hitEnemy.Remove(hitInfo.reciever);

        // Spreading needs a dbf_thiefPoison or dbf_poison buff on the dead enemy and Random.value
        // ≤ diffusionPsblt. At 0.25 this passes about a quarter of the time.
        if (!(buffComp.InBuff.Any(b => b.id == EBuffId.dbf_thiefPoison)
            || buffComp.InBuff.Any(b => b.id == EBuffId.dbf_poison))
            || Random.value > diffusionPsblt)
            return;
        // 污毒扩散
        var diffusionProp = GameManager.Instance.Spawn(diffusionAtkProp.gameObject, hpComp.transform.position)
            .GetComponent<AttackProp>();
        // Each poison buff of either id is passed on as dbf_thiefPoison, keeping its val and
        // duration.
        foreach (var b in buffComp.InBuff.Where(x => x.id == EBuffId.dbf_thiefPoison || x.id == EBuffId.dbf_poison))
        {
            var poisonBf = new FBuffOvrdInfo()
            {
                id = EBuffId.dbf_thiefPoison,
                ovrdVal = b.val,
                ovrdDuration = b.duration
            };
            diffusionProp.ExtraAtkPropBuffInfoList.Add(poisonBf);
        }
        diffusionProp.ExtraAtkPropBuffInfoList.Add(bounty);
        // Owned by this thief and set up with the ivsb action's AtkPrm, so poison duration offsets
        // apply here too.
        diffusionProp.SetupAllProp(transform, ivsbAtkAction.AtkPrm, null, Vector3.zero, null, null);
    }

    /// <summary>
    /// The cost is one CostEnergy call per exit from the ivsb action, however long the action ran.
    /// </summary>
    private void OnExitAction(AIAction action)
    {
        if (action == ivsbAtkAction)
        {
            energyComp.CostEnergy(invisibleEnergyCost);
        }
    }
    #endregion
}

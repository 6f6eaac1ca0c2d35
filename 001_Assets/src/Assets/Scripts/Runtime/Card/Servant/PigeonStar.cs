/*
 * Gives a summoner unit extra servants and reacts to their lifecycle. Awake looks up the summon
 * animation action and the normal attack action by id and subscribes to their events. Each summon
 * animation event spawns summonCount servants, and each normal attack prop can spawn one more by
 * chance. Every spawned servant takes a share of this unit's stats, gets a lifetime, and is
 * registered with the owner master. Buffs shift the count, lifetime, share, heal and chance
 * fields. Each OnDespawnSSV event from the owner master heals this unit.
 */
using UnityEngine;
using Sirenix.OdinInspector;

public class PigeonStar : MonoBehaviour
{
    public float inheritPctg;
    public int summonActId;
    public int summonCount;
    public GameObject summonObj;
    public float fanLifetime;
    public int normalAtkActId;
    private AIActionPlayAnimWithEvent _summonAct;
    private AIActionSpineAttack _normalAtk;
    private AIController _aiController;
    private BuffComponent _buffComp;
    private float _hpRcvPctg;
    private float _pigeonFanCallPssblt;

    private void Awake()
    {
        _aiController = GetComponent<AIController>();
        // The casts throw if the action with that id is of another type, so summonActId and
        // normalAtkActId must point at matching actions.
        _summonAct = (AIActionPlayAnimWithEvent)_aiController.GetActionById(summonActId);
        _normalAtk = (AIActionSpineAttack)_aiController.GetActionById(normalAtkActId);
        _summonAct.animEvent += OnSummon;
        _normalAtk.OnSpawnAtkProp += OnSpawnNormalAtkProp;
        _buffComp = GetComponent<BuffComponent>();
        if (_buffComp == null)
        {
            Debug.LogError("Cannot find buff comp");
        }
        _buffComp.OnAddBuff += OnAddBuff;
        _buffComp.OnRemoveBuff += OnRemoveBuff;
        // The owner master's despawn event drives the self-heal in OnSummonDespawn, so this unit
        // must have an owner master when Awake runs.
        _aiController.aiInfo.ownerMaster.OnDespawnSSV += OnSummonDespawn;
    }

    private void OnDestroy()
    {
        _summonAct.animEvent -= OnSummon;
        _buffComp.OnAddBuff -= OnAddBuff;
        _buffComp.OnRemoveBuff -= OnRemoveBuff;
        _aiController.aiInfo.ownerMaster.OnDespawnSSV -= OnSummonDespawn;
        _normalAtk.OnSpawnAtkProp -= OnSpawnNormalAtkProp;
    }

    private void OnSummon()
    {
        for (int i = 0; i < summonCount; i++)
        {
            CreateServant();
        }
    }

    private void CreateServant()
    {
        // normalized turns the random point into a unit direction, so servants appear on a ring
        // 1.5 units from this unit rather than inside a disc.
        var targetPos = transform.position + (Vector3)Random.insideUnitCircle.normalized * 1.5f;
        Transform tf = GameManager.Instance.Spawn(summonObj, targetPos);
        // Both max HP and current HP come from the modified max HP, so a servant starts full: 1000
        // max HP at inheritPctg 0.3 gives 300/300.
        tf.GetComponent<HPComponent>().MaxHP = _aiController.hpComp.ModedMaxHP * inheritPctg;
        tf.GetComponent<HPComponent>().HP = _aiController.hpComp.ModedMaxHP * inheritPctg;
        var aic = tf.GetComponent<AIController>();
        aic.BaseAtk = _aiController.ModedBaseAtk * inheritPctg;
        // Search range
        var extraRange = _aiController.GetSearchBound().size.x * 0.5f;
        extraRange += _aiController.GetSearchBound().size.y * 0.5f;
        extraRange -= aic.ModedAtkRange.x * 0.5f;
        extraRange -= aic.ModedAtkRange.y * 0.5f;
        aic.ExtraSearchRange = extraRange * 0.5f;
        if (_aiController.aiInfo.target != null)
        {
            aic.SetTarget(_aiController.aiInfo.target);
        }
        AutoDespawn ad;
        // Reuses an existing AutoDespawn when the prefab has one and adds one otherwise, so every
        // servant expires after the current fanLifetime.
        if (tf.TryGetComponent<AutoDespawn>(out ad))
        {
            ad.DespawnAfterSecond = fanLifetime;
        }
        else
        {
            ad = tf.gameObject.AddComponent<AutoDespawn>();
            ad.DespawnAfterSecond = fanLifetime;
        }
        _aiController.aiInfo.ownerMaster.AddSSv(tf.GetComponent<SServant>());
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        // Add and remove apply matching offsets, so removing a buff undoes exactly what adding it
        // did. The count offset is truncated to int both ways, so 1.7 adds 1 and removes 1.
        if (buff.id == EBuffId.cardbf_pigeonFanCountOffset)
        {
            summonCount += (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_pigeonFanLifetimeOffset)
        {
            fanLifetime += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_pigeonFanInheritOffset)
        {
            inheritPctg += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_pigeonFanHeal)
        {
            _hpRcvPctg += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_pigeonFanCallPctg)
        {
            _pigeonFanCallPssblt += buff.val;
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_pigeonFanCountOffset)
        {
            summonCount -= (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_pigeonFanLifetimeOffset)
        {
            fanLifetime -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_pigeonFanInheritOffset)
        {
            inheritPctg -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_pigeonFanHeal)
        {
            _hpRcvPctg -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_pigeonFanCallPctg)
        {
            _pigeonFanCallPssblt -= buff.val;
        }
    }

    private void OnSummonDespawn(SServant ssv)
    {
        var hpComp = GetComponent<HPComponent>();
        FHitInfo hitInfo = new()
        {
            reciever = transform,
            sender = transform,
            atkParam = new FAtkParam(),
        };
        // The heal is a fraction of this unit's modified max HP: 0.1 on 800 heals 80. With no heal
        // buff the fraction is 0 and the heal is 0. The unit is both sender and receiver of the
        // heal.
        hitInfo.atkParam.Heal = _hpRcvPctg * hpComp.ModedMaxHP;
        hpComp.GetHeal(hitInfo);
    }

    private void OnSpawnNormalAtkProp(AttackProp prop)
    {
        // Random.value lies in [0,1], so a chance of 0 never spawns and a chance of 1 or more
        // always spawns a servant.
        if (Random.value < _pigeonFanCallPssblt)
        {
            CreateServant();
        }
    }
}

/*
 * Tracks the cooldown and upgrades of one rocket tower feeding the shared rocket-bomb placed
 * skill. Finishing this building registers the skill, puts the tower in SkillManager's fired list
 * and starts a full cooldown. Update counts the cooldown down and, at zero, plays the ready
 * animation and moves the tower to the ready list. Buffs shorten the cooldown, upgrade bomb range
 * or add a fear chance. When a SkillCircle spawns a rocket for this skill, the tower hooks the
 * rocket's sub-prop spawns to scale the bombs and apply fear. Disabling removes the tower from
 * both lists and drops the skill once no tower is left.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class RocketTower : MonoBehaviour
{
    public float interval;
    [HideInInspector]
    public float lastUseTime;
    private AIController ai;

    private BuffComponent buffComp;
    private float fearPossibility = 0;

    #region SkillUpgrade
    private PlayerSkillPlaceSkill _rocketSkill;
    /// <summary>
    /// Fetched from SkillDict on first use and then cached.
    /// </summary>
    private PlayerSkillPlaceSkill rocketSkill
    {
        get
        {
            if (_rocketSkill == null)
            {
                _rocketSkill = SkillManager.Instance.SkillDict[ESkillId.its_rocketBomb] as PlayerSkillPlaceSkill;
            }

            return _rocketSkill;
        }
    }
    #endregion

    /// <summary>
    /// Reads the first action of the first requirement, which must be an AIActionSpineAttack.
    /// </summary>
    public GameObject GetAtkProp()
    {
        return (ai.ActionRequirementList[0].actions[0] as AIActionSpineAttack).AtkProp;
    }

    public FAtkParam GetAtkPrm()
    {
        return (ai.ActionRequirementList[0].actions[0] as AIActionSpineAttack).GetModedAtkPrm();
    }

    private void Awake()
    {
        var bm = BuildManager.Instance;
        bm.OnEndBuild += OnEndBuild;

        if (!buffComp)
        {
            buffComp = GetComponent<BuffComponent>();
        }

        if (buffComp != null)
        {
            buffComp.OnAddBuff += OnAddBuff;
            buffComp.OnRemoveBuff += OnRemoveBuff;
        }


        if (!ai)
        {
            ai = GetComponent<AIController>();
        }

        SkillCircle.OnSpawnAtkProp += OnRocketSpawn;
    }

    private void OnDestroy()
    {
        var bm = BuildManager.Instance;
        bm.OnEndBuild -= OnEndBuild;

        if (buffComp != null)
        {
            buffComp.OnAddBuff -= OnAddBuff;
            buffComp.OnRemoveBuff -= OnRemoveBuff;
        }

        SkillCircle.OnSpawnAtkProp -= OnRocketSpawn;
    }

    private void OnDisable()
    {
        OnRemoveBuild();
    }

    void Update()
    {
        if (lastUseTime > 0)
        {
            // Holds the remaining cooldown, scaled by attack speed: interval 10 with
            // AtkSpdMultiplier 2 becomes ready after 5 seconds.
            lastUseTime -= Time.deltaTime * ai.AtkSpdMultiplier;
            if (lastUseTime <= 0)
            {
                lastUseTime = 0;
                ai.SetCurrentAction(new AIActionPlayAnim() { AnimationName = "ready", bResetAnim = false });
                SkillManager.Instance.ReadyRocketTowerList.AddNew(this);
                SkillManager.Instance.FiredRocketTowerList.TryRemove(this);
            }
        }
    }

    private void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_rocketDecCD)
        {
            // Example: interval 8, remaining 3, buff 2 gives interval 6 and remaining 1; buff 5
            // gives remaining 0 and interval 3. The interval never drops below 1 here.
            interval -= buff.val;
            if (lastUseTime > 0)
            {
                lastUseTime -= buff.val;
            }
            if (lastUseTime <= 0)
            {
                lastUseTime = 0;
            }
            if (interval < 1)
            {
                interval = 1;
            }
        }
        else if (buff.id == EBuffId.cardbf_rocketBombRange)
        {
            // Upgrades only while the shared skill's upgrade count is below the number of range
            // buffs on this tower, so one skill serving several towers is not upgraded twice for
            // the same count.
            if (rocketSkill.pssblUpgrades[0].currentCount >= buffComp.InBuff.FindAll(
                (bf) => { return bf.id == EBuffId.cardbf_rocketBombRange; }).Count)
            {
                return;
            }
            rocketSkill.pssblUpgrades[0].InitUpgrade(rocketSkill);
            rocketSkill.pssblUpgrades[0].Upgrade();
        }
        else if (buff.id == EBuffId.cardbf_atkFearPossibilityOffset)
        {
            fearPossibility += buff.val;
        }
    }

    private void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_rocketDecCD)
        {
            // Gives back the buff value to the interval and to any cooldown still running; range
            // upgrades are left as they are.
            interval += buff.val;
            if (lastUseTime > 0)
            {
                lastUseTime += buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkFearPossibilityOffset)
        {
            fearPossibility -= buff.val;
        }
    }

    private void OnRocketSpawn(Transform atkProp, PlayerSkill inSkill)
    {
        var attackProp = atkProp.GetComponent<AttackProp>();
        // Every circle's spawns arrive here, so only props of this tower's rocket skill are
        // handled.
        if (attackProp && inSkill == rocketSkill)
        {
            atkProp.localScale = Vector3.one;
            attackProp.OnSpawnSubAtkProp += OnBombSpawn;
        }
    }

    private void OnBombSpawn(AttackProp bomb)
    {
        bomb.transform.localScale = Vector3.one * rocketSkill.scalePortion;
        if (fearPossibility > 0)
        {
            // A positive fear chance replaces the bomb's buff list with a single fear entry at
            // that chance.
            bomb.GetComponent<AttackProp>().AtkPropBuffInfoList.Clear();
            bomb.GetComponent<AttackProp>().AtkPropBuffInfoList.Add(new FBuffOvrdInfo()
            {
                id = EBuffId.dbf_fear,
                ovrdPossibility = fearPossibility
            });
        }
    }

    private void OnEndBuild(Building buildComp)
    {
        // OnEndBuild fires for every building, so only this object's own Building counts.
        if (buildComp == GetComponent<Building>())
        {
            SkillManager.Instance.AddSkill(ESkillId.its_rocketBomb);
            // A tower already in the ready list is not also listed as fired.
            if (!SkillManager.Instance.ReadyRocketTowerList.Contains(this))
            {
                SkillManager.Instance.FiredRocketTowerList.AddNew(this);
            }
            lastUseTime = interval;
        }
    }

    private void OnRemoveBuild()
    {
        SkillManager.Instance.FiredRocketTowerList.TryRemove(this);
        SkillManager.Instance.ReadyRocketTowerList.TryRemove(this);
        // The skill is removed only when neither list holds any tower.
        if (SkillManager.Instance.FiredRocketTowerList.Count + SkillManager.Instance.ReadyRocketTowerList.Count <= 0)
        {
            SkillManager.Instance.RemoveSkill(ESkillId.its_rocketBomb);
        }
    }
}

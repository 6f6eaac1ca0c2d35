/*
 * Performs one attack by spawning an AttackProp. The attack is either timed against an Animator
 * clip or fired on a fixed interval when bAnimation is off. BeginAction multiplies the owner's
 * AtkSpeedMod by BaseAtkSpdMod and ExitAction divides it back, so the two calls must stay paired.
 * In animated mode, TickAction tracks the target, calls OnAttack once when the clip reaches
 * AttackPosition, and finishes after the rest of the clip. OnAttack chooses the prop and spawn
 * point, and landmine treasure buffs may replace or extend that prop. ExitAction also drops
 * targets that can no longer be set and heal targets already at full HP.
 */
using System.Linq;
using cfg.battle;
using Framework.Physics;
using UnityEngine;
using static AIController;

public class AIActionAttack : AIActionBaseAttack
{
    /// <summary>
    /// Fraction of the clip's normalized time at which the attack fires.
    /// </summary>
    [Range(0, 1)] public float AttackPosition;
    public bool bAnimation = true;
    /// <summary>
    /// Time.fixedTime of the last fire. In animated mode 0 means the action has not fired yet in
    /// this run; ExitAction resets it only in that mode.
    /// </summary>
    private float lastAttackTime = 0f;

    public Vector3 SpawnOffset = new Vector3(0f, 0f, 0f);
    public bool bRandDir = false;
    /// <summary>
    /// Direction from owner centre to target centre, refreshed each animated tick while the target
    /// lives; it keeps its last value if the target dies.
    /// </summary>
    protected Vector3 targetDir = default(Vector3);
    public override void BeginAction()
    {
        aiInfo.owner.AtkSpeedMod *= BaseAtkSpdMod;
        aiInfo.owner.overrideAtkSpd = OverrideAtkSpd;
        if (bAnimation)
        {
            aiInfo.owner.SetBodyState(EAIBodyState.attack, AnimationName);
        }
        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        if (bAnimation)
        {
            AnimatorStateInfo state = aiInfo.ownerAnimator.GetCurrentAnimatorStateInfo(0);
            // The generic "atk" state is accepted as well as AnimationName.
            if (state.IsName(AnimationName) || state.IsName("atk"))
            {
                if (aiInfo.target && aiInfo.target.IsAlive())
                {
                    if (aiInfo.fPTarget != null)
                    {
                        aiInfo.fPTarget.position = aiInfo.targetCenter;
                    }
                    aiInfo.owner.SetFacing(aiInfo.targetCenter.x);
                    targetDir = aiInfo.targetCenter - aiInfo.ownerCenter;
                }

                // Fires only once per run, since lastAttackTime becomes positive after the first
                // fire.
                if (lastAttackTime <= 0f)
                {
                    if (state.normalizedTime >= AttackPosition)
                    {
                        OnAttack();
                        lastAttackTime = Time.fixedTime;
                    }
                }

                // Waits out the rest of the clip after firing. For example, with AttackPosition
                // 0.4 and a 1 s clip, firing happens at normalized time 0.4 and isDone is set 0.6
                // s of fixed time later.
                if (Time.fixedTime - lastAttackTime >= (1f - AttackPosition) * state.length && lastAttackTime > 0)
                {
                    isDone = true;
                }
            }
            else
            {
                // Re-requests the attack state while the animator is not yet, or no longer, in it.
                aiInfo.owner.SetBodyState(EAIBodyState.attack, AnimationName);
            }
        }
        else
        {
            // Without animation, lastAttackTime is never reset, so a later run still waits until
            // Interval has passed since the previous fire. The first fire needs fixedTime above
            // Interval.
            if (Time.fixedTime - lastAttackTime > aiInfo.owner.Interval)
            {
                OnAttack();
                lastAttackTime = Time.fixedTime;
                isDone = true;
            }
        }
    }

    public virtual void OnAttack()
    {
        BuffManager buffMgr = BuffManager.Instance;
        ItemManager itemMgr = ItemManager.Instance;
        Prop prop = aiInfo.owner.GetComponent<Prop>();
        Vector3? firePos = aiInfo.firePoint?.position;
        Vector3 spawnPos = aiInfo.owner.transform.position + SpawnOffset;
        // Spawns at the fire point unless the prefab's AttackProp sets bNoChildOfFP. firePos.Value
        // is read only when a fire point exists.
        bool isSpwnAtFp = aiInfo.firePoint && !AtkProp.GetComponent<AttackProp>().bNoChildOfFP;
        Vector3 spwanPos = isSpwnAtFp ? firePos.Value : spawnPos;
        AttackProp attackProp = null;
        // Only landmine-type owners get their prop altered by owned treasure buffs.
        if ((prop.id == EPropId.istlit_landmine || PropManager.IsSameKind(prop.id, EPropId.pi_landmine_i) || prop.id == EPropId.pi_stickyBomb_i
        || PropManager.IsSameKind(prop.id, EPropId.pi_towerMine_i)))
        {
            // OrderBy on a bool key puts false first, so tcbf_powerfulLandMine comes first. Its
            // prefab therefore becomes the spawned prop before the burn and slow buffs are added
            // to it.
            foreach (var buff in buffMgr.OwnedTreasureBuff.OrderBy(b => b.id != EBuffId.tcbf_powerfulLandMine))
            {
                if (buff.id == EBuffId.tcbf_powerfulLandMine)
                {
                    GameObject go = buffMgr.GetBuffById(EBuffId.tcbf_powerfulLandMine).atkProp.gameObject;
                    // Spawns only if nothing has been spawned yet in this loop.
                    if (!attackProp) attackProp = GameManager.Instance.Spawn(go, spwanPos).GetComponent<AttackProp>();
                }
                else if (buff.id == EBuffId.tcbf_burnLandmine)
                {
                    if (!attackProp) attackProp = GameManager.Instance.Spawn(AtkProp, spwanPos).GetComponent<AttackProp>();
                    // The Find check keeps the burn entry from being added twice to the prop's
                    // buff list.
                    if (attackProp.AtkPropBuffInfoList.Find(l => l.id == EBuffId.dbf_burn) == null)
                    {
                        attackProp.AtkPropBuffInfoList.Add(new FBuffOvrdInfo() { id = EBuffId.dbf_burn });
                    }
                }
                else if (buff.id == EBuffId.tcbf_slowLandmine)
                {
                    if (!attackProp) attackProp = GameManager.Instance.Spawn(AtkProp, spwanPos).GetComponent<AttackProp>();
                    if (attackProp.AtkPropBuffInfoList.Find(l => l.id == EBuffId.dbf_slow50) == null)
                    {
                        // Adds a slow with a 3 s override duration, once per prop.
                        attackProp.AtkPropBuffInfoList.Add(new FBuffOvrdInfo() { id = EBuffId.dbf_slow50, ovrdDuration = 3f });
                    }
                }
            }
        }
        // Default spawn when no treasure buff produced a prop.
        if (!attackProp)
        {
            attackProp = GameManager.Instance.Spawn(AtkProp, spwanPos).GetComponent<AttackProp>();
        }
        attackProp.ignoreExtraAtkProp = ignoreExtraAtkProp;
        attackProp.spawnBySpAct = bSpecialAtk;
        SetAtkPrm();
        // insideUnitCircle gives a random 2D vector with z = 0; otherwise the last aimed direction
        // is used.
        Vector3 defDir = bRandDir ? (Vector3)Random.insideUnitCircle : targetDir;
        attackProp?.SetupAllProp(aiInfo.owner.transform, AtkPrm, aiInfo.target?.transform, defDir);
        OnSpawnAtkProp?.Invoke(attackProp);
        // Counts one hit for each prop spawned.
        aiInfo.hitCount++;
    }

    public override void ExitAction()
    {
        // Reverses the multiply from BeginAction.
        aiInfo.owner.AtkSpeedMod /= BaseAtkSpdMod;
        aiInfo.owner.overrideAtkSpd = 0f;
        base.ExitAction();
        if (aiInfo == null) return;
        if (bAnimation)
        {
            // Allows the next animated run to fire again.
            lastAttackTime = 0f;
            aiInfo.owner.SetBodyState(EAIBodyState.idle, "");
        }
        if (aiInfo.target && !aiInfo.owner.IsTargetCanSet(aiInfo.target))
        {
            aiInfo.owner.SetTarget(null);
        }
        // For healing attacks on a target in the heal layers, a target at or above ModedMaxHP is
        // cleared directly on aiInfo.
        if (aiInfo.target && UnityExtension.Contains(aiInfo.owner.HealLayers, aiInfo.target.gameObject.layer) && AtkPrm.Heal > 0 && aiInfo.target.HP >= aiInfo.target.ModedMaxHP)
        {
            aiInfo.target = null;
        }
    }
}

/*
 * Drives a unit's death. BeginAction disables collision and movement, plays the die animation and
 * reports enemy deaths to WaveManager. TickAction waits for the animation to end and then
 * dieInterval more seconds. ExitAction tears the unit down through its building, its barrack or a
 * despawn. Subclasses hook the same flow: one fires an attack prop on the "shoot" event or at
 * exit, one summons a list of props, and one spawns an auto-recovered road block that inherits the
 * owner's buffs and skill.
 */
using System.Collections.Generic;
using System.Linq;
using Spine;
using Spine.Unity;
using UnityEngine;
using Event = Spine.Event;


public class AIActionDie : AIAction
{
    /// <summary>
    /// Fixed time at which the die animation was seen to finish; 0 means it has not finished yet.
    /// </summary>
    protected float beginTime;
    public float dieInterval = 0.5f;
    public string ovrdAnimName;
    protected bool repairableBd;

    public override void BeginAction()
    {
        base.BeginAction();
        beginTime = 0;
        // Collision, velocity and the shadow are shut off for the death and restored in
        // ExitAction.
        if (aiInfo.ownerCollider) aiInfo.ownerCollider.enabled = false;
        if (aiInfo.ownerRigid) aiInfo.ownerRigid.velocity = Vector2.zero;
        if (aiInfo.ownerSkeleAnim && aiInfo.ownerSkeleAnim.AnimationState != null)
        {
            aiInfo.ownerSkeleAnim
                .AnimationState.Event += AnimationState_Event;
            aiInfo.ownerSkeleAnim
                .AnimationState.Complete += AnimationState_Complete;
        }

        if (aiInfo.ownerShadow) aiInfo.ownerShadow.gameObject.SetActive(false);
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.die, ovrdAnimName);
        {
            if (aiInfo.owner.TryGetComponent<Prop>(out var prop))
            {
                // Only enemies and the pirate boat are reported to WaveManager, each through its
                // own handler.
                if (PropManager.IsEnemy(prop.id))
                    WaveManager.Instance.HandleEnemyDie(aiInfo.owner.transform);
                else if (prop.id == EPropId.mt_pirateBoat)
                    WaveManager.Instance.HandleMonsterDie(aiInfo.owner.transform);
            }
        }
    }

    public override void TickAction(float tick)
    {
        // Example: with dieInterval 0.5 and the animation ending at fixedTime 10.0, the action is
        // done on the first tick at or after 10.5. The check comes before beginTime is set, so
        // completion always lands on a later tick.
        if (beginTime > 0 && Time.fixedTime - beginTime >= dieInterval)
        {
            isDone = true;
        }

        if (beginTime <= 0)
        {
            // An Animator finishes when state 0 is the die state at normalizedTime 1 or more. For
            // a skeleton, the start is taken once its current animation is neither the die nor the
            // override animation. With neither component, the delay starts at once.
            if (aiInfo.ownerAnimator)
            {
                var info = aiInfo.ownerAnimator.GetCurrentAnimatorStateInfo(0);
                if (info.normalizedTime >= 1 && info.IsName(aiInfo.owner.DieAnimName))
                {
                    beginTime = Time.fixedTime;
                }
            }
            else if (aiInfo.ownerSkeleAnim)
            {
                if (aiInfo.ownerSkeleAnim.AnimationName != aiInfo.owner.DieAnimName
                    && aiInfo.ownerSkeleAnim.AnimationName != ovrdAnimName)
                {
                    beginTime = Time.fixedTime;
                }
            }
            else
            {
                beginTime = Time.fixedTime;
            }
        }
    }

    public virtual void AnimationState_Event(TrackEntry trackEntry, Event e)
    {
        return;
    }

    public virtual void AnimationState_Complete(TrackEntry trackEntry)
    {
        // The Spine Complete event for the die or override animation also starts the delay timer.
        if (aiInfo.ownerSkeleAnim)
            if (trackEntry.Animation.Name == aiInfo.owner.DieAnimName || trackEntry.Animation.Name == ovrdAnimName)
                beginTime = Time.fixedTime;
    }

    public override void ExitAction()
    {
        // Leaves without any teardown unless the action was ready or done.
        if (!isReady && !isDone) return;

        base.ExitAction();
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim
                .AnimationState.Event -= AnimationState_Event;
            aiInfo.ownerSkeleAnim
                .AnimationState.Complete -= AnimationState_Complete;
        }

        // Pauses every action requirement list on the owner so no further actions are triggered.
        for (var i = 0; i < aiInfo.owner.ActionRequirementList.Count; i++)
        {
            aiInfo.owner.ActionRequirementList[i].PauseAllRequirement();
        }

        if (aiInfo.owner.TryGetComponent<Building>(out Building building))
        {
            // repairableBd is only read here. This class never sets it, so it stays false unless a
            // subclass assigns it.
            building.OnDestroyBuilding(aiInfo.damageInfo, repairableBd);
        }
        // The collider and shadow are switched back on before the unit is handed to its barrack or
        // despawned.
        if (aiInfo.ownerCollider) aiInfo.ownerCollider.enabled = true;
        if (aiInfo.ownerShadow) aiInfo.ownerShadow.gameObject.SetActive(true);
        if (aiInfo.ownerServant && aiInfo.ownerServant.barrack)
            aiInfo.ownerServant.barrack.ContainedServantDie(aiInfo.ownerServant); //军营单位死亡消息
        else
        {
            GameManager.Instance.Despawn(aiInfo.owner.transform, 0f);
        }
    }
    
}
public class AIActionDieAttack : AIActionDie
{
    public GameObject AtkProp;
    public FAtkParam AtkPrm;
    protected bool bFired;
    public float DmgMod = 1;
    public float MDmgMod = 1;
    public bool bSpecialAtk = true;

    protected string GetAtk(bool isDmg)
    {
        if (aiInfo == null || aiInfo.owner == null)
        {
            return "";
        }
        // Rounds to two decimals. With ModedBaseAtk 12.346 and mod 1, 1234.6 rounds to 1235,
        // giving "12.35". It returns an empty string when aiInfo or its owner is missing.
        return (Mathf.Round(aiInfo.owner.ModedBaseAtk * (isDmg ? DmgMod : MDmgMod) * 100) / 100).ToString();
    }

    protected void SetAtkPrm()
    {
        var owner = aiInfo.owner;
        // Example: with ModedAtk 100, extra offset 20, DmgMod 1.5, offset 0.2 and temp offset 0.1,
        // Damage is 120 × 1.5 × 1.2 × 1.1 = 237.6. A negative mod leaves that field of AtkPrm
        // untouched.
        float baseMul = 1 + (bSpecialAtk ? owner.SpecialAtkPctgOffset : owner.NormalAtkPctgOffset);
        float dynMul = 1 + (bSpecialAtk ? owner.tempSpecialAtkPctgOffset : owner.tempNormalAtkPctgOffset);
        var extraOffset= bSpecialAtk ? owner.SpecialAtkExtraOffset : owner.NormalAtkExtraOffset;
        var baseAtk = owner.ModedAtk+extraOffset;
        if (DmgMod >= 0)
            AtkPrm.Damage = baseAtk * DmgMod * baseMul * dynMul;
        if (MDmgMod >= 0)
            AtkPrm.MDamage = baseAtk * MDmgMod * baseMul * dynMul;
    }

    public override void BeginAction()
    {
        bFired = false;
        base.BeginAction();
    }

    public override void AnimationState_Event(TrackEntry trackEntry, Event e)
    {
        base.AnimationState_Event(trackEntry, e);
        // Fires once on the "shoot" animation event: it spawns AtkProp at the owner, computes
        // fresh damage, and sets bFired so ExitAction will not fire a second time.
        if (e.Data.Name == "shoot")
        {
            var ap = GameManager.Instance.Spawn(AtkProp, aiInfo.owner.transform.position)
                .GetComponent<AttackProp>();
            SetAtkPrm();
            ap.SetupAllProp(aiInfo.owner.transform, AtkPrm);
            bFired = true;
        }
    }

    public override void ExitAction()
    {
        // Fallback for deaths that never raised "shoot". It runs before base.ExitAction makes its
        // own ready/done check, and it sets bFired even when the spawned object has no AttackProp.
        if (!bFired && GameManager.Instance
                    && aiInfo.owner && aiInfo.owner.transform)
        {
            var ap = GameManager.Instance.Spawn(AtkProp, aiInfo.owner.transform.position)
                ?.GetComponent<AttackProp>();
            SetAtkPrm();
            if (ap != null)
                ap.SetupAllProp(aiInfo.owner.transform, AtkPrm);
            bFired = true;
        }

        base.ExitAction();
    }
}
/// <summary>
/// 临死前召唤一波自己
/// </summary>
public class AIActionDieSummon : AIActionDie
{
    public List<EPropId> propList = new();
    private bool bSpawned = false;

    public override void BeginAction()
    {
        // Does not call base.BeginAction. It repeats the death setup itself, sets isReady
        // directly, and leaves the WaveManager death report to SpawnProps.
        isReady = true;
        beginTime = 0;
        bSpawned = false;
        if (aiInfo.ownerCollider) aiInfo.ownerCollider.enabled = false;
        if (aiInfo.ownerRigid) aiInfo.ownerRigid.velocity = Vector2.zero;
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim
                .AnimationState.Event += AnimationState_Event;
            aiInfo.ownerSkeleAnim
                .AnimationState.Complete += AnimationState_Complete;
        }

        if (aiInfo.ownerShadow) aiInfo.ownerShadow.gameObject.SetActive(false);
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.die, ovrdAnimName);
    }

    public override void AnimationState_Event(TrackEntry trackEntry, Event e)
    {
        // This override does not call the base handler, and it spawns only if nothing was spawned
        // yet.
        if (e.Data.Name == "shoot" && !bSpawned)
            SpawnProps();
    }


    public override void ExitAction()
    {
        // Ensures the summon happens exactly once, even when no "shoot" event occurred.
        if (!bSpawned)
            SpawnProps();
        base.ExitAction();
    }

    public void SpawnProps()
    {
        for (var i = 0; i < propList.Count; i++)
        {
            // Summon points are reused in turn. With 5 props and 2 points the positions are points
            // 0, 1, 0, 1, 0. With no points, each prop lands at a random spot within one unit of
            // the owner's center.
            var pos = (aiInfo.summonPoints.Count > 0)
                ? aiInfo.summonPoints[i % aiInfo.summonPoints.Count].position
                : aiInfo.ownerCenter + (Vector3)Random.insideUnitCircle;
            Transform go;
            if (PropManager.IsEnemy(propList[i]) && WaveManager.Instance)
            {
                // The spawned enemy joins the owner's own wave, looked up by the owner's
                // transform.
                go = WaveManager.Instance.SpawnEnemy(propList[i], pos,
                    WaveManager.Instance.EnemyWaveDict[aiInfo.owner.transform]);
                // The owner's death is reported right after the last summon, when that summon is
                // an enemy, so its wave already counts the new enemies.
                if (i >= propList.Count - 1)
                    WaveManager.Instance.HandleEnemyDie(aiInfo.owner.transform);
            }
            else
            {
                go = GameManager.Instance.Spawn(PropManager.GetPropGO(propList[i]), pos);
            }
            var s = go?.GetComponent<Servant>();
            // A summoned Servant is added to the owner's barrack whenever the owner belongs to
            // one.
            if (s && aiInfo.ownerServant && aiInfo.ownerServant.barrack)
            {
                aiInfo.ownerServant.barrack.containServants.Add(s);
                s.barrack = aiInfo.ownerServant.barrack;
            }
        }

        // Covers the cases the loop did not report: an empty list or a non-enemy last entry. It
        // reports the owner's death here only when the owner itself is an enemy.
        if ((propList.Count == 0 || !PropManager.IsEnemy(propList[propList.Count - 1])) && WaveManager.Instance
            && aiInfo.owner.TryGetComponent<Prop>(out var ownerProp) && PropManager.IsEnemy(ownerProp.id))
            WaveManager.Instance.HandleEnemyDie(aiInfo.owner.transform);

        bSpawned = true;
    }
}
public class AIActionDieRoadBlockRcv : AIActionDie
{
    public EPropId propId;

    public override void BeginAction()
    {
        base.BeginAction();
        // The global treasure buff allows the recovery. Without it, the owner itself must carry
        // the skill buff, or nothing is spawned after the normal death start.
        if (!BuffManager.Instance.OwnedTreasureBuff.Any(bf => bf.id == EBuffId.tcbf_roadBlockAutoRcv))
        {
            if (!aiInfo.ownerBuff.InBuff.Any(b => b.id == EBuffId.skbf_roadBlockAutoRcv)) return;
        }

        var go = GameManager.Instance.Spawn(PropManager.GetPropGO(propId),
            aiInfo.owner.transform.position).transform;
        var bf = go.GetComponent<BuffComponent>();
        if (aiInfo != null&&aiInfo.ownerBuff)
            foreach (var buff in aiInfo.ownerBuff.InBuff)
            {
                // Every buff the owner currently holds is copied onto the new road block.
                bf.AddBuff(buff);
            }
        // inSkill is copied before Establish and becomes null when the owner has no Building.
        go.GetComponent<Building>().inSkill=aiInfo.owner.GetComponent<Building>()?.inSkill;
        go.GetComponent<Building>().Establish();
    }
}

/*
 * Tracks a golem-summoning tower's cooldown and keeps the tower in SkillManager's shared ready and
 * fired lists. Finishing this tower's build registers the summon skill, puts the tower in the
 * fired list and starts the cooldown. Update counts the cooldown down and moves the tower to the
 * ready list. Disabling removes it from both lists and drops the skill once neither list holds any
 * tower.
 */
using System.Collections.Generic;
using JalmeTor.ClavaPathCombine;
using Sirenix.OdinInspector;
using UnityEngine;

public class GolemTower : MonoBehaviour
{
    public List<EPropId> SummonList = new List<EPropId>();

    public float interval = 0;

    /// <summary>
    /// Seconds of cooldown left, counted down at the AI's attack speed multiplier: an interval of
    /// 10 at multiplier 2 ends after 5 seconds.
    /// </summary>
    [HideInInspector]
    public float lastUseTime = 0;


    AIController ai;
    Building building;

    public GameObject GetAtkProp(int index)
    {
        return PropManager.GetPropGO(SummonList[0]);
    }


    private void OnEnable()
    {
        BuildManager.Instance.OnEndBuild += OnEndBuild;

        if (!ai)
            ai = GetComponent<AIController>();

        if (!building)
            building = GetComponent<Building>();
    }

    private void OnDisable()
    {
        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        OnRemoveBuild();
    }

    private void Update()
    {
        if (lastUseTime > 0)
        {
            lastUseTime -= Time.deltaTime * ai.AtkSpdMultiplier;
            if (lastUseTime <= 0)
            {
                lastUseTime = 0;
                // The idle animation shows the state: idle2 while cooling down, idle once ready.
                ai.IdleAnimName = "idle";

                SkillManager.Instance.ReadyGolemTowerList.AddNew(this);
                SkillManager.Instance.FiredGolemTowerList.TryRemove(this);
            }
            else
            {
                ai.IdleAnimName = "idle2";
            }                
        }
    }


    void OnEndBuild(Building buildComp)
    {
        // The build event is shared, so only this tower's own Building registers it.
        if (buildComp == GetComponent<Building>())
        {
            SkillManager.Instance.AddSkill(ESkillId.ps_summonGolem);
            if (!SkillManager.Instance.ReadyGolemTowerList.Contains(this))
            {
                SkillManager.Instance.FiredGolemTowerList.AddNew(this);
            }
            lastUseTime = interval;
        }            
    }

    void OnRemoveBuild()
    {
        SkillManager.Instance.FiredGolemTowerList.TryRemove(this);
        SkillManager.Instance.ReadyGolemTowerList.TryRemove(this);
        if (SkillManager.Instance.FiredGolemTowerList.Count + SkillManager.Instance.ReadyGolemTowerList.Count <= 0)
        {
            SkillManager.Instance.RemoveSkill(ESkillId.ps_summonGolem);
        }
    }
}

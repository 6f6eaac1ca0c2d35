/*
 * Scene singleton that owns the player's skills: a lookup of every configured skill by id, the
 * list of skills currently held, and upgrade counters for each held skill. Update ticks each held
 * skill while it is active or cooling down. In Start the manager wires its own handlers to the
 * skill begin and end events. These handlers count skills in progress, count uses per id and track
 * placed Thunder, Fire Column and Freeze casts. Each new placed cast is checked against the
 * others, and overlapping areas spawn a combined skill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Builtin.Audio;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class SkillManager : SerializedMonoBehaviour
{
    public static SkillManager Instance;

    /// <summary>
    /// Every configured skill keyed by id; SkillList holds only the skills the player has, and each
    /// one added must come from this dictionary.
    /// </summary>
    public Dictionary<ESkillId, PlayerSkill> SkillDict = new Dictionary<ESkillId, PlayerSkill>();
    public List<PlayerSkill> SkillList = new List<PlayerSkill>();
    [HideInInspector]
    public Dictionary<ESkillId, int[]> SkillIdWithUpgradeNumDict = new Dictionary<ESkillId, int[]>();

    [HideInInspector]
    public List<RocketTower> FiredRocketTowerList = new List<RocketTower>();
    [HideInInspector]
    public List<RocketTower> ReadyRocketTowerList = new List<RocketTower>();

    [HideInInspector]
    public List<GolemTower> FiredGolemTowerList = new List<GolemTower>();
    [HideInInspector]
    public List<GolemTower> ReadyGolemTowerList = new List<GolemTower>();

    public UnityAction<PlayerSkill> OnSkillBegin;//SKill begin Event
    public UnityAction<PlayerSkill> OnSkillEnd;
    
    [HideInInspector]
    public Dictionary<ESkillId, int> skillUseCount = new Dictionary<ESkillId, int>();//记录技能使用次数

    //dragging Skill
    public static bool draggingSkill;
    public static float beginDragTimestamp;
    
    //disable drag for this frame
    public static bool disableDrag = false;
    
    [HideInInspector]
    public float CDMod = 1f;//技能冷却加速系数

    [HideInInspector]
    private int castingSkillCount = 0;//记录同时释放的技能数量
    [HideInInspector]
    public bool isDuringSkill = false;
    [HideInInspector] public List<InteractableSkill> castingInteractableSkills = new();//同时施放中的Interactable
    
    /// <summary>
    /// Snapshot of a placed cast taken at begin; OnEndSkill finds it again by matching id, position
    /// and range, so those values must not change between begin and end.
    /// </summary>
    public class InteractableSkill
    {
        public ESkillId id;
        public PlayerSkill skill;
        public Vector3 position;
        public Vector2 range;
        
        public InteractableSkill(ESkillId id, PlayerSkill skill, Vector3 pos, Vector2 range)
        {
            this.id = id;
            this.position = pos;
            this.range = range;
            this.skill = skill; 
        }
    }

    public List<ESkillId> skillToAdd;
    
    /// <summary>
    /// Returns null for an id with no configured entry, which callers treat as no such skill.
    /// </summary>
    public PlayerSkill GetSkillById(ESkillId id)
    {
        return SkillDict.TryGetValue(id, out var skill) ? skill : null;
    }

    /// <summary>
    /// Resets the weight of every upgrade option to 1 for all configured skills, not only held
    /// ones.
    /// </summary>
    public void SetWeights()
    {
        foreach (PlayerSkill skill in SkillDict.Values)
            if (skill.pssblUpgrades != null)
                foreach (var supgrade in skill.pssblUpgrades)
                    supgrade.weight = 1f;
    }

    private void Awake()
    {
        var _ = Time.realtimeSinceStartup;
        // When a second instance wakes, the older one's GameObject is destroyed and the newest
        // becomes Instance.
        if (Instance)
        {
            Debug.LogError("Has more than one Instance in the scene.");
            Destroy(Instance.gameObject);
        }

        Instance = this;
    }

    void Start()
    {
        var _ = Time.realtimeSinceStartup;

        // Handlers are attached in Start, so begin and end events raised before Start are not
        // counted.
        OnSkillBegin += OnBeginSkill;
        OnSkillEnd += OnEndSkill;
    }

    private void OnDestroy()
    {
        OnSkillBegin -= OnBeginSkill;
        OnSkillEnd -= OnEndSkill;
    }

    /// <summary>
    /// Returns true if any place-skill effect lacks its attack prop, and logs each missing one;
    /// only skills with an effect list are checked.
    /// </summary>
    public bool CheckReferenceLose()
    {
        bool result = false;
        foreach (var pair in SkillDict)
        {
            if (pair.Value is PlayerSkillPlaceSkill && (pair.Value as PlayerSkillPlaceSkill).SkillEffects != null)
            {
                foreach (PlayerSkill.PropParamPair pppPair in ((pair.Value as PlayerSkillPlaceSkill).SkillEffects))
                {
                    if (pppPair.atkProp == null)
                    {
                        Debug.LogWarning($"Skill {pair.Key} is lose atkProp reference");
                        result = true;
                    }
                }
            }
        }

        return result;
    }

    public bool AddSkill(ESkillId skillId) //AddSkill
    {
        PlayerSkill skill = GetSkillById(skillId);
        // Returns false for none, for an unknown id or for a skill already held, so adding the
        // same skill twice does nothing.
        if (skillId == ESkillId.none || skill == null)
        {
            return false;
        }

        if (SkillList.Contains(skill))
        {
            return false;
        }
        else
        {
            SkillList.Add(skill);
            skill.Setup();
            if (skill.pssblUpgrades != null)
            {
                foreach (var skillUpgradeOption in skill.pssblUpgrades)
                {
                    skillUpgradeOption.InitUpgrade(skill);
                }
            }

            // Counters are created only when absent; RemoveSkill deletes the entry, so a skill
            // that is removed and added again starts its upgrades from zero.
            if (skill.pssblUpgrades != null && !SkillIdWithUpgradeNumDict.ContainsKey(skillId))
            {
                SkillIdWithUpgradeNumDict[skillId] = new int[skill.pssblUpgrades.Count];
            }
            UIManager.Instance.UISkillPanel?.SetActive(true);
            UIManager.Instance.UISkillPanel?.RefreshPanel();
            return true;
        }

    }

    public void UpgradeSkill(ESkillId skillId, int ugIndex)
    {
        //Must already got this skill
        if (SkillList.Any(s => s.id == skillId))
        {
            // The first held skill with this id receives the upgrade index.
            SkillList.First(s => s.id == skillId).UpgradeByIndex(ugIndex);
        }
    }

    /// <summary>
    /// Counts non-special upgrade options still open across the skills of team presets that have a
    /// team and whose skill is held. An option is open when maxStack is zero or less, meaning no
    /// cap, or when currentCount is below maxStack: maxStack 3 with currentCount 2 counts, 3 with 3
    /// does not. A skill shared by two presets is counted twice.
    /// </summary>
    public static int GetValidUpgradeCount()
    {
        int validUpgradeCount = 0;

        List<ESkillId> allOwnedTeamsSkillList = new List<ESkillId>();
        foreach (var preset in TeamManager.Instance.TeamPresetDict.Values)
        {
            if (preset.teamId != ETeamId.none && Instance.SkillIdWithUpgradeNumDict.ContainsKey(preset.skill))
            {
                allOwnedTeamsSkillList.Add(preset.skill);
            }
        }

        foreach (var skillId in allOwnedTeamsSkillList)
        {//循环每一种技能
            for (int j = 0; j < Instance.GetSkillById(skillId).pssblUpgrades.Count; j++)
            {//循环每一种技能的所有潜在的升级
                var upgradeOption = Instance.GetSkillById(skillId).pssblUpgrades[j];
                if (upgradeOption.maxStack <= 0 || upgradeOption.currentCount < upgradeOption.maxStack)
                {
                    if (!upgradeOption.spUpgrade)
                    {
                        validUpgradeCount++;
                    }
                }
            }
        }

        return validUpgradeCount;
    }

    protected void Update()
    {
        foreach (var skill in SkillList)
        {

            if (skill != null)
            {
                // Only active or cooling skills tick, and null entries are skipped.
                if (skill.bActive || skill.bCooldown)
                {
                    skill.TickSkill();
                }
            }
        }
    }

    public void RemoveSkill(ESkillId skillId)//remove a skill
    {
        if (skillId == ESkillId.none)
        {
            return;
        }

        // Matches against the configured instance for the id, so a skill that is not held returns
        // early.
        int index = SkillList.FindIndex(skill => skill == GetSkillById(skillId));
        if (index < 0)
        {
            return;
        }

        // EndSkill runs before removal so the skill finishes while it is still in the list.
        SkillList[index].EndSkill();
        SkillList.RemoveAt(index);

        SkillIdWithUpgradeNumDict.Remove(skillId);

        UIManager.Instance.UISkillPanel?.RefreshPanel();
    }

    #region AddEvent

    protected void OnBeginSkill(PlayerSkill skill)
    {
        // With overlapping casts the count rises above one, and isDuringSkill stays true until
        // every begun skill has ended.
        ++castingSkillCount;
        
        //记送技能使用次数
        skillUseCount ??= new Dictionary<ESkillId, int>();
        skillUseCount.AddOrDiscard(skill.id, 0);
        skillUseCount[skill.id]++;
        
        isDuringSkill = castingSkillCount > 0;
        
        //IInteractableSkill
        if (skill.id == ESkillId.ps_plsThunder || skill.id == ESkillId.ps_plsFireColumn || skill.id == ESkillId.crs_plsFreeze)
        {
            // Position and range are taken from the placed circle now; these three ids must be
            // PlayerSkillPlaceSkill instances for the casts to work.
            InteractableSkill intS = new InteractableSkill(skill.id, skill, ((skill as PlayerSkillPlaceSkill).skillCircle).transform.position, ((skill as PlayerSkillPlaceSkill).range));
            castingInteractableSkills.Add(intS);
            
            // Merging runs only on begin and after the new cast is added, so that cast is the last
            // entry in the list.
            SkillMerge(); //合并技能
        }
    }

    protected void OnEndSkill(PlayerSkill skill)
    {
        --castingSkillCount;
        
        isDuringSkill = castingSkillCount > 0;
        
        //IInteractableSkill
        if (skill.id == ESkillId.ps_plsThunder || skill.id == ESkillId.ps_plsFireColumn || skill.id == ESkillId.crs_plsFreeze)
        {
            var skillPos = ((skill as PlayerSkillPlaceSkill).skillCircle).transform.position;
            var skillRange = ((skill as PlayerSkillPlaceSkill).range);
            // Single needs exactly one entry matching id, position and range; it throws when none
            // match or when several do, such as two identical casts at the same spot.
            castingInteractableSkills.Remove(castingInteractableSkills.Single(s => s.id == skill.id && s.position == skillPos && s.range == skillRange));
        }
    }
 
    /// <summary>
    /// Pairs each fire column with each thunder, each fire column with each freeze, and each
    /// thunder with each freeze. A pair merges only if their boxes intersect and one of the two is
    /// the cast just added, so older overlapping pairs are not merged again. Each merge spawns the
    /// combined skill's prop at the midpoint, with averaged range and duration, and then begins
    /// that skill.
    /// </summary>
    private void SkillMerge() //合并技能
    {
        //同时释放的火焰柱，闪电球，寒冰结界技能
        IEnumerable<InteractableSkill> inSkFireColumn = castingInteractableSkills.Where(s => s.id == ESkillId.ps_plsFireColumn);
        IEnumerable<InteractableSkill> inSkThunder = castingInteractableSkills.Where(s => s.id == ESkillId.ps_plsThunder);
        IEnumerable<InteractableSkill> inSkFreeze = castingInteractableSkills.Where(s => s.id == ESkillId.crs_plsFreeze);
        
        //1.Merge Skill-FireColumn X ThunderBall
        foreach (InteractableSkill interFS in inSkFireColumn)
        {
            // Range is used as the full box size around the position, not a half extent, and its z
            // size is 0; range (4,2) at (0,0) spans x from -2 to 2.
            Bounds FSBounds = new Bounds(interFS.position, interFS.range);
            foreach (InteractableSkill interTS in inSkThunder)
            {
                Bounds TSBounds = new Bounds(interTS.position, interTS.range);
                // Example: a fire column at (0,0) and a thunder at (3,0), both with range (4,4),
                // span x -2..2 and 1..5, so they overlap and the orb spawns at (1.5,0) with range
                // (4,4).
                if (FSBounds.Intersects(TSBounds) && (interFS == castingInteractableSkills.Last() || interTS == castingInteractableSkills.Last()))
                {
                    PlayerSkillPlaceSkill orbLightning = GetSkillById(ESkillId.crs_orbLightning) as PlayerSkillPlaceSkill;
                    Transform orbTrans = GameManager.Instance.Spawn(orbLightning.GetAtkProp(0), (interTS.position + interFS.position) * 0.5f);
                    FAtkParam FSAtkParam = orbLightning.GetAtkPrm(0);
                    // These writes go onto the shared configured orb skill, so each merge
                    // overwrites the range and duration that BeginSkill then uses.
                    orbLightning.range = (interTS.range + interFS.range) * 0.5f;
                    orbLightning.duration = (interFS.skill.duration + interTS.skill.duration)  * 0.5f;
                    orbTrans.localScale = new Vector3(orbLightning.range.x, orbLightning.range.y, orbTrans.localScale.z);
                    // The spawned prop gets three times the summed first-effect damage of both
                    // sources, so 10 and 20 give 90.
                    FSAtkParam.MDamage = ((interFS.skill as PlayerSkillPlaceSkill).GetAtkPrm(0).MDamage + (interTS.skill as PlayerSkillPlaceSkill).GetAtkPrm(0).MDamage) * 3f;

                    orbTrans.GetComponent<AttackProp>().SetupAllProp(PlayerController.Instance.transform, FSAtkParam);
                    //状态
                    float pt = (interTS.skill as PlayerSkillPlaceSkill).GetDamage();//闪电球伤害
                    float pf = (interFS.skill as PlayerSkillPlaceSkill).GetDamage() * 1.3f;//火焰柱叠加伤害 1.3倍
                    // Example: thunder damage 50 and fire column damage 40 give 50 + 52 = 102 for
                    // the skill effect.
                    orbLightning.SkillEffects[0].atkParam.MDamage = pt + pf;
                    orbLightning.BeginSkill();
                }
            }
        }

        //2.Merge Skill-FireColumn X Freeze
        foreach (InteractableSkill interFS in inSkFireColumn)
        {
            Bounds FSBounds = new Bounds(interFS.position, interFS.range);
            foreach (InteractableSkill interFreeze in inSkFreeze)
            {
                Bounds FreezeBounds = new Bounds(interFreeze.position, interFreeze.range);
                if (FreezeBounds.Intersects(FSBounds) && (interFS == castingInteractableSkills.Last() || interFreeze == castingInteractableSkills.Last()))
                {
                    PlayerSkillPlaceSummon Vapor = GetSkillById(ESkillId.crs_vapor) as PlayerSkillPlaceSummon;
                    Transform vaporTrans = GameManager.Instance.Spawn(Vapor.GetAtkProp(0), (interFreeze.position + interFS.position) * 0.5f);
                    // Unlike the other two merges, vapor also records the spawned object and the
                    // midpoint position.
                    Vapor.skillEntity = vaporTrans.gameObject;
                    Vapor.range = (interFreeze.range + interFS.range) * 0.5f;
                    Vapor.duration = (interFreeze.skill.duration + interFS.skill.duration) * 0.5f;
                    Vapor.position = (interFreeze.position + interFS.position) * 0.5f;
                    vaporTrans.localScale = new Vector3(Vapor.range.x, Vapor.range.y, vaporTrans.localScale.z);
                    vaporTrans.GetComponent<AttackProp>().SetupAllProp(PlayerController.Instance.transform, Vapor.GetAtkPrm(0));
                    
                    float pfr = (interFreeze.skill as PlayerSkillPlaceSkill).GetDamage() / 4f;//寒冰结界叠加伤害 1/4倍
                    float pf = (interFS.skill as PlayerSkillPlaceSkill).GetDamage() / 20f;//火焰柱叠加伤害 1/20倍
                    // Example: freeze damage 40 and fire column damage 100 give 10 + 5 = 15.
                    Vapor.SkillEffects[0].atkParam.MDamage = pfr + pf;
                    Vapor.BeginSkill();
                }
            }
        }
        
        //3.Merge Skill-Freeze X Thunder
        foreach (InteractableSkill interTS in inSkThunder)
        {
            Bounds TSBounds = new Bounds(interTS.position, interTS.range);
            foreach (InteractableSkill interFreeze in inSkFreeze)
            {
                Bounds FreezeBounds = new Bounds(interFreeze.position, interFreeze.range);
                if (FreezeBounds.Intersects(TSBounds) && (interTS == castingInteractableSkills.Last() || interFreeze == castingInteractableSkills.Last()))
                {
                    PlayerSkillPlaceSkill Hurricane = GetSkillById(ESkillId.crs_hurricane) as PlayerSkillPlaceSkill;
                    Transform hurricaneTrans = GameManager.Instance.Spawn(Hurricane.GetAtkProp(0), (interFreeze.position + interTS.position) * 0.5f);
                    Hurricane.range = (interFreeze.range + interTS.range) * 0.5f;
                    Hurricane.duration = (interFreeze.skill.duration + interTS.skill.duration) * 0.5f;
                    hurricaneTrans.localScale = new Vector3(Hurricane.range.x, Hurricane.range.y, hurricaneTrans.localScale.z);
                    hurricaneTrans.GetComponent<AttackProp>().SetupAllProp(PlayerController.Instance.transform, Hurricane.GetAtkPrm(0));
                    
                    float pfr = (interFreeze.skill as PlayerSkillPlaceSkill).GetDamage() / 12f;//寒冰结界叠加伤害 1/12倍
                    float pt = (interTS.skill as PlayerSkillPlaceSkill).GetDamage() / 80f;//闪电球叠加伤害 1/80倍
                    // Example: freeze damage 120 and thunder damage 80 give (10 + 1) * 0.5 = 5.5.
                    Hurricane.SkillEffects[0].atkParam.MDamage = (pfr + pt) * 0.5f;
                    Hurricane.BeginSkill();
                }
            }
        }
    }
    #endregion
}

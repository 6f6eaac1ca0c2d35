/*
 * Reward shop offering randomly drawn skill upgrades, one pick per interaction. BeginInteract
 * builds pickList through GetSkillUpgrades, and the panel reads options by slot index. OnInteract
 * records selection statistics, applies the chosen skill or upgrade and drops it from pickList.
 * The shelf is removed once interactCount reaches MaxInteractNum. A static System.Random seeded
 * from the mission seed is shared by every shelf, so results depend on the seed and on earlier
 * draws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Coffee.UIEffects;
using I2.Loc;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;
using Spine;
using Framework.Factory;
using UnityEngine.Events;

public class InfntSkillShelf : RewardShop
{
    /// <summary>
    /// When non-empty, candidates are limited to these ids that exist in SkillManager.SkillList, in
    /// place of the team presets.
    /// </summary>
    public List<ESkillId> ovrdSkillPool = new List<ESkillId>();
    [HideInInspector]
    public List<SkillUpgrade> pickList = new List<SkillUpgrade>();

    /// <summary>
    /// Slots reserved for special upgrades when any are eligible; the remaining choices go to
    /// normal upgrades.
    /// </summary>
    public int spChoiceNum = 0;

    protected SkeletonAnimation botSkeleAnim;
    public static UnityAction OnUpgradeSkill;

    /// <summary>
    /// upgradeIndex points into the skill's pssblUpgrades; a negative value is handled as adding
    /// the skill itself.
    /// </summary>
    public class SkillUpgrade
    {
        public ESkillId id;
        public int upgradeIndex;
        public bool spUg;
    }

    /// <summary>
    /// Seeded on the first OnEnable after it is cleared, and cleared by ResetRandom before the
    /// first scene loads.
    /// </summary>
    protected static System.Random randomInstance;
    public override UIPanel InteractUIPanel
    {
        // Unlike the base getter, path is ignored: UISkillUgPanel is used when nothing is set, and
        // a prefab reference outside a valid scene is spawned and cached.
        get
        {
            if (InteractPanel == null && UIManager.Instance)
            {
                InteractPanel = UIManager.Instance.UISkillUgPanel;
            }
            if (InteractPanel.gameObject.scene.IsValid() ) 
            {
                return InteractPanel;
            }
            InteractPanel = SpawnFactory.Spawn(InteractPanel, UIManager.Instance.WindowUICanvas);
            
            return InteractPanel;
        }
        set
        {
            InteractPanel = value;
        }
    }

    /// <summary>
    /// Some effect modifed interactable choice num
    /// </summary>
    public override int ModedChoiceNum
    {
        get
        {
            // A tcbf_skillShopItrctNumInc buff replaces choiceNumOffset with its value rather than
            // adding to it, and the last match wins. For example, choiceNum 3 with a buff value of
            // 1 gives 4.
            int offset = choiceNumOffset;
            foreach (var item in BuffManager.Instance.OwnedTreasureBuff)
            {
                if (item.id == EBuffId.tcbf_skillShopItrctNumInc)
                {
                    offset = (int)item.val;
                }
            }
            return choiceNum + offset;
        }
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void ResetRandom()
    {
        randomInstance = null;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if (randomInstance == null)
        {
            // Only the first shelf enabled after a reset seeds the generator; later shelves
            // continue its sequence.
            randomInstance = new Random(GameManager.Instance.SceneManager_TD.currentMission.Seed);
        }
        pickList = null;
    }

    protected override void Start()
    {
        if (!skeleAnim)
        {
            skeleAnim = GetComponent<SkeletonAnimation>();
        }
        if (!botSkeleAnim)
        {
            botSkeleAnim = transform.Find("bot").GetComponent<SkeletonAnimation>();
        }

        if (skeleAnim)
        {
            skeleAnim.AnimationState.Event += AnimationState_Event;
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
            botSkeleAnim.AnimationState.Complete += BotAnimationState_Complete;
        }
    }

    public override void BeginInteract()
    {
        // Rebuilds when fewer options remain than picks left. With ModedChoiceNum 3 and
        // interactCount 1, a list of 2 is kept, while a list of 1 is replaced by 3 fresh draws.
        if (pickList == null || pickList.Count < (ModedChoiceNum - interactCount))
        {
            InitPickList();
        }
        base.BeginInteract();
    }

    protected override void OnDestroy()
    {
        if (skeleAnim && skeleAnim.AnimationState != null && botSkeleAnim && botSkeleAnim.AnimationState != null)
        {
            skeleAnim.AnimationState.Event -= AnimationState_Event;
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
            botSkeleAnim.AnimationState.Complete -= BotAnimationState_Complete;
        }
    }

    protected virtual void InitPickList()
    {
        pickList = GetSkillUpgrades(ModedChoiceNum);
    }

    public List<SkillUpgrade> GetSkillUpgrades(int num)
    {
        List<SkillUpgrade> result = new();
        List<ESkillId> skillList = new();
        if(ovrdSkillPool != null && ovrdSkillPool.Count > 0)
        {
            ovrdSkillPool.ForEach(s =>
            {
                if(SkillManager.Instance.SkillList.Any(sk => sk.id == s))
                {
                    skillList.Add(s);
                }
            });
        }
        else
        {
            // Presets with a real team add their skill if SkillIdWithUpgradeNumDict has it, since
            // that dictionary is indexed below.
            foreach (var item in TeamManager.Instance.TeamPresetDict.Values)
            {
                if (item.teamId == ETeamId.none) continue;
                if (!SkillManager.Instance.SkillIdWithUpgradeNumDict.ContainsKey(item.skill)) continue;
                skillList.Add(item.skill);
            }
        }
        var spPickList = new List<SkillUpgrade>();
        var normPickList = new List<SkillUpgrade>();
        var normPickWeightList = new List<float>();
        var spPickWeightList = new List<float>();
        foreach (var id in skillList)
        {
            for (int i = 0; i < SkillManager.Instance.GetSkillById(id).pssblUpgrades.Count; i++)
            {
                var upgrade = SkillManager.Instance.GetSkillById(id).pssblUpgrades[i];
                SkillUpgrade skillUpgrade = new SkillUpgrade();

                // An upgrade is eligible with no stack limit (maxStack <= 0) or while below its
                // limit. Specials join their pool only when their recorded count in
                // SkillIdWithUpgradeNumDict is 0, and normal upgrades always join with their
                // weight.
                if (upgrade.maxStack <= 0 | upgrade.currentCount < upgrade.maxStack)
                {
                    skillUpgrade.id = id;
                    skillUpgrade.upgradeIndex = i;
                    skillUpgrade.spUg = upgrade.spUpgrade;
                    if (skillUpgrade.spUg && SkillManager.Instance.SkillIdWithUpgradeNumDict[id][i] == 0)
                    {
                        spPickList.Add(skillUpgrade);
                        spPickWeightList.Add(upgrade.weight);
                    }
                    else if (!skillUpgrade.spUg)
                    {
                        normPickList.Add(skillUpgrade);
                        normPickWeightList.Add(upgrade.weight);
                    }
                }
            }
        }
        // With specials available, num - spChoiceNum normal options are drawn by weight and
        // spChoiceNum specials are appended, so num 4 and spChoiceNum 1 gives 3 normal plus 1
        // special. Otherwise all num come from RandomItems, which is given no weights.
        if (spChoiceNum > 0 && spPickList.Count > 0)
        {
            result = normPickList.RandomItemsByWeight(num - spChoiceNum, normPickWeightList);
            result.AddRange(spPickList.RandomItemsByWeight(spChoiceNum, spPickWeightList, randomInstance));
        }
        else
        {
            result = normPickList.RandomItems(num, randomInstance);
        }


        return result;
    }

    /// <summary>
    /// Zero until pickList exists, so no buttons show before BeginInteract.
    /// </summary>
    public override int GetBtnNum()
    {
        if (pickList != null)
        {
            return pickList.Count;
        }
        return 0;
    }

    public override Sprite GetImg(Transform btn = null)
    {
        if (pickList.Count > 0)
        {
            return SkillManager.Instance.GetSkillById(pickList[btn.parent.GetSiblingIndex()].id).img;
        }

        return null;
    }

    public override string GetName(Transform btn = null)
    {
        if (btn && pickList.Count > 0)
        {
            int upgradeIndex = pickList[btn.parent.GetSiblingIndex()].upgradeIndex;
            var skill = SkillManager.Instance.GetSkillById(pickList[btn.parent.GetSiblingIndex()].id);
            if (upgradeIndex < 0)
            {
                return skill.GetTranslatedName();
            }
            else
            {
                return skill.GetTranslatedUpgradeName(upgradeIndex);
            }
        }

        return base.GetName(btn);
    }

    public override string GetInfo(Transform btn = null)
    {
        if (btn && pickList.Count > 0)
        {
            int upgradeIndex = pickList[btn.parent.GetSiblingIndex()].upgradeIndex;
            var skill = SkillManager.Instance.GetSkillById(pickList[btn.parent.GetSiblingIndex()].id);
            if (upgradeIndex < 0)
            {
                return skill.GetTranslatedInfo();
            }
            else
            {
                // targetSkill is assigned before GetUpgradeOnceValue is read, and that value fills
                // the placeholder in the translated upgrade text.
                SkillUpgradeOption upgradeOption = skill.pssblUpgrades[upgradeIndex];
                upgradeOption.targetSkill = skill;
                return string.Format(skill.GetTranslatedUpgradeInfo(upgradeIndex), upgradeOption.GetUpgradeOnceValue());
            }
        }

        return base.GetInfo(btn);
    }
    

    public override void OnInteract(Transform btn = null)
    {
        if (!btn)
        {
            Debug.LogWarning("InfntSkillShelf btn nil!");
            return;
        }
        int siblingIndex = btn.parent.GetSiblingIndex();
        Debug.Log($"InfntSkillShelf OnInteract siblingIndex：{siblingIndex} pickListCount：{pickList.Count}");
        // Each offered option's SkillUgSelectRate[id][index] holds (times chosen, times offered).
        // With three options and slot 1 picked, every y rises by 1 and only slot 1's x does. The
        // AddOrDiscard calls come before the read on the next line.
        for (int i = 0; i < pickList.Count; i++)
        {
            SkillUpgrade upgrade = pickList[i];
            var dict = GameManager.Instance.SceneManager_TD.SkillUgSelectRate;
            if (upgrade != null && dict != null)
            {
                ESkillId id = upgrade.id;
                int index = upgrade.upgradeIndex;
                dict.AddOrDiscard(id, new());
                dict[id].AddOrDiscard(index, Vector2Int.zero);
                dict[id][index] = new Vector2Int(dict[id][index].x + (siblingIndex == i ? 1 : 0), dict[id][index].y + 1);
            }
        }
        Debug.Log($"InfntSkillShelf OnInteract data analysis end");
        int chosenIndex = pickList[siblingIndex].upgradeIndex;
        if (chosenIndex < 0)
        {
            SkillManager.Instance.AddSkill(pickList[siblingIndex].id);
            Debug.Log($"InfntSkillShelf OnInteract AddSkill");
        }
        else
        {
            SkillManager.Instance.GetSkillById(pickList[siblingIndex].id).UpgradeByIndex(chosenIndex);
            Debug.Log($"InfntSkillShelf OnInteract skill.UpgradeByIndex");
        }
        // Removing the choice shifts later options down one slot, and the refreshed panel shows
        // the remainder.
        pickList.Remove(pickList[siblingIndex]);
        Debug.Log($"InfntSkillShelf OnInteract pickList.Remove");
        if (GameManager.Instance.SceneManager_TD.currentMission.bPassed)
        {
            GameManager.Instance.SaveSkillIdList(GameManager.Instance.SceneManager_TD.currentMission.missionType, 
             GameManager.Instance.SceneManager_TD.currentMission.advance);
        }
        // Both skeletons play "show" once, and BotAnimationState_Complete returns both to a
        // looping idle.
        skeleAnim?.AnimationState.SetAnimation(0, "show", false);
        botSkeleAnim?.AnimationState.SetAnimation(0, "show", false);
        Debug.Log($"InfntSkillShelf OnInteract base.OnInteract start");
        base.OnInteract(btn);
        Debug.Log($"InfntSkillShelf OnInteract base.OnInteract end");
        OnUpgradeSkill?.Invoke();
        Debug.Log($"InfntSkillShelf OnInteract OnUpgradeSkill end");
        if (!CheckInteractable())
        {
            BuildManager.Instance.RemoveBuild(transform);
        }
        else
        {
            InteractUIPanel.RefreshPanel(this);
        }
    }

    /// <summary>
    /// Only the count limit applies; canInteract and tampDisableInteractable are not consulted.
    /// </summary>
    public override bool CheckInteractable()
    {
        return interactCount < MaxInteractNum;
    }

    /// <summary>
    /// Left empty; the shelf's return to idle is driven by the bot's Complete handler.
    /// </summary>
    protected override void AnimationState_Complete(TrackEntry trackEntry)
    {
    }
    private void BotAnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == "show")
        {
            skeleAnim.AnimationState.SetAnimation(0, "idle", true);
            botSkeleAnim.AnimationState.SetAnimation(0, "idle", true);
        }
    }

    private void AnimationState_Event(TrackEntry trackEntry, Spine.Event e)
    {
    }
}

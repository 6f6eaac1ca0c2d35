/*
 * Runs a treasure shop that offers a shelf of treasure buffs drawn from a seeded random stream,
 * lets the player take one per interaction, and records how often each offered buff was picked.
 * BeginInteract builds the pick list lazily through InitPickList. InitPickList restores and then
 * saves a static Random.State, so all shops in a mission share one sequence keyed by the mission
 * seed set in OnEnable. GetTreasureBuff chooses the candidates: a fixed shelf if one is
 * configured, otherwise a per-wave override pool, or uniform or set-weighted picks from unowned
 * treasures. OnInteract grants the chosen buff, removes it from the list, and then either removes
 * the building or refreshes the panel.
 */
using System.Collections.Generic;
using System.Linq;
using Framework.Factory;
using UnityEngine;
using UnityEngine.Events;

public class TreasureBuffShop : RewardShop
{
    public List<EBuffId> PossibleShelfBuff = new();
    [HideInInspector] public List<EBuffId> pickList = new();
    public bool excludeTreasureOfSet;

    /// <summary>
    /// Mission seed that the shared random state was last initialised from. OnEnable reseeds only
    /// when the current mission's seed differs, so re-enabling a shop within the same mission
    /// continues the sequence instead of restarting it.
    /// </summary>
    protected static int seed = -1;
    /// <summary>
    /// Shared by every shop instance and saved after each draw, so Random calls made elsewhere
    /// between draws do not shift the shop's sequence.
    /// </summary>
    protected static Random.State treasureShopRandomState;

    public static UnityAction OnGetTreasure;
    public static UnityAction<List<EBuffId>> OnBeginInteract;

    public override UIPanel InteractUIPanel
    {
        get
        {
            // Falls back to the UIManager's tech buff panel when no panel is assigned.
            if (!InteractPanel)
            {
                if (SingletonMono<UIManager>.Instance != null)
                {
                    InteractPanel = SingletonMono<UIManager>.Instance.UITechBuffPanel;
                }
            }
            
            // A panel whose scene is not valid is a prefab asset rather than a scene object. It is
            // spawned under the window canvas, and the instance replaces the stored reference.
            if (!InteractPanel.gameObject.scene.IsValid())
            {
                InteractPanel = SpawnFactory.Spawn(InteractPanel, SingletonMono<UIManager>.Instance.WindowUICanvas);
            }
            
            return InteractPanel;
        }
        set => InteractPanel = value;
    }
    
    public override int ModedChoiceNum
    {
        get
        {
            // Starts from choiceNumOffset. An owned choice-number treasure replaces that offset
            // with its value rather than adding to it, and if several match, the last one wins.
            // Example: choiceNum 3 with an owned buff of val 1 gives 4.
            int chNumInc = choiceNumOffset;

            foreach (FBuff fb in BuffManager.Instance.OwnedTreasureBuff)
            {
                if (fb.id == EBuffId.tcbf_treasureShopChoiceNumInc)
                {
                    chNumInc = (int)fb.val;
                }
            }
            
            return choiceNum + chNumInc;
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if (seed != GameManager.Instance.SceneManager_TD.currentMission.Seed)
        {
            Random.InitState(GameManager.Instance.SceneManager_TD.currentMission.Seed);
            treasureShopRandomState = Random.state;
            seed = GameManager.Instance.SceneManager_TD.currentMission.Seed;
        }

        // Clearing the list forces BeginInteract to roll a fresh shelf after the shop is
        // re-enabled.
        pickList = null;
    }

    protected override void Start()
    {
        if (!skeleAnim)
        {
            skeleAnim = GetComponent<Spine.Unity.SkeletonAnimation>();
        }
        
        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            // Subscribed here and unsubscribed in OnDestroy.
            skeleAnim.AnimationState.Event += AnimationState_Event;
            skeleAnim.AnimationState.Complete += AnimationState_Complete;
        }
    }

    public void InitPickList()
    {
        // Restore, draw, then save, so the shop's draws stay on their own seeded sequence.
        Random.state = treasureShopRandomState;
        pickList = GetTreasureBuff(ModedChoiceNum);
        treasureShopRandomState = Random.state;
    }

    public List<EBuffId> GetTreasureBuff(int num)
    {
        BuffManager bm = BuffManager.Instance;
        
        List<EBuffId> retBuffPool = new();
        // A configured shelf bypasses everything below, including owned-buff filtering and wave
        // overrides.
        if (PossibleShelfBuff != null && PossibleShelfBuff.Count > 0)
        {
            return PossibleShelfBuff.RandomItems(num);
        }
        
        retBuffPool.AddRange(bm.ScatterTreasureBuff);

        if (!excludeTreasureOfSet)
        {
            foreach (BuffManager.TreasureSet set in bm.TreasureSets)
            {
                foreach (EBuffId id in set.contains)
                {
                    retBuffPool.AddNew(id);
                }
            }  
        }

        // Owned treasures are removed from the general pool.
        retBuffPool = retBuffPool.FindAll(id => !bm.OwnedTreasureBuff.Any(bf => bf.id == id));

        LevelWaveEnemyPreset ler = GameManager.Instance.SceneManager_TD.currentMission.selectedLevelPreset;
        // waveIndex is 1-based here. A value of 0, or one larger than the wave list, skips the
        // override.
        if (ler != null && ler.waveEnemyInfoList.Count >= waveIndex && waveIndex > 0)
        {
            if (ler.waveEnemyInfoList[waveIndex - 1].ovrdTreasureRwdPool != null && ler.waveEnemyInfoList[waveIndex - 1].ovrdTreasureRwdPool.Count > 0)
            {
                List<EBuffId> option = ler.waveEnemyInfoList[waveIndex - 1].ovrdTreasureRwdPool;
                List<EBuffId> ovrdPoolWithoutOwned = option.FindAll(id => !bm.OwnedTreasureBuff.Any(bf => bf.id == id));
                // If the unowned override entries can fill the shelf, the shelf comes only from
                // them.
                if (ovrdPoolWithoutOwned.Count >= num)
                {
                    return ovrdPoolWithoutOwned.RandomItems(num);
                }

                // Otherwise every unowned override entry is kept and the rest is filled from the
                // general pool minus those entries. For example, num 3 with 1 override left yields
                // that entry plus 2 general picks. If every override entry is owned, the normal
                // selection below runs instead.
                if (ovrdPoolWithoutOwned.Count > 0)
                {
                    retBuffPool.RemoveAll(b => ovrdPoolWithoutOwned.Contains(b));
                    ovrdPoolWithoutOwned.AddRange(retBuffPool.RandomItems(num - ovrdPoolWithoutOwned.Count));
                    return ovrdPoolWithoutOwned;
                }
            } 
        }
        
        // Without the easy-set treasure, picks are uniform.
        if (!bm.OwnedTreasureBuff.Any(bf => bf.id == EBuffId.tcbf_easyTreasureSet))
        {
            return retBuffPool.RandomItems(num);
        }

        // With it, each candidate weighs 1, raised to 5 when the player owns any member of a set
        // that contains it. So the remaining pieces of a started set are five times as likely as a
        // scattered buff.
        List<float> weights = new List<float>();
        for (int i = 0; i < retBuffPool.Count; i++)
        {
            EBuffId id = retBuffPool[i];
            weights.Add(1);
            foreach (BuffManager.TreasureSet set in bm.TreasureSets)
            {
                if (bm.OwnedTreasureBuff.Any(b => set.contains.Contains(b.id)) && set.contains.Contains(id))
                {
                    weights[i] = 5;
                }
            }
        }
        
        return retBuffPool.RandomItemsByWeight(num, weights);
    }

    public override void BeginInteract()
    {
        // Rolls only when no list exists or fewer entries remain than the choices still expected.
        // For example, with 4 choices and 1 interaction, a list of 3 is kept.
        if (pickList == null || pickList.Count < ModedChoiceNum - interactCount)
        {
            InitPickList();
        }
        
        base.BeginInteract();
        // Listeners receive the same list object that OnInteract later shrinks.
        OnBeginInteract?.Invoke(pickList);
    }

    protected override void OnDestroy()
    {
        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            skeleAnim.AnimationState.Event -= AnimationState_Event;
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
        }
    }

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
            // The button's parent sibling index is used as the slot index into pickList, so the
            // button order must match the list order.
            return BuffManager.Instance.GetBuffById(pickList[btn.parent.GetSiblingIndex()]).icon;
        }
        return null;
    }
    
    public override string GetName(Transform btn = null)
    {
        if (btn && pickList.Count > 0)
        {
            return BuffManager.Instance.GetBuffById(pickList[btn.parent.GetSiblingIndex()]).GetTranslatedName();
        }

        return base.GetName(btn);
    }

    public override string GetInfo(Transform btn = null)
    {
        if (btn && pickList.Count > 0)
        {
            return BuffManager.Instance.GetBuffById(pickList[btn.parent.GetSiblingIndex()]).GetTranslatedInfo();
        }

        return base.GetInfo(btn);
    }

    public override bool CheckInteractable()
    {
        return interactCount < MaxInteractNum;
    }

    public override void OnInteract(Transform btn = null)
    {
        // Every offered buff gets its y count incremented and only the chosen slot gets its x
        // count incremented, so x/y is that buff's pick rate.
        for (int i = 0; i < pickList.Count; i++)
        {
            GameManager.Instance.SceneManager_TD.TreasureSelectRate.AddOrDiscard(pickList[i], new Vector2Int(0, 0));
            GameManager.Instance.SceneManager_TD.TreasureSelectRate[pickList[i]] = new Vector2Int(
                GameManager.Instance.SceneManager_TD.TreasureSelectRate[pickList[i]].x + (btn.parent.GetSiblingIndex() == i ? 1 : 0),
                GameManager.Instance.SceneManager_TD.TreasureSelectRate[pickList[i]].y + 1);
        }

        // The slot is resolved before Remove shifts later entries down.
        EBuffId buffId = pickList[btn.parent.GetSiblingIndex()];
        BuffManager.Instance.AddTreasureBuff(buffId);
        pickList.Remove(buffId);

        // Owned treasures are saved only once the mission is marked passed.
        if (GameManager.Instance.SceneManager_TD.currentMission.bPassed)
        {
            GameManager.Instance.SaveOwnedTreasureBuff(GameManager.Instance.SceneManager_TD.currentMission.missionType, GameManager.Instance.SceneManager_TD.currentMission.advance);
        }

        skeleAnim.AnimationState.SetAnimation(0, "sell", false);
        OnGetTreasure?.Invoke();
        
        base.OnInteract(btn);

        // After the last allowed interaction the shop building is removed; otherwise the panel
        // redraws with the shortened list.
        if (!CheckInteractable())
        {
            BuildManager.Instance.RemoveBuild(transform);
        }
        else
        {
            InteractUIPanel.RefreshPanel(this);
        }
    }

    protected override void AnimationState_Complete(Spine.TrackEntry trackEntry)
    {
        // Returns to the looping idle animation when the one-shot sell animation finishes.
        if (trackEntry.Animation.Name == "sell")
        {
            skeleAnim.AnimationState.SetAnimation(0, "idle", true);
        }
    }

    private void AnimationState_Event(Spine.TrackEntry trackEntry, Spine.Event e)
    {
    }

    /// <summary>
    /// Makes the next OnEnable reseed, unless the mission seed is itself 0.
    /// </summary>
    public static void ResetSeed()
    {
        seed = 0;
    }
}

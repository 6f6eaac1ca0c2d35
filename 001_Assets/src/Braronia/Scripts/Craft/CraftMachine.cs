/*
 * Queues prop crafts and building upgrades, runs them one at a time, and on completion either
 * spawns the crafted item or swaps the building for its upgraded form. Interaction buttons call
 * RequestCraftProp or RequestUpgradeMachine, which add entries to CraftingPropQueue. Update
 * dequeues one entry whenever NewCraft is empty, stamps its start time, and then polls its
 * progress every frame to drive a lazily created progress bar. Button sibling indices address the
 * upgrade keys first and the craftable keys after them. Update does nothing while the attached
 * building is not established, and un-establishing it drops both the queue and the current craft.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class CraftMachine : Interactable
{
    /// <summary>
    /// Maps an upgrade target id to its duration in seconds; any finished craft whose id is a key
    /// here is applied as an upgrade instead of spawning an item.
    /// </summary>
    public Dictionary<EPropId, float> UpgradeTimeDict = new Dictionary<EPropId, float>();
    [NonSerialized] private List<EPropId> _upgradeTimeDictKeys;

    /// <summary>
    /// Key list cached for index access by button order; it is rebuilt only when the cache is null
    /// or its count no longer matches the dictionary.
    /// </summary>
    List<EPropId> upgradeTimeDictKeys
    {
        get
        {
            if (_upgradeTimeDictKeys == null || _upgradeTimeDictKeys.Count != UpgradeTimeDict.Count)
            {
                _upgradeTimeDictKeys = UpgradeTimeDict.Keys.ToList();
            }

            return _upgradeTimeDictKeys;
        }
    }

    /// <summary>
    /// Maps a craftable id to its time and the quantity spawned; SpawnCraft reads the quantity from
    /// here.
    /// </summary>
    public Dictionary<EPropId, FTimeNum> PropTimeNumDict = new Dictionary<EPropId, FTimeNum>();
    [NonSerialized] private List<EPropId> _propTimeNumDictKeys;

    List<EPropId> propTimeNumDictKeys
    {
        get
        {
            if (_propTimeNumDictKeys == null || _propTimeNumDictKeys.Count != PropTimeNumDict.Count)
            {
                _propTimeNumDictKeys = PropTimeNumDict.Keys.ToList();
            }

            return _propTimeNumDictKeys;
        }
    }


    /// <summary>
    /// When true, GetBtnNum counts every craftable twice.
    /// </summary>
    public bool canUpgrade;
    public Vector3 UIProgressOffset = Vector3.up;
    protected UICraftProgress _progressBar;

    /// <summary>
    /// Created through UIManager on first access and reused afterwards.
    /// </summary>
    protected UICraftProgress progressBar
    {
        get
        {
            if (!_progressBar)
            {
                _progressBar = UIManager.Instance.CreateCraftProgress(transform, UIProgressOffset);
            }

            return _progressBar;
        }
    }

    [HideInInspector] public Queue<FPropCraftTime> CraftingPropQueue = new Queue<FPropCraftTime>();

    protected FPropCraftTime _newCraft;

    public FPropCraftTime NewCraft
    {
        get { return _newCraft; }
        // A non-null assignment clears the bar's sprite; assigning null leaves the bar as it is.
        set
        {
            _newCraft = value;
            if (value != null)
            {
                progressBar?.SetImgSprite(null);
            }
        }
    }

    protected Building _thisBuilding;

    public Building thisBuilding
    {
        // Looks up the Building component on first use, or again whenever the cached value is
        // unset or destroyed.
        get
        {
            if (transform && !_thisBuilding)
            {
                _thisBuilding = GetComponent<Building>();
            }

            return _thisBuilding;
        }
        set { _thisBuilding = value; }
    }

    /// <summary>
    /// When set, the machine removes its own build after spawning a crafted item.
    /// </summary>
    public bool bDespawnAfterCraft;
    /// <summary>
    /// Selects the clock for start stamps and elapsed time: wall-clock ticks when true, game time
    /// otherwise.
    /// </summary>
    public bool bSystemTime;

    protected virtual void Start()
    {
        if (thisBuilding)
        {
            thisBuilding.OnUnestablished += ThisBuilding_OnUnestablished;
        }
    }

    protected virtual void OnDestroy()
    {
        if (thisBuilding)
        {
            thisBuilding.OnUnestablished -= ThisBuilding_OnUnestablished;
        }
    }

    /// <summary>
    /// Drops queued requests first, so EndCraft leaves nothing for Update to pick up later.
    /// </summary>
    void ThisBuilding_OnUnestablished()
    {
        CraftingPropQueue.Clear();
        EndCraft();
    }

    protected virtual void Update()
    {
        if (thisBuilding && !thisBuilding.bEstablished)
        {
            return;
        }

        if (NewCraft == null && CraftingPropQueue.Count > 0)
        {
            FPropCraftTime newCraft = CraftingPropQueue.Dequeue();
            // craftTime is stored as a long in both modes; DateTime ticks are 100 ns units, and
            // game time is scaled to 1/10000 s, e.g. Time.time 12.5 gives 125000.
            if (bSystemTime)
            {
                newCraft.craftTime = DateTime.Now.Ticks;
            }
            else
            {
                newCraft.craftTime = (long)(Time.time * 10000);
            }

            NewCraft = newCraft;

            BeginCrafting();
        }

        if (NewCraft != null)
        {
            float progress = GetCraftingProgress();

            progressBar?.UpdateBar(GetCraftingRemainingTime(), NewCraft.totalTime);
            // Progress reaches 1 when elapsed time reaches totalTime. Clearing NewCraft afterwards
            // lets the next frame dequeue the following request.
            if (progress >= 1f)
            {
                if (UpgradeTimeDict.ContainsKey(NewCraft.id))
                {
                    UpgradingBuilding();
                }
                else
                {
                    SpawnCraft();
                }

                NewCraft = null;
            }
        }
    }
    protected virtual void BeginCrafting()
    {

    }
    /// <summary>
    /// Spawns the upgrade target's prefab at this position under the building's parent, removes
    /// this build, and confirms the new one in its place.
    /// </summary>
    protected virtual void UpgradingBuilding()
    {
        GameObject go = PropManager.GetPropGO(NewCraft.id);
        Transform upgradedBuilding = GameManager.Instance.Spawn(go, transform.position, thisBuilding.transform.parent);
        BuildManager.Instance.RemoveBuild(transform, false);
        BuildManager.Instance.ConfirmBuild(upgradedBuilding, true);
    }
    /// <summary>
    /// Returns without spawning if the id has no prefab. Otherwise it reads the spawn count from
    /// PropTimeNumDict, so the id must be a key there.
    /// </summary>
    public virtual void SpawnCraft()
    {
        if (!PropManager.GetPropGO(NewCraft.id))
        {
            return;
        }

        ItemManager.Instance.SpawnItem(NewCraft.id, transform.position, Vector3.up, PropTimeNumDict[NewCraft.id].num, 30, 1);
        if (bDespawnAfterCraft)
        {
            BuildManager.Instance.RemoveBuild(transform, false);
        }
    }
    /// <summary>
    /// craftTime of -1 marks the request as not started, so GetCraftingProgress reports 0 until
    /// Update stamps it. totalTime comes from PropTimeNumDict first, then UpgradeTimeDict, and
    /// otherwise keeps its default. The queued object itself is returned.
    /// </summary>
    public virtual FPropCraftTime RequestCraftProp(EPropId id)
    {
        FPropCraftTime craftProp = new FPropCraftTime();
        craftProp.id = id;
        craftProp.craftTime = -1;

        if (PropTimeNumDict.TryGetValue(id, out FTimeNum t))
        {
            craftProp.totalTime = t.time;
        }
        else
        {
            if (UpgradeTimeDict.TryGetValue(id, out float f))
            {
                craftProp.totalTime = f;
            }
        }
        CraftingPropQueue.Enqueue(craftProp);
        return craftProp;
    }
    /// <summary>
    /// With a BuffComponent, the base time is adjusted by revive buffs: multipliers multiply,
    /// offsets add, and an override replaces the base. The multiplier and offset are applied after
    /// the loop regardless of buff order, and the result is floored at 6. For example, base 20 with
    /// multiplier 0.5 and offset 2 gives 12, while an override of 10 with multiplier 0.5 gives 5,
    /// raised to 6.
    /// </summary>
    public virtual FPropCraftTime RequestCraftProp(Prop inProp)
    {
        FPropCraftTime craftProp = new FPropCraftTime();
        craftProp.id = inProp.id;
        craftProp.craftTime = -1;

        BuffComponent bfComponent = inProp.GetComponent<BuffComponent>();
        if (PropTimeNumDict.TryGetValue(inProp.id, out FTimeNum timeNum) && bfComponent != null) 
        {
            craftProp.totalTime = timeNum.time;
            
            float reviveOffset = 0f;
            float reviveMultiplier = 1f;
            foreach (FBuff bf in bfComponent.InBuff)
            {
                if (bf.id == EBuffId.bf_reviveMultiplier || bf.id == EBuffId.cardbf_reviveMod)
                {
                    reviveMultiplier *= bf.val;
                }
                else if(bf.id == EBuffId.bf_reviveOffset)
                {
                    reviveOffset += bf.val;
                }
                else if (bf.id == EBuffId.bf_reviveTimeOvrd)
                {
                    craftProp.totalTime = bf.val;
                }
            }
            craftProp.totalTime *= reviveMultiplier;
            craftProp.totalTime += reviveOffset;
            craftProp.totalTime = Mathf.Max(6, craftProp.totalTime);
        }
        else if (PropTimeNumDict.TryGetValue(inProp.id, out timeNum))
        {
            craftProp.totalTime = timeNum.time;
        }
        else if (UpgradeTimeDict.TryGetValue(inProp.id, out float f)) 
        {
            craftProp.totalTime = f;
        }

        CraftingPropQueue.Enqueue(craftProp);
        // Assigned after enqueueing, but the queue holds this same object, so the queued entry
        // also carries the prop.
        craftProp.prop = inProp;
        return craftProp;
    }
    public void RequestUpgradeMachine(EPropId id)
    {
        // Only pending requests are dropped; a craft already running finishes before the upgrade
        // starts.
        CraftingPropQueue.Clear();
        RequestCraftProp(id);
    }

    public EPropId GetCraftingPropId()
    {
        if (NewCraft != null)
        {
            return NewCraft.id;
        }
        return EPropId.none;
    }
    /// <summary>
    /// Counts matching queued requests plus the running craft.
    /// </summary>
    public int GetCraftingPropNum(EPropId id)
    {
        int num = CraftingPropQueue.Count(p => { return p.id == id; });
        if (NewCraft?.id == id)
        {
            num++;
        }
        return num;
    }
    public int GetTotalCraftingNum()
    {
        if (NewCraft != null)
        {
            return CraftingPropQueue.Count + 1;
        }
        return CraftingPropQueue.Count;
    }
    public float GetCraftingProgress()
    {
        // Returns 0 when nothing is running or the craft has not been stamped yet; a non-positive
        // totalTime counts as complete at once.
        if (NewCraft == null || NewCraft.craftTime < 0)
        {
            return 0f;
        }

        if (NewCraft.totalTime <= 0f)
        {
            return 1f;
        }
        // Undoes the 10000 scaling from Update, e.g. craftTime 125000 at Time.time 15.5 gives
        // (155000 - 125000) * 0.0001 = 3 s.
        float elapsedTime = (Time.time * 10000f - NewCraft.craftTime) * 0.0001f;
        if (bSystemTime)
        {
            elapsedTime = (float)new TimeSpan((DateTime.Now.Ticks - NewCraft.craftTime)).TotalSeconds;
        }

        return elapsedTime / NewCraft.totalTime;
    }
    /// <summary>
    /// Reads NewCraft directly, so callers call it only while a craft is running. The result is
    /// zero or negative once progress reaches 1.
    /// </summary>
    public float GetCraftingRemainingTime()
    {
        float elapsedTime = (Time.time * 10000f - NewCraft.craftTime) * 0.0001f;
        if (bSystemTime)
        {
            elapsedTime = (float)new TimeSpan((DateTime.Now.Ticks - NewCraft.craftTime)).TotalSeconds;
        }

        return NewCraft.totalTime - elapsedTime;
    }
    public override Prop GetProp(Transform btn = null)
    {
        // Indices below the upgrade count select upgrade keys; the next PropTimeNumDict.Count
        // indices select craftable keys.
        int i = btn.GetSiblingIndex();
        int ip = i - UpgradeTimeDict.Count;
        if (i < UpgradeTimeDict.Count)
        {
            return PropManager.GetProp(upgradeTimeDictKeys[i]);
        }
        else if (PropTimeNumDict.Count > 0 && PropTimeNumDict.Count > ip)
        {
            return PropManager.GetProp(propTimeNumDictKeys[ip]);
        }
        else
        {
            return PropManager.GetProp(propTimeNumDictKeys[ip - PropTimeNumDict.Count]);
        }
    }
    public override int GetBtnNum()
    {
        // For example, 2 upgrades and 3 craftables give 2 + 3 = 5 buttons, or 2 + 6 = 8 with
        // canUpgrade.
        return UpgradeTimeDict.Count + (PropTimeNumDict.Count * (canUpgrade ? 2 : 1));
    }
    public override bool IsBtnActive(Transform btn = null)
    {
        return btn.GetSiblingIndex() < GetBtnNum() && CheckInteractable();
    }
    public override Sprite GetImg(Transform btn = null)
    {
        // Any configured interaction image is used for every button.
        if(interactImgs.Count > 0)
        {
            return interactImgs[0];
        }
        int i = btn.GetSiblingIndex();
        if (i < UpgradeTimeDict.Count)
        {
            return PropManager.GetProp(upgradeTimeDictKeys[i]).Image;
        }
        // The modulo maps the repeated craftable block back onto the same keys, e.g. 2 upgrades, 3
        // craftables, button 6 gives (6 - 2) % 3 = 1.
        return PropManager.GetProp(propTimeNumDictKeys[(i - UpgradeTimeDict.Count) % PropTimeNumDict.Count]).Image;
    }
    /// <summary>
    /// Uses the same index mapping as GetImg: upgrade buttons replace the queue, while craftable
    /// buttons append to it.
    /// </summary>
    public override void OnInteract(Transform btn = null)
    {
        int i = btn.GetSiblingIndex();
        if (i < UpgradeTimeDict.Count)
        {
            RequestUpgradeMachine(upgradeTimeDictKeys[i]);
        }
        else
        {
            RequestCraftProp(propTimeNumDictKeys[(i - UpgradeTimeDict.Count) % PropTimeNumDict.Count]);
        }
        PlayerController.Instance.Interact(null);
    }
    public override bool CheckInteractable()
    {
        // The machine cannot be interacted with while an upgrade is running.
        return base.CheckInteractable() && !(NewCraft != null && UpgradeTimeDict.ContainsKey(NewCraft.id));
    }
    public void EndCraft()
    {
        NewCraft = null;
        progressBar?.gameObject.SetActive(false);
    }
}

/*
 * Runs a barrack that keeps a set of servants per kind listed in PropTimeNumDict. It spawns new
 * servants, revives dead ones through the crafting queue, and despawns extras. Servants that die
 * are hidden and kept in containServants for revival instead of being destroyed. Rally points come
 * from the building's grid cells or from a square spiral, and the spiral is shared across barracks
 * that follow the same rally flag. Recruit and upgrade buttons charge prices that rise with the
 * servant count and the upgrade count. Static events relay revive and deadly-hit notifications
 * from every barrack to global listeners.
 */
using I2.Loc;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class CraftBarrack : CraftMachine
{
    [HideInInspector]
    public UnityAction<Servant> OnServantDie;
    [HideInInspector] 
    public UnityAction<Servant> OnServantRivive;
    [HideInInspector]
    public UnityAction<Servant> OnServantSpawn;
    [HideInInspector]
    public UnityAction<Servant> OnServantDespawn;
    [HideInInspector]
    public UnityAction<Servant> OnBeginReviving;
    /// <summary>
    /// Static events are shared by every barrack. They are nulled at subsystem registration and
    /// also in any barrack's OnDestroy, so their listeners must subscribe again after either of
    /// these.
    /// </summary>
    [HideInInspector]
    public static UnityAction<Servant> OnServantReviveStatic;
    [HideInInspector]
    public static UnityAction<Servant> OnBeginReviveStatic;
    [HideInInspector]
    public static UnityAction<FHitInfo> OnPreGetDeadlyDmgStatic;
    [HideInInspector]
    public List<Servant> containServants = new List<Servant>();
    [HideInInspector] 
    public int price = 10;
    public bool bReviveAtOnce = false;
    public bool bServantRecruit = false;
    public bool bDespawnSelf = false;
    public EPropId followFlagId = EPropId.none;
    public Sprite revivingImg;
    GameObject revivingImgObj;
    public int revivingProgressBarLayer = 4;
    [HideInInspector] 
    public int ExtraServant = 0;
    [HideInInspector] public Servant revivingSv;
    [HideInInspector] public Servant fakeSvForData;
    [HideInInspector] 
    public Transform svIndicator;
    public float upgradePrice;
    public float maxHpOffset = 0;
    public float atkOffset;
    public int UgTimes { get => _ugTimes; }
    /// <summary>
    /// Counts the basebf_baseAtkPctgOffset buffs on this building. Each upgrade in OnInteract adds
    /// one such buff, so this is the number of upgrades bought.
    /// </summary>
    private int _ugTimes
    {
        get
        {
            int ugTimes = 0;
            if (TryGetComponent(out BuffComponent bc) && bc.InBuff != null)
            {
                return bc.InBuff.Where(bf => bf.id == EBuffId.basebf_baseAtkPctgOffset).Count();
            }    
            return ugTimes;
        }
    }

    /// <summary>
    /// Clears the static event at subsystem registration, so handlers from an earlier play session
    /// do not stay attached when Unity skips the domain reload.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void RunOnStart()
    {
        OnPreGetDeadlyDmgStatic = null;
    }
    /// <summary>
    /// Having a named method lets SpawnServant add the same delegate and DespawnServant remove it
    /// again.
    /// </summary>
    private static void InvokePreGetDeadlyDmgStatic(FHitInfo i)
    {
        OnPreGetDeadlyDmgStatic?.Invoke(i);
    }
    public override void OnEnable()
    {
        base.OnEnable();
        
        revivingSv = null;
        // The reviving marker is created only once, as a child half a unit above the building. It
        // stays hidden until BeginCrafting shows it.
        if (revivingImgObj == null && revivingImg != null)
        {
            revivingImgObj = new GameObject("revivingImg");
            revivingImgObj.AddComponent<SpriteRenderer>().sprite = revivingImg;
            revivingImgObj.transform.SetParent(transform);
            revivingImgObj.transform.localPosition = Vector3.up * 0.5f;
        }
        revivingImgObj?.SetActive(false);
        progressBar.barDetailLayer = revivingProgressBarLayer;
    }
    protected override void Start()
    {
        base.Start();
        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnClearAllEnemy += WaveManager_OnEnterDay;
            WaveManager.Instance.OnEnterNight += WaveManager_OnEnterNight;
        }
        thisBuilding.OnEstablished += DespawnSvIndicatorOnEstablish;
        BuildManager.Instance.OnCancelBd += DespawnSvIndicatorOnCancelBuild;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnClearAllEnemy -= WaveManager_OnEnterDay;
            WaveManager.Instance.OnEnterNight -= WaveManager_OnEnterNight;
        }
        thisBuilding.OnEstablished -= DespawnSvIndicatorOnEstablish;
        BuildManager.Instance.OnCancelBd -= DespawnSvIndicatorOnCancelBuild;

        OnServantReviveStatic = null;

        OnBeginReviveStatic = null;
        OnPreGetDeadlyDmgStatic = null;
    }
    void WaveManager_OnEnterDay()
    {
        // Only neutral buildings on layer 12 drop their servants when the enemies are cleared and
        // field them again at night.
        if (thisBuilding && PropManager.IsNeutralBuilding(thisBuilding.id) && gameObject.layer == 12)
        {
            DespawnAllServant();
        }
    }
    void WaveManager_OnEnterNight(int wave)
    {
        if (thisBuilding && PropManager.IsNeutralBuilding(thisBuilding.id) && gameObject.layer == 12)
        {
            SpawnAllServant();
        }
    }
    /// <summary>
    /// A finished craft revives everything when bReviveAtOnce is set. Otherwise it revives the
    /// servant carried by the craft, or spawns a fresh one of the craft's id when the craft carries
    /// none.
    /// </summary>
    public override void SpawnCraft()
    {
        if (bReviveAtOnce)
        {
            ReviveAllServant(true);
            return;
        }
        if (NewCraft.prop)
        {
            ReviveServant(NewCraft.prop.transform);
            return;
        }
        SpawnServant(NewCraft.id);
    }
    protected override void BeginCrafting()
    {
        // A craft that carries an existing servant is a revive, so the revive events fire and the
        // marker appears only in that case.
        if (NewCraft != null && NewCraft.prop && NewCraft.prop.TryGetComponent(out Servant sv))
        {
            OnBeginReviving?.Invoke(sv);
            OnBeginReviveStatic?.Invoke(sv);
            revivingImgObj?.SetActive(true);
            revivingSv = sv;
        }
    }
    public virtual Servant SpawnServant(EPropId propId)
    {
        GameObject propGO = PropManager.GetPropGO(propId);
        if (!propGO || !transform)
        {
            return null;
        }
        // The first time a neutral servant kind is spawned, it is recorded as unlocked and the
        // list is saved.
        if(PropManager.IsNeutralServant(propId) && !CraftManager.Instance.UnlockedBtSvList.Contains(propId))
        {
            CraftManager.Instance.UnlockedBtSvList.Add(propId);
            GameManager.Instance.SaveUnlockedBtSvList();
        }

        // Insides of the unit circle are normalized, so the servant lands 0.25 units from the
        // building's bottom-left point in a random direction.
        Vector3 pos = transform.GetBottomL() + (Vector3)Random.insideUnitCircle.normalized * 0.25f;
        Servant newServant = GameManager.Instance.Spawn(propGO, pos)?.GetComponent<Servant>();
        AddServant(newServant);
        // AddServant runs first, so GetLocalRallyPoint already counts the new servant when it
        // sizes its candidate points.
        newServant.localRallyPoint = GetLocalRallyPoint();
        OnServantSpawn?.Invoke(newServant);
        if (newServant.TryGetComponent(out HPComponent hPComponent))
        {
            hPComponent.OnPreGetDeadlyDamage += InvokePreGetDeadlyDmgStatic;
        }
        // The duplicate check waits one frame and is skipped for duplicates themselves, so a
        // duplicate never spawns further duplicates.
        UpdateEx.NextFrameRun(() => {
            if (!newServant.isDuplication)
            {
                CheckDuplicateBuff();
            } });

        revivingImgObj?.SetActive(false);
        return newServant;
    }
    public Servant DuplicateServant(FBuffOvrdInfo duplicationBf)
    {
        // A duplicate is always the first kind in PropTimeNumDict.
        Servant sv = SpawnServant(PropTimeNumDict.Keys.First());
        sv.GetComponent<BuffComponent>().AddBuff(duplicationBf);
        return sv;
    }
    /// <summary>
    /// Builds an inactive servant that carries the barrack's buffs. GetSearchRange reads its range
    /// stats and the UI indicator uses it, and it is not added to containServants.
    /// </summary>
    public void SpawnServantForData()
    {
        if (PropTimeNumDict.Count == 0)
        {
            return;
        }
        GameObject propGO = PropManager.GetPropGO(PropTimeNumDict.First().Key);
        if (!propGO || !transform)
        {
            return;
        }
        Servant spawningSv = GameManager.Instance.Spawn(propGO, transform.GetCenter() + (Vector3)Random.insideUnitCircle.normalized * 0.25f)?.GetComponent<Servant>();
        fakeSvForData = spawningSv;
        spawningSv.GetComponent<BuffComponent>()?.AddAllBuffFromComp(GetComponent<BuffComponent>());
        spawningSv.barrack = this;
        spawningSv.gameObject.SetActive(false);
    }
    public void SpawnServantIndicator()
    {
        svIndicator = UIManager.Instance.UISvIndicatorPanel.SpawnIndicator(thisBuilding, fakeSvForData);
    }
    private void DespawnSvIndicatorOnEstablish()
    {
        if (svIndicator == null)
        {
            return;
        }
        GameManager.Instance.Despawn(svIndicator);
        svIndicator = null;
    }
    private void DespawnSvIndicatorOnCancelBuild(Building bd)
    {
        if (svIndicator == null || bd != thisBuilding)
        {
            return;
        }
        GameManager.Instance.Despawn(svIndicator);
        svIndicator = null;
    }
    public void SpawnAllServant()
    {
        // Does nothing for recruit barracks or for buildings that are not yet established.
        if(bServantRecruit || (thisBuilding && !thisBuilding.bEstablished))
        {
            return;
        }
        foreach (KeyValuePair<EPropId, FTimeNum> propTime in PropTimeNumDict)
        {
            // Brings each kind to num plus ExtraServant. For example, with num 3 and ExtraServant
            // 1, six servants lose indices 5 and 4, while two servants gain two more.
            List<Servant> sameKindServants = containServants.Where(p => { return PropManager.IsSameKind(propTime.Key, p.id); }).ToList();
            int count = sameKindServants.Count;
            if (count > propTime.Value.num + ExtraServant)
            {
                for (int j = count - 1; j >= propTime.Value.num + ExtraServant; j--)
                {
                    DespawnServant(sameKindServants[j]);
                }
            }
            else
            {
                for (int j = count; j < propTime.Value.num + ExtraServant; j++)
                {
                    SpawnServant(propTime.Key);
                }
            }
        }
    }
    public virtual void ReviveServant(Transform sv)
    {
        // If this servant is the one being crafted, the craft is ended so it is not revived a
        // second time.
        if (NewCraft != null && NewCraft.prop && NewCraft.prop.transform == sv)
        {
            EndCraft();
        }
        AIController svAI = sv.GetComponent<AIController>();
        // An active servant still running an action has the action cleared, and the revive is
        // retried next frame.
        if (svAI.gameObject.activeSelf && svAI.currentAction != null)
        {
            svAI.SetCurrentAction(null);
            UpdateEx.NextFrameRun(() => { ReviveServant(sv); });
            return;
        }
        if (svAI?.ReviveAction != null)
        {
            svAI.SetCurrentAction(svAI.ReviveAction);
        }
        sv.position = transform.GetCenter() + (Vector3)Random.insideUnitCircle.normalized * 0.25f;
        sv.gameObject.SetActive(true);
        svAI.OnRevive?.Invoke();
        OnServantRivive?.Invoke(sv.GetComponent<Servant>());
        OnServantReviveStatic?.Invoke(sv.GetComponent<Servant>());
        revivingSv = null;
        CheckDuplicateBuff();
    }
    /// <summary>
    /// Revives or spawns everything in the current craft and the queue, then revives any hidden
    /// contained servant. When bRecoverAll is set, it calls RecoverHp(0) on those already active.
    /// The returned count includes only revived servants, not newly spawned ones.
    /// </summary>
    public virtual int ReviveAllServant(bool bRecoverAll = true)
    {
        int count = 0;
        if (NewCraft != null)
        {
            if (NewCraft.prop)
            {
                ReviveServant(NewCraft.prop.transform);
                count++;
            }
            else
            {
                SpawnServant(NewCraft.id);
            }
        }
        foreach (FPropCraftTime craftTime in CraftingPropQueue)
        {
            if (craftTime.prop)
            {
                ReviveServant(craftTime.prop.transform);
                count++;
            }
            else
            {
                SpawnServant(craftTime.id);
            }
        }
        CraftingPropQueue.Clear();
        EndCraft();
        for (int i = 0; i < containServants.Count; i++)
        {
            Servant sv = containServants[i];
            if (!sv)
            {
                continue;
            }
            if (!sv.gameObject.activeSelf)
            {
                ReviveServant(sv.transform);
                count++;
                continue;
            }
            if (bRecoverAll)
            {
                sv.RecoverHp(0);
            }
        }
        return count;
    }
    /// <summary>
    /// Undoes what SpawnServant and DisableAllServant set: the deadly-hit relay and bNoRecover. A
    /// pooled servant is reactivated before it is handed back to Despawn.
    /// </summary>
    private void DespawnServant(Servant sv)
    {
        if (!sv || !transform)
        {
            return;
        }
        if (sv.TryGetComponent(out HPComponent hpc))
        {
            hpc.bNoRecover = false;
            hpc.OnPreGetDeadlyDamage -= InvokePreGetDeadlyDmgStatic;
        }
        if(GameManager.Instance.IsSpawned(sv.transform))
        {
            sv.gameObject.SetActive(true);
        }
        containServants.Remove(sv);
        OnServantDespawn?.Invoke(sv);
        GameManager.Instance.Despawn(sv.transform, 0);
    }
    public void DespawnAllServant()
    {
        // The loop runs backwards because DespawnServant removes entries from containServants.
        for (int i = containServants.Count - 1; i >= 0; i--)
        {
            if (containServants[i])
            {
                DespawnServant(containServants[i]);
            }
        }
        if (fakeSvForData != null)
        {
            fakeSvForData.gameObject.SetActive(true);
            GameManager.Instance.Despawn(fakeSvForData.transform);
            fakeSvForData = null;
        }
        // Rally-flag followers are reset when a flag exists for followFlagId.
        if (BuildManager.Instance.RallyFlagDict.ContainsKey(followFlagId))
        {
            BuildManager.Instance.ResetAllRallyFlagServant();
        }
    }
    public void DisableAllServant()
    {
        for (int i = containServants.Count - 1; i >= 0; i--)
        {
            if (containServants[i])
            {
                // Hidden servants are flagged bNoRecover and the progress bar is hidden.
                containServants[i].GetComponent<HPComponent>().bNoRecover = true;
                containServants[i].gameObject.SetActive(false);
            }
        }
        progressBar?.gameObject.SetActive(false);
    }
    public virtual void AddServant(Servant servant)
    {
        // The new servant inherits all of the barrack's buffs and points back to it. A
        // flag-following barrack is registered with BuildManager.
        servant.GetComponent<BuffComponent>()?.AddAllBuffFromComp(GetComponent<BuffComponent>());
        servant.barrack = this;
        containServants.Add(servant);
        if (followFlagId != EPropId.none)
        {
            BuildManager.Instance.AddFollowRallyFlagBarrack(this);
        }
    }
    public virtual void ContainedServantDie(Servant servant)
    {
        // Servants whose id is a key in PropTimeNumDict are only hidden, so they can be revived
        // later. Any other servant is despawned.
        if (PropTimeNumDict.ContainsKey(servant.id))
        {
            servant.gameObject.SetActive(false);
        }
        else
        {
            DespawnServant(servant);
        }
        if (bDespawnSelf)
        {
            // With bDespawnSelf, the building is removed once no contained servant is both active
            // and alive. The servant that just died has already been hidden above.
            bool bAllContainDeath = true;
            foreach (Servant sv in containServants)
            {
                if (sv.gameObject.activeSelf && sv.GetComponent<HPComponent>().IsAlive())
                {
                    bAllContainDeath = false;
                }
            }
            if (bAllContainDeath)
            {
                BuildManager.Instance.RemoveBuild(transform, thisBuilding.inCard != null);
            }
        }
        // For the home base, the barrack stops following the rally flag once none of its servants
        // are active.
        if(HomeBaseController.Instance && transform == HomeBaseController.Instance.transform)
        {
            if(containServants.Where(s => s.gameObject.activeSelf).Count() == 0)
            {
                BuildManager.Instance.RemoveFollowRallyFlagBarrack(this);
            }
        }
        OnServantDie?.Invoke(servant);
    }
    public void AttachAllServant()
    {
        foreach(Servant sv in containServants)
        {
            // Servants on layers 19 and 20 are left where they are.
            if(sv.gameObject.layer == 20 || sv.gameObject.layer == 19)
            {
                continue;
            }
            // Each servant is placed at its localRallyPoint, offset from the followed flag's
            // center when that flag exists and from the barrack's center otherwise.
            if (followFlagId != EPropId.none && BuildManager.Instance.RallyFlagDict.ContainsKey(followFlagId))
            {
                sv.transform.SetParent(BuildManager.Instance.RallyFlagDict[followFlagId].transform.parent);
                sv.transform.position = BuildManager.Instance.RallyFlagDict[followFlagId].transform.GetCenter() + sv.localRallyPoint;
            }
            else
            {
                sv.transform.SetParent(transform.parent);
                sv.transform.position = transform.GetCenter() + sv.localRallyPoint;
            }
        }
    }
    public void DetachAllServant()
    {
        foreach (Servant sv in containServants)
        {
            sv.transform.SetParent(null);
        }
    }
    /// <summary>
    /// Returns the first free rally offset, or zero when none is left. The candidate count is
    /// ExtraServant plus the servants of every barrack following the flag, or of this barrack alone
    /// when there is no flag.
    /// </summary>
    public Vector3 GetLocalRallyPoint()
    {
        Vector2 rtrnPt = Vector2.zero;
        int maxCount = ExtraServant;
        if (followFlagId != EPropId.none && BuildManager.Instance.RallyFlagDict.ContainsKey(followFlagId))
        {
            foreach (CraftBarrack b in BuildManager.Instance.FollowRallyFlagBarrack)
            {
                maxCount += b.containServants.Count;
            }
        }
        else
        {
            maxCount += containServants.Count;
        }
        List<Vector3> availablePoints = new List<Vector3>();
        // When the building has at least as many grid cells as needed, the cells themselves, taken
        // relative to the transform, are the candidates.
        if (TryGetComponent(out Building b1) && maxCount <= b1.GetGridsPosition().Count)
        {
            foreach (Vector2 point in b1.GetGridsPosition())
            {
                Vector3 point3 = point;
                availablePoints.Add(point3 - base.transform.position);
            }
        }
        else
        {
            // Otherwise the offsets spiral outward in rings around the origin. The first ten are
            // (0,0), (1,0), (1,1), (0,1), (-1,1), (-1,0), (-1,-1), (0,-1), (1,-1), (2,-1), and
            // count grows by one each time x passes the current ring.
            int count = 0;
            Vector3 curPoint = Vector3.zero;
            for (int i = 0; i < maxCount; ++i)
            {
                availablePoints.Add(curPoint);

                if (curPoint.y <= -count)
                {
                    curPoint.x++;
                    if (curPoint.x > count)
                    {
                        count++;
                    }
                }
                else if (curPoint.x >= count)
                {
                    if (curPoint.y >= count)
                    {
                        curPoint.x--;
                    }
                    else
                    {
                        curPoint.y++;
                    }
                }
                else if (curPoint.y >= count)
                {
                    if (curPoint.x <= -count)
                    {
                        curPoint.y--;
                    }
                    else
                    {
                        curPoint.x--;
                    }
                }
                else if (curPoint.x <= -count)
                {
                    if (curPoint.y <= -count)
                    {
                        curPoint.x++;
                    }
                    else
                    {
                        curPoint.y--;
                    }
                }
            }
        }
       
        if (followFlagId != EPropId.none && BuildManager.Instance.RallyFlagDict.ContainsKey(followFlagId))
        {
            foreach (CraftBarrack b in BuildManager.Instance.FollowRallyFlagBarrack)
            {
                foreach (Servant sv in b.containServants)
                {
                    availablePoints.TryRemove(sv.localRallyPoint);
                }
            }
        }
        else
        {
            foreach (Servant sv in containServants)
            {
                // A servant met here for the first time, such as the one AddServant just added in
                // SpawnServant, is only marked and does not block its still-default point.
                if (!sv.setRally)
                {
                    sv.setRally = true;    //防止重叠位置
                    continue;
                }
                availablePoints.TryRemove(sv.localRallyPoint);
            }
        }
        
        if (availablePoints.Count > 0)
        {
            rtrnPt = availablePoints[0];
        }
        
        return rtrnPt;
    }
    /// <summary>
    /// Prefers the first contained servant, then the data servant, then the prefab. It returns the
    /// attack range widened by twice the extra search range on both axes, so (3,2) with 1 extra
    /// gives (5,4).
    /// </summary>
    public Vector2 GetSearchRange()
    {
        if (PropTimeNumDict.Count <= 0)
        {
            return Vector2.zero;
        }
        Prop p = PropManager.GetProp(PropTimeNumDict.First().Key);
        if (containServants.Count > 0)
        {
            p = containServants.First();
        }
        else if(fakeSvForData != null)
        {
            return fakeSvForData.GetComponent<AIController>().ModedAtkRange + Vector2.one * 2 * fakeSvForData.GetComponent<AIController>().ModedExtraSearchRange;
        }
        if(p && p.GetComponent<AIController>())
        {
            return p.GetComponent<AIController>().ModedAtkRange + Vector2.one * 2 * p.GetComponent<AIController>().ModedExtraSearchRange;
        }
        return Vector2.zero;
    }
    /// <summary>
    /// Falls back only to the prefab when no servant is contained and does not consult
    /// fakeSvForData.
    /// </summary>
    public float GetAtkRangeMod()
    {
        if (PropTimeNumDict.Count <= 0)
        {
            return 0;
        }
        Prop p = PropManager.GetProp(PropTimeNumDict.First().Key);
        if (containServants.Count > 0)
        {
            p = containServants.First();
        }
        if (p && p.GetComponent<AIController>())
        {
            return p.GetComponent<AIController>().AtkRangeOffset;
        }
        return 0;
    }
    public override void OnInteract(Transform btn = null)
    {
        // The first PropTimeNumDict.Count buttons recruit a random kind. Any other button upgrades
        // the barrack when canUpgrade allows it, and otherwise falls through to the base machine.
        if(bServantRecruit && btn.parent.GetSiblingIndex() < PropTimeNumDict.Count)
        {
            PlayerController.Instance.CostCoin(GetPrice(btn));
            EPropId svId = PropTimeNumDict.Keys.ToList().RandomItem();
            if (followFlagId != EPropId.none)
            {
                BuildManager.Instance.AddFollowRallyFlagBarrack(this);
            }
            SpawnServant(svId);
            interactCount += 1;
            GameManager.Instance.SceneManager_TD.OnRecruitMercenary?.Invoke();
            GameManager.Instance.SceneManager_TD.OnUseInstallation?.Invoke(thisBuilding.id);
            return;
        }
        if (canUpgrade && TryGetComponent(out BuffComponent bc))
        {
            PlayerController.Instance.CostCoin(GetPrice(btn));
            interactCount += 1;
            // Each upgrade adds a max-HP buff and an attack buff, both with a duration of 999. The
            // attack buff is what _ugTimes counts.
            bc.AddBuff(new FBuff() { id = EBuffId.basebf_maxHpPctgOffset, duration = 999, val = maxHpOffset });
            bc.AddBuff(new FBuff() { id = EBuffId.basebf_baseAtkPctgOffset, duration = 999, val = atkOffset });
            GameManager.Instance.SceneManager_TD.OnUseInstallation?.Invoke(thisBuilding.id);
            return;
        }
        base.OnInteract(btn);
    }
    public override string GetInfo(Transform btn = null)
    {
        string info = base.GetInfo(btn);
        // Button 1 gets the upgrade count appended as a new line once at least one upgrade has
        // been bought.
        if (btn.parent.GetSiblingIndex() == 1 && _ugTimes > 0)
        {
            string tipText = LocalizationManager.GetTranslation("UI/InstallationUgTimes") ?? "";
            tipText = string.Format(tipText, _ugTimes);
            return info + "\n" + tipText;
        }
        return info;
    }
    public override int GetPrice(Transform btn = null)
    {
        float pctg = 1;
        // Every owned cheaper-NPC treasure buff multiplies the price, so two buffs of 0.9 give
        // 0.81.
        foreach (FBuff bf in BuffManager.Instance.OwnedTreasureBuff)
        {
            if (bf.id == EBuffId.tcbf_cheaperNpcAndMercenary)
            {
                pctg *= bf.val;
            }
        }

        int priceModified = 0;
        if (btn.parent.GetSiblingIndex() < PropTimeNumDict.Count)
        {
            int count = GetContainServantsCount();
            // Recruit price is price + 2·count + max(0, count−2)². With price 10 and 4 servants
            // that is 10 + 8 + 4 = 22, and at 0.8 it rounds up to 18.
            priceModified = (int)Mathf.Pow(Mathf.Max(0, count - 2), 2);
            return Mathf.CeilToInt((price + count * 2 + priceModified) * pctg);
        }

        // Upgrade price is upgradePrice + 4·upgrades + max(0, upgrades−2)². With 20 and 3 upgrades
        // that is 20 + 12 + 1 = 33.
        priceModified = (int)Mathf.Pow(Mathf.Max(0, _ugTimes - 2), 2);
        return Mathf.CeilToInt((upgradePrice + _ugTimes * 4 + priceModified) * pctg);
    }
    /// <summary>
    /// Counts only servants whose id is a key in PropTimeNumDict, matching the kinds
    /// ContainedServantDie keeps for revival.
    /// </summary>
    private int GetContainServantsCount()
    {
        int count = 0;
        for(int i = 0; i < containServants.Count; ++i)
        {
            Servant sv = containServants[i];
            //有主动消失SV不计算价格
            if (PropTimeNumDict.ContainsKey(sv.id))
            {
                count++;
            }
        }
        return count;
    }
    /// <summary>
    /// Spawns one duplicate per bdgbf_addDuplication buff on the barrack. The buff's value and
    /// duration are passed on as the duplicate's basebf_duplication override.
    /// </summary>
    private void CheckDuplicateBuff()
    {
        if (!TryGetComponent(out BuffComponent bc))
        {
            return;
        }
        foreach(FBuff bf in bc.InBuff)
        {
            if(bf.id == EBuffId.bdgbf_addDuplication)
            {
                DuplicateServant(new FBuffOvrdInfo() { id = EBuffId.basebf_duplication, ovrdVal = bf.val, ovrdDuration = bf.duration});
            }
        }
    }
}
public class FTimeNum
{
    public float time = 5;
    /// <summary>
    /// num is the per-kind target count that SpawnAllServant fills before adding ExtraServant.
    /// </summary>
    public int num = 1;
}
public class FPropCraftTime
{
    /// <summary>
    /// A non-null prop marks an entry that revives an existing servant. Otherwise a new servant of
    /// id is spawned.
    /// </summary>
    public Prop prop;
    public EPropId id;
    public long craftTime;
    public float totalTime;
}

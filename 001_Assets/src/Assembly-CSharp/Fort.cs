/*
 * Turns a building into a fort that draws servants out of nearby barracks, hides them inside, and
 * converts that load into stat bonuses and enemy taunting. A SurroundUnitCounter reports barracks
 * entering and leaving range, and every Update scans their servants and sends eligible ones
 * walking to the fort through a coroutine. On arrival a servant is deactivated and the fort
 * receives buffs inheriting part of the servant's attack and max HP. Card buffs set bonuses that
 * apply once per pair of loaded servants, plus taunt count, capacity and energy given back on
 * unload. The pair bonuses are added and removed incrementally, so changes to affectSvList.Count
 * must stay paired with AddEnchantEffect and RemoveEnchantEffect.
 */
using Framework.Physics;
using MEC;
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;
using System.Linq;

public class Fort : MonoBehaviour
{
    public LayerMask tauntEnemyLayer;
    public GameObject loadIndicator;
    public Vector3 indicatorOffset;
    public float indicatorSize;
    public int indicatorDetailLayer;

    Building building;
    AIController ai;
    BuffComponent buffComp;
    SurroundUnitCounter barrackCounter;

    FBuffOvrdInfo tauntBfInfo;

    FBuff shieldBf;
    HPComponent hpComp;
    GameObject spawnedLoadIndicator;

    /// <summary>
    /// Capacity for loaded servants; card buffs change it, and it sets how many cells the indicator
    /// shows.
    /// </summary>
    [NonSerialized] public int maxAffectSv = 2;

    List<CraftBarrack> affectBarrackList = new List<CraftBarrack>();
    List<Servant> affectSvList = new List<Servant>();
    /// <summary>
    /// Inherited attack and max-HP buffs for each loaded servant, kept so RemoveSv can take off
    /// exactly those buffs.
    /// </summary>
    Dictionary<Servant, List<FBuff>> addedBuffs = new Dictionary<Servant, List<FBuff>>();
    /// <summary>
    /// Enemies this fort has taunted; AttractEnemy prunes the list and refills it up to the taunt
    /// capacity.
    /// </summary>
    List<Transform> tauntedTarget = new List<Transform>();

    /// <summary>
    /// The per-pair bonus values; the amount applied to the AI is the number of full pairs (Count /
    /// 2) times these values.
    /// </summary>
    float atkOffset;
    float atkSpdOffset;
    float atkRangeOffset;
    float maxHpOffset;

    public float atkInheritPctg = 0.5f;
    public float maxHpInheritPctg = 0.5f;

    int tauntNumOffset;
    float addEnergyByUnload;

    void Awake()
    {
        if (!building) building = GetComponent<Building>();
        // Once established, the fort spawns its indicator on the world canvas; the indicator is
        // visible only while the player's detail layer is at or below indicatorDetailLayer.
        building.OnEstablished += () =>
        {
            GameManager g = GameManager.Instance;
            spawnedLoadIndicator = g.Spawn(loadIndicator, UIManager.Instance.WorldUICanvas.transform).gameObject;
            spawnedLoadIndicator.transform.position = transform.position + indicatorOffset;
            UpdateLoadIndicator();
            spawnedLoadIndicator.SetActive(PlayerController.detailLayer <= indicatorDetailLayer);
        };
        building.OnUnestablished += () =>
        {
            if (spawnedLoadIndicator)
            {
                spawnedLoadIndicator.SetActive(true);
                GameManager.Instance.Despawn(spawnedLoadIndicator.transform);
                spawnedLoadIndicator = null;
            }
        };
        if (!ai) ai = GetComponent<AIController>();
        if (!buffComp) buffComp = GetComponent<BuffComponent>();
        buffComp.OnAddBuff += OnAddBuff;
        buffComp.OnRemoveBuff += OnRemoveBuff;

        if (!barrackCounter) barrackCounter = GetComponent<SurroundUnitCounter>();
        hpComp = GetComponent<HPComponent>();
        barrackCounter.OnUnitEnter += OnBarrackEnter;
        barrackCounter.OnUnitExit += OnBarrackExit;

        // One taunt override with a long duration is shared by every taunt the fort applies.
        tauntBfInfo = new FBuffOvrdInfo()
        {
            id = EBuffId.dbf_taunt,
            ovrdDuration = 999,
        };

        PlayerController.Instance.OnChangeDetailLayer += OnChangeDetailLayer;

        // One shield buff is shared by all pairs; its val accumulates from card buffs, and
        // AddEnchantEffect applies it once per completed pair.
        shieldBf = new FBuff();
        shieldBf.id = EBuffId.basebf_addShield;
        shieldBf.duration = 999;
    }

    void OnBarrackEnter(GameObject barrackObj)
    {
        CraftBarrack cb;
        if (!barrackObj.TryGetComponent<CraftBarrack>(out cb)) return;
        affectBarrackList.AddNew(cb);
    }

    void OnBarrackExit(GameObject barrackObj)
    {
        CraftBarrack cb;
        if (!barrackObj.TryGetComponent<CraftBarrack>(out cb)) return;
        if (!affectBarrackList.Contains(cb)) return;

        // The loop walks backwards because ReleaseSv and RemoveSv shrink affectSvList. Servants
        // from other barracks are skipped, while a destroyed entry falls through. If the barrack
        // is still active and established, the servant is reactivated before removal; otherwise it
        // is only removed.
        for (int i = affectSvList.Count - 1; i >= 0; i--)
        {
            Servant sv = affectSvList[i];
            if (sv && sv.barrack != cb) continue;
            if (barrackObj.activeSelf && cb.thisBuilding.established.Value)
            {
                ReleaseSv(affectSvList[i]);
            }
            else
            {
                RemoveSv(affectSvList[i]);
            }
        }

        affectBarrackList.Remove(cb);
    }

    void Update()
    {
        FindValidServant();
        AttractEnemy();
    }

    void OnAddBuff(FBuff buff, BuffComponent buffComp)
    {
        if (buff.id == EBuffId.cardbf_fortAtkOffsetByLoad)
        {
            // Removing the old total, changing the value and adding the new total keeps the AI
            // offset in step. With 5 loaded, Count / 2 = 2, so raising 0.1 to 0.15 removes 0.2 and
            // adds 0.3.
            ai.BaseAtkPctgOffset -= affectSvList.Count / 2 * atkOffset;
            atkOffset += buff.val;
            ai.BaseAtkPctgOffset += affectSvList.Count / 2 * atkOffset;
        }
        else if (buff.id == EBuffId.cardbf_fortAtkSpdOffsetByLoad)
        {
            ai.BaseAtkSpdPctgOffset -= affectSvList.Count / 2 * atkSpdOffset;
            atkSpdOffset += buff.val;
            ai.BaseAtkSpdPctgOffset += affectSvList.Count / 2 * atkSpdOffset;
        }
        else if (buff.id == EBuffId.cardbf_fortMaxHpOffsetByLoad)
        {
            ai.hpComp.MaxHpPctgOffset -= affectSvList.Count / 2 * maxHpOffset;
            maxHpOffset += buff.val;
            ai.hpComp.MaxHpPctgOffset += affectSvList.Count / 2 * maxHpOffset;
        }
        else if (buff.id == EBuffId.cardbf_fortRangeOffsetByLoad)
        {
            ai.AtkRangeOffset -= affectSvList.Count / 2 * atkRangeOffset;
            atkRangeOffset += buff.val;
            ai.AtkRangeOffset += affectSvList.Count / 2 * atkRangeOffset;
        }
        else if (buff.id == EBuffId.cardbf_fortShieldOffsetByLoad)
        {
            // The value changes on the shared shield object instead of the shield being reapplied
            // for each pair.
            this.shieldBf.val += buff.val;
        }
        else if (buff.id == EBuffId.cardbf_fortTauntNumOffsetByLoad)
        {
            this.tauntNumOffset += (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_fortCapacityOffset)
        {
            this.maxAffectSv += (int)buff.val;
            this.UpdateLoadIndicator();
        }
        else if (buff.id == EBuffId.cardbf_fortUnloadAddEnergy)
        {
            this.addEnergyByUnload += buff.val;
        }
    }

    void OnRemoveBuff(FBuff buff, BuffComponent buffComp)
    {
        // Mirrors OnAddBuff with the signs reversed, again swapping the whole per-pair total.
        if (buff.id == EBuffId.cardbf_fortAtkOffsetByLoad)
        {
            ai.BaseAtkPctgOffset -= affectSvList.Count / 2 * atkOffset;
            atkOffset -= buff.val;
            ai.BaseAtkPctgOffset += affectSvList.Count / 2 * atkOffset;
        }
        else if (buff.id == EBuffId.cardbf_fortAtkSpdOffsetByLoad)
        {
            ai.BaseAtkSpdPctgOffset -= affectSvList.Count / 2 * atkSpdOffset;
            atkSpdOffset -= buff.val;
            ai.BaseAtkSpdPctgOffset += affectSvList.Count / 2 * atkSpdOffset;
        }
        else if (buff.id == EBuffId.cardbf_fortMaxHpOffsetByLoad)
        {
            ai.hpComp.MaxHpPctgOffset -= affectSvList.Count / 2 * maxHpOffset;
            maxHpOffset -= buff.val;
            ai.hpComp.MaxHpPctgOffset += affectSvList.Count / 2 * maxHpOffset;
        }
        else if (buff.id == EBuffId.cardbf_fortRangeOffsetByLoad)
        {
            ai.AtkRangeOffset -= affectSvList.Count / 2 * atkRangeOffset;
            atkRangeOffset -= buff.val;
            ai.AtkRangeOffset += affectSvList.Count / 2 * atkRangeOffset;
        }
        else if (buff.id == EBuffId.cardbf_fortShieldOffsetByLoad)
        {
            this.shieldBf.val -= buff.val;
        }
        else if (buff.id == EBuffId.cardbf_fortTauntNumOffsetByLoad)
        {
            this.tauntNumOffset -= (int)buff.val;
        }
        else if (buff.id == EBuffId.cardbf_fortCapacityOffset)
        {
            this.maxAffectSv -= (int)buff.val;
            this.UpdateLoadIndicator();
        }
        else if (buff.id == EBuffId.cardbf_fortUnloadAddEnergy)
        {
            this.addEnergyByUnload -= buff.val;
        }

    }

    void FindValidServant()
    {
        // The scan runs only while the fort is established and below capacity, and it repeats
        // every frame through Update.
        if (!building.bEstablished) return;
        if (affectSvList.Count >= maxAffectSv) return;

        foreach (CraftBarrack barrack in this.affectBarrackList)
        {
            foreach (Servant sv in barrack.containServants)
            {
                // Invisible servants, duplicated servants and servants already walking to a
                // contact are skipped. The Contains check sees only loaded servants, so the
                // walk-action check is what stops one servant from getting two coroutines.
                bool isInvisible = sv.TryGetComponent<MistShadowUnit>(out MistShadowUnit shadowUnit) && shadowUnit.IsInvisible;

                HPComponent hp;
                if (sv.gameObject.activeSelf &&
                    sv.TryGetComponent<HPComponent>(out hp) &&
                    hp.IsAlive() &&
                    !affectSvList.Contains(sv) &&
                    sv.TryGetComponent<AIController>(out AIController svAi) &&
                    !(svAi.currentAction is AIActionGoToContactObj) &&
                    !sv.isDuplication &&
                    !isInvisible
                    )
                {
                    Timing.RunCoroutine(LoadServant(sv));
                }
            }
        }

    }

    IEnumerator<float> LoadServant(Servant servant)
    {
        AIController svAi = servant.GetComponent<AIController>();

        // The servant walks to the fort's Contactable with its area constrained, and this
        // coroutine watches for arrival.
        svAi.SetCurrentAction(new AIActionGoToContactObj
        {
            obj = this.GetComponent<Contactable>(),
            bConstraintArea = true,
        });

        float updateInterval = 0.14f;
        float maxTime = 5.0f;
        float timeStamp = Time.time;
        // The coroutine polls every 0.14 s for up to 5 s. Arrival means the servant's centre lies
        // inside the building bounds grown by 0.8 on each side. If the fort becomes inactive or
        // unestablished, the walk is cancelled. When time runs out, the loop simply ends and the
        // checks below still decide whether to load.
        while (Time.time - timeStamp < maxTime)
        {
            if (!this.gameObject.activeSelf || !building.established.Value)
            {
                svAi.SetCurrentAction(null);
                yield break;
            }

            Bounds bound = building.GetBound();
            bound.extents += Vector3.one * 0.8f;
            if (bound.Contains(svAi.transform.GetCenter()))
            {
                break;
            }

            yield return Timing.WaitForSeconds(updateInterval);
        }

        if (!building.bEstablished) yield break;
        // Capacity is checked again because the per-frame scan can start several loading
        // coroutines at once.
        if (affectSvList.Count >= maxAffectSv) yield break;

        svAi.gameObject.SetActive(false);

        this.affectSvList.AddNew(servant);

        // Every second arrival completes a pair, so the pair bonus is added when the count reaches
        // 2, 4, 6 and so on.
        if (affectSvList.Count % 2 == 0)
        {
            AddEnchantEffect();
        }

        var hp = servant.GetComponent<HPComponent>();
        // Inherits part of the servant's attack and max HP, by default half: a moded attack of 40
        // gives +20. The long duration keeps these buffs in place until RemoveSv removes them.
        FBuff inheritAtk = buffComp.AddBuff(EBuffId.basebf_atkOffset, svAi.ModedBaseAtk * atkInheritPctg, 999, 0);
        FBuff inheritMaxHp = buffComp.AddBuff(EBuffId.basebf_maxHpOffset, hp.ModedMaxHP * maxHpInheritPctg, 999, 0);
        if (!addedBuffs.ContainsKey(servant)) addedBuffs[servant] = new List<FBuff>();
        addedBuffs[servant].Add(inheritAtk);
        addedBuffs[servant].Add(inheritMaxHp);

        UpdateLoadIndicator();

        // Switches to the loaded animations; RemoveSv switches back to the "None" set when the
        // fort is empty.
        ChangeAnim("idle", "atk");
    }

    void AttractEnemy()
    {
        if (affectSvList.Count == 0) return;
        // Taunting runs only on every fifth frame and only while something is loaded.
        if (Time.frameCount % 5 != 0) return;
        // The product is evaluated before the division: 3 servants with tauntNumOffset 1 give 3 +
        // 3 / 2 = 4, and with offset 2 give 3 + 6 / 2 = 6.
        int tauntNum = affectSvList.Count + this.tauntNumOffset * affectSvList.Count / 2;

        //remove invalid taunt target
        for (int i = tauntedTarget.Count - 1; i >= 0; i--)
        {
            // Entries that are destroyed, inactive, or whose AI no longer targets this fort are
            // dropped. Surviving entries above tauntNum lose their taunt buff, and because the
            // walk runs backwards the newest ones go first.
            if (tauntedTarget[i] == null)
            {
                tauntedTarget.RemoveAt(i);
            }
            else if (!tauntedTarget[i].gameObject.activeSelf)
            {
                tauntedTarget.RemoveAt(i);
            }
            else if (tauntedTarget[i].TryGetComponent<AIController>(out var ai) && ai.aiInfo.target != this.hpComp)
            {
                tauntedTarget.RemoveAt(i);
            }
            else
            {
                if (this.tauntedTarget.Count > tauntNum)
                {
                    if (tauntedTarget[i].TryGetComponent<BuffComponent>(out var buffComp))
                    {
                        buffComp.RemoveAll(EBuffId.dbf_taunt);
                    }
                    tauntedTarget.RemoveAt(i);
                }
            }
        }

        if (tauntedTarget.Count >= tauntNum) return;

        //add new targets
        Collider2D[] hits = EasyPhysics.OverlapBoxAll(transform.position, Vector2.one * 5, 0, layer: tauntEnemyLayer);
        for (int i = 0; i < hits.Length; i++)
        {
            Collider2D hit = hits[i];
            if (!hit || hit.transform == transform) continue;
            AIController ai;
            // Enemies already targeting the fort, and any target already carrying a taunt from any
            // source, are skipped.
            if (hit.TryGetComponent<AIController>(out ai) && ai.aiInfo.target == hpComp) continue;
            BuffComponent buffComp;
            HPComponent hp;
            if (!hit.TryGetComponent<BuffComponent>(out buffComp)) continue;
            if (!hit.TryGetComponent<HPComponent>(out hp)) continue;
            if (buffComp.InBuff.Any(b => b.id == EBuffId.dbf_taunt)) continue;//taunted
            tauntedTarget.Add(hit.transform);
            FHitInfo hitInfo = new FHitInfo
            {
                atkParam = new FAtkParam(0),
                hitDir = hit.transform.position - transform.position,
                sender = transform,
                reciever = hit.transform
            };
            // Each new target gets the shared taunt override plus a 0.1-damage hit whose sender is
            // the fort.
            hitInfo.atkParam.Damage = 0.1f;
            buffComp.AddBuff(tauntBfInfo, hitInfo);
            hp.GetDamage(hitInfo);

            if (this.tauntedTarget.Count >= tauntNum) break;
        }

        EasyPhysics.Release(hits);
    }

    void RemoveSv(Servant sv)
    {
        // The pair bonus is removed only when the count is even before removal, which means a pair
        // breaks: 4 → 3 removes one pair's bonus, while 3 → 2 removes none. This matches the add
        // on reaching an even count in LoadServant.
        if (affectSvList.Count % 2 == 0)
        {
            RemoveEnchantEffect();
        }

        this.affectSvList.Remove(sv);

        foreach (FBuff buff in addedBuffs[sv])
        {
            buffComp.RemoveBuff(buff);
        }
        addedBuffs.Remove(sv);

        var servantAI = sv.GetComponent<AIController>();

        // Unload energy can overflow: any amount above MaxEnergy becomes a 15 s attack-percentage
        // buff worth overflow divided by MaxEnergy. With energy 80, max 100 and a gain of 40, the
        // overflow is 20 and the buff is +0.2. The full gain is still passed to ModEnergy.
        if (this.addEnergyByUnload > 0)
        {
            if (sv.TryGetComponent<EnergyComponent>(out var svEnergyComp))
            {
                float remainAdd = this.addEnergyByUnload;
                if (remainAdd + svEnergyComp.energy > svEnergyComp.MaxEnergy)
                {
                    float energyAddAtk = remainAdd + svEnergyComp.energy - svEnergyComp.MaxEnergy;
                    energyAddAtk /= svEnergyComp.MaxEnergy;
                    sv.GetComponent<BuffComponent>()?.AddBuff(new FBuffOvrdInfo
                    {
                        id = EBuffId.basebf_atkPctgOffset,
                        ovrdDuration = 15,
                        ovrdVal = energyAddAtk,
                    });  
                }
                svEnergyComp.ModEnergy(this.addEnergyByUnload);
            }
        }

        if (affectSvList.Count <= 0)
        {
            ChangeAnim("idleNone", "atkNone");
        }

        UpdateLoadIndicator();
    }

    void ReleaseSv(Servant sv)
    {
        if(sv == null)
        {
            this.affectSvList.Remove(sv);
            Debug.LogError("servant unexpected set to null");
            return;
        }
        var servantAI = sv.GetComponent<AIController>();
        // Loaded servants are inactive, so the servant is reactivated before RemoveSv unloads it.
        if (servantAI && !servantAI.gameObject.activeSelf)
        {
            servantAI.gameObject.SetActive(true);
        }

        RemoveSv(sv);
    }

    /// <summary>
    /// Sets the AI's idle animation and the animation name of every spine attack action, so loaded
    /// and empty forts look different.
    /// </summary>
    public void ChangeAnim(string idle, string atk)
    {
        if (!ai) return;
        ai.IdleAnimName = idle;
        ai.HandleEachAiAction(a =>
        {
            if (a is AIActionSpineAttack atkAction)
            {
                atkAction.AnimationName = atk;
            }
        });
    }

    void UpdateLoadIndicator()
    {
        if (spawnedLoadIndicator == null) return;
        // The first cell is cloned until there are maxAffectSv cells; when capacity drops,
        // deltaNum is negative and no cells are removed, so the loop below shows only the first
        // maxAffectSv. Each cell's inner child is lit for slots that are filled.
        int deltaNum = maxAffectSv - spawnedLoadIndicator.transform.childCount;
        for (int i = 0; i < deltaNum; i++)
        {
            GameManager.Instance.Spawn(spawnedLoadIndicator.transform.GetChild(0).gameObject, spawnedLoadIndicator.transform);
        }

        spawnedLoadIndicator.transform.DeactivateAllChild();
        for (int i = 0; i < maxAffectSv; i++)
        {
            spawnedLoadIndicator.transform.GetChild(i).gameObject.SetActive(true);
            spawnedLoadIndicator.transform.GetChild(i).GetChild(0).gameObject.SetActive(i < affectSvList.Count);
        }

        // The cell edge is indicatorSize divided over ceil(sqrt(capacity)) columns, less 0.5: size
        // 4 with capacity 5 gives 4 / 3 − 0.5 ≈ 0.83.
        float cellSize = (indicatorSize / Mathf.Ceil(Mathf.Sqrt(maxAffectSv))) - 0.5f;
        spawnedLoadIndicator.GetComponent<GridLayoutGroup>().cellSize = Vector2.one * cellSize;
    }

    void OnChangeDetailLayer(int detailLayer)
    {
        // Detail-layer changes are ignored while the fort is inactive or has no indicator.
        if (!spawnedLoadIndicator || !gameObject.activeSelf) return;
        spawnedLoadIndicator.SetActive(detailLayer <= this.indicatorDetailLayer);
    }

    /// <summary>
    /// Applies one pair's worth of every per-pair bonus and adds the shared shield buff.
    /// </summary>
    void AddEnchantEffect()
    {
        ai.BaseAtkPctgOffset += atkOffset;
        ai.BaseAtkSpdPctgOffset += atkSpdOffset;
        ai.hpComp.MaxHpPctgOffset += maxHpOffset;
        ai.AtkRangeOffset += atkRangeOffset;
        buffComp.AddBuff(shieldBf);
    }

    void RemoveEnchantEffect()
    {
        ai.BaseAtkPctgOffset -= atkOffset;
        ai.BaseAtkSpdPctgOffset -= atkSpdOffset;
        ai.hpComp.MaxHpPctgOffset -= maxHpOffset;
        ai.AtkRangeOffset -= atkRangeOffset;
        buffComp.RemoveBuff(shieldBf);

    }
}

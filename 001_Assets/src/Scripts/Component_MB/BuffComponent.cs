/*
 * Keeps the set of active buffs on one game object, applies each buff's effect to the sibling HP,
 * AI, energy, barrack and renderer components, and undoes that effect when the buff ends. A buff
 * enters through one of the AddBuff overloads, which clone a template from BuffManager and apply
 * overrides, roll the buff's possibility, check immunity tags and stacking rules, run the
 * id-specific effect, and store the buff only if it has a positive duration. RemoveBuff runs the
 * inverse operation for the same id and the same val, so a buff's val must not change between add
 * and remove. Update counts down durations and deals periodic damage, OnWaveEnd removes buffs
 * limited to a number of waves, and HPComponent events route hits, HP changes and deaths through
 * handlers that read the same list. On a barrack, each added buff is also cloned onto every active
 * servant and tracked in barrackSvRelatedBf, so removing it from the barrack also removes the
 * copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Physics;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using JetBrains.Annotations;
using Pathfinding;
using Sirenix.OdinInspector;
using Spine.Unity;
using UnityEngine.Timeline;
using UnityEngine.Tilemaps;
using Framework.Singleton;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Used on servants, buildings, enemies and barracks; OnEnable decides which of those it is, and
/// most effect branches do nothing when the component they need was not found.
/// </summary>
public class BuffComponent : SerializedMonoBehaviour, ISpawnable
{
    /// <summary>
    /// Active buffs in the order they were added. AddBuff stores only buffs with a positive
    /// duration that were not merged into an existing entry, so instant buffs apply their effect
    /// once and never reach RemoveBuff. Every loop that may remove entries walks this list
    /// backwards, because RemoveBuff can shrink it by more than one entry.
    /// </summary>
    public List<FBuff> InBuff = new();

    private UIBuffIndicator _buffIndicator;
    /// <summary>
    /// The getter creates the indicator on first read through UIManager at the object's position
    /// plus indicatorOffset, and never creates one for a barrack, where it stays null. Any read,
    /// including the one in OnDisable, can therefore spawn an indicator if none exists yet.
    /// </summary>
    public UIBuffIndicator buffIndicator
    {
        get
        {
            if (!_buffIndicator && !barrack)
            {
                _buffIndicator = UIManager.Instance.CreateBuffIndicator(transform.position + indicatorOffset);
                if (_buffIndicator != null)
                {
                    _buffIndicator.showByDetailLayer = indicatorDetailLayer;
                }
            }
            return _buffIndicator;
        }
    }

    /// <summary>
    /// Added to the object's position when the indicator is created and again every frame in
    /// Update, so the indicator keeps following the object.
    /// </summary>
    public Vector3 indicatorOffset = Vector3.up * 1.3f;
    /// <summary>
    /// Copied into the indicator's showByDetailLayer when the indicator is created; changing it
    /// later does not affect an indicator that already exists.
    /// </summary>
    public int indicatorDetailLayer = 0;
    
    /// <summary>
    /// Counts how many active sources grant immunity to each tag. A tag blocks AddBuff while its
    /// count is above zero, and AddImmuneTag and RemoveImmuneTag raise and lower the count, so two
    /// overlapping immunity buffs keep the object immune until both are gone. Awake replaces this
    /// dictionary with an empty one, so values serialized in the inspector do not survive.
    /// </summary>
    [SerializeField] private Dictionary<FBuff.Tag, int> immuneTags = new Dictionary<FBuff.Tag, int>();

    /// <summary>
    /// Read only in Awake, where true seeds one debuff immunity count. Removing bf_immuneDebuff
    /// sets it back to false.
    /// </summary>
    public bool bImmuneDebuff = false;

    private Prop prop;
    private AIController aiCtrl;
    /// <summary>
    /// Looks up the AIController on first use and caches it. Most effect branches check this for
    /// null, because buildings and other props may have no AI.
    /// </summary>
    private AIController AICtrl
    {
        get
        {
            if (!aiCtrl)
            {
                aiCtrl = GetComponent<AIController>();
            }
            return aiCtrl;
        }
        set
        {
            aiCtrl = value;
        }
    }

    /// <summary>
    /// Set when the object carries a CraftBarrack. A barrack gets no buff indicator, does not
    /// expand multi-buffs into sub-buffs, and forwards every buff it receives to its servants.
    /// </summary>
    private CraftBarrack barrack;
    /// <summary>
    /// Maps each servant's BuffComponent to pairs of (the buff on this barrack, the copy given to
    /// that servant). RemoveBuff looks up the copy here so that removing a barrack buff also
    /// removes it from each servant.
    /// </summary>
    private Dictionary<BuffComponent, Dictionary<FBuff, FBuff>> barrackSvRelatedBf = new();

    private Renderer rnder;
    private SkeletonAnimation skeleAnim;
    private Collider2D col;
    private Rigidbody2D rigid;
    private HPComponent hpComp;

    private Servant servant;
    private Building building;
    private Enemy enemy;

    /// <summary>
    /// Raised at the end of AddBuff once a buff has passed every check and been applied. It is
    /// raised even when the buff was merged or has no duration and so was not stored.
    /// </summary>
    public UnityAction<FBuff, BuffComponent> OnAddBuff;
    public UnityAction<FBuff, BuffComponent> OnRemoveBuff;
    /// <summary>
    /// Raised when a burn or poison buff is applied; OnPoisonBurnDie is raised from HandleDieBuff
    /// for each such buff still active when the object dies.
    /// </summary>
    public UnityAction<FBuff, BuffComponent> OnPoisonBurnAdd;
    public UnityAction<FBuff, BuffComponent> OnPoisonBurnDie;

    
    /// <summary>塞入buff
    /// </summary>
    /// <param name="id">想添加的buff的id</param>
    [Obsolete("暫時效用，請使用AddCertainBuff(FBuff buff)")]
    public void AddCertainBuff(EBuffId id)
    {
        // Zero val, zero duration and zero possibility all mean "no override" in the id overload,
        // so the template's values from BuffManager are used unchanged.
        AddBuff(id, 0, 0, 0, default);
    }

    public void AddCertainBuff(FBuff buff)
    {
        // Only the clone is stored and changed by AddBuff (duration scaling, beginWave,
        // orgDuration), so the caller's instance can be applied again elsewhere.
        AddBuff(buff.Clone());
    }

    #region 各階段函式
    /// <summary>讀取
    /// </summary>
    private void Awake()
    {
        // Reset here so every Awake starts with no immunities except the one bImmuneDebuff seeds
        // below.
        immuneTags = new Dictionary<FBuff.Tag, int>();

        barrackSvRelatedBf = new();

        if (bImmuneDebuff)
        {
            // The count is set directly rather than through AddImmuneTag, so no existing debuffs
            // are purged; at this point the list has usually not been filled by AddBuff yet.
            immuneTags[FBuff.Tag.debuff] = 1;
        }

        if (WaveManager.Instance)
        {
            // Subscribed once for the object's lifetime and removed in OnDestroy, unlike the HP
            // and barrack events, which follow enable and disable.
            WaveManager.Instance.OnClearEnemyOfWave += OnWaveEnd;
        }
    }
    #endregion

    private void OnDestroy()
    {
        if (WaveManager.Instance)
        {
            WaveManager.Instance.OnClearEnemyOfWave -= OnWaveEnd;
        }
    }

    /// <summary>
    /// Each reference is fetched only when it is still null, so repeated enable and disable of a
    /// pooled object reuses the cached components. servant, building and enemy are casts of the
    /// same Prop, so a cast that does not match leaves that field null.
    /// </summary>
    private void OnEnable()
    {
        if (!prop)
        {
            prop = GetComponent<Prop>();
        }

        if (!barrack)
        {
            barrack = GetComponent<CraftBarrack>();
        }

        if (!rnder)
        {
            rnder = GetComponent<Renderer>();
        }

        if (!skeleAnim)
        {
            skeleAnim = GetComponentInChildren<SkeletonAnimation>();
        }

        if (!col)
        {
            col = GetComponent<Collider2D>();
        }

        if (!rigid)
        {
            rigid = GetComponent<Rigidbody2D>();
        }

        if (!hpComp)
        {
            hpComp = GetComponent<HPComponent>();
        }

        if (!servant)
        {
            servant = prop as Servant;
        }

        if (!building)
        {
            building = prop as Building;
        }

        if (!enemy)
        {
            enemy = prop as Enemy;
        }

        if(hpComp)
        {
            // Each handler added here is removed in OnDisable; keeping the pair balanced stops a
            // re-enabled object from running the handlers twice per event.
            hpComp.OnPreModHitInfo += HandlePreGetHitBuff;
            hpComp.OnModHP += HandleModHp;
            hpComp.OnPostGetDamage += HandlePostGetHitBuff;
            hpComp.OnPreGetDeadlyDamage += HandlePreDieBuff;
            hpComp.OnDie += HandleDieBuff;
        }

        if (barrack)
        {
            barrack.OnServantRivive += HandleServantRevive;
        }

        if(InBuff == null)
        {
            InBuff = new();
        }
    }

    /// <summary>
    /// Removes every buff that does not have bExistAfterDie set. The index check is repeated inside
    /// the loop because RemoveBuff can remove more than the current entry, for example a
    /// multi-buff's cached sub-buffs, and leave i beyond the new end of the list.
    /// </summary>
    public void RemoveAllBuffOnDie()
    {
        if (InBuff == null)
        {
            return;
        }
        for (int i = InBuff.Count - 1; i >= 0; i--)
        {
            if (i < InBuff.Count && i >= 0 && !InBuff[i].bExistAfterDie)
            {
                RemoveBuff(InBuff[i]);
            }
        }
    }

    /// <summary>
    /// Removes every stored buff with the given id, walking backwards so removals do not skip the
    /// next entry.
    /// </summary>
    public void RemoveAll(EBuffId buffId)
    {
        for (int i = InBuff.Count - 1; i >= 0; i--)
        {
            if (InBuff[i].id == buffId)
            {
                RemoveBuff(InBuff[i]);
            }
        }
    }

    /// <summary>
    /// Removes every buff, including those marked bExistAfterDie. OnDespawn calls it so a pooled
    /// object comes back with no active effects.
    /// </summary>
    public void HardResetInBuff()
    {
        if (InBuff == null)
        {
            return;
        }
        for (int i = InBuff.Count - 1; i >= 0; i--)
        {
            if (i < InBuff.Count && i >= 0)
            {
                RemoveBuff(InBuff[i]);
            }
        }
    }

    private void OnDisable()
    {
        if(hpComp)
        {
            hpComp.OnPreModHitInfo -= HandlePreGetHitBuff;
            hpComp.OnModHP -= HandleModHp;
            hpComp.OnPostGetDamage -= HandlePostGetHitBuff;
            hpComp.OnPreGetDeadlyDamage -= HandlePreDieBuff;
            hpComp.OnDie -= HandleDieBuff;
        }

        if (barrack)
        {
            barrack.OnServantRivive -= HandleServantRevive;
        }

        // After despawning, the field is cleared so the next read of buffIndicator builds a fresh
        // indicator.
        if(buffIndicator && buffIndicator.transform) {
            GameManager.Instance.Despawn(buffIndicator.transform, 0f);
            _buffIndicator = null;
        }
    }

    #region 結算buff區塊 原則上少用UnityEvent 改用Action

    /// <summary>
    /// Registered on HPComponent.OnPreModHitInfo; returns the hit info with damage changed before
    /// the hit is applied. The first pass reads the receiver's own buffs, the second pass reads the
    /// attacker's buffs. The order within each list matters: a multiplier seen earlier changes the
    /// damage that later buffs read.
    /// </summary>
    private FHitInfo HandlePreGetHitBuff(FHitInfo info)
    {
        // Sum of the nest-pigeon stack values; applied once after the loop as a single factor of 1
        // + sum, so two stacks of 0.1 give ×1.2 rather than ×1.21.
        float multiple = 0f;

        foreach (FBuff buff in InBuff)
        {
            float val = buff.val;
            if (buff.id == EBuffId.bf_invincible || buff.id == EBuffId.basebf_delayDie || buff.id == EBuffId.bf_invincibleAndUntargetable)
            {
                // Any of these three ids zeroes both damage types and returns at once, so the
                // remaining receiver buffs and the whole attacker pass are skipped.
                info.atkParam.Damage = info.atkParam.MDamage = 0f;
                if (buff.id == EBuffId.bf_invincible && buff.countDuration > 0)
                {
                    // With countDuration above zero, the invincibility is spent per blocked hit;
                    // Update removes the buff once activeCount reaches countDuration.
                    buff.activeCount++;
                }
                return info;
            }
            else if (buff.id == EBuffId.bdgdbf_vulnerable)
            {
                info.atkParam.Damage *= val;
                info.atkParam.MDamage *= val;
            }
            else if (buff.id == EBuffId.bf_pastor)
            {
                // Lerp from val to 0 by HP fraction adds the most defense when HP is low: at 25%
                // HP with val 10 it adds 7.5, at full HP it adds nothing. HandlePostGetHitBuff
                // subtracts the bonus again after the hit.
                hpComp.armorOffset += Mathf.Lerp(val, 0, hpComp.GetHPPctg());
                hpComp.mDefOffset += Mathf.Lerp(val, 0, hpComp.GetHPPctg());
            }
            else if (buff.id == EBuffId.bf_dmgTransfer && buff.hitInfo.sender != null && buff.hitInfo.sender.gameObject.activeSelf &&
                buff.hitInfo.sender.TryGetComponent<HPComponent>(out HPComponent receiverHpComp) && receiverHpComp.IsAlive())
            {
                // Only applies while the unit that applied the buff (buff.hitInfo.sender) is
                // active and alive. The share 1 - val is sent to that unit as a separate hit: with
                // val 0.6 and 100 damage, 40 goes to it and 60 stays here.
                FHitInfo transferHitInfo = new FHitInfo() {
                    atkParam = new FAtkParam(0), 
                    hitDir = col.transform.position - transform.position,
                    sender = transform,
                    reciever = col.transform
                };

                transferHitInfo.atkParam.Damage     = info.atkParam.Damage * (1 - val);
                transferHitInfo.atkParam.MDamage    = info.atkParam.MDamage * (1 - val);

                info.atkParam.Damage *= val;
                info.atkParam.MDamage *= val;

                receiverHpComp.GetDamage(transferHitInfo);
            }

            else if (buff.id == EBuffId.basebf_nestPigeonDmgStack && 
                info.sender.TryGetComponent<Prop>(out Prop otherProp) && buff.hitInfo.sender.TryGetComponent<Prop>(out Prop otherProp2) &&
                otherProp.id == otherProp2.id)
            {
                // Counts only stacks whose applier has the same prop id as the current attacker,
                // so stacks left by one kind of attacker do not amplify hits from another.
                multiple += val;
            }
        }

        info.atkParam.Damage    *= 1 + multiple;
        info.atkParam.MDamage   *= 1 + multiple;

        // Self-damage and hits with no sender skip the attacker pass.
        if (info.sender == null || info.sender == transform)
        {
            return info;
        }

        BuffComponent senderComponent = info.sender.GetComponent<BuffComponent>();
        if (!senderComponent)
        {
            return info;
        }

        foreach (FBuff buff in senderComponent.InBuff)
        {
            float val = buff.val;
            // Each attacker buff rolls its own possibility per hit; a failed roll skips both its
            // effect and its senderFX.
            if (Random.value < buff.possibility)
            {
                if (buff.id == EBuffId.bf_bloodsuck || buff.id == EBuffId.cardbf_lifeSteal)
                {
                    HPComponent otherHpComp = info.sender.GetComponent<HPComponent>();
                    // Heals the attacker by val times this hit's damage, measured after every
                    // modifier applied so far. With 80 damage and val 0.1 the attacker gains 8 HP.
                    float hp = (info.atkParam.Damage + info.atkParam.MDamage) * val;
                    otherHpComp.ModHP(hp, new FHitInfo());
                }
                else if (buff.id == EBuffId.bf_bloodSuckModByHP)
                {
                    HPComponent otherHpComp = info.sender.GetComponent<HPComponent>();
                    // The heal fraction scales with the target's HP fraction: with val 0.2 and the
                    // target at 50% HP, the attacker heals 10% of the damage.
                    float hp = (info.atkParam.Damage + info.atkParam.MDamage) * Mathf.Lerp(0, val, hpComp.GetHPPctg());
                    otherHpComp.ModHP(hp, new FHitInfo());
                }
                else if (buff.id == EBuffId.bf_incDmgByDist)
                {
                    float dist = Vector3.Distance(info.sender.GetCenter(), transform.GetCenter());
                    // Damage grows linearly with the distance between centers: at distance 5 with
                    // val 0.1, damage is multiplied by 1.5.
                    info.atkParam.Damage *= 1 + dist * val;
                    info.atkParam.MDamage *= 1 + dist * val;
                }
                else if (buff.id == EBuffId.bdgbf_onePunch && !PropManager.IsBoss(prop.id))
                {
                    float realVal = val;
                    // Fast-hitting attacks get a lower chance so the trigger rate per second stays
                    // near the 0.2-second baseline: with HitInterval 0.1 the chance is val / 2.
                    if (info.atkProp != null && info.atkProp.HitInterval < 0.2f)
                    {
                        realVal /= 0.2f / info.atkProp.HitInterval;
                    }
                    if (Random.value < realVal)
                    {
                        // Both damage types are set to the same fixed value instead of being
                        // scaled.
                        info.atkParam.Damage = info.atkParam.MDamage = 998001;
                    }
                }
                else if (buff.id == EBuffId.cardbf_energyRcvByDist)
                {
                    float realVal = Vector3.Distance(info.sender.GetCenter(), transform.GetCenter()) * val;
                    // The attacker regains energy in proportion to the distance; this branch
                    // assumes the attacker has an EnergyComponent.
                    info.sender.GetComponent<EnergyComponent>().RecoverEnergy(realVal);
                }
                else if (buff.id == EBuffId.cardbf_pushForceByDist)
                {
                    float realVal = Vector3.Distance(info.sender.GetCenter(), transform.GetCenter()) * val;
                    info.atkParam.Force += realVal;
                }
                else if (buff.id == EBuffId.bdgbf_atkDmgByRemainHPPctgOffset)
                {
                    if (info.atkParam.Damage > 0)
                    {
                        // Adds val times the target's current HP, only to damage types already
                        // above zero, so a purely physical hit gains no magic damage.
                        info.atkParam.Damage += hpComp.HP * val;
                    }
                    if (info.atkParam.MDamage > 0)
                    {
                        info.atkParam.MDamage += hpComp.HP * val;
                    }
                }

                // FX spawned here is added to the attacker buff's fxList, so it is despawned when
                // that buff is removed.
                if (buff.senderFX && !PropManager.IsAssemblyItem(prop.id))
                {
                    buff.fxList.AddNew(GameManager.Instance.Spawn(buff.senderFX, info.sender.position));
                }
            }
        }

        return info;
    }

    /// <summary>
    /// Registered on HPComponent.OnModHP. When HP has dropped to zero or below and cardbf_resistDie
    /// is active, a possibility roll heals val of MaxHP. The buff is removed whether or not the
    /// roll succeeds, so it is used up on the first lethal drop.
    /// </summary>
    private void HandleModHp(float val)
    {
        for (int i = InBuff.Count - 1; i >= 0; i--)
        {
            FBuff buff = InBuff[i];
            if (buff.id == EBuffId.cardbf_resistDie && hpComp.HP <= 0)
            {
                if (Random.value <= buff.possibility)
                {
                    FHitInfo healInfo = new();
                    healInfo.atkParam = new FAtkParam();
                    healInfo.atkParam.Heal = hpComp.MaxHP * buff.val;
                    healInfo.sender = healInfo.reciever = transform;

                    hpComp.GetHeal(healInfo);
                }
                RemoveBuff(buff);
            }
        }
    }

    /// <summary>
    /// Registered on OnPostGetDamage, after the hit has been applied. It undoes the pastor defense
    /// bonus and reflects damage for bf_dmgReturn.
    /// </summary>
    private void HandlePostGetHitBuff(FHitInfo info)
    {
        foreach (FBuff buff in InBuff)
        {
            if (buff.id == EBuffId.bf_pastor)
            {
                // The fraction here is (HP + info.dmgResult) / ModedMaxHP, so the amount
                // subtracted equals the amount added before the hit only when that fraction
                // matches the GetHPPctg value read then.
                hpComp.armorOffset -= Mathf.Lerp(buff.val, 0, (hpComp.HP + info.dmgResult) / hpComp.ModedMaxHP);
                hpComp.mDefOffset -= Mathf.Lerp(buff.val, 0, (hpComp.HP + info.dmgResult) / hpComp.ModedMaxHP);
            }
            else if (buff.id == EBuffId.bf_dmgReturn)
            {
                // No reflection when the attacker also has bf_dmgReturn; otherwise two reflecting
                // units would keep returning damage to each other.
                if (info.sender.TryGetComponent<BuffComponent>(out var senderBuffComp) &&
                    senderBuffComp.InBuff.Any(b => b.id == EBuffId.bf_dmgReturn))
                {
                    continue;
                }

                if (buff.atkProp && info.sender.TryGetComponent<HPComponent>(out var senderHPComp))
                {
                    // Reflects val times the incoming damage back to the attacker through the
                    // buff's own atkProp; a buff without atkProp reflects nothing.
                    FHitInfo returnInfo     = new() {
                        sender              = transform,
                        reciever            = info.sender,
                        atkParam            = new FAtkParam(),
                        atkProp             = buff.atkProp
                    };
                    returnInfo.atkParam.Damage  = info.atkParam.Damage * buff.val;
                    returnInfo.atkParam.MDamage = info.atkParam.MDamage * buff.val;
                    senderHPComp.GetDamage(returnInfo);
                }
            }
        }
    }

    /// <summary>
    /// Registered on OnPreGetDeadlyDamage and walks backwards because the revive branch can remove
    /// its own buff.
    /// </summary>
    private void HandlePreDieBuff(FHitInfo info)// 指的是死亡時依然有程式，但是死了
    {
        for(int i = InBuff.Count - 1; i >= 0; --i )
        {
            FBuff buff = InBuff[i];
            if(buff is not null)
            {
                // Spawns the buff's attack prop at this position with val as damage, owned by this
                // object.
                if (buff.id == EBuffId.ecbf_svDieExplode && AICtrl && buff.atkProp) {
                    FAtkParam param = new();
                    param.Damage = buff.val;
                    AttackProp explodeprop = GameManager.Instance.Spawn(buff.atkProp.gameObject, transform.position).GetComponent<AttackProp>();
                    explodeprop.SetupAllProp(transform, param);
                }
                else if (buff.id == EBuffId.basebf_directlyRevive && info != default && info.reciever != null && info.reciever.TryGetComponent<HPComponent>(out var hpComp))
                {
                    if (AICtrl)
                    {
                        // val counts the revives left: with val 2 the unit revives twice, and the
                        // third deadly hit removes the buff and returns, which skips any buffs
                        // earlier in the list.
                        if (buff.val <= 0)
                        {
                            RemoveBuff(buff);
                            return;
                        }
                        --buff.val;
                        // HP is restored before the revive sequence, so the deadly damage does not
                        // leave the unit at zero HP.
                        hpComp.hp = hpComp.ModedMaxHP;
                        
                        // Collider and physics are off and the AI is paused in the die state for
                        // two seconds, then everything is restored in the delayed callback.
                        if (col)
                        {
                            col.enabled = false;
                        }
                        if (rigid)
                        {
                            rigid.simulated = false;
                        }
                        AICtrl.AIPause();
                        AICtrl.SetBodyState(AIController.EAIBodyState.die);
                        float duration = 2;
                        UpdateEx.NextFrameRun(() => 
                        {
                            // Debuffs are cleared one frame later, after the current damage event
                            // has finished.
                            ClearDebuff();
                        });
                        UpdateEx.DelayRun(duration, () => 
                        {
                            if (col)
                            {
                                col.enabled = true;
                            }
                            if (rigid)
                            {
                                rigid.simulated = true;
                            }
                            AICtrl.SetBodyState(AIController.EAIBodyState.idle);
                            AICtrl.AIResume(true);
                        });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Registered on OnDie. First it applies this object's own death buffs, then the buffs of the
    /// killer taken from info.sender.
    /// </summary>
    private void HandleDieBuff(FHitInfo info)
    {
        foreach (FBuff buff in InBuff)
        {
            if (buff.id == EBuffId.dbf_bountyDrop)
            {
                // Calls SpawnCoin val - 1 times: val 3 gives two calls, and val 2.5 also gives two
                // because the loop compares against the float.
                for (int i = 0; i < buff.val - 1; ++i)
                {
                    enemy?.SpawnCoin();
                }
            }
            else if (buff.id == EBuffId.bf_thiefBountyMark)
            {
                // A single roll with chance val spawns enemy.spawnCoin coins; nothing happens on
                // non-enemies.
                if (Random.value < buff.val)
                {
                    enemy?.SpawnCoin(enemy.spawnCoin);
                }
            }
            else if (buff.id == EBuffId.bdgbf_revive)
            {
                // Only an original servant (not a duplicate) that belongs to a barrack and is
                // really dead can revive, with chance val. The revive runs a frame later, after
                // the death has finished.
                if (servant && !servant.isDuplication && servant.barrack && Random.value < buff.val && !hpComp.IsAlive())
                {
                    UpdateEx.NextFrameRun(() => servant.barrack.ReviveServant(transform));
                }
            }
            else if (buff.id == EBuffId.dbf_burn || buff.id == EBuffId.dbf_iceBurn || buff.id == EBuffId.dbf_poison || buff.id == EBuffId.dbf_thiefPoison)
            {
                OnPoisonBurnDie?.Invoke(buff, this);
            }
        }

        // Killer buffs need a hit info with a sender that has its own BuffComponent.
        if (info == default || !info.sender || !info.sender.GetComponent<BuffComponent>())
        {
            return;
        }
        foreach (FBuff buff in info.sender.GetComponent<BuffComponent>().InBuff)
        {
            if (buff.id == EBuffId.skbf_incomUp)
            {
                enemy?.SpawnCoin();
            }
            else if (buff.id == EBuffId.cardbf_killSpawnCoin && enemy)
            {
                // The fractional part becomes a chance of one extra coin: spawnCoin 5 and val 0.3
                // give 1.5, so 2 coins half of the time and 1 otherwise.
                float coin = enemy.spawnCoin * buff.val;
                coin = Random.value < coin - Mathf.FloorToInt(coin) ? Mathf.CeilToInt(coin) : Mathf.FloorToInt(coin);
                if (coin > 0)
                {
                    enemy.SpawnCoin((int)coin);
                }
            }
            else if (buff.id == EBuffId.dpct_cardbf_killExplode)
            {
                FAtkParam param = new();
                // The explosion's magic damage is val times the victim's modified max HP, and the
                // killer owns the attack prop.
                param.MDamage = hpComp.ModedMaxHP * buff.val;
                AttackProp explodeprop = GameManager.Instance.Spawn(buff.atkProp.gameObject, transform.position).GetComponent<AttackProp>();
                explodeprop.SetupAllProp(info.sender, param);
            }
        }
    }

    /// <summary>
    /// Registered on the barrack's OnServantRivive. Each cardbf_resistDie on the barrack is given
    /// to the revived servant again. The barrack's own instance is passed, not a clone.
    /// </summary>
    private void HandleServantRevive(Servant sv)
    {
        foreach (FBuff buff in InBuff)
        {
            if (buff.id == EBuffId.cardbf_resistDie && sv.TryGetComponent<BuffComponent>(out BuffComponent comp))
            {
                comp.AddBuff(buff);
            }
        }
    }

    #endregion

    #region 加減buff
    /// <summary>
    /// Gives every buff of inComp to this object. The buffs are not cloned, so bCraftBarrack sets
    /// bExistAfterDie on inComp's own FBuff objects, and those buffs then survive
    /// RemoveAllBuffOnDie here and on inComp.
    /// </summary>
    public void AddAllBuffFromComp(BuffComponent inComp, bool bCraftBarrack = false)
    {
        if (!inComp || inComp.InBuff == null)
        {
            return;
        }
        foreach (FBuff inbuff in inComp.InBuff)
        {
            if (bCraftBarrack)
            {
                inbuff.bExistAfterDie = true;
            }
            AddBuff(inbuff);
        }
    }

    /// <summary>
    /// Clones the template for buffId and applies overrides: val is replaced unless the override is
    /// approximately zero, so zero itself cannot be set this way. Duration and possibility are
    /// replaced only by values above zero. The possibility roll happens here, before any immunity
    /// or stacking check, and a failed roll returns null.
    /// </summary>
    public FBuff AddBuff(EBuffId buffId, float ovrdVal = 0, float ovrdDuration = 0, float ovrdPsbty = 0, FHitInfo info = default)
    {
        FBuff buff = BuffManager.Instance.GetBuffById(buffId)?.Clone();
        if (buff == null)
        {
            return null;
        }

        if (!Mathf.Approximately(ovrdVal, 0))
        {
            buff.val = ovrdVal;
        }
        if (ovrdDuration > 0)
        {
            buff.duration = ovrdDuration;
        }
        if (ovrdPsbty > 0)
        {
            buff.possibility = ovrdPsbty;
        }
        if (info != default)
        {
            buff.hitInfo = info;
        }

        // A possibility of exactly 1 skips the roll; any value at or below 0 never passes
        // Random.value < possibility.
        return buff.possibility == 1 || Random.value < buff.possibility ? AddBuff(buff) : null;
    }

    /// <summary>
    /// Same override rules as the id overload, plus per-position overrides for the sub-buffs of a
    /// multi-buff template.
    /// </summary>
    public FBuff AddBuff(FBuffOvrdInfo buffInfo, FHitInfo info = default)
    {
        FBuff buff = BuffManager.Instance.GetBuffById(buffInfo.id)?.Clone();
        if (buff == null)
        {
            return null;
        }

        if (!Mathf.Approximately(buffInfo.ovrdVal, 0))
        {
            buff.val = buffInfo.ovrdVal;
        }
        if (buffInfo.ovrdDuration > 0)
        {
            buff.duration = buffInfo.ovrdDuration;
        }
        if (buffInfo.ovrdPossibility > 0)
        {
            buff.possibility = buffInfo.ovrdPossibility;
        }
        if (info != default)
        {
            buff.hitInfo = info;
        }

        // Sub-buff overrides match by position: with three override entries and two sub-buffs, the
        // third entry is ignored. An override id other than none replaces the sub-buff's id, and
        // val is compared with exact != 0 instead of Approximately.
        if (buff is FMultiBuff && buffInfo is FMultiBuffOvrdInfo)
        {
            int index = 0;
            foreach (FBuffOvrdInfo subBuffInfo in (buffInfo as FMultiBuffOvrdInfo).subBuffInfoList)
            {
                if ((buff as FMultiBuff).subBuffs.Count <= index)
                {
                    break;
                }
                FBuff subBuff = (buff as FMultiBuff).subBuffs[index];
                if (subBuffInfo.id != EBuffId.none)
                {
                    subBuff.id = subBuffInfo.id;
                }
                if (subBuffInfo.ovrdVal != 0)
                {
                    subBuff.val = subBuffInfo.ovrdVal;
                }
                if (subBuffInfo.ovrdDuration > 0)
                {
                    subBuff.duration = subBuffInfo.ovrdDuration;
                }
                if (subBuffInfo.ovrdPossibility > 0)
                {
                    subBuff.possibility = subBuffInfo.ovrdPossibility;
                }
                index++;
            }
        }

        return buff.possibility == 1 || Random.value < buff.possibility ? AddBuff(buff) : null;
    }

    /// <summary>禁止赋予的debuff,会返回一个bool来阻止当前buff附加
    /// </summary>
    private bool HandleBuffStack(FBuff buff)
    {
        // Independent buffs never look for an existing match.
        if (buff.stackType == FBuff.StackType.independent)
        {
            return true;
        }

        Predicate<FBuff> buffPredicate = null;
        if (buff.distinguishSender)
        {
            if (buff.distinguishSenderId && buff.hitInfo.sender != null)
            {
                buffPredicate = b => ((buff.stackByTag != FBuff.EStackByTag.none && b.stackByTag == buff.stackByTag) || b.id == buff.id) &&
                    b.hitInfo.sender &&
                    (b.hitInfo.sender == buff.hitInfo.sender || 
                    (b.hitInfo.sender.TryGetComponent<Prop>(out var bSenderProp) 
                        && buff.hitInfo.sender.TryGetComponent<Prop>(out var buffSenderProp) 
                        && bSenderProp.id == buffSenderProp.id));
            }
            else
            {
                // A sender-specific rule with no sender cannot be matched, so the buff is let
                // through with a warning rather than stacked against an unrelated entry.
                if (buff.hitInfo.sender == null)
                {
                    Debug.LogWarning(buff.id.ToString() + ":" + prop.id.ToString() + ":buff sender is null, pls check buff source");
                    return true;
                }
                buffPredicate = b => ((buff.stackByTag != FBuff.EStackByTag.none && b.stackByTag == buff.stackByTag) || b.id == buff.id) &&
                    b.hitInfo.sender == buff.hitInfo.sender;
            }
        }
        else
        {
            buffPredicate = b => (buff.stackByTag != FBuff.EStackByTag.none && b.stackByTag == buff.stackByTag) || b.id == buff.id;
        }

        FBuff otherBuff = InBuff.Find(buffPredicate);
        if (otherBuff == null)
        {
            return true;
        }

        //相同BUFF已在身上，所以執行以下邏輯
        if (buff.stackType == FBuff.StackType.discardOld)
        {
            // The old buff's effect is undone through RemoveBuff before the new buff applies its
            // own.
            RemoveBuff(otherBuff);
            return true;
        }
        if (buff.stackType == FBuff.StackType.discardSelf)
        {
            return false;
        }
        if (buff.stackType == FBuff.StackType.keepLonger) // 取兩者較 duration 為長者(只用其中 1者 的 duration 與 hit info)，捨棄另一 buff
        {
            // The existing buff is kept with its val and hit info; only its remaining duration
            // becomes the larger of the two, so 2s left plus a new 5s buff gives 5s.
            otherBuff.duration = Mathf.Max(buff.duration, otherBuff.duration);
            return false;
        }
        if (buff.stackType == FBuff.StackType.keepBiggerVal) // 取兩者較 val 為高者(只用其中 1者 的 val 與 hit info)，捨棄另一 buff
        {
            // With existing val 0.3 and new val 0.5, the old one is removed and the new one added.
            // With equal values the old one is also replaced, because only a strictly larger old
            // value keeps it.
            if (otherBuff.val > buff.val)
            {
                return false;
            }
            RemoveBuff(otherBuff);
            return true;
        }
        if (buff.stackType == FBuff.StackType.keepSmallerVal) // 取兩者較 val 為低者(只用其中 1者 的 val 與 hit info)，捨棄另一 buff
        {
            if (otherBuff.val < buff.val)
            {
                return false;
            }
            RemoveBuff(otherBuff);
            return true;
        }
        if (buff.stackType == FBuff.StackType.addDuration)
        {
            // The existing buff absorbs the new duration: 3s left plus a new 2s gives 5s, and the
            // new instance is discarded.
            otherBuff.duration += buff.duration;
            return false;
        }
        // Any other stack type, or a match under a type without a rule above, lets both buffs
        // exist side by side.
        return true;
    }

    /// <summary>
    /// Applies a prepared buff instance and returns it, or null when it is rejected. Checks run in
    /// this order: dead owner, null buff, team-only buffs, tags (immunity and resistance),
    /// stacking, multi-buff expansion, merging, the id-specific effect, storage, FX, tint,
    /// forwarding to servants. A rejection after an effect has run does not undo that effect.
    /// </summary>
    public FBuff AddBuff(FBuff buff)
    {
        // Buffs are not applied once HP has reached zero, so death handlers cannot add buffs to
        // the dying object.
        if (hpComp && hpComp.hp <= 0)
        {
            return null;
        }
        if (buff == null)
        {
            return null;
        }
        if (buff.id == EBuffId.skbf_warMasterFullEnergy && !TeamManager.IsPropInTeam(prop.id, ETeamId.warMaster))
        {
            return null;
        }
        if (buff.id == EBuffId.skbf_ivsbByFog && !TeamManager.IsPropInTeam(prop.id, ETeamId.mistShadow))
        {
            return null;
        }
        if (buff.tags != null && buff.tags.Count > 0)
        {
            // Tags are handled in list order. If a later tag is immune, the changes already made
            // by earlier tags, such as an added resistance buff or a reduced duration, stay in
            // place even though the buff is rejected.
            foreach (FBuff.Tag tag in buff.tags)
            {
                if (immuneTags != null && immuneTags.Count > 0 && immuneTags.ContainsKey(tag) && immuneTags[tag] > 0)
                {
                    return null;
                }

                if (tag == FBuff.Tag.debuff && rigid)
                {
                    // Heavier bodies shake off debuffs faster: mass 2 halves the duration.
                    buff.duration /= rigid.mass;
                }
                else if (tag == FBuff.Tag.control && AICtrl)
                {
                    // Each control debuff shortens itself by the current resistance and then adds
                    // a 20-second resistance of 0.5. The first one lasts its full time; a second
                    // one, if that resistance buff was kept, lasts duration / 1.5.
                    buff.duration /= 1 + AICtrl.ctrlDbfResist;
                    FBuff resistBuff = new() { id = EBuffId.basebf_ctrlDebuffResist, val = 0.5f, duration = 20 };
                    AddBuff(resistBuff);
                }
                else if (tag == FBuff.Tag.displacement && AICtrl)
                {
                    // Displacement is weakened in both duration and strength by 1 + resistance,
                    // then 0.7 more resistance is granted for 20 seconds.
                    buff.duration /= 1 + AICtrl.displacementDbfResist;
                    buff.val /= 1 + AICtrl.displacementDbfResist;
                    FBuff resistBuff = new() { id = EBuffId.basebf_displacementDebuffResist, val = 0.7f, duration = 20 };
                    AddBuff(resistBuff);
                }
            }
        }
        if (!HandleBuffStack(buff))
        {
            return null;
        }
        // 記錄buff施加時第幾波
        if (WaveManager.Instance != null)
        {
            buff.beginWave = WaveManager.Instance.WaveCount;
        }
        // A barrack does not expand multi-buffs, and subBuffPassValueOnly keeps the sub-buffs from
        // being applied as separate buffs here.
        if (!barrack && buff is FMultiBuff && !(buff as FMultiBuff).subBuffPassValueOnly)
        {
            FMultiBuff tempOptionBuff = buff as FMultiBuff;
            foreach (FBuff subBuff in tempOptionBuff.subBuffs)
            {
                FBuff subBuffCopy = subBuff.Clone();
                // With parent val 1.5 and a sub-buff val 0.2, add gives 1.7, multiply gives 0.3
                // and useParent gives 1.5. Duration is derived the same way from the parent's
                // duration after tag scaling.
                if (subBuffCopy.modByParentBf)
                {
                    switch (subBuffCopy.valModType)
                    {
                        case FBuff.SubValModType.add:
                            subBuffCopy.val += buff.val;
                            break;
                        case FBuff.SubValModType.multiply:
                            subBuffCopy.val *= buff.val;
                            break;
                        case FBuff.SubValModType.useParent:
                            subBuffCopy.val = buff.val;
                            break;
                        default:
                            break;
                    }

                    switch (subBuffCopy.durationModType)
                    {
                        case FBuff.SubValModType.add:
                            subBuffCopy.duration += buff.duration;
                            break;
                        case FBuff.SubValModType.multiply:
                            subBuffCopy.duration *= buff.duration;
                            break;
                        case FBuff.SubValModType.useParent:
                            subBuffCopy.duration = buff.duration;
                            break;
                        default:
                            break;
                    }
                }
                // The copy is cached even when the AddBuff below rejects it, and RemoveBuff of the
                // parent later passes every cached copy back to RemoveBuff.
                tempOptionBuff.subBuffsCache.Add(subBuffCopy);
                AddBuff(subBuffCopy);
            }
        }
        bool bMerged = false;
        // A merged buff adds its val to the existing stored buff with the same id and resets that
        // buff's duration to the new one. The effect branch below still runs with the new buff's
        // val, so the stat change is the increment: 10 merged with 5 gives a stored val of 15 and
        // applies +5 more.
        if (buff.bMerge)
        {
            FBuff existBuff = InBuff.FirstOrDefault(b => b.id == buff.id);
            if (existBuff != null)
            {
                existBuff.val += buff.val;
                bMerged = true;
                existBuff.duration = buff.duration;
            }
        }

        if (buff.id == EBuffId.none || buff.id == EBuffId.dbf_assasinSlow)
        {
            // A slow is rejected while any freeze is active, so the freeze cannot be followed by a
            // stored slow.
            if (InBuff.Find(b => b.id == EBuffId.dbf_freeze || b.id == EBuffId.skdbf_freeze || b.id == EBuffId.dbf_rescueModeFreeze) != null)
            {
                return null;
            }
            if (AICtrl && buff.val > 0)
            {
                // Move speed is multiplied by val (0.5 halves it), and walk track 0 is rescaled to
                // ModedMoveForce / MoveForce so the animation speed follows the new movement
                // speed.
                AICtrl.MoveSpeedMod *= buff.val;
                if (skeleAnim && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
                {
                    skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
                }
            }
        }
        else if (buff.id == EBuffId.dbf_freeze || buff.id == EBuffId.skdbf_freeze || buff.id == EBuffId.basebf_freeze || buff.id == EBuffId.dbf_rescueModeFreeze)
        {
            // Freeze pauses the AI; the matching RemoveBuff branch resumes it.
            AICtrl?.AIPause();
        }
        else if (buff.id == EBuffId.dbf_tentacleSlowAtkSpd && AICtrl)
        {
            AICtrl.AtkSpeedMod *= buff.val;
        }
        else if (buff.id == EBuffId.dbf_slowByDivide && AICtrl)
        {
            AICtrl.MoveSpeedMod /= buff.val;
            if (skeleAnim && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
            {
                skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
            }
        }
        else if (buff.id == EBuffId.basebf_atkSpdMod || buff.id == EBuffId.skbf_atkSpd)
        {
            if (AICtrl)
            {
                // Attack-speed multipliers are undone in RemoveBuff by dividing by the same val.
                AICtrl.AtkSpeedMod *= buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null && AICtrl)
            {
                // Track 1 plays at the attack-speed multiplier. If the animation would still take
                // longer than the attack Interval, it is sped up further: an animation ending at
                // 1.2 with multiplier 1.5 takes 0.8, so with Interval 0.5 the time scale becomes
                // 1.5 × 1.6 = 2.4.
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
                var aniFrames = skeleAnim.state.Tracks.Items[1].AnimationEnd;
                if ((aniFrames / AICtrl.AtkSpdMultiplier) > AICtrl.Interval)
                {
                    skeleAnim.state.Tracks.Items[1].TimeScale *= (aniFrames / AICtrl.AtkSpdMultiplier) / AICtrl.Interval;
                }
            }
            // Each cardbf_quickReloadAddEnergy buff gives val energy whenever this attack-speed
            // skill buff is added.
            if (buff.id == EBuffId.skbf_atkSpd && TryGetComponent<EnergyComponent>(out EnergyComponent component))
            {
                for (int i = InBuff.Count - 1; i >= 0; --i)
                {
                    FBuff otherBuff = InBuff[i];
                    if (otherBuff.id == EBuffId.cardbf_quickReloadAddEnergy)
                    {
                        component.RecoverEnergy(otherBuff.val, true);
                    }
                }
            }
        }
        else if (buff.id == EBuffId.skbf_foggyCoverMark)
        {
            if (TryGetComponent<EnergyComponent>(out EnergyComponent component))
            {
                for (int i = InBuff.Count - 1; i >= 0; --i)
                {
                    FBuff otherBuff = InBuff[i];
                    if (otherBuff.id == EBuffId.cardbf_foggyCoverAddEnergy)
                    {
                        // Energy beyond max is not lost: the overflow, times 0.1, becomes an
                        // attack speed offset for this buff's duration. With max 100, energy 90
                        // and val 30, the overflow is 20 and the offset is 2.
                        float lackVal = component.MaxEnergy - component.energy;
                        if (lackVal < otherBuff.val)
                        {
                            AddBuff(new FBuff() { id = EBuffId.basebf_atkSpdOffset, duration = buff.duration, val = (otherBuff.val - lackVal) * 0.1f });
                        }
                        component.RecoverEnergy(otherBuff.val);
                    }
                }
            }
        }
        else if (buff.id == EBuffId.basebf_energyOffset)
        {
            // A one-time change with no RemoveBuff counterpart: a positive val recovers energy, a
            // negative val costs its absolute value, and zero does nothing.
            if (buff.val > 0)
            {
                GetComponent<EnergyComponent>()?.RecoverEnergy(buff.val);
            }
            else if (buff.val < 0)
            {
                GetComponent<EnergyComponent>()?.CostEnergy(-buff.val);
            }
        }
        else if (buff.id == EBuffId.cardbf_atkSpdOffsetByHp)
        {
            // The group of branches from here to the move-speed ones all add val to one AI or HP
            // offset; RemoveBuff subtracts the same val. The attack-speed ones also refresh track
            // 1's time scale.
            if (AICtrl)
            {
                AICtrl.BaseAtkSpdPctgOffsetByHp += buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null)
            {
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
            }
        }
        else if (buff.id == EBuffId.bf_modAtkSpdByShield)
        {
            if (AICtrl)
            {
                AICtrl.BaseAtkSpeedOffsetByShield += buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null)
            {
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
            }
        }
        else if (buff.id == EBuffId.bf_modAtkDmgByShield)
        {
            if (AICtrl)
            {
                AICtrl.AtkDamageOffsetByShield += buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkDmgOffsetByHp)
        {
            if (AICtrl)
            {
                AICtrl.AtkDmgPctgOffsetByHp += buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_atkSpdOffset ||
            buff.id == EBuffId.basebf_atkSpdOffset ||
            buff.id == EBuffId.basebf_atkSpdOffsetPermanent)
        {
            if (AICtrl)
            {
                AICtrl.AtkSpeedOffset += buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null)
            {
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkSpdOffset ||
            buff.id == EBuffId.basebf_baseAtkSpdPctgOffset)
        {
            if (AICtrl)
            {
                AICtrl.BaseAtkSpdPctgOffset += buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null)
            {
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
            }
        }
        else if (buff.id == EBuffId.basebf_atkSpdPctgOffset || buff.id == EBuffId.bdgbf_atkSpd)
        {
            if (AICtrl)
            {
                AICtrl.AtkSpdPctgOffset += buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null)
            {
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
            }
        }
        else if (buff.id == EBuffId.basebf_maxHpOffset ||
            buff.id == EBuffId.basebf_maxHpOffsetPermanent ||
            buff.id == EBuffId.cardbf_bouncyTowerDroneMaxHpOffset)
        {
            // The bouncy-tower drone variant changes max HP only on that one prop id; the other
            // two ids apply to any object with an HPComponent.
            if (hpComp && (buff.id != EBuffId.cardbf_bouncyTowerDroneMaxHpOffset || prop.id == EPropId.bd_bouncyTower_i))
            {
                hpComp.MaxHpOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_maxHPOffset)
        {
            if (hpComp)
            {
                hpComp.MaxHpPctgOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.skbf_energyRcvSpdMod || buff.id == EBuffId.basebf_energyRcvMod)
        {
            if (TryGetComponent<EnergyComponent>(out var component))
            {
                component.EnergyRcvSpdMod *= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_energyDecSpdMod)
        {
            if (TryGetComponent<EnergyComponent>(out var component))
            {
                component.EnergyDecSpdMod *= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_autoEnergyRcvOffset || buff.id == EBuffId.basebf_energyRcvOffset)
        {
            if (TryGetComponent<EnergyComponent>(out EnergyComponent component))
            {
                component.energyRcvOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_energyCostScale)
        {
            // Uses the same EnergyDecSpdMod factor as cardbf_energyDecSpdMod, so both scale energy
            // spending together.
            if (TryGetComponent<EnergyComponent>(out EnergyComponent component))
            {
                component.EnergyDecSpdMod *= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_rcvEnergy)
        {
            // The four instant energy branches here have no counterpart in RemoveBuff, so their
            // change is permanent.
            if (TryGetComponent<EnergyComponent>(out EnergyComponent component))
            {
                component.RecoverEnergy(buff.val);
            }
        }
        else if (buff.id == EBuffId.basebf_decEnergy)
        {
            if (TryGetComponent<EnergyComponent>(out EnergyComponent component))
            {
                component.CostEnergy(buff.val);
            }
        }
        else if (buff.id == EBuffId.basebf_rcvPctgEnergy)
        {
            if (TryGetComponent<EnergyComponent>(out EnergyComponent component))
            {
                component.RecoverEnergy(component.MaxEnergy * buff.val);
            }
        }
        else if (buff.id == EBuffId.basebf_decPctgEnergy)
        {
            if (TryGetComponent<EnergyComponent>(out EnergyComponent component))
            {
                component.CostEnergy(component.MaxEnergy * buff.val);
            }
        }
        else if (buff.id == EBuffId.basebf_maxEnergyOffsetPermanent)
        {
            // Max energy is raised here and lowered by the same val in RemoveBuff.
            if (TryGetComponent<EnergyComponent>(out EnergyComponent component))
            {
                component.ModMaxEnergy(buff.val);
            }
        }
        else if (buff.id == EBuffId.bdgdbf_decMovSpd || buff.id == EBuffId.basebf_moveSpdMod || buff.id == EBuffId.bdgbf_incMovSpd)
        {
            var val = buff.val;
            if (AICtrl)
            {
                AICtrl.MoveSpeedMod *= val;
            }
            if (skeleAnim && skeleAnim.state != null && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
            {
                skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
            }
        }
        else if (buff.id == EBuffId.cardbf_moveSpdOffset || buff.id == EBuffId.basebf_moveSpdOffset)
        {
            var val = buff.val;
            if (AICtrl)
            {
                AICtrl.MoveSpeedOffset += val;
            }
            if (skeleAnim && skeleAnim.state != null && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
            {
                skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
            }
        }
        else if (buff.id == EBuffId.dbf_blowAway || buff.id == EBuffId.dbf_randomBlowAway)
        {
            // Buildings cannot be blown away; the buff is rejected and not stored.
            if (PropManager.IsBuilding(prop.id))
            {
                return null;
            }
            // A blow-away is skipped while another tween already runs on this transform. The
            // object is drawn on the FX sorting layer, and its evade child, collider, AI and HP
            // component are switched off for the flight. EndBlowAway restores all of them.
            if (rigid && !DOTween.IsTweening(transform))
            {
                rigid.velocity = Vector2.zero;
                int orgSortOder = 0;
                if (rnder)
                {
                    rnder.sortingLayerName = "FX";
                    orgSortOder = rnder.sortingOrder;
                    rnder.sortingOrder = 1;
                }
                AutoEvade evade = GetComponentInChildren<AutoEvade>();
                if (evade)
                {
                    evade.gameObject.SetActive(false);
                }
                if (col)
                {
                    col.enabled = false;
                }
                AICtrl?.AIPause();
                if (hpComp)
                {
                    hpComp.enabled = false;
                    hpComp.bNoRecover = true;
                }
                if (buff.hitInfo.sender)
                {
                    Vector3 force_dir = buff.hitInfo.hitDir;
                    if (buff.id == EBuffId.dbf_randomBlowAway)
                    {
                        // The random variant uses a point inside the unit circle, so it goes in a
                        // random direction and also a random fraction of the distance.
                        force_dir = Random.insideUnitCircle;
                    }
                    // Travel distance is val / mass along the hit direction, snapped to the
                    // nearest available land.
                    Vector3 move_pos = LandManager.Instance.GetClosestAvailLandPos(transform.position + force_dir * buff.val / rigid.mass);
                    Collider2D cd = Framework.Physics.EasyPhysics.OverlapCircle(move_pos, 0.2f, LandManager.Instance.BlockMoveLayer);
                    var land = LandManager.Instance.GetLandByPos(move_pos);
                    // When the landing point overlaps a blocking collider or lies on land with id
                    // 0, the collider is switched back on at once so the object collides during
                    // the flight.
                    if (cd || (land != null && land.id == 0))
                    {
                        col.enabled = true;
                    }
                    // Kill with complete true finishes any earlier tween on this transform before
                    // the new ones start.
                    DOTween.Kill(transform, true);
                    // 考虑堆叠效果 先变大
                    var scale0 = transform.localScale;
                    // With mass 2 and duration 1, the move takes 0.5s; the scale grows to ×1.5
                    // over 0.25s and shrinks back over the next 0.25s. SetLink kills the tweens if
                    // the object is destroyed.
                    transform.DOScale(scale0 * (1 + 1f / rigid.mass), buff.duration / rigid.mass * 0.5f).SetId(transform).SetLink(gameObject);
                    transform.DOScale(scale0, buff.duration / rigid.mass * 0.5f).SetDelay(buff.duration / rigid.mass * 0.5f).SetId(transform).SetLink(gameObject);

                    rigid.DOMove(move_pos, buff.duration / rigid.mass).
                        OnComplete(() =>
                        {
                            EndBlowAway();

                            if (this.transform)
                            {
                                this.transform.localScale = scale0;
                            }
                        }).SetId(transform).
                        SetLink(gameObject);
                }
                else
                {
                    // Without an applier there is no direction, so the changes above are undone at
                    // once.
                    EndBlowAway();
                }

                // Local function capturing orgSortOder and evade, so the tween callback can
                // restore the exact sort order and evade object saved before the flight.
                void EndBlowAway()
                {
                    if (rnder)
                    {
                        rnder.sortingLayerName = "Default";
                        rnder.sortingOrder = orgSortOder;
                    }
                    if (col)
                    {
                        col.enabled = true;
                    }
                    if (evade)
                    {
                        evade.gameObject.SetActive(true);
                    }
                    if (hpComp)
                    {
                        hpComp.enabled = true;
                        hpComp.bNoRecover = false;
                    }
                    AICtrl?.AIResume();
                }
            }
        }
        else if (buff.id == EBuffId.dbf_push)// 击飞后，敌人AI不再执行
        {
            // Buildings and bosses cannot be pushed. While pushed, Update keeps moving the object
            // with the attack prop.
            if (GetComponent<Building>() != null || PropManager.IsBoss(prop.id))
            {
                return null;
            }
            if (rigid)
            {
                rigid.velocity = Vector2.zero;
                rigid.isKinematic = true;// 物理效果失效
                AICtrl?.AIPause();// 停止AI执行
            }
        }
        else if (buff.id == EBuffId.dbf_brainwash3)
        {
            if (PropManager.IsBoss(prop.id))
            {
                return null;
            }
            if (AICtrl)
            {
                // Moves the object from one fixed layer number to another. RemoveBuff does not
                // reverse this mapping; it restores the layer of the prop PropManager.GetProp
                // returns for this id.
                if (gameObject.layer == 19)
                {
                    gameObject.layer = 21;
                }
                if (gameObject.layer == 12)
                {
                    gameObject.layer = 18;
                }
                // Clearing the target and path makes the AI pick a new target under the hit layers
                // copied from the applier's AI.
                AICtrl.hpComp.isEnemy = false;
                AICtrl.hpComp?.SetupHPSlider();
                AICtrl.HitLayers = AICtrl.HitLayers = buff.hitInfo.sender.GetComponent<AIController>().HitLayers;
                if (AICtrl.aiInfo != null)
                {
                    AICtrl.SetTarget(null);
                    AICtrl.aiInfo.path = null;
                }
            }
        }
        else if (buff.id == EBuffId.cardbf_bossBrainWash)
        {
            // The boss-only counterpart of brainwash; the same changes are made, and RemoveBuff
            // restores them the same way.
            if (PropManager.IsBoss(prop.id) && AICtrl)
            {
                if (gameObject.layer == 19)
                {
                    gameObject.layer = 21;
                }
                if (gameObject.layer == 12)
                {
                    gameObject.layer = 18;
                }
                AICtrl.hpComp.isEnemy = false;
                AICtrl.hpComp?.SetupHPSlider();
                AICtrl.HitLayers = buff.hitInfo.sender.GetComponent<AIController>().HitLayers;
                if (AICtrl.aiInfo != null)
                {
                    AICtrl.SetTarget(null);
                    AICtrl.aiInfo.path = null;
                }
            }
        }
        else if (buff.id == EBuffId.dbf_paralysis01 ||//停止AI执行
            buff.id == EBuffId.dbf_imprison || 
            buff.id == EBuffId.dbf_dizzy ||
            buff.id == EBuffId.dbf_rescueModeParalysis ||
            buff.id == EBuffId.dbf_probabilityParalysic)
        {
            // Pauses the AI; the matching RemoveBuff branch resumes it.
            AICtrl?.AIPause();
        }
        else if (buff.id == EBuffId.bdgbf_maxHP || buff.id == EBuffId.basebf_maxHpScale)
        {
            if (hpComp)
            {
                hpComp.MaxHpMod *= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_sandStorm)
        {
            if (AICtrl)
            {
                // The loss is the larger of the two search-range components minus 3, never below
                // zero, truncated, stored in activeCount, and applied at half strength. With
                // ranges (6, 4.5), activeCount is 3 and the range drops by 1.5. RemoveBuff
                // restores it from the same activeCount.
                float atkRangeOffset = AICtrl.GetSearchRange().x - 3;
                float searchRangeOffset = AICtrl.GetSearchRange().y - 3;
                if (atkRangeOffset < 0)
                {
                    atkRangeOffset = 0;
                }
                if (searchRangeOffset < 0)
                {
                    searchRangeOffset = 0;
                }
                buff.activeCount = atkRangeOffset > searchRangeOffset ? (int)atkRangeOffset : (int)searchRangeOffset;
                if (AICtrl.ExtraSearchRange > 0)
                {
                    AICtrl.SearchRangeOffset -= buff.activeCount * 0.5f;
                }
                else
                {
                    AICtrl.AtkRangeOffset -= buff.activeCount * 0.5f;
                }
            }
        }
        else if (buff.id == EBuffId.basebf_atkRangeOffset)
        {
            // Objects with a zero attack range get no range offset, and RemoveBuff checks the same
            // condition before subtracting.
            if (AICtrl && AICtrl.AtkRange.sqrMagnitude > 0)
            {
                AICtrl.AtkRangeOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_atkRange)
        {
            if (AICtrl && AICtrl.isMelee && AICtrl.AtkRange.sqrMagnitude > 0)
            {
                // Melee units get half of the range bonus.
                AICtrl.AtkRangeOffset += buff.val * 0.5f;
            }
            else if (AICtrl && AICtrl.AtkRange.sqrMagnitude > 0)
            {
                AICtrl.AtkRangeOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkOrSearchRangeOffset)
        {
            if (AICtrl && AICtrl.AtkRange.sqrMagnitude > 0)
            {
                AICtrl.AtkRangeOffset += buff.val;

                // Requirements that check for a target within a fixed range are widened by the
                // same amount, so the AI's decision range matches its attack range.
                var TargetInFixedRangeRequirements = AICtrl.GetRequirementsOfType<AIRequireTargetInFixedRange>();
                if (TargetInFixedRangeRequirements != null)
                {
                    foreach (var requirement in TargetInFixedRangeRequirements)
                    {
                        requirement.range += buff.val;
                    }
                }
            }
        }
        else if (buff.id == EBuffId.bdgbf_addAtkProp)
        {
            if (AICtrl)
            {
                // Melee units reject these projectile-count buffs, so the buff is never stored and
                // RemoveBuff never has to undo it.
                if (AICtrl.isMelee)
                {
                    return null;
                }
                AICtrl.ExtraAtkProp += buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addNormalAtkPropNum)
        {
            if (AICtrl)
            {
                if (AICtrl.isMelee)
                {
                    return null;
                }
                AICtrl.ExtraNormalAtkProp += (int)buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addSpAtkPropNum || buff.id == EBuffId.cardbf_unitedStatueAddSpAtkPropNum)
        {
            if (AICtrl)
            {
                if (AICtrl.isMelee)
                {
                    return null;
                }
                AICtrl.ExtraSpecialAtkProp += (int)buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_atkDmg || buff.id == EBuffId.bdgdbf_decDmg)
        {
            // Damage multipliers here are divided back out in RemoveBuff, so a val of zero cannot
            // be undone.
            if (AICtrl)
            {
                AICtrl.AtkScale *= buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_tempNormalAtkPctgOffset)
        {
            if (AICtrl)
            {
                AICtrl.tempNormalAtkPctgOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_tempSpecialAtkPctgOffset ||
            buff.id == EBuffId.cardbf_hammerSkillAtkPctgOffset ||
            buff.id == EBuffId.cardbf_flameTowerSkillAtkPctgOffset ||
            buff.id == EBuffId.cardbf_mailBoxSkillBladeDmgUp)
        {
            if (AICtrl)
            {
                AICtrl.tempSpecialAtkPctgOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_hpRcv ||
            buff.id == EBuffId.basebf_hpPctgRcvOffset ||
            buff.id == EBuffId.cardbf_hpPctgRcvOffset)
        {
            if (hpComp)
            {
                hpComp.hpPctgRcvOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addAtkPropBounce)
        {
            if (AICtrl)
            {
                AICtrl.atkPropBounceTime += (int)buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_mailBoxSkillExtraBlade)
        {
            if (AICtrl)
            {
                AICtrl.skillPropBounceTime += (int)buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_hpRcvOffset)
        {
            if (hpComp)
            {
                hpComp.hpRcvOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_mDmg)
        {
            if (AICtrl)
            {
                AICtrl.AtkScale *= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_atkModOffset)
        {
            if (AICtrl)
            {
                AICtrl.AtkPctgOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_crtD)
        {
            if (AICtrl)
            {
                AICtrl.CrtDMod *= buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_addSv ||
            buff.id == EBuffId.cardbf_addSv)
        {
            // Recruit barracks and neutral buildings are excluded; otherwise the barrack respawns
            // its full roster with the extra count.
            if (barrack && !barrack.bServantRecruit && !PropManager.IsNeutralBuilding(prop.id))
            {
                barrack.ExtraServant += (int)buff.val;
                barrack.SpawnAllServant();
            }
        }
        else if (buff.id == EBuffId.bdgbf_addDuplication)
        {
            if (!barrack || barrack.bServantRecruit || PropManager.IsNeutralBuilding(prop.id))
            {
                return null;
            }
            // Needs a living original servant; the barrack then creates a duplicate carrying
            // basebf_duplication with this buff's duration and val.
            if (barrack.containServants.Any(s => s.IsAlive() && !s.isDuplication))
            {
                barrack.DuplicateServant(new FBuffOvrdInfo { id = EBuffId.basebf_duplication, ovrdDuration = buff.duration, ovrdVal = buff.val});
            }
        }
        else if (buff.id == EBuffId.skbf_duplicate)
        {
            // A duplicate cannot duplicate itself, and a servant needs its barrack to create one.
            if (!servant || !servant.barrack || servant.isDuplication)
            {
                return null;
            }
            servant.barrack.DuplicateServant(new FBuffOvrdInfo { id = EBuffId.basebf_duplication, ovrdDuration = buff.duration, ovrdVal = buff.val});
        }
        else if (buff.id == EBuffId.bf_decReviveTime)
        {
            if (!barrack || barrack.NewCraft == null)
            {
                return null;
            }
            // Shortens the pending craft's time by val × 10000, truncated to long; there is no
            // counterpart in RemoveBuff.
            barrack.NewCraft.craftTime -= (long)(buff.val * 10000f);
        }
        else if (buff.id == EBuffId.bf_decRevivePtcgTotalTime)
        {
            if (!barrack || barrack.NewCraft == null)
            {
                return null;
            }
            // Scales the pending craft's total time by val; there is no counterpart in RemoveBuff.
            barrack.NewCraft.totalTime *= buff.val;
        }
        else if (buff.id == EBuffId.ecbf_svCircleAtk)
        {
            if (AICtrl)
            {
                SpawnCircleAtk();
            }
        }
        else if (buff.id == EBuffId.cardbf_crtDOffset)
        {
            if (AICtrl)
            {
                AICtrl.CrtDOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_protection || buff.id == EBuffId.basebf_mDefOffset)
        {
            if (hpComp)
            {
                hpComp.mDefOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_massOffset)
        {
            if (AICtrl)
            {
                // Assumes aiInfo and its ownerRigid are set whenever an AIController exists.
                AICtrl.aiInfo.ownerRigid.mass += buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_armorOffset || buff.id == EBuffId.cardbf_armorOffset ||
            buff.id == EBuffId.basebf_armorOffset || buff.id == EBuffId.bdgbf_incArmor)
        {
            if (hpComp)
            {
                hpComp.armorOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_addShield || buff.id == EBuffId.basebf_addShield
            || buff.id == EBuffId.cardbf_solidWindShieldOffset || buff.id == EBuffId.cardbf_addShield)
        {
            if (hpComp != null)
            {
                // The buff itself is passed so RemoveShield can later find and remove the same
                // shield.
                hpComp.AddShield(buff);
            }
        }
        else if (buff.id == EBuffId.bdgdbf_decArmor)
        {
            if (hpComp)
            {
                hpComp.armorOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_invincibleAndUntargetable)
        {
            if (hpComp != null)
            {
                // Untargetable is set here, and HandlePreGetHitBuff zeroes every hit while the
                // buff is active.
                hpComp.untargetable = true;
            }
        }
        else if (buff.id == EBuffId.bdgdbf_burnAndDecDmg)
        {
            if (AICtrl != null)
            {
                // Also adds a burn hook to each non-special attack action; RemoveBuff removes the
                // same method group, which works because the delegates compare equal.
                AICtrl.AtkScale *= buff.val;
                foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
                {
                    foreach (AIAction action in requirementInfo.actions)
                    {
                        if (action is AIActionBaseAttack atkAction && !atkAction.bSpecialAtk)
                        {
                            atkAction.OnPreSpawnAtkProp += AICtrl.AddBurnToAtkProp;
                        }
                    }
                }
            }
        }
        else if (buff.id == EBuffId.bdgdbf_poisonAndDecDmg)
        {
            if (AICtrl != null)
            {
                AICtrl.AtkScale *= buff.val;
                foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
                {
                    foreach (AIAction action in requirementInfo.actions)
                    {
                        if (action is AIActionBaseAttack atkAction && !atkAction.bSpecialAtk)
                        {
                            atkAction.OnPreSpawnAtkProp += AICtrl.AddPoisonToAtkProp;
                        }
                    }
                }
            }
        }
        else if (buff.id == EBuffId.bdgbf_attachThunder)
        {
            if (AICtrl != null)
            {
                foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
                {
                    foreach (AIAction action in requirementInfo.actions)
                    {
                        if (action is AIActionBaseAttack atkAction && !atkAction.bSpecialAtk)
                        {
                            atkAction.OnPreSpawnAtkProp += AICtrl.AddProbabilityParalysis;
                        }
                    }
                }
            }
        }
        else if (buff.id == EBuffId.bf_incDmgMDmgMaxHP)
        {
            if (hpComp)
            {
                // One buff raises max HP by 10 × val and base attack by val.
                hpComp.MaxHpOffset += buff.val * 10;
            }
            if (AICtrl)
            {
                AICtrl.BaseAtkOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.dbf_taunt)
        {
            if (AICtrl)
            {
                // The target is taken from the applier; Update keeps setting it every frame while
                // that applier lives.
                AICtrl.aiInfo.target = buff.hitInfo.sender.GetComponent<HPComponent>();
            }
        }
        else if (buff.id == EBuffId.dbf_blind)
        {
            if (AICtrl)
            {
                AICtrl.AtkScale *= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_incDmg || buff.id == EBuffId.basebf_atkOffset ||
            buff.id == EBuffId.basebf_atkOffsetPermanent)
        {
            if (AICtrl)
            {
                AICtrl.BaseAtkOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_baseAtkPctgOffset || buff.id == EBuffId.cardbf_atkDmgOffset)
        {
            if (AICtrl)
            {
                AICtrl.BaseAtkPctgOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addNormalAtkDmgPctg)
        {
            if (AICtrl)
            {
                AICtrl.NormalAtkPctgOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addSpAtkDmgPctg ||
            buff.id == EBuffId.bf_addSpAtkDmgPctg ||
            buff.id == EBuffId.cardbf_darterSkillDmgOffsetPctg)
        {
            if (AICtrl)
            {
                AICtrl.SpecialAtkPctgOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_decSpAtkDmgPctg)
        {
            if (AICtrl)
            {
                AICtrl.SpecialAtkPctgOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_atkPctgOffset)
        {
            if (AICtrl)
            {
                AICtrl.BaseAtkPctgOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_modDmg || buff.id == EBuffId.basebf_atkMod)
        {
            if (AICtrl)
            {
                AICtrl.AtkScale *= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_incAtkItvMaxHP)
        {
            if (hpComp)
            {
                hpComp.MaxHpOffset -= buff.val * 40;
            }

            if (AICtrl)
            {
                AICtrl.BaseAtkSpdPctgOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_invisible)
        {
            if (AICtrl)
            {
                AICtrl.hpComp.RemoveFromSenderReciverDict();
                if (gameObject.layer == 15)
                {
                    gameObject.layer = 10;
                }
            }
        }
        else if (buff.id == EBuffId.bf_trapMaster)
        {
            if (AICtrl)
            {
                if (PropManager.IsSameKind(prop.id, EPropId.pi_net12_i))
                {
                    // Trap kinds react differently: nets divide their buff value by val, trap
                    // clips multiply their buff duration by val, and anything else scales its
                    // damage.
                    AICtrl.BuffValMod /= buff.val;
                }
                else if (PropManager.IsSameKind(prop.id, EPropId.pi_trapClip_i))
                {
                    AICtrl.BuffDrtnMod *= buff.val;
                }
                else
                {
                    AICtrl.AtkScale *= buff.val;
                }
            }
        }
        else if (buff.id == EBuffId.cardbf_soloIntensify)
        {
            AssemblyHawk assemblyHawk = GetComponent<AssemblyHawk>();
            if (assemblyHawk != null)
            {
                assemblyHawk.buffValMod += buff.val;
                assemblyHawk.RefreshBuff();
            }
        }
        else if (buff.id == EBuffId.dbf_bribe)
        {
            if (PropManager.IsBoss(prop.id))
            {
                return null;
            }
            if (AICtrl)
            {
                // The bribed enemy is reported to WaveManager through HandleEnemyDie, then
                // switched to the player's side: new layer, an empty block mask, the hit and heal
                // layers of the player's AI, full HP, and a cleared target.
                WaveManager.Instance.HandleEnemyDie(transform);
                if (gameObject.layer == 19)
                {
                    gameObject.layer = 20;
                }
                if (gameObject.layer == 12)
                {
                    gameObject.layer = 15;
                }
                AICtrl.BlockLayers = new();
                AICtrl.HitLayers = PlayerController.Instance.GetComponent<AIController>().HitLayers;
                AICtrl.HealLayers = PlayerController.Instance.GetComponent<AIController>().HealLayers;
                hpComp.isEnemy = false;
                // Heals by the missing amount, so HP ends at exactly ModedMaxHP.
                hpComp.ModHP(hpComp.ModedMaxHP - hpComp.HP, new FHitInfo());
                hpComp.SetupHPSlider();
                hpComp.RemoveFromSenderReciverDict();
                if (AICtrl.aiInfo != null)
                {
                    AICtrl.SetTarget(null);
                    AICtrl.aiInfo.path = null;
                }
            }
        }
        else if (buff.id == EBuffId.dbf_chaotic)
        {
            if (PropManager.IsBoss(prop.id))
            {
                return null;
            }
            if (AICtrl && AICtrl.aiInfo != null && AICtrl.aiInfo.ownerSeeker)
            {
                // The random walk lasts the buff's duration; RemoveBuff cancels it only if it is
                // still the current action.
                AICtrl.SetCurrentAction(new AIActionGoToRandomPos() { duration = buff.duration });
            }
        }
        else if (buff.id == EBuffId.dbf_backward || buff.id == EBuffId.dbf_rewind || buff.id == EBuffId.dbf_homebaseRevive)
        {
            // Bosses reject backward and rewind, but still accept homebaseRevive.
            if (PropManager.IsBoss(prop.id) && buff.id != EBuffId.dbf_homebaseRevive)
            {
                return null;
            }
            if (AICtrl && AICtrl.aiInfo != null && AICtrl.aiInfo.ownerSeeker)
            {
                AICtrl.MoveSpeedMod *= buff.val;
                if (skeleAnim && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
                {
                    skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
                }
                // Rewind and homebaseRevive face away from the movement; plain backward does not.
                AICtrl.SetCurrentAction(new AIActionRunBackward() { duration = buff.duration, bFaceOpposite = buff.id == EBuffId.dbf_rewind || buff.id == EBuffId.dbf_homebaseRevive });
            }
        }
        else if (buff.id == EBuffId.bf_incDeadCountDown || buff.id == EBuffId.cardbf_brainWashCDMod || buff.id == EBuffId.cardbf_decoyCDMod ||
            buff.id == EBuffId.cardbf_tauntCDMod || buff.id == EBuffId.cafdbf_phoenixSurviveTime)
        {
            if (AICtrl != null)
            {
                foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
                {
                    foreach (AIRequirement requirement in requirementInfo.requirements)
                    {
                        // Only timers whose triggerBuff equals this buff's id are changed. Both
                        // the interval and both ends of its random range are shifted by val.
                        if (requirement is AIRequirePassTime reqPassTime && reqPassTime.triggerBuff == buff.id)
                        {
                            reqPassTime.Interval += buff.val;
                            reqPassTime.IntervalRange += Vector2.one * buff.val;
                        }
                    }
                }
            }
        }
        else if (buff.id == EBuffId.basebf_cdMod)
        {
            // Unlike the branch above, this one does not check AICtrl for null and multiplies
            // instead of adds.
            foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
            {
                foreach (AIRequirement requirement in requirementInfo.requirements)
                {
                    if (requirement is AIRequirePassTime)
                    {
                        if ((requirement as AIRequirePassTime).triggerBuff == buff.id)
                        {
                            (requirement as AIRequirePassTime).Interval *= buff.val;
                            (requirement as AIRequirePassTime).IntervalRange *= buff.val;
                        }
                    }
                }
            }
        }
        else if (buff.id == EBuffId.cardbf_armorOffsetByHp)
        {
            if (hpComp)
            {
                hpComp.armorOffsetByHP += buff.val;
            }
        }
        else if (buff.id == EBuffId.dbf_beFrog)
        {
            // Bosses and objects on one fixed layer number cannot be turned into frogs.
            if (PropManager.IsBoss(prop.id) || prop.gameObject.layer == 27)
            {
                return null;
            }
            if (buff is FFrogBuff && AICtrl != null)
            {
                if (skeleAnim)
                {
                    base.GetComponentInChildren<SkeletonUtility>(true).enabled = false;
                    base.GetComponentInChildren<SkeletonUtility>(true)?.GetBoneRoot()?.gameObject.SetActive(false);
                    // Swaps in the frog skeleton from FFrogBuff and reinitialises the animation;
                    // RemoveBuff restores the skeleton of the prop PropManager.GetProp returns for
                    // this id.
                    skeleAnim.skeletonDataAsset = (buff as FFrogBuff).skeleton;
                    skeleAnim.initialSkinName = "default";
                    skeleAnim.ClearState();
                    skeleAnim.Initialize(true);
                }
                AICtrl.SetTarget(null);
                // Empty hit, heal and block masks stop the frog from attacking, healing or
                // blocking; the seeker is restricted to graph mask 1.
                AICtrl.HitLayers = (LayerMask)0;
                AICtrl.HealLayers = (LayerMask)0;
                AICtrl.BlockLayers = (LayerMask)0;
                if (GetComponent<Seeker>())
                {
                    GetComponent<Seeker>().graphMask = 1;
                }
                if (gameObject.layer == 19)
                {
                    gameObject.layer = 12;
                }
            }
        }
        else if (buff.id == EBuffId.dbf_fear && !PropManager.IsBoss(prop.id))
        {
            if (AICtrl && AICtrl.aiInfo != null && AICtrl.aiInfo.ownerSeeker)
            {
                AICtrl.MoveSpeedMod *= buff.val;
                if (skeleAnim && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
                {
                    skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
                }
                // Without an applier the unit is slowed but does not run away.
                if (buff.hitInfo != default && buff.hitInfo.sender != null)
                {
                    AICtrl.SetCurrentAction(new AIActionRunBackward() { duration = buff.duration });
                }
            }
        }
        else if (buff.id == EBuffId.dbf_explodeInsideMagicCircle)
        {
            // The buff only works if the object's center lies in a collider whose name contains
            // "MagicCircle". The pooled result array is handed back with Release once the search
            // is done. The loop variable col hides the field col.
            Collider2D[] cols = EasyPhysics.OverlapPointAll(transform.GetCenter());
            bool bInsideMagicCircle = false;
            foreach (var col in cols)
            {
                if (col && col.name.Contains("MagicCircle"))
                {
                    bInsideMagicCircle = true;
                    break;
                }
            }
            EasyPhysics.Release(cols);
            if (!bInsideMagicCircle)
            {
                return null;
            }
            // Consumes one active burn buff and spawns an explosion dealing val times the original
            // hit's damage, owned by the applier.
            FBuff burnBuff = InBuff.Find(b => b.id == EBuffId.dbf_burn);
            if (burnBuff != null)
            {
                RemoveBuff(burnBuff);
            }

            FAtkParam atkParam = new();
            atkParam.Damage = buff.val * buff.hitInfo.atkParam.Damage;
            atkParam.MDamage = buff.val * buff.hitInfo.atkParam.MDamage;
            AttackProp explodeprop = GameManager.Instance.Spawn(buff.atkProp.gameObject, transform.position).GetComponent<AttackProp>();
            explodeprop.SetupAllProp(buff.hitInfo.sender, atkParam);
        }
        else if (buff.id == EBuffId.dbf_maxHpPctgDmg || buff.id == EBuffId.dbf_maxHpPctgDmgIgnoreBuilding)
        {
            if (buff.id == EBuffId.dbf_maxHpPctgDmgIgnoreBuilding)
            {
                if (PropManager.IsBuilding(prop.id) || PropManager.IsItem(prop.id) || PropManager.IsInteractableProp(prop.id))
                {
                    return null;
                }
            }
            FHitInfo hitInfo = new();
            // An instant hit worth val of modified max HP, divided by mass: 1000 max HP, val 0.1
            // and mass 2 deal 50.
            hitInfo.atkParam.Damage += hpComp.ModedMaxHP * buff.val / (rigid != null ? rigid.mass : 1);
            hitInfo.sender = buff.hitInfo.sender;
            hitInfo.reciever = buff.hitInfo.reciever;
            hpComp.GetDamage(hitInfo);
        }
        else if (buff.id == EBuffId.bf_commander)
        {
            if (AICtrl)
            {
                if (skeleAnim && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
                {
                    skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
                }
                // With val 1, attack scale rises ×1.3, range +1 and max HP ×1.15; with val 0.7 the
                // range bonus is zero. RemoveBuff divides and subtracts with the same formulas.
                AICtrl.AtkScale *= buff.val * 1.3f;
                AICtrl.AtkRangeOffset += (buff.val - 0.7f) / 0.3f;
                AICtrl.hpComp.MaxHpMod *= buff.val + 0.15f;
            }
        }
        else if (buff.id == EBuffId.bdgbf_returnCoin)
        {
            if (building)
            {
                // Coins are refunded only when no card type is in use, at most the current price.
                // The price drops by val and never below zero; RemoveBuff resets it from the prop
                // PropManager.GetProp returns for this id.
                if (GameManager.Instance.SceneManager_TD.useCardType == null)
                {
                    PlayerController.Instance.AddCoin(Mathf.Min(building.GetPrice(), (int)buff.val));
                }
                building.SetPrice(Mathf.Max(building.GetPrice() - (int)buff.val, 0));
            }
        }
        else if (buff.id == EBuffId.dbf_instantKill)
        {
            if (!PropManager.IsBoss(prop.id))
            {
                // On a non-boss, a failed roll rejects the buff. On a boss the buff is stored with
                // no effect.
                if (AICtrl && hpComp && Random.value < buff.val)
                {
                    AICtrl.hpComp.InstantKill();
                }
                else
                {
                    return null;
                }
            }
        }
        else if (buff.id == EBuffId.basebf_delayDie)
        {
            if (hpComp)
            {
                // One extra HP keeps the unit alive, and HandlePreGetHitBuff zeroes every hit.
                // When the buff ends, RemoveBuff sets HP to zero and runs the death one frame
                // later.
                hpComp.HP += 1;
            }
        }
        else if (buff.id == EBuffId.skbf_suicideModMaxAndInitHp)
        {
            if (hpComp)
            {
                hpComp.MaxHpMod += buff.val;
                // With val 1, max HP gains +1 in MaxHpMod and the starting HP fraction is halved;
                // RemoveBuff reverses both.
                hpComp.initHpMod *= 1f / (1f + buff.val);
            }
        }
        else if (buff.id == EBuffId.basebf_passTimeIntervalOffset)
        {
            if (AICtrl != null)
            {
                foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
                {
                    foreach (AIRequirement requirement in requirementInfo.requirements)
                    {
                        if (requirement is AIRequirePassTime && (requirement as AIRequirePassTime).triggerBuff == buff.id)
                        {
                            (requirement as AIRequirePassTime).intervalOffset += buff.val;
                        }
                    }
                }
            }
        }
        else if (buff.id == EBuffId.basebf_focusHomebase)
        {
            if (AICtrl)
            {
                AICtrl.focusHomebase = true;
            }
        }
        else if (buff.id == EBuffId.basebf_bossAtkMark)
        {
            // The added mark has duration 999, which Update never counts down, survives death, and
            // has waveDuration 1, so OnWaveEnd removes it at the end of the wave it was added in.
            AddBuff(new FBuff()
            {
                id = EBuffId.bf_reviveMultiplier,
                val = buff.val,
                duration = 999f,
                bExistAfterDie = true,
                waveDuration = 1,
            });
        }
        else if (buff.id == EBuffId.bdgbf_revive)
        {
            // Allowed only on a barrack or a servant; the effect itself is rolled in
            // HandleDieBuff.
            if (barrack || servant)
            {
            }
            else
            {
                return null;
            }
        }
        else if (buff.id == EBuffId.basebf_duplication)
        {
            if (!servant)
            {
                return null;
            }
            // Marks the servant as a duplicate and scales its damage and max HP by val. Duration
            // 999 never counts down, so these last until this buff is removed, which kills the
            // duplicate.
            servant.isDuplication = true;
            AddBuff(new FBuffOvrdInfo { id = EBuffId.basebf_atkMod, ovrdDuration = 999, ovrdVal = buff.val });
            AddBuff(new FBuffOvrdInfo { id = EBuffId.basebf_maxHpScale, ovrdDuration = 999, ovrdVal = buff.val });
        }
        else if (buff.id == EBuffId.bf_immuneDebuff)
        {
            // Rejected on one fixed layer number unless the prop is an assembly item.
            if (gameObject.layer == 22 && !PropManager.IsAssemblyItem(prop.id))
            {
                return null;
            }
            // Existing debuffs are cleared before the immunity count is raised, and mass rises by
            // val while the buff lasts.
            ClearDebuff();
            AddImmuneTag(FBuff.Tag.debuff);
            if (buff.val > 0 && AICtrl && AICtrl.aiInfo != null && AICtrl.aiInfo.ownerRigid != null)// add weight
            {
                AICtrl.aiInfo.ownerRigid.mass += buff.val;
            }
        }
        else if (buff.id == EBuffId.imnbf_Debuff)
        {
            // Each immunity buff adds one count for its tag; the matching RemoveBuff branch takes
            // one away.
            AddImmuneTag(FBuff.Tag.debuff);
        }
        else if (buff.id == EBuffId.imnbf_Slow)
        {
            AddImmuneTag(FBuff.Tag.slow);
        }
        else if (buff.id == EBuffId.imnbf_Control)
        {
            AddImmuneTag(FBuff.Tag.control);
        }
        else if (buff.id == EBuffId.imnbf_Displacement)
        {
            AddImmuneTag(FBuff.Tag.displacement);
        }
        else if (buff.id == EBuffId.imnbf_Boss)
        {
            AddImmuneTag(FBuff.Tag.bossImmune);
        }
        else if (buff.id == EBuffId.basebf_imnTorchModeDbf)
        {
            AddImmuneTag(FBuff.Tag.torchModeDbf);
        }
        else if (buff.id == EBuffId.basebf_ctrlDebuffResist)
        {
            if (AICtrl)
            {
                // These resistances grow when control or displacement debuffs land (see the tag
                // loop) and reduce the duration of later ones. The control resistance has no
                // RemoveBuff branch here, so it is not reduced on removal.
                AICtrl.ctrlDbfResist += buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_displacementDebuffResist)
        {
            if (AICtrl)
            {
                AICtrl.displacementDbfResist += buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addResist || buff.id == EBuffId.basebf_addResist)
        {
            if (AICtrl)
            {
                AICtrl.resist += (int)buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_extraParallelBullet)
        {
            if (AICtrl)
            {
                AICtrl.extraNormalParallelBullet = true;
                AICtrl.ExtraNormalAtkProp += (int)buff.val;
            }
        }
        else if (buff.id == EBuffId.dbf_burn || buff.id == EBuffId.dbf_iceBurn || buff.id == EBuffId.dbf_poison || buff.id == EBuffId.dbf_thiefPoison)
        {
            OnPoisonBurnAdd?.Invoke(buff, this);// 添加燒/毒共因
        }

        // Only timed buffs that were not merged are stored and shown. A buff with zero duration
        // has applied its effect above but is never stored, so RemoveBuff never undoes it.
        if (buff.duration > 0 && !bMerged)
        {
            InBuff?.Add(buff);

            if(buffIndicator)
            {
                buffIndicator.AddIndicator(buff);
            }
        }

        if (buff.senderFX)
        {
            // Applier FX is spawned only when the applier has no child with the same name, which
            // keeps a repeated buff from stacking copies.
            if (buff.hitInfo != default && !buff.hitInfo.sender.ChildContainName(buff.senderFX.name) && !PropManager.IsAssemblyItem(prop.id))
            {
                GameManager.Instance.Spawn(buff.senderFX, buff.hitInfo.sender.position);
            }
        }

        if (buff.recieverFX && !transform.ChildContainName(buff.recieverFX.name) && !PropManager.IsAssemblyItem(prop.id))
        {
            // Receiver FX becomes a child of this object with its scale reset to one, and is kept
            // in fxList so RemoveBuff can despawn it.
            buff.fxList.AddNew(GameManager.Instance.Spawn(buff.recieverFX, transform.position + buff.recieverFX.transform.position, transform));
            buff.fxList.Last().localScale = Vector3.one;
        }

        // A non-default receiver color tints the Spine skeleton if there is one, and otherwise the
        // renderer's material when it has a _Color property. RemoveBuff resets the tint to white
        // rather than to the earlier color.
        if (!buff.reciverColor.Equals(new Color()))
        {
            bool bListColor = skeleAnim && !skeleAnim.Skeleton.GetColor().Equals(buff.reciverColor);
            bool bPrimColor = rnder && rnder.material.HasProperty("_Color") && !rnder.material.color.Equals(buff.reciverColor);
            if (bListColor)
            {
                skeleAnim.Skeleton.SetColor(buff.reciverColor);
            }
            else if (bPrimColor)
            {
                rnder.material.color = buff.reciverColor;
            }
        }

        if (barrack)
        {
            // A barrack copies every buff that passes onto each active servant. The pairing is
            // kept so that RemoveBuff on the barrack also removes each copy; a servant that
            // rejects the copy stores null, which RemoveBuff ignores.
            foreach (Servant sv in barrack.containServants)
            {
                if (sv && sv.gameObject.activeSelf && sv.TryGetComponent<BuffComponent>(out BuffComponent svBfComp))
                {
                    FBuff copyBuff = svBfComp.AddBuff(buff.Clone());// 自己的鸟buff追加
                    if (!barrackSvRelatedBf.ContainsKey(svBfComp))
                    {
                        barrackSvRelatedBf[svBfComp] = new();
                    }
                    barrackSvRelatedBf[svBfComp].Add(buff, copyBuff);
                }
            }
        }

        // Saved after all tag scaling and stacking, so orgDuration is the duration the buff
        // actually started with.
        buff.orgDuration = buff.duration;
        OnAddBuff?.Invoke(buff, this);

        return buff;
    }

    /// <summary>
    /// 移除buff的统一接口
    /// </summary>
    public void RemoveBuff(FBuff buff)
    {
        if (buff == null)
        {
            return;
        }
        if (!InBuff.Contains(buff) && !buff.bMerge)
        {
            return;
        }
        bool bMergeRetain = false;
        // Removing a merged instance subtracts its val from the stored buff with the same id and
        // keeps that buff while anything is left: 15 minus 5 leaves 10 in place. Removing the
        // stored instance itself does no subtraction and takes it out.
        if (buff.bMerge)
        {
            FBuff existBuff = InBuff.FirstOrDefault(b => b.id == buff.id);
            if (existBuff != null && existBuff != buff)
            {
                existBuff.val -= buff.val;
                bMergeRetain = existBuff.val != 0;
            }
        }

        // Sub-buffs applied for a multi-buff are removed first through the cache filled in
        // AddBuff, then the cache is emptied so a later removal does nothing more.
        if (buff is FMultiBuff)
        {
            FMultiBuff tempOptionBuff = buff as FMultiBuff;
            foreach (FBuff subBuff in tempOptionBuff.subBuffsCache)
            {
                RemoveBuff(subBuff);
            }
            tempOptionBuff.subBuffsCache.Clear();
        }

        // Each branch below reverses the matching AddBuff branch with the inverse operation on the
        // same val: division for multipliers, subtraction for offsets, resume for pauses.
        if (buff.id == EBuffId.none || buff.id == EBuffId.dbf_assasinSlow)
        {
            if (AICtrl && buff.val > 0)
            {
                AICtrl.MoveSpeedMod /= buff.val;
                if (skeleAnim && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
                {
                    skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
                }
            }
        }
        else if (buff.id == EBuffId.dbf_freeze || buff.id == EBuffId.skdbf_freeze || buff.id == EBuffId.basebf_freeze || buff.id == EBuffId.dbf_rescueModeFreeze)
        {
            AICtrl?.AIResume();
        }
        else if (buff.id == EBuffId.dbf_tentacleSlowAtkSpd && AICtrl)
        {
            AICtrl.AtkSpeedMod /= buff.val;
        }
        else if (buff.id == EBuffId.dbf_slowByDivide && AICtrl)
        {
            AICtrl.MoveSpeedMod *= buff.val;
        }
        else if (buff.id == EBuffId.basebf_atkSpdMod || buff.id == EBuffId.skbf_atkSpd)
        {
            if (AICtrl)
            {
                AICtrl.AtkSpeedMod /= buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null)
            {
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
            }
        }
        else if (buff.id == EBuffId.bf_atkSpdOffset ||
            buff.id == EBuffId.basebf_atkSpdOffset ||
            buff.id == EBuffId.basebf_atkSpdOffsetPermanent)
        {
            if (AICtrl)
            {
                AICtrl.AtkSpeedOffset -= buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null)
            {
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkSpdOffset ||
            buff.id == EBuffId.basebf_baseAtkSpdPctgOffset)
        {
            if (AICtrl)
            {
                AICtrl.BaseAtkSpdPctgOffset -= buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null)
            {
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkSpdOffsetByHp)
        {
            if (AICtrl)
            {
                AICtrl.BaseAtkSpdPctgOffsetByHp -= buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null)
            {
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
            }
        }
        else if (buff.id == EBuffId.bf_modAtkSpdByShield)
        {
            if (AICtrl)
            {
                AICtrl.BaseAtkSpeedOffsetByShield -= buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null)
            {
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
            }
        }
        else if (buff.id == EBuffId.basebf_atkSpdPctgOffset || buff.id == EBuffId.bdgbf_atkSpd)
        {
            if (AICtrl)
            {
                AICtrl.AtkSpdPctgOffset -= buff.val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 1 && skeleAnim.state.Tracks.Items[1] != null)
            {
                skeleAnim.state.Tracks.Items[1].TimeScale = AICtrl.AtkSpdMultiplier;
            }
        }
        else if (buff.id == EBuffId.bf_modAtkDmgByShield)
        {
            if (AICtrl)
            {
                AICtrl.AtkDamageOffsetByShield -= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkDmgOffsetByHp)
        {
            if (AICtrl)
            {
                AICtrl.AtkDmgPctgOffsetByHp -= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addNormalAtkDmgPctg)
        {
            if (AICtrl)
            {
                AICtrl.NormalAtkPctgOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addSpAtkDmgPctg ||
            buff.id == EBuffId.bf_addSpAtkDmgPctg ||
            buff.id == EBuffId.cardbf_darterSkillDmgOffsetPctg)
        {
            if (AICtrl)
            {
                AICtrl.SpecialAtkPctgOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_decSpAtkDmgPctg)
        {
            if (AICtrl)
            {
                AICtrl.SpecialAtkPctgOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.skbf_energyRcvSpdMod || buff.id == EBuffId.basebf_energyRcvMod)
        {
            if (TryGetComponent<EnergyComponent>(out var component))
            {
                component.EnergyRcvSpdMod /= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_energyDecSpdMod)
        {
            if (TryGetComponent<EnergyComponent>(out var component))
            {
                component.EnergyDecSpdMod /= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_energyCostScale)
        {
            if (TryGetComponent<EnergyComponent>(out var component))
            {
                component.EnergyDecSpdMod /= buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgdbf_decMovSpd || buff.id == EBuffId.basebf_moveSpdMod || buff.id == EBuffId.bdgbf_incMovSpd)
        {
            var val = buff.val;
            if (AICtrl)
            {
                AICtrl.MoveSpeedMod /= val;
            }
            if (skeleAnim && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
            {
                skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
            }
        }
        else if (buff.id == EBuffId.cardbf_moveSpdOffset || buff.id == EBuffId.basebf_moveSpdOffset)
        {
            var val = buff.val;
            if (AICtrl)
            {
                AICtrl.MoveSpeedOffset -= val;
            }
            if (skeleAnim && skeleAnim.state != null && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
            {
                skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
            }
        }
        else if (buff.id == EBuffId.dbf_push)
        {
            // Nudges the object by up to 0.1 in x and y before physics comes back, then clears
            // kinematic mode and resumes the AI.
            transform.position += Vector3.Scale(Random.onUnitSphere, new Vector3(0.1f, 0.1f, 0.0f));
            if (rigid)
            {
                rigid.isKinematic = false;
                AICtrl?.AIResume();
            }
        }
        else if (buff.id == EBuffId.dbf_brainwash3)
        {
            if (AICtrl)
            {
                AICtrl.hpComp.isEnemy = true;
                AICtrl.hpComp?.SetupHPSlider();
                // Side, layer and hit layers come from the prop PropManager.GetProp returns for
                // this id, not from values saved when the buff was added.
                Prop prop0 = PropManager.GetProp(prop.id);
                gameObject.layer = prop0.gameObject.layer;
                AICtrl.HitLayers = prop0.GetComponent<AIController>().HitLayers;
                if (AICtrl.aiInfo != null)
                {
                    AICtrl.SetTarget(null);
                    AICtrl.aiInfo.path = null;
                }
            }
        }
        else if (buff.id == EBuffId.cardbf_autoEnergyRcvOffset || buff.id == EBuffId.basebf_energyRcvOffset)
        {
            if (TryGetComponent<EnergyComponent>(out var component))
            {
                component.energyRcvOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_maxEnergyOffsetPermanent)
        {
            if (TryGetComponent<EnergyComponent>(out var component))
            {
                component.ModMaxEnergy(-buff.val);
            }
        }
        else if (buff.id == EBuffId.cardbf_bossBrainWash)
        {
            if (PropManager.IsBoss(prop.id) && AICtrl)
            {
                AICtrl.hpComp.isEnemy = true;
                AICtrl.hpComp?.SetupHPSlider();
                Prop prop0 = PropManager.GetProp(prop.id);
                gameObject.layer = prop0.gameObject.layer;
                AICtrl.HitLayers = prop0.GetComponent<AIController>().HitLayers;
                if (AICtrl.aiInfo != null)
                {
                    AICtrl.SetTarget(null);
                    AICtrl.aiInfo.path = null;
                }
            }
        }
        else if (buff.id == EBuffId.dbf_paralysis01 ||//恢复AI执行
            buff.id == EBuffId.dbf_imprison ||
            buff.id == EBuffId.dbf_dizzy ||
            buff.id == EBuffId.dbf_rescueModeParalysis ||
            buff.id == EBuffId.dbf_probabilityParalysic)
        {
            AICtrl?.AIResume();
        }
        else if (buff.id == EBuffId.bdgbf_maxHP || buff.id == EBuffId.basebf_maxHpScale)
        {
            if (hpComp)
            {
                hpComp.MaxHpMod /= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_maxHpOffset ||
            buff.id == EBuffId.basebf_maxHpOffsetPermanent ||
            buff.id == EBuffId.cardbf_bouncyTowerDroneMaxHpOffset)
        {
            if (hpComp && (buff.id != EBuffId.cardbf_bouncyTowerDroneMaxHpOffset || prop.id == EPropId.bd_bouncyTower_i))
            {
                hpComp.MaxHpOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_maxHPOffset)
        {
            if (hpComp)
            {
                hpComp.MaxHpPctgOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_sandStorm)
        {
            if (AICtrl)
            {
                // The same branch is chosen from ExtraSearchRange as in AddBuff, and activeCount
                // saved then is added back.
                if (AICtrl.ExtraSearchRange > 0)
                {
                    AICtrl.SearchRangeOffset += buff.activeCount * 0.5f;
                }
                else
                {
                    AICtrl.AtkRangeOffset += buff.activeCount * 0.5f;
                }
            }
        }
        else if (buff.id == EBuffId.basebf_atkRangeOffset)
        {
            if (AICtrl && AICtrl.AtkRange.sqrMagnitude > 0)
            {
                AICtrl.AtkRangeOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_atkRange)
        {
            if (AICtrl && AICtrl.isMelee && AICtrl.AtkRange.sqrMagnitude > 0)
            {
                AICtrl.AtkRangeOffset -= buff.val * 0.5f;
            }
            else if (AICtrl && AICtrl.AtkRange.sqrMagnitude > 0)
            {
                AICtrl.AtkRangeOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_atkOrSearchRangeOffset)
        {
            if (AICtrl && AICtrl.AtkRange.sqrMagnitude > 0)
            {
                AICtrl.AtkRangeOffset -= buff.val;

                var TargetInFixedRangeRequirements = AICtrl.GetRequirementsOfType<AIRequireTargetInFixedRange>();
                if (TargetInFixedRangeRequirements != null)
                {
                    foreach (var requirement in TargetInFixedRangeRequirements)
                    {
                        requirement.range -= buff.val;
                    }
                }
            }
        }
        else if (buff.id == EBuffId.bdgbf_addAtkProp)
        {
            if (AICtrl)
            {
                AICtrl.ExtraAtkProp -= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addNormalAtkPropNum)
        {
            if (AICtrl && !AICtrl.isMelee)
            {
                AICtrl.ExtraNormalAtkProp -= (int)buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addSpAtkPropNum || buff.id == EBuffId.cardbf_unitedStatueAddSpAtkPropNum)
        {
            if (AICtrl && !AICtrl.isMelee)
            {
                AICtrl.ExtraSpecialAtkProp -= (int)buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_atkDmg || buff.id == EBuffId.bdgdbf_decDmg)
        {
            if (AICtrl)
            {
                AICtrl.AtkScale /= buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_tempNormalAtkPctgOffset)
        {
            if (AICtrl)
            {
                AICtrl.tempNormalAtkPctgOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_tempSpecialAtkPctgOffset ||
            buff.id == EBuffId.cardbf_hammerSkillAtkPctgOffset ||
            buff.id == EBuffId.cardbf_flameTowerSkillAtkPctgOffset ||
            buff.id == EBuffId.cardbf_mailBoxSkillBladeDmgUp)
        {
            if (AICtrl)
            {
                AICtrl.tempSpecialAtkPctgOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_hpRcv ||
            buff.id == EBuffId.basebf_hpPctgRcvOffset ||
            buff.id == EBuffId.cardbf_hpPctgRcvOffset)
        {
            if (hpComp)
            {
                hpComp.hpPctgRcvOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addAtkPropBounce)
        {
            if (AICtrl)
            {
                AICtrl.atkPropBounceTime -= (int)buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_mailBoxSkillExtraBlade)
        {
            if (AICtrl)
            {
                AICtrl.skillPropBounceTime -= (int)buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_hpRcvOffset)
        {
            if (hpComp)
            {
                hpComp.hpRcvOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_mDmg)
        {
            if (AICtrl)
            {
                AICtrl.AtkScale /= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_atkModOffset)
        {
            if (AICtrl)
            {
                AICtrl.AtkPctgOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_crtD)
        {
            if (AICtrl)
            {
                AICtrl.CrtDMod /= buff.val;
            }
        }
        else if (buff.id == EBuffId.bdgbf_addSv ||
            buff.id == EBuffId.cardbf_addSv)
        {
            if (barrack && !barrack.bServantRecruit && !PropManager.IsNeutralBuilding(prop.id))
            {
                barrack.ExtraServant -= (int)buff.val;
                barrack.SpawnAllServant();
            }
            else
            {
                return;//主动终止
            }
        }
        else if (buff.id == EBuffId.ecbf_svCircleAtk)
        {
            if (AICtrl)
            {
                DespawnCircleAtk();
            }
        }
        else if (buff.id == EBuffId.cardbf_crtDOffset)
        {
            if (AICtrl)
            {
                AICtrl.CrtDOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_protection || buff.id == EBuffId.basebf_mDefOffset)
        {
            if (hpComp)
            {
                hpComp.mDefOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_massOffset)
        {
            if (AICtrl)
            {
                AICtrl.aiInfo.ownerRigid.mass -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_armorOffset || buff.id == EBuffId.cardbf_armorOffset ||
            buff.id == EBuffId.basebf_armorOffset || buff.id == EBuffId.bdgbf_incArmor)
        {
            if (hpComp)
            {
                hpComp.armorOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_addShield || buff.id == EBuffId.basebf_addShield
            || buff.id == EBuffId.cardbf_solidWindShieldOffset || buff.id == EBuffId.cardbf_addShield)
        {
            if (hpComp != null)
            {
                hpComp.RemoveShield(buff);
            }
        }
        else if (buff.id == EBuffId.bdgdbf_decArmor)
        {
            if (hpComp)
            {
                hpComp.armorOffset += buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_invincibleAndUntargetable)
        {
            if (hpComp != null)
            {
                hpComp.untargetable = false;
            }
        }
        else if (buff.id == EBuffId.bdgdbf_burnAndDecDmg)
        {
            if (AICtrl != null)
            {
                AICtrl.AtkScale /= buff.val;
                foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
                {
                    foreach (AIAction action in requirementInfo.actions)
                    {
                        if (action is AIActionBaseAttack atkAction && !atkAction.bSpecialAtk)
                        {
                            atkAction.OnPreSpawnAtkProp -= AICtrl.AddBurnToAtkProp;
                        }
                    }
                }
            }
        }
        else if (buff.id == EBuffId.bdgdbf_poisonAndDecDmg)
        {
            if (AICtrl != null)
            {
                AICtrl.AtkScale /= buff.val;
                foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
                {
                    foreach (AIAction action in requirementInfo.actions)
                    {
                        if (action is AIActionBaseAttack atkAction && !atkAction.bSpecialAtk)
                        {
                            atkAction.OnPreSpawnAtkProp -= AICtrl.AddPoisonToAtkProp;
                        }
                    }
                }
            }
        }
        else if (buff.id == EBuffId.bdgbf_attachThunder)
        {
            if (AICtrl != null)
            {
                foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
                {
                    foreach (AIAction action in requirementInfo.actions)
                    {
                        if (action is AIActionBaseAttack atkAction && !atkAction.bSpecialAtk)
                        {
                            atkAction.OnPreSpawnAtkProp -= AICtrl.AddProbabilityParalysis;
                        }
                    }
                }
            }
        }
        else if (buff.id == EBuffId.cardbf_armorOffsetByHp)
        {
            if (hpComp)
            {
                hpComp.armorOffsetByHP -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_incDmgMDmgMaxHP)
        {
            if (hpComp)
            {
                hpComp.MaxHpOffset -= buff.val * 10;
            }
            if (AICtrl)
            {
                AICtrl.BaseAtkOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.dbf_blind)
        {
            if (AICtrl)
            {
                AICtrl.AtkScale /= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_incDmg || buff.id == EBuffId.basebf_atkOffset ||
            buff.id == EBuffId.basebf_atkOffsetPermanent)
        {
            if (AICtrl)
            {
                AICtrl.BaseAtkOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_baseAtkPctgOffset || buff.id == EBuffId.cardbf_atkDmgOffset)
        {
            if (AICtrl)
            {
                AICtrl.BaseAtkPctgOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.basebf_atkPctgOffset)
        {
            if (AICtrl)
            {
                AICtrl.BaseAtkPctgOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_modDmg || buff.id == EBuffId.basebf_atkMod)
        {
            if (AICtrl)
            {
                AICtrl.AtkScale /= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_incAtkItvMaxHP)
        {
            if (hpComp)
            {
                hpComp.MaxHpOffset += buff.val * 40;
            }

            if (AICtrl)
            {
                AICtrl.BaseAtkSpdPctgOffset -= buff.val;
            }
        }
        else if (buff.id == EBuffId.bf_invisible)
        {
            if (gameObject.layer == 10)
            {
                gameObject.layer = 15;
            }
        }
        else if (buff.id == EBuffId.bf_trapMaster)
        {
            if (AICtrl && GameManager.Instance)
            {
                if (PropManager.IsSameKind(prop.id, EPropId.pi_net12_i))
                {
                    AICtrl.BuffValMod *= buff.val;
                }
                else if (PropManager.IsSameKind(prop.id, EPropId.pi_trapClip_i))
                {
                    AICtrl.BuffDrtnMod /= buff.val;
                }
                else
                {
                    AICtrl.AtkScale /= buff.val;
                }
            }
        }
        else if (buff.id == EBuffId.dbf_bribe)
        {
            if (AICtrl)
            {
                // Block, hit and heal layers are copied from the prop PropManager.GetProp returns
                // for this id, which undoes the switch to the player's side.
                AIController proxy = PropManager.GetProp(prop.id).GetComponent<AIController>();
                if (gameObject.layer == 20)
                {
                    gameObject.layer = 19;
                }
                if (gameObject.layer == 15)
                {
                    gameObject.layer = 12;
                }
                AICtrl.BlockLayers = proxy.BlockLayers;
                AICtrl.HitLayers = proxy.HitLayers;
                AICtrl.HealLayers = proxy.HealLayers;
                hpComp.isEnemy = true;
                AICtrl.hpComp.SetupHPSlider();
                if (AICtrl.aiInfo != null)
                {
                    AICtrl.SetTarget(null);
                    AICtrl.aiInfo.path = null;
                }
            }
        }
        else if (buff.id == EBuffId.cardbf_soloIntensify)
        {
            AssemblyHawk assemblyHawk = GetComponent<AssemblyHawk>();
            if (assemblyHawk != null)
            {
                assemblyHawk.buffValMod -= buff.val;
                assemblyHawk.RefreshBuff();
            }
        }
        else if (buff.id == EBuffId.dbf_chaotic)
        {
            // The random walk is cancelled only if it is still the current action, so a newer
            // action is kept.
            if (AICtrl && AICtrl.currentAction is AIActionGoToRandomPos)
            {
                AICtrl.SetCurrentAction(null);
            }
        }
        else if (buff.id == EBuffId.dbf_backward || buff.id == EBuffId.dbf_rewind || buff.id == EBuffId.dbf_homebaseRevive)
        {
            if (PropManager.IsBoss(prop.id) && buff.id != EBuffId.dbf_homebaseRevive)
            {
                return;
            }
            if (AICtrl && AICtrl.aiInfo != null && AICtrl.aiInfo.ownerSeeker)
            {
                AICtrl.MoveSpeedMod /= buff.val;
                if (skeleAnim && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
                {
                    skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
                }
                if (AICtrl.currentAction is AIActionRunBackward)
                {
                    AICtrl.SetCurrentAction(null);
                }
            }
        }
        else if (buff.id == EBuffId.bf_incDeadCountDown || buff.id == EBuffId.cardbf_brainWashCDMod || buff.id == EBuffId.cardbf_decoyCDMod ||
            buff.id == EBuffId.cardbf_tauntCDMod || buff.id == EBuffId.cafdbf_phoenixSurviveTime)
        {
            if (AICtrl != null)
            {
                foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
                {
                    foreach (AIRequirement requirement in requirementInfo.requirements)
                    {
                        if (requirement is AIRequirePassTime reqPassTime && reqPassTime.triggerBuff == buff.id)
                        {
                            reqPassTime.Interval -= buff.val;
                            reqPassTime.IntervalRange -= Vector2.one * buff.val;
                        }
                    }
                }
            }
        }
        // This starts a new if-chain. The ids below are tested even after one of the branches
        // above has run.
        if (buff.id == EBuffId.basebf_cdMod)
        {
            foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
            {
                foreach (AIRequirement requirement in requirementInfo.requirements)
                {
                    if (requirement is AIRequirePassTime)
                    {
                        if ((requirement as AIRequirePassTime).triggerBuff == buff.id)
                        {
                            (requirement as AIRequirePassTime).Interval /= buff.val;
                            (requirement as AIRequirePassTime).IntervalRange /= buff.val;
                        }
                    }
                }
            }
        }
        else if (buff.id == EBuffId.dbf_beFrog)
        {
            if (PropManager.IsBoss(prop.id) || prop.gameObject.layer == 27)
            {
                return;
            }
            if (buff is FFrogBuff && AICtrl != null)
            {
                // Skeleton, layers, seeker mask and object layer are all read back from the prop
                // PropManager.GetProp returns for this id.
                Prop ogCopy = PropManager.GetProp(prop.id);
                if (skeleAnim)
                {
                    base.GetComponentInChildren<SkeletonUtility>(true).enabled = true;
                    base.GetComponentInChildren<SkeletonUtility>(true)?.GetBoneRoot()?.gameObject.SetActive(true);
                    skeleAnim.skeletonDataAsset = ogCopy.skeleAnim.skeletonDataAsset;
                    skeleAnim.initialSkinName = ogCopy.skeleAnim.initialSkinName;
                    skeleAnim.ClearState();
                    skeleAnim.Initialize(true);
                }
                AICtrl.HitLayers = ogCopy.GetComponent<AIController>().HitLayers;
                AICtrl.HealLayers = ogCopy.GetComponent<AIController>().HealLayers;
                AICtrl.BlockLayers = ogCopy.GetComponent<AIController>().BlockLayers;
                if (GetComponent<Seeker>())
                {
                    GetComponent<Seeker>().graphMask = ogCopy.GetComponent<Seeker>().graphMask;
                }
                gameObject.layer = ogCopy.gameObject.layer;
            }
        }
        else if (buff.id == EBuffId.dbf_fear && !PropManager.IsBoss(prop.id))
        {
            if (AICtrl)
            {
                AICtrl.MoveSpeedMod /= buff.val;
                if (skeleAnim && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
                {
                    skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
                }
                if (AICtrl.currentAction is AIActionRunBackward)
                {
                    AICtrl.SetCurrentAction(null);
                }
            }
        }
        else if (buff.id == EBuffId.bf_commander)
        {
            if (AICtrl)
            {
                if (skeleAnim && skeleAnim.state.Tracks.Count > 0 && skeleAnim.state.Tracks.Items[0] != null)
                {
                    skeleAnim.state.Tracks.Items[0].TimeScale = AICtrl.ModedMoveForce / AICtrl.MoveForce;
                }
                // The formulas match AddBuff's: dividing by val × 1.3 and by val + 0.15 and
                // subtracting (val - 0.7) / 0.3 undoes the bonuses.
                AICtrl.AtkScale /= buff.val * 1.3f;
                AICtrl.AtkRangeOffset -= (buff.val - 0.7f) / 0.3f;
                AICtrl.hpComp.MaxHpMod /= buff.val + 0.15f;
            }
        }
        else if (buff.id == EBuffId.bdgbf_returnCoin)
        {
            if (building)
            {
                building.SetPrice(PropManager.GetProp(building.id).GetPrice());
            }
        }
        else if (buff.id == EBuffId.basebf_delayDie || buff.id == EBuffId.basebf_dieAfterDuration)
        {
            if (hpComp)
            {
                // Death is deferred one frame and reuses the buff's hit info, so the killer
                // recorded when the buff was applied gets the kill.
                UpdateEx.NextFrameRun(() =>
                {
                    hpComp.HP = 0;
                    hpComp.HandelDie(buff.hitInfo);
                });
            }
        }
        else if (buff.id == EBuffId.skbf_suicideModMaxAndInitHp)
        {
            if (hpComp)
            {
                hpComp.MaxHpMod -= buff.val;
                hpComp.initHpMod /= 1f / (1f + buff.val);
            }
        }
        else if (buff.id == EBuffId.basebf_passTimeIntervalOffset)
        {
            if (AICtrl != null)
            {
                foreach (FActionRequireInfo requirementInfo in AICtrl.ActionRequirementList)
                {
                    foreach (AIRequirement requirement in requirementInfo.requirements)
                    {
                        if (requirement is AIRequirePassTime && (requirement as AIRequirePassTime).triggerBuff == buff.id)
                        {
                            (requirement as AIRequirePassTime).intervalOffset -= buff.val;
                        }
                    }
                }
            }
        }
        else if (buff.id == EBuffId.basebf_duplication)
        {
            // Removing the duplication mark kills the duplicate at once.
            hpComp.InstantKill(true);
            servant.isDuplication = false;
        }
        else if (buff.id == EBuffId.basebf_focusHomebase)
        {
            if (AICtrl)
            {
                AICtrl.focusHomebase = false;
            }
        }
        else if (buff.id == EBuffId.dbf_taunt)
        {
            AICtrl.aiInfo.target = null;
        }
        else if (buff.id == EBuffId.bf_immuneDebuff)
        {
            // Clears the inspector flag too, so a later Awake does not seed the immunity again.
            bImmuneDebuff = false;
            RemoveImmuneTag(FBuff.Tag.debuff);
            if (buff.val > 0 && AICtrl && AICtrl.aiInfo != null && AICtrl.aiInfo.ownerRigid != null)
            {
                AICtrl.aiInfo.ownerRigid.mass -= buff.val;
            }
        }
        else if (buff.id == EBuffId.imnbf_Debuff)
        {
            RemoveImmuneTag(FBuff.Tag.debuff);
        }
        else if (buff.id == EBuffId.imnbf_Slow)
        {
            RemoveImmuneTag(FBuff.Tag.slow);
        }
        else if (buff.id == EBuffId.imnbf_Control)
        {
            RemoveImmuneTag(FBuff.Tag.control);
        }
        else if (buff.id == EBuffId.imnbf_Displacement)
        {
            RemoveImmuneTag(FBuff.Tag.displacement);
        }
        else if (buff.id == EBuffId.imnbf_Boss)
        {
            RemoveImmuneTag(FBuff.Tag.bossImmune);
        }
        else if (buff.id == EBuffId.basebf_imnTorchModeDbf)
        {
            RemoveImmuneTag(FBuff.Tag.torchModeDbf);
        }
        else if (buff.id == EBuffId.basebf_displacementDebuffResist)
        {
            if (AICtrl)
            {
                AICtrl.displacementDbfResist -= buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_addResist || buff.id == EBuffId.basebf_addResist)
        {
            if (AICtrl)
            {
                AICtrl.resist -= (int)buff.val;
            }
        }
        else if (buff.id == EBuffId.cardbf_extraParallelBullet)
        {
            if (AICtrl)
            {
                AICtrl.extraNormalParallelBullet = false;
                AICtrl.ExtraNormalAtkProp -= (int)buff.val;
            }
        }

        // Looks up the copy each servant received from this barrack buff and removes it there. A
        // servant with no entry yet gets an empty one and is skipped.
        if (barrack)
        {
            foreach (Servant sv in barrack.containServants)
            {
                if (sv && sv.TryGetComponent<BuffComponent>(out BuffComponent svBfComp))
                {
                    if (!barrackSvRelatedBf.ContainsKey(svBfComp))
                    {
                        barrackSvRelatedBf[svBfComp] = new();
                        continue;
                    }

                    if (barrackSvRelatedBf[svBfComp].ContainsKey(buff))
                    {
                        svBfComp.RemoveBuff(barrackSvRelatedBf[svBfComp][buff]);
                    }
                }
            }
        }

        if (!buff.reciverColor.Equals(new Color()))
        {
            if (skeleAnim)
            {
                skeleAnim.Skeleton.SetColor(Color.white);
            }
            else if (rnder)
            {
                rnder.material.color = Color.white;
            }
        }

        // Every FX spawned for this buff, both receiver FX and FX added by the attacker pass, is
        // despawned here.
        if (buff.fxList != null)
        {
            foreach (Transform fx in buff.fxList)
            {
                GameManager.Instance.Despawn(fx);
            }
            buff.fxList.Clear();
        }

        // A retained merge target stays in the list; every other path removes the buff.
        if (!bMergeRetain)
        {
            InBuff.Remove(buff);
        }

        OnRemoveBuff?.Invoke(buff, this);

        if(buffIndicator)
        {
            buffIndicator.RemoveIndicator(buff);
        }
    }
    /// <summary>
    /// Removes every buff tagged debuff; entries that are null or have no tag list are skipped with
    /// a warning.
    /// </summary>
    public void ClearDebuff()
    {
        for (int i = InBuff.Count - 1; i >= 0; i--)//倒着循环，因为可能在循环时减入buff
        {
            if (InBuff[i] == null)
            {
                Debug.LogWarning("can't find buff");
                continue;
            }
            if (InBuff[i].tags == null)
            {
                Debug.LogWarning(InBuff[i].id.ToString() + "no tag list");
                continue;
            }
            if (InBuff[i].tags.Contains(FBuff.Tag.debuff))
            {
                RemoveBuff(InBuff[i]);
            }
        }
    }

    /// <summary>
    /// Only the first source of a tag purges existing buffs with that tag and, for displacement,
    /// makes the HP component ignore force. Later sources just raise the count.
    /// </summary>
    private void AddImmuneTag(FBuff.Tag tag)
    {
        if (immuneTags.ContainsKey(tag))
        {
            immuneTags[tag]++;
        }
        else
        {
            if (tag == FBuff.Tag.displacement && hpComp != null)
            {
                hpComp.ignoreForce = true;
            }
            immuneTags[tag] = 1;
            for (int i = InBuff.Count - 1; i >= 0; i--)
            {
                if (InBuff[i] != null && InBuff[i].tags != null && InBuff[i].tags.Contains(tag))
                {
                    RemoveBuff(InBuff[i]);
                }
            }
        }
    }

    /// <summary>
    /// The immunity ends only when the count reaches zero: two imnbf_Slow sources give a count of
    /// 2, and removing one keeps the object immune.
    /// </summary>
    private void RemoveImmuneTag(FBuff.Tag tag)
    {
        if (!immuneTags.ContainsKey(tag))
        {
            return;
        }
        immuneTags[tag]--;
        if (immuneTags[tag] <= 0)
        {
            immuneTags.Remove(tag);
            if (tag == FBuff.Tag.displacement && hpComp != null)
            {
                hpComp.ignoreForce = false;
            }
        }
    }

    /// <summary>
    /// Runs every frame. Durations freeze during a wave break, and the loop walks backwards with an
    /// upper bound check because a removal can shrink the list by more than one.
    /// </summary>
    private void Update()
    {
        if (buffIndicator)
        {
            buffIndicator.transform.position = transform.position + indicatorOffset;
        }

        if (InBuff.Count <= 0)
        {
            return;
        }
        if (WaveManager.Instance && WaveManager.Instance.breaking)
        {
            return;
        }

        bool bOnBattle = hpComp && hpComp.IsAlive() && (!building || building.bEstablished);
        for (int i = InBuff.Count - 1; i >= 0 && i < InBuff.Count; i--)
        {
            FBuff buff = InBuff[i];
            if (buff.duration <= 0)
            {
                RemoveBuff(buff);
            }
            if (buff.countDuration > 0 && buff.activeCount >= buff.countDuration)
            {
                RemoveBuff(buff);
            }

            // Durations of 999 or more are never counted down, which makes such buffs last until
            // removed by another path or at wave end.
            if (buff.duration < 999f)
            {
                buff.duration -= Time.deltaTime;
            }

            if (buff.id == EBuffId.dbf_burn || buff.id == EBuffId.dbf_iceBurn ||
                buff.id == EBuffId.dbf_poison || buff.id == EBuffId.dbf_thiefPoison ||
                buff.id == EBuffId.basebf_sandStorm)
            {
                // Burn, poison and sandstorm tick once per interval using lastEffTime, and only
                // when the buff carries its original hit info. Burn deals val times that hit's
                // total damage as physical, poison as magic: val 0.2 on a 50-damage hit deals 10
                // per tick.
                if (Time.time - buff.lastEffTime < buff.interval)
                {
                    continue;
                }
                buff.lastEffTime = Time.time;
                FHitInfo info2 = new();
                info2.sender = info2.reciever = transform;
                info2.atkParam = new FAtkParam(0);
                float atkVal;
                if (buff.hitInfo != default)
                {
                    atkVal = buff.hitInfo.atkParam.Damage + buff.hitInfo.atkParam.MDamage;
                    if (buff.id == EBuffId.dbf_burn || buff.id == EBuffId.dbf_iceBurn)
                    {
                        info2.atkParam.Damage = buff.val * atkVal;
                    }
                    else if (buff.id == EBuffId.dbf_poison || buff.id == EBuffId.dbf_thiefPoison)
                    {
                        info2.atkParam.MDamage = buff.val * atkVal;
                    }
                    else if (buff.id == EBuffId.basebf_sandStorm && !PropManager.IsBuilding(prop.id))
                    {
                        // Sandstorm ticks deal val of modified max HP, and only to non-buildings.
                        info2.atkParam.MDamage = buff.val * hpComp.ModedMaxHP;
                    }
                    hpComp.GetDamage(info2);
                }

            }
            else if (buff.id == EBuffId.basebf_bleeding && hpComp.GetHPPctg() > 0.05f)
            {
                FHitInfo info = new() { atkParam = new(0), sender = transform, reciever = transform };
                // Bleeding takes val of current HP per second, scaled by frame time, so it shrinks
                // as HP falls and stops at 5% of HP.
                info.atkParam.MDamage = hpComp.HP * buff.val * Time.deltaTime;
                hpComp.GetDamage(info);
            }
            else if (buff.id == EBuffId.dbf_moveHit)
            {
                if (Time.time - buff.lastEffTime < buff.interval)
                {
                    continue;
                }
                buff.lastEffTime = Time.time;
                // Damage scales with the distance moved since the last tick: val 0.5, 2 units
                // moved and 20 hit damage give 20.
                float moveDis = Vector3.Magnitude(transform.position - buff.lastEffPos);
                buff.lastEffPos = transform.position;

                FHitInfo info2 = new();
                info2.sender = info2.reciever = transform;
                info2.atkParam = new FAtkParam(0);
                float atkVal = buff.hitInfo.atkParam.Damage + buff.hitInfo.atkParam.MDamage;
                info2.atkParam.Damage = buff.val * moveDis * atkVal;
                hpComp.GetDamage(info2);
            }
            else if (buff.id == EBuffId.dbf_taunt)
            {
                if (buff.hitInfo != default && buff.hitInfo.sender)
                {
                    HPComponent hpCom = buff.hitInfo.sender.GetComponent<HPComponent>();
                    if (hpCom && hpCom.IsAlive())
                    {
                        // Keeps the taunter as the target each frame and removes the buff once the
                        // taunter is gone or dead.
                        AICtrl.aiInfo.target = hpCom;
                    }
                    else
                    {
                        RemoveBuff(buff);
                    }
                }
            }
            else if (buff.id == EBuffId.dbf_beFrog)
            {
                // A frog that has died while still active loses the buff, which restores the
                // original skeleton.
                if (gameObject.activeSelf && !hpComp.IsAlive())
                {
                    RemoveBuff(buff);
                }
            }
            else if (buff.id == EBuffId.dbf_push)
            {
                bool pathable = LandManager.Instance.IsAvailWalkPos(transform.position);
                if (buff.hitInfo.atkProp != null && buff.hitInfo.atkProp.gameObject.activeSelf && pathable)
                {
                    // Keeps the object at its offset from the pushing attack prop until that prop
                    // is inactive or the position is no longer walkable, then ends the push.
                    transform.position = buff.hitInfo.atkProp.transform.position + buff.hitInfo.hitRelatedPos;
                }
                else
                {
                    RemoveBuff(buff);
                }
            }
            else if (buff.id == EBuffId.skbf_warMasterFullEnergy && TryGetComponent<EnergyComponent>(out EnergyComponent component))
            {
                // Refills energy every frame while the buff lasts.
                component.FillEnergy();
            }
        }
    }

    /// <summary>
    /// Subscribed to WaveManager's OnClearEnemyOfWave. A buff with waveDuration n added in wave b
    /// is removed at the end of wave b + n - 1: begin 4 with waveDuration 2 ends after wave 5.
    /// </summary>
    private void OnWaveEnd(int waveIndex)
    {
        for (int i = InBuff.Count - 1; i >= 0; --i)
        {
            FBuff buff = InBuff[i];
            if (buff.waveDuration > 0 && waveIndex - buff.beginWave + 1 >= buff.waveDuration)
            {
                RemoveBuff(buff);
            }
        }
    }
    #endregion
    /// <summary>
    /// The attack prop spawned for ecbf_svCircleAtk; DespawnCircleAtk despawns it and clears the
    /// field.
    /// </summary>
    protected Transform circleAtk;
    public void SpawnCircleAtk()
    {
        // Reads the template in BuffManager rather than the applied buff instance, so an override
        // of val does not change the circle's magic damage, which is val times modified max HP.
        FBuff buff = BuffManager.Instance.BuffDict[EBuffId.ecbf_svCircleAtk];
        circleAtk = GameManager.Instance.Spawn(buff.atkProp.gameObject, transform.position).transform;
        FAtkParam attackParam = new FAtkParam(0);
        attackParam.MDamage = hpComp.ModedMaxHP * buff.val;
        circleAtk.GetComponent<AttackProp>()?.SetupAllProp(transform, attackParam);
    }

    public void DespawnCircleAtk()
    {
        if(circleAtk)
        {
            GameManager.Instance.Despawn(circleAtk);
        }
        circleAtk = null;
    }

    public void OnSpawn()
    {
        
    }

    /// <summary>
    /// Clears all buffs, including those that survive death, so a despawned pooled object reverts
    /// every stat change before reuse.
    /// </summary>
    public void OnDespawn()
    {
        HardResetInBuff();
    }
}

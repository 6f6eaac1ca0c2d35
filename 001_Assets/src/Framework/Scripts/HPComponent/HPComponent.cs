/*
 * Tracks a unit's hit points, armor-based damage reduction and a stack of shields, and drives its
 * floating HP and shield bars. Damage enters through GetDamage, which reduces it by resistances,
 * applies crits and shields, records per-card stats and then calls ModHP; heals go through GetHeal
 * and passive regeneration through Update and FixedUpdate, all also ending in ModHP. ModHP clamps
 * the change, fires events and calls HandelDie when HP reaches zero. Changes to max-HP modifiers
 * keep the current HP percentage and rescale shields. OnEnable builds the bars and subscribes to
 * detail-layer changes, and OnDisable releases both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using TEngine;
using Builtin.Common.Framework;

public class HPComponent : MonoBehaviour
{

    #region Basic Configs
    public float MaxHP;
    public float Armor = 0f;
    [SerializeField]
    float shieldPoint = 0f;
    private List<Shield> shieldStack = new();

    public float initHpMod = 1f;

    /// <summary>
    /// Hyperbolic reduction from effective armor, where missing HP scales in armorOffsetByHP (none
    /// at full HP, all of it at zero HP). Armor 20 gives 1/2, so half the physical damage; armor
    /// -20 gives -0.5, so damage is multiplied by 1.5.
    /// </summary>
    public float DmgResist => (Armor + armorOffset + armorOffsetByHP * (1 - GetHPPctg())) switch
    {
        var val when val >= 0 => 0.05f * val / (1 + 0.05f * val),
        var val => 0.05f * val / (1 + 0.05f * -val),
    };

    /// <summary>
    /// Raw backing for MaxHpMod; read it through the property, which resets NaN to 1.
    /// </summary>
    float maxHpMod = 1;

    /// <summary>
    /// 护盾值
    /// </summary>
    public float ShieldPoint { get => shieldPoint; }

    /// <summary>
    /// 护盾集合值
    /// </summary>
    public float TotalShieldPoint
    {
        // Sum of the point values of all stacked shields, not their absorb capacity.
        get
        {
            var shieldValue = 0f;
            foreach (var shield in shieldStack)
                shieldValue += shield.point;
            return shieldValue;
        }
    }

    /// <summary>
    /// 护盾集合最大容量
    /// </summary>
    public float MaxShieldValue
    {
        get
        {
            var shieldValue = 0f;
            foreach (var shield in shieldStack)
                shieldValue += shield.maxValue;
            return shieldValue;
        }
    }

    /// <summary>
    /// 护盾集合当前容量
    /// </summary>
    public float CurrentShieldValue
    {
        get
        {
            var shieldValue = 0f;
            foreach (var shield in shieldStack)
                shieldValue += shield.currentValue;
            return shieldValue;
        }
    }

    float maxHpOffset = 0f;
    public float MaxHpOffset
    {
        get => maxHpOffset;
        set
        {
            // HP is rescaled to keep the same fraction of the new maximum, e.g. 50/100 stays at
            // 50% and becomes 100 when the maximum rises to 200. The percentage must be read
            // before the offset changes.
            var pctg = GetHPPctg();
            maxHpOffset = value;
            var newMaxHp = ModedMaxHP;
            HP = newMaxHp * pctg;
            ResetShieldByModMaxHp(newMaxHp);
        }
    }

    float maxHpPctgOffset = 0f;
    public float MaxHpPctgOffset
    {
        get => maxHpPctgOffset;
        set
        {
            // Same percentage-preserving rescale as MaxHpOffset, applied to the multiplicative
            // offset.
            var pctg = GetHPPctg();
            maxHpPctgOffset = value;
            var newMaxHp = ModedMaxHP;
            HP = newMaxHp * pctg;
            ResetShieldByModMaxHp(newMaxHp);
        }
    }

    public float MaxHpMod
    {
        get
        {
            if (float.IsNaN(maxHpMod))
                maxHpMod = 1;
            return maxHpMod;
        }
        set
        {
            // Same percentage-preserving rescale as the other max-HP setters.
            var pctg = GetHPPctg();
            maxHpMod = value;
            var newMaxHp = ModedMaxHP;
            HP = newMaxHp * pctg;
            ResetShieldByModMaxHp(newMaxHp);
        }
    }

    private float _lvHpMod = 0f;
    /// <summary>
    /// Level-based HP factor, cached after the first non-zero result. Zero in the field means not
    /// yet computed; when the scene, mission or advance manager is missing it returns 1 without
    /// caching, so it is retried later.
    /// </summary>
    private float LvHpMod
    {
        get
        {
            if (_lvHpMod != 0)
                return _lvHpMod;

            var sceneManager = GameManager.Instance.SceneManager_TD;
            var advanceManager = AdvanceManager.Instance;
            if (sceneManager == null || sceneManager.currentMission == null || advanceManager == null) return 1;
            var mission = sceneManager.currentMission;

            // A positive scene override wins; otherwise the advance curve is sampled at the
            // mission's advance value. It is used only to divide the bar width.
            _lvHpMod = sceneManager.ovrdHpMod <= 0f ? advanceManager.encounterHpCurve.Evaluate((float)mission.advance) : sceneManager.ovrdHpMod;

            return _lvHpMod;
        }
    }

    public float widthScale = 1;

    public bool dynamicSlider = true;

    [SerializeField]
    public bool bHideSlider = false;
    public Vector3 SliderOffset = Vector3.up;
    public Vector3 SliderScale = Vector3.one;
    public bool isEnemy = false;
    public bool bHideInMax = true;
    /// <summary>
    /// Write-only switch that refreshes both bars immediately after the flag changes.
    /// </summary>
    public bool HideSlider
    {
        set
        {
            bHideSlider = value;
            UpdateSlider();
            UpdateShieldSlider();
        }
    }

    [Tooltip("hide when detail layer greater than this")]
    public int hideByDetailLayer = 4;
    public int maxHpHideByDetailLayer = 4;
    public bool bDespawnAfterDie = true;

    protected float punchScaleAmount = 0.3f;
    public float HPRecoverSpeed = 0f;

    /// <summary>
    /// Seconds after the last damage before HPRecoverSpeed regeneration resumes in Update.
    /// </summary>
    public float DmgRecInterval;
    protected float dmgTime;

    [HideInInspector]
    public UnityEngine.Color enemyCol = new(0.88f, 0.33f, 0.43f);
    [HideInInspector]
    public UnityEngine.Color playerCol = new(0.59f, 0.94f, 0.62f);

    float lastModHPTime = 0;

    private float uptimeBegin;
    private float uptimeMaxInterval = 4;

    public float hp;
    /// <summary>
    /// The bar is refreshed only when the value actually changes; writes to the hp field directly
    /// skip the refresh.
    /// </summary>
    public float HP
    {
        get => hp; set
        {
            var hpOld = hp;
            hp = value;
            if (hp != hpOld)
                UpdateSlider();
        }
    }

    public float ModedMaxHP
    {
        get
        {
            // A LevelComponent with a current level above 0 that lies within its table replaces
            // MaxHP with that level's maxHp.
            var lvMaxHp = MaxHP;
            if (TryGetComponent<LevelComponent>(out var lvComp) && lvComp.currentLv > 0 && lvComp.levelInfos.Count > lvComp.currentLv)
                lvMaxHp = lvComp.levelInfos[lvComp.currentLv].maxHp;

            // Example: base 100, pctg offset 0.2, MaxHpMod 1.5, flat offset 10 gives
            // 100*1.2*1.5+10 = 190. A negative result is replaced by int.MaxValue.
            var hpMaxMod = lvMaxHp * (1f + maxHpPctgOffset) * (MaxHpMod) + MaxHpOffset;
            if (hpMaxMod < 0)
                hpMaxMod = int.MaxValue;
            return hpMaxMod;
        }
    }

    #endregion


    #region Defend
    [Range(0f, 1f)]
    public float MDef = 0;
    public bool bFixedDmg = false;
    public bool bFixedDmgModByDecHeart = false;
    #endregion

    #region Attack
    public float armorOffset = 0;
    public float armorOffsetByHP = 0;
    public float mDefOffset = 0;
    // 外力修正
    public float hpRcvOffset = 0;
    public float hpPctgRcvOffset = 0;
    public bool ignoreForce;
    public bool untargetable = false;

    #endregion

    [HideInInspector]
    public bool bNoRecover = false;

    [HideInInspector]
    public UnityAction<float> OnModHP;
    [HideInInspector]
    public UnityAction<FHitInfo> OnPreGetDeadlyDamage;
    [HideInInspector]
    public UnityAction<FHitInfo> OnGetHeal;
    [HideInInspector]
    public UnityAction<FHitInfo> OnPreGetDamage;
    public Func<FHitInfo, FHitInfo> OnPreModHitInfo;
    [HideInInspector]
    public UnityAction<FHitInfo> OnPostGetDamage;
    [HideInInspector]
    public UnityAction<FHitInfo> OnDie;
    UISlider HPSlider, ShieldSlider;
    Rigidbody2D rigid;
    Renderer rndr;
    Building bd;

    [HideInInspector]
    public AIController ai;
    [HideInInspector]
    public BuffComponent buffComp;

    float lastHitTime;

    FHitInfo defaultHitInfo = default;

    void OnEnable()
    {
        // Seeds a base shield from the serialized shieldPoint, with no buff attached, when the
        // stack is empty.
        if (shieldStack == null)
            shieldStack = new();
        if (shieldStack.Count == 0)
            shieldStack.Add(new(shieldPoint, ModedMaxHP, null));

        // bNoRecover suppresses the shield refill and HP reset for exactly one enable; it is
        // cleared right after.
        if (!bNoRecover)
        {
            foreach (var shield in shieldStack)
                shield.RefillShield(ModedMaxHP);
            UpdateShieldSlider();

            // initHpMod is clamped to 0..1, so a unit can spawn damaged but never above max.
            HP = ModedMaxHP * Mathf.Clamp01(initHpMod);
        }
        bNoRecover = false;

        if (!rigid)
            rigid = GetComponent<Rigidbody2D>();
        if (!ai)
            ai = GetComponent<AIController>();
        if (!rndr)
            rndr = GetComponentInChildren<Renderer>();
        if (!bd)
            bd = GetComponent<Building>();

        if (!buffComp)
            buffComp = GetComponent<BuffComponent>();

        // Fallback hit info that names this unit as sender and receiver; ModHP substitutes it when
        // damage arrives without hit info, so HandelDie and the damage callbacks always get a
        // populated value.
        if (defaultHitInfo == default)
        {
            defaultHitInfo = new()
            {
                sender = transform,
                reciever = transform,
                atkParam = default,
            };
        }

        SetupHPSlider();

        SetupShieldSlider();

        // Subscription is paired with the removal in OnDisable so a pooled unit is not subscribed
        // twice.
        PlayerController.Instance.OnChangeDetailLayer += ChangeDetailLayer;
    }

    void OnDisable()
    {
        // Completing tweens with true restores the flash and scale before the object goes back to
        // the pool.
        DOTween.Kill(gameObject, true);
        if (HPSlider)
        {
            GameManager.Instance.Despawn(HPSlider.transform, 0);
            HPSlider = null;
        }
        if (ShieldSlider)
        {
            GameManager.Instance.Despawn(ShieldSlider.transform, 0);
            ShieldSlider = null;
        }
        PlayerController.Instance.OnChangeDetailLayer -= ChangeDetailLayer;
    }

    /// <summary>
    /// Keeps each shield's fill ratio while recomputing its capacity from the new max HP, using
    /// point/10 of max HP as the constructor does. Shields with zero capacity are skipped so the
    /// ratio never divides by zero.
    /// </summary>
    void ResetShieldByModMaxHp(float maxHp)
    {
        if (shieldStack == null || shieldStack.Count == 0 || MaxShieldValue == 0)
            return;
        foreach (var shield in shieldStack)
        {
            if (shield.maxValue != 0)
            {
                var shieldPoct = shield.currentValue / shield.maxValue;
                shield.maxValue = maxHp * shield.point * 0.1f;
                shield.currentValue = shield.maxValue * shieldPoct;
            }
        }
        UpdateShieldSlider();
    }

    public bool IsAlive()
    {
        return HP > 0f && gameObject.activeSelf;
    }

    public void SetupHPSlider()
    {
        // A hidden unit gets no bar at all; UpdateSlider then returns early because HPSlider stays
        // null.
        if (bHideSlider) return;
        if (!HPSlider)
            HPSlider = UIManager.Instance?.CreateSlider(transform.position + SliderOffset);
        if (HPSlider)
        {
            // Sibling index 0 places the bar first among its siblings.
            HPSlider.transform.SetSiblingIndex(0);
            HPSlider.transform.position = transform.position + SliderOffset;
            HPSlider.SetScale(Vector3.Scale(HPSlider.transform.localScale, SliderScale));

            if (isEnemy)
            {
                HPSlider?.SetBarColor(enemyCol);
            }
            else
            {
                HPSlider?.SetBarColor(playerCol);
            }
        }
        UpdateSlider();
    }

    public void SetupShieldSlider()
    {
        if (bHideSlider) return;

        if (!ShieldSlider)
            ShieldSlider = UIManager.Instance?.CreateSlider(transform.position + SliderOffset + Vector3.up * 0.15f);
        if (ShieldSlider)
        {
            ShieldSlider.transform.SetSiblingIndex(0);
            ShieldSlider.transform.position = transform.position + SliderOffset + Vector3.up * 0.15f;
            ShieldSlider.SetScale(Vector3.Scale(ShieldSlider.transform.localScale, SliderScale));

            ShieldSlider?.SetBarColor(Color.gray * 0.5f + Color.white * 0.5f);
        }
        UpdateShieldSlider();
    }

    public void UpdateSlider()
    {
        if (!HPSlider)
            return;

        // Visibility is reset to shown on each call and hidden again if any hide rule matches.
        HPSlider.SetVisible(true);

        // Hidden when forced hidden, when full and bHideInMax is set, when full and the detail
        // layer exceeds maxHpHideByDetailLayer, when the detail layer exceeds hideByDetailLayer,
        // or when dead.
        if (bHideSlider || ((bHideInMax && hp >= ModedMaxHP) || ((PlayerController.detailLayer > maxHpHideByDetailLayer && hp >= ModedMaxHP) || (PlayerController.detailLayer > hideByDetailLayer || hp <= 0f))))
        {
            HPSlider.SetVisible(false);
            return;
        }

        // Bar width shrinks as LvHpMod grows.
        HPSlider.UpdateSliderState(HP, ModedMaxHP, true, widthScale / LvHpMod);
    }

    public void UpdateShieldSlider()
    {
        if (!ShieldSlider)
            return;

        ShieldSlider.SetVisible(true);

        // Hidden when forced hidden, past the detail layer, or when there is no shield capacity or
        // remaining value.
        if (bHideSlider || PlayerController.detailLayer > hideByDetailLayer || CurrentShieldValue <= 0 || MaxShieldValue <= 0)
        {
            ShieldSlider.SetVisible(false);
            return;
        }

        ShieldSlider.UpdateSliderState(CurrentShieldValue, MaxShieldValue, true, widthScale / LvHpMod);
    }

    public void AddShield(FBuff relateBuff)
    {
        // New buff shields are appended and so become the top of the stack, absorbing damage first
        // in GetShieldDamage.
        shieldStack.Add(new(relateBuff.val, ModedMaxHP, relateBuff));
        UpdateShieldSlider();
    }

    /// <summary>
    /// Removes only the first shield tied to this buff; the base shield has a null buff.
    /// </summary>
    public void RemoveShield(FBuff relateBuff)
    {
        Shield removeShield = null;
        foreach (var shield in shieldStack)
        {
            if (shield.RelateBuff == relateBuff)
            {
                removeShield = shield;
                break;
            }
        }
        shieldStack.Remove(removeShield);
        UpdateShieldSlider();
    }

    public void ModHP(float val, FHitInfo info = default)
    {
        // Heals are clamped to reach exactly max HP and lethal damage to reach exactly zero; the
        // deadly callbacks fire before HP changes, so listeners still see the pre-hit value.
        // Example: HP 30, val -50 becomes -30.
        if (val > 0 && HP + val > ModedMaxHP)
            val = ModedMaxHP - HP;
        else if (val < 0 && HP + val <= 0)
        {
            val = -HP;
            OnPreGetDeadlyDamage?.Invoke(info);
            GameEvent.Send(EventIds.event_preGetDeadlyDamage, info);
        }

        // A unit already at zero HP is never changed or healed here.
        if (HP > 0)
        {
            HP += val;
            lastModHPTime = Time.time;
            OnModHP?.Invoke(val);
        }

        // Any damage restarts the regeneration delay used by Update.
        if (val < 0)
        {
            dmgTime = Time.time;
            if (info == default)
                info = defaultHitInfo;

            if (HP <= 0)
                HandelDie(info);
            else
                OnPostGetDamage?.Invoke(info);
        }
    }

    /// <summary>
    /// Timed regeneration pauses for DmgRecInterval after damage, while the flat hpRcvOffset
    /// applies every frame; a negative offset can therefore kill through ModHP.
    /// </summary>
    void Update()
    {
        if (Time.time - dmgTime > DmgRecInterval)
        {
            ModHP(HPRecoverSpeed * Time.deltaTime);
        }
        ModHP(hpRcvOffset * Time.deltaTime);

        HPSlider?.UpdateSliderPos(transform.position + SliderOffset);
        ShieldSlider?.UpdateSliderPos(transform.position + SliderOffset + Vector3.up * 0.15f);
    }

    int updateId;

    float deltaTime = 0;

    /// <summary>
    /// Percentage regeneration is staggered: each unit picks a random id once and only acts on
    /// fixed frames where fixedFrameCount % skips equals updateId % skips. deltaTime accumulates
    /// between runs so the total amount matches time passed. With skips 3 and id 7 it runs when the
    /// frame count leaves remainder 1.
    /// </summary>
    void FixedUpdate()
    {
        if (updateId <= 0)
            updateId = UnityEngine.Random.Range(1, 61);
        deltaTime += Time.fixedDeltaTime;
        var skips = GameManager.Instance.frameSkipCount;
        if (GameManager.Instance.fixedFrameCount % skips != updateId % skips)
            return;

        ModHP(hpPctgRcvOffset * ModedMaxHP * deltaTime);
        deltaTime = 0;
    }

    readonly int _fillColor = Shader.PropertyToID("_FillColor");
    readonly int _fillPhase = Shader.PropertyToID("_FillPhase");
    /// <summary>
    /// Healing listeners run before the crit roll and before the zero-heal check, so they fire even
    /// when nothing is healed.
    /// </summary>
    public void GetHeal(FHitInfo info)
    {
        OnGetHeal?.Invoke(info);

        // A crit multiplies Heal by CrtD; HealHpPctg is used only in the check below, and ModHP
        // receives Heal alone.
        if (info.atkParam.CrtR > 0 && UnityEngine.Random.value < info.atkParam.CrtR)
            info.atkParam.Heal *= info.atkParam.CrtD;

        if (info.atkParam.Heal <= 0 && info.atkParam.HealHpPctg <= 0)
            return;

        // Finishes any running flash or punch on this object before starting the green heal flash,
        // which fades over 0.3 seconds and then resets the fill color to white.
        DOTween.Kill(gameObject, true);
        if (!DOTween.IsTweening(transform, true))
        {
            if (rndr && rndr.material.HasProperty("_FillPhase"))  // 测试受击效果
            {
                var mpb = new MaterialPropertyBlock();
                float val = .2f;
                mpb.SetColor(_fillColor, Color.green);
                mpb.SetFloat(_fillPhase, val);
                rndr.SetPropertyBlock(mpb);
                DOTween.To(() => val, x => val = x, 0f, 0.3f).SetId(gameObject).OnComplete(() =>
               {
                   mpb.SetColor(_fillColor, Color.white);
                   mpb?.SetFloat(_fillPhase, val);
                   rndr?.SetPropertyBlock(mpb);
               });
            }
        }

        ModHP(info.atkParam.Heal);
    }

    public void GetDamage(FHitInfo info)
    {
        // Dead units ignore further hits.
        if (hp <= 0) return;

        // The modifier delegate may replace the whole hit info before resistances are read.
        if (OnPreModHitInfo != null)
            info = OnPreModHitInfo.Invoke(info);
        OnPreGetDamage?.Invoke(info);

        var dmg = info.atkParam.Damage;
        var mDmg = info.atkParam.MDamage;
        var sender = info.sender;

        // Physical damage uses the armor curve and magic damage uses MDef plus mDefOffset; each is
        // clamped at zero. Example: Damage 100 with armor 20 gives 50; MDamage 40 with MDef 0.25
        // gives 30.
        dmg *= (1 - DmgResist);
        if (dmg < 0)
        {
            Debug.LogWarning($"invalid physical damage value, {sender} to {info.reciever}");
            dmg = 0;
        }

        mDmg *= (1 - (MDef + mDefOffset));
        if (mDmg < 0)
        {
            Debug.LogWarning($"invalid magic damage value, {sender} to {info.reciever}");
            mDmg = 0;
        }

        if (dmg + mDmg <= 0)
            return;

        // A crit multiplies both parts by CrtD, e.g. 50 and 30 become 100 and 60.
        if (info.atkParam.CrtR > 0 && UnityEngine.Random.value < info.atkParam.CrtR)
        {
            dmg *= info.atkParam.CrtD;
            mDmg *= info.atkParam.CrtD;
            info.bCritical = true;
        }
        // Shields absorb only the physical part; magic damage bypasses them. With 30 shield the
        // 100 becomes 70, for 130 total.
        dmg = GetShieldDamage(dmg);

        var dmgVal = dmg + mDmg;
        // Fixed-damage units take 1 per hit, or the sender's decHeart capped at 14 when that
        // option is on and the sender is an Enemy.
        if (bFixedDmg)
        {
            if (sender && bFixedDmgModByDecHeart && sender.TryGetComponent<Enemy>(out var e))
                dmgVal = Mathf.Min(e.decHeart, 14);
            else
                dmgVal = 1;
        }
        // Damage is capped at current HP so recorded stats never exceed the HP actually lost.
        if (dmgVal > HP)
            dmgVal = HP;

        _ = BuildManager.Instance;

        info.dmgResult = dmgVal;

        FCardTypeInfo cardType = null;
        if (sender)
        {
            // Damage dealt is credited to the sender's card type and damage taken to the
            // receiver's, unless the receiver is also the sender.
            if (sender.TryGetComponent<Prop>(out var sendProp))
            {
                sendProp.CalcUptime(transform);
                cardType = sendProp.GetCardType();
            }
            if (cardType != null)
                cardType.dmg += dmgVal;
        }
        if (info.reciever && info.reciever != sender && info.reciever.TryGetComponent<Prop>(out var recieveProp))
        {
            cardType = recieveProp.GetCardType();
            if (cardType != null)
                cardType.takeDmg += dmgVal;
        }

        HitEffect(dmgVal, info);
        // Knockback is an impulse along hitDir, skipped when ignoreForce is set or there is no
        // Rigidbody2D.
        if (!ignoreForce && Mathf.Abs(info.atkParam.Force) > 0 && rigid)
            rigid.AddForce(info.hitDir * info.atkParam.Force, ForceMode2D.Impulse);
        ModHP(-dmgVal, info);
    }

    /// <summary>
    /// Walks the stack from the newest shield to the oldest, stopping once the damage is used up,
    /// and returns what is left for HP.
    /// </summary>
    public float GetShieldDamage(float dmg)
    {
        for (int i = shieldStack.Count - 1; i >= 0; i--)
        {
            shieldStack[i].GetDamage(ref dmg);
            if (dmg <= 0)
                break;
        }
        UpdateShieldSlider();
        return dmg;
    }

    private float _hitEffectCreateInterval = 0.3f;
    private void HitEffect(float dmg, FHitInfo info)
    {
        // Hits under 1% of max HP produce no visual effect.
        if (dmg < ModedMaxHP * 0.01f)
            return;
        // Critical hits flash the sprite white briefly and punch-scale the child named render.
        if (info.bCritical && punchScaleAmount > 0)
        {
            DOTween.Kill(gameObject, true);
            if (!DOTween.IsTweening(transform, true))
            {
                if (rndr && rndr.material.HasProperty("_FillPhase"))
                {
                    var mpb = new MaterialPropertyBlock();
                    float val = .8f;
                    mpb.SetColor(_fillColor, Color.white);
                    mpb.SetFloat(_fillPhase, val);
                    rndr.SetPropertyBlock(mpb);
                    DOTween.To(() => val, x => val = x, 0f, 0.05f).SetDelay(0.15f).SetId(gameObject).OnComplete(() =>
                    {
                        mpb?.SetFloat(_fillPhase, val);
                        rndr?.SetPropertyBlock(mpb);
                    });
                }
                var testNode = transform.Find("render");
                if (testNode != null)
                    testNode.DOPunchScale(punchScaleAmount * Vector3.one, 0.2f, 2).SetId(gameObject);
            }
        }

        // Spawned hit effects are throttled to one per 0.3 seconds per unit; the timer only
        // advances when creation succeeds.
        bool _delayLimit = Time.time - _lastHitCreateTime < _hitEffectCreateInterval;
        if (GameManager.Instance.HitFXList.Count == 0 || info.sender == info.reciever || info.atkProp == null || _delayLimit) return;
        if (SingletonClass<HitFxManager>.instance.CreateHitEffect(info, transform))
        {
            _lastHitCreateTime = Time.time;
        }
    }

    float _lastHitCreateTime;

    /// <summary>
    /// Makes every unit that currently lists this one as a target drop it through its AI; keys are
    /// collected first so the dictionary is not changed while it is iterated.
    /// </summary>
    public void RemoveFromSenderReciverDict()
    {
        if (!GameManager.Instance.SceneManager_TD) return;

        GameManager.Instance.SceneManager_TD.TryEndFight(this);
        var removeList = new List<HPComponent>();
        foreach (var pair in GameManager.Instance.SceneManager_TD.SenderReciverDict)
        {
            if (pair.Value.Contains(this))
                removeList.AddNew(pair.Key);
        }

        foreach (var unit in removeList)
        {
            if (unit.ai)
                unit.ai.SetRemoveTarget(this);
        }
    }

    /// <summary>
    /// Order matters: tweens are finished and targets released before OnDie runs, then the killer
    /// is notified and the kill is credited to a card.
    /// </summary>
    public void HandelDie(FHitInfo info)
    {
        DOTween.Kill(gameObject, true);
        RemoveFromSenderReciverDict();
        OnDie?.Invoke(info);

        if (info != default && info.sender != null && info.sender.TryGetComponent<AIController>(out var aic))
            aic.OnKillUnit?.Invoke(info);

        if (GameManager.Instance.SceneManager_TD)
        {
            if (info != default && info.sender && BuildManager.Instance)
            {
                FCardTypeInfo cardType = null;
                // Kill credit goes to the sender building's card, else to the card of an active
                // barrack building that owns the servant, else to the rocket tower card for
                // senders whose name starts with RocketBomb.
                if (info.sender.GetComponent<Building>()?.inCard != null)
                    cardType = BuildManager.Instance.GetCardTypeInfo(info.sender.GetComponent<Building>().inCard.id);
                else if (info.sender.GetComponent<Servant>()?.barrack && info.sender.GetComponent<Servant>().barrack.gameObject.activeSelf
                    && info.sender.GetComponent<Servant>().barrack.thisBuilding?.inCard != null)
                    cardType = BuildManager.Instance.GetCardTypeInfo(info.sender.GetComponent<Servant>().barrack.thisBuilding.inCard.id);
                else if (info.sender.name.StartsWith("RocketBomb"))
                    cardType = BuildManager.Instance.GetCardTypeInfo(EPropId.bd_rocketTower_i);
                if (cardType != null)
                    cardType.kill++;
            }
        }

        buffComp?.RemoveAllBuffOnDie();

        // Units with an AI die action play it, buildings run their destroy logic, and anything
        // else is despawned when bDespawnAfterDie is set and the object is still active.
        if (ai && ai.DieAction != null)
            ai.SetCurrentAction(ai.DieAction);
        else if (bd)
            bd.OnDestroyBuilding(info, false);
        else if (bDespawnAfterDie && transform && gameObject.activeSelf)
            GameManager.Instance.Despawn(transform);
    }

    /// <summary>
    /// Sends one very large hit through GetDamage, so resistances, shields and the usual death
    /// handling all apply. With ovrdHp the hp field is then forced to zero directly, which skips
    /// the bar refresh and the death handling.
    /// </summary>
    public void InstantKill(bool ovrdHp = false)
    {
        GetDamage(new()
        {
            atkParam = new()
            {
                Damage = 998001,
            },
            sender = transform,
            reciever = transform,
        });

        hp = ovrdHp ? 0 : hp;
    }

    public float GetHPPctg()
    {
        // Returns 0 instead of dividing when the maximum is not positive.
        if (ModedMaxHP <= 0) return 0;
        return HP / ModedMaxHP;
    }

    /// <summary>
    /// Fill ratio of all shields combined, 0 when there is no capacity.
    /// </summary>
    public float GetShieldPctg()
    {
        if (MaxShieldValue == 0)
            return 0;
        return CurrentShieldValue / MaxShieldValue;
    }

    void ChangeDetailLayer(int detailLayer)
    {
        UpdateSlider();
        UpdateShieldSlider();
    }
}
    /// <summary>
    /// One layer of the shield stack; capacity is point tenths of max HP, e.g. point 2 with 500 max
    /// HP absorbs 100.
    /// </summary>
    public class Shield
    {
        public float point;
        public float maxValue;
        public float currentValue;
        private FBuff relateBuff;
        public FBuff RelateBuff => relateBuff;

        public Shield(float point, float maxHp, FBuff relateBuff)
        {
            this.point = point;

            maxValue = maxHp * this.point / 10;
            currentValue = maxValue;

            this.relateBuff = relateBuff;
        }

        /// <summary>
        /// Recomputes capacity from the current max HP and fills it completely.
        /// </summary>
        public void RefillShield(float maxHp)
        {
            maxValue = maxHp * point / 10;
            currentValue = maxValue;
        }

        /// <summary>
        /// 获取伤害
        /// </summary>
        /// <param name="dmg"></param>
        /// <returns>是否有剩余伤害可以扣除HP</returns>
        public bool GetDamage(ref float dmg)
        {
            // A hit that reaches the remaining value empties the shield and passes the excess on,
            // returning true; example: 40 remaining and 70 damage leaves 30 damage. Smaller hits
            // are fully absorbed and return false.
            if (dmg >= currentValue)
            {
                dmg -= currentValue;
                currentValue = 0;
                return true;
            }
            else
            {
                currentValue -= dmg;
                dmg = 0;
                return false;
            }
        }
    }

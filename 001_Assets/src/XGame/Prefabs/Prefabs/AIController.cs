/*
 * Runs a unit's behaviour on physics steps. FixedUpdate limits each unit to one frame-skip slot,
 * Think picks the first group in ActionRequirementList whose requirements all pass and queues its
 * actions, and Execute ticks the current action, then moves on to the queue or a buffered group
 * once it is done. Attack, attack speed, move force and range values are worked out on every read
 * from base values, offsets, level data and HP or shield state. Target searches turn those ranges
 * into boxes, filter colliders, and pick targets by HP, distance or overlap order. A pause
 * counter, driven by cutscene and wave-break events, stops thinking until every pause has been
 * resumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Pathfinding;
using Framework.Physics;
using Spine.Unity;
using UniRx;
using MEC;
using Sirenix.OdinInspector;

/// <summary>
/// Also implements ISpawnable, but OnSpawn and OnDespawn have empty bodies, so setup and teardown
/// run through OnEnable and OnDisable.
/// </summary>
public class AIController : SerializedMonoBehaviour, ISpawnable
{
    /// <summary>
    /// Body states handled by SetBodyState; the value last applied is kept in currentBodyState, so
    /// a repeat call with the same state can skip restarting an animation.
    /// </summary>
    public enum EAIBodyState
    {
        none = -1,
        idle,
        run,
        attack,
        die,
        anim,
    }

    /// <summary>
    /// Starts at none, so the first idle, run or die request always counts as a change and starts
    /// its animation.
    /// </summary>
    protected EAIBodyState currentBodyState = EAIBodyState.none;
    public string IdleAnimName = "idle";
    public string RunAnimName = "run";
    public string DieAnimName = "die";

    /// <summary>
    /// True only while aiPauseStack is zero or less; AIPause raises the counter and AIResume lowers
    /// it, flooring it at zero.
    /// </summary>
    [HideInInspector]
    public bool bAIEnable => aiPauseStack <= 0;

    public float MoveForce = 2.5f;
    /// <summary>
    /// Zero while any disable-move request is counted; otherwise the flat offset is added before
    /// scaling, and the multiplier is floored at 0.1. Example: MoveForce 2.5, offset 0.5, mod 0.5
    /// gives 3.0 * 0.5 = 1.5; a mod of 0 gives 3.0 * 0.1 = 0.3.
    /// </summary>
    public float ModedMoveForce => disableMoveStack > 0 ? 0 :(MoveForce + MoveSpeedOffset) * Mathf.Max(MoveSpeedMod, .1f);

    public float BaseAtk = 20f;
    public float BaseAtkOffset;
    public float BaseAtkPctgOffset;
    /// <summary>
    /// Level data replaces BaseAtk only when currentLv is above zero and still indexes levelInfos.
    /// The flat offset is added, the sum is scaled by 1 + BaseAtkPctgOffset, the shield bonus is
    /// added after scaling, and the result is floored at 0.01. Example: base 20, offset 5, pctg
    /// 0.2, shield factor 0.1 with 50 shield points gives 25 * 1.2 + 5 = 35.
    /// </summary>
    public float ModedBaseAtk
    {
        get
        {
            if(hpComp != null)
            {
                float hpPctg = hpComp.GetHPPctg();
            }
            LevelComponent levelComp = GetComponent<LevelComponent>();
            float baseAtkCache = BaseAtk;
            float atkPctgMod = 1 + BaseAtkPctgOffset;
            if(levelComp && levelComp.currentLv > 0 && levelComp.levelInfos.Count > levelComp.currentLv)
            {
                baseAtkCache = levelComp.levelInfos[levelComp.currentLv].baseAtk;
            }
            float fixedValue = BaseAtkOffset;
            float pctgOffsetByShield = 0;
            // The shield bonus is flat and is not scaled by BaseAtkPctgOffset, since it is added
            // outside the product.
            if(AtkDamageOffsetByShield > 0 && hpComp != null)
            {
                pctgOffsetByShield += AtkDamageOffsetByShield * hpComp.TotalShieldPoint;
            }

            return Mathf.Max((baseAtkCache + fixedValue) * atkPctgMod + pctgOffsetByShield, .01f);
        }
    }

    [HideInInspector]
    public float ExtraAtkProp = 0;
    [HideInInspector]
    public int ExtraNormalAtkProp = 0;
    [HideInInspector]
    public int ExtraSpecialAtkProp = 0;
    [HideInInspector]
    public float CrtDOffset = 0;
    [HideInInspector]
    public float CrtRMod;
    [HideInInspector]
    public float CrtDMod = 1;
    [HideInInspector]
    public float BuffValMod = 1;
    [HideInInspector]
    public float BuffDrtnMod = 1;
    [HideInInspector]
    public bool bTransformer = false;

    public float AtkScale = 1;
    public float AtkDamageOffsetByShield = 0;
    public float AtkDmgPctgOffsetByHp = 0;
    /// <summary>
    /// Grows as HP falls: AtkDmgPctgOffsetByHp times one minus GetHPPctg. If GetHPPctg is a 0 to 1
    /// fraction, a factor of 0.5 at 40% HP gives 0.5 * 0.6 = 0.3. Returns zero when the factor is
    /// not positive or there is no HPComponent.
    /// </summary>
    public float NormalAtkExtraOffset {
        get {
            float hpPctgOffset = 0;
            if(AtkDmgPctgOffsetByHp > 0 && hpComp != null)
            {
                hpPctgOffset += AtkDmgPctgOffsetByHp * (1 - hpComp.GetHPPctg());
            }

            return hpPctgOffset;
        }
    }
    /// <summary>
    /// Returns zero in every case.
    /// </summary>
    public float SpecialAtkExtraOffset {
        get {
            return 0;
        }
    }

    /// <summary>
    /// Recorded from the transform in each OnEnable; GetRallyPoint returns it, raised by half a
    /// unit, as the rally point for units outside the enemy layers when no earlier rule applies.
    /// </summary>
    [HideInInspector]
    public Vector3 spawnPos = default;

    /// <summary>
    /// Set by SetFacing: true after facing a target to the left, false after facing one to the
    /// right.
    /// </summary>
    [HideInInspector]
    public bool flipFacing = false;

    public float AtkPctgOffset = 0;
    public float NormalAtkPctgOffset = 0;
    public float SpecialAtkPctgOffset = 0;
    public float tempNormalAtkPctgOffset = 0;
    public float tempSpecialAtkPctgOffset = 0;
    /// <summary>
    /// ModedBaseAtk scaled by 1 + AtkPctgOffset and then by AtkScale. Example: 35 with offset 0.1
    /// and scale 2 gives 35 * 1.1 * 2 = 77.
    /// </summary>
    public float ModedAtk => ModedBaseAtk * (1 + AtkPctgOffset) * AtkScale;

    public int resist = 1;
    /// <summary>
    /// Units on layer 12 or 19 report 999, so the receiver-count checks in SetTarget and
    /// IsTargetCanSet only treat them as full once the int stored for them in reciverList reaches
    /// 999; other units report resist.
    /// </summary>
    public int resistModify
    {
        get
        {
            if(gameObject.layer == 12 || gameObject.layer == 19)
                return 999;
            else
                return resist;
        }
    }

    /// <summary>
    /// Upper bound of the clamp in ModedAtkSpd; the lower bound is 2.
    /// </summary>
    private const float MaxAtkSpd = 180f;
    public float BaseAtkSpd = 20f;
    public float AtkSpeedMod = 1f;
    public float AtkSpeedOffset = 0;
    public float BaseAtkSpdPctgOffset = 0;
    public float BaseAtkSpdPctgOffsetByHp = 0;
    public float BaseAtkSpeedOffsetByShield = 0;
    public float AtkSpdPctgOffset = 0;
    /// <summary>
    /// Any positive value is returned as is by ModedAtkSpd, skipping level data, offsets and the 2
    /// to 180 clamp.
    /// </summary>
    public float overrideAtkSpd = -1;
    /// <summary>
    /// Level data may replace BaseAtkSpd. The flat offset is added, then scaled by 1 +
    /// BaseAtkSpdPctgOffset plus an HP-loss bonus, the shield bonus is added, and the total is
    /// scaled by (1 + AtkSpdPctgOffset) * AtkSpeedMod and clamped to 2..180. Example: base 20, HP
    /// factor 0.5 at half HP gives 20 * 1.25 = 25; with AtkSpdPctgOffset 0.2 and mod 1 this becomes
    /// 30.
    /// </summary>
    public float ModedAtkSpd {
        get {
            if(overrideAtkSpd > 0)
            {
                return overrideAtkSpd;
            }
            float atkSpdCache = BaseAtkSpd;
            LevelComponent levelComp;
            if(TryGetComponent(out levelComp))
            {
                if(levelComp.currentLv > 0 && levelComp.levelInfos.Count > levelComp.currentLv)
                {
                    atkSpdCache = levelComp.levelInfos[levelComp.currentLv].baseAtkSpd;
                }
            }
            float fixedValue = AtkSpeedOffset;
            float pctgMod = 1 + BaseAtkSpdPctgOffset;
            float pctgModForAtkSpd = 1 + AtkSpdPctgOffset;
            float pctgModByHp = 0;
            float fixValueByShield = 0;

            if(BaseAtkSpdPctgOffsetByHp > 0 && hpComp != null)
            {
                // Unlike the attack version, the HP bonus here adds to the percentage multiplier
                // rather than being returned on its own.
                pctgMod += BaseAtkSpdPctgOffsetByHp * (1 - hpComp.GetHPPctg());
            }
            if(BaseAtkSpeedOffsetByShield > 0 && hpComp != null)
            {
                fixValueByShield += BaseAtkSpeedOffsetByShield * hpComp.TotalShieldPoint;
            }

            pctgModForAtkSpd *= AtkSpeedMod;

            return Mathf.Clamp(((atkSpdCache + fixedValue) * pctgMod + fixValueByShield) * pctgModForAtkSpd, 2, MaxAtkSpd);
        }
    }
    /// <summary>
    /// Attack interval as 20 / ModedAtkSpd, so speed 20 gives 1. Example: speed 30 gives about
    /// 0.667 and the 180 cap gives about 0.111. SetBodyState compares Spine attack animation length
    /// against this value.
    /// </summary>
    public float Interval {
        get {
            return ModedAtkSpd <= 0 ? 999 : (1 / (ModedAtkSpd / 20));
        }
    }

    /// <summary>
    /// Ratio of ModedAtkSpd to the level-adjusted base speed, used as the attack animation speed.
    /// Example: base 20 and moded 30 gives 1.5. A base of zero or less returns 1 instead of
    /// dividing.
    /// </summary>
    public float AtkSpdMultiplier {
        get {
            LevelComponent levelComp = GetComponent<LevelComponent>();
            float atkSpdCache = BaseAtkSpd;
            if(levelComp && levelComp.currentLv > 0 && levelComp.levelInfos.Count > levelComp.currentLv)
            {
                atkSpdCache = levelComp.levelInfos[levelComp.currentLv].baseAtkSpd;
            }

            return atkSpdCache <= 0 ? 1 : ModedAtkSpd / atkSpdCache;
        }
    }

    public LayerMask BlockLayers;

    public LayerMask HitLayers;

    /// <summary>
    /// When a search passes exactly this mask, GetAllTargets applies heal filters and the target
    /// setters assign aiInfo.target directly, without SetTarget's fight bookkeeping.
    /// </summary>
    public LayerMask HealLayers;

    /// <summary>
    /// When true, SetFacing returns without changing any scale or flipFacing.
    /// </summary>
    public bool bNoSetFacing;

    /// <summary>
    /// When true, SetFacing flips the child found as root instead of this transform.
    /// </summary>
    public bool bSetFacingByRoot;

    /// <summary>
    /// Full size of the base attack box; ModedAtkRange grows it and GetRange and GetSearchRange
    /// read it directly.
    /// </summary>
    public Vector3 AtkRange;

    /// <summary>
    /// Offset of the attack and search box centers from their base point; its direction also sets
    /// which way AtkRangeOffset shifts those centers.
    /// </summary>
    public Vector3 AtkRangeBias;
    /// <summary>
    /// Per-axis factor on how far AtkRangeOffset pulls the box centers back along the bias
    /// direction.
    /// </summary>
    [SerializeField]
    [Tooltip("determain how atkRangeOffset calculate with origin range")]
    private Vector2 centerModifier = Vector2.one;
    /// <summary>
    /// Per-axis factor, sign ignored, on how much AtkRangeOffset grows ModedAtkRange on each side.
    /// </summary>
    [SerializeField]
    [Tooltip("determain how atkRangeOffset calculate with origin range")]
    private Vector2 offsetModifier = Vector2.one;

    /// <summary>
    /// Applied as a uniform local scale to the Spine skeleton in OnEnable, but only when the
    /// skeleton sits on a different transform from this one.
    /// </summary>
    public float sizeScale = 1f;

    public float ExtraSearchRange = 0;
    /// <summary>
    /// Extra margin added once per axis by GetSearchSize; SearchRangeOffset is added to the
    /// authored value.
    /// </summary>
    public float ModedExtraSearchRange => ExtraSearchRange + SearchRangeOffset;

    Transform _root = null;
    /// <summary>
    /// Looks up the root child on first use and caches it; the Unity truthiness test reruns the
    /// search while the cache is empty or destroyed, so a missing child is searched for again on
    /// every read.
    /// </summary>
    private Transform root
    {
        get
        {
            if(!_root)
                _root = transform.FindDeepChild("root");
            return _root;
        }
    }

    /// <summary>
    /// Starts from the transform's bottom point, adds the root child's local position for buildings
    /// with space oneTwo or twoOne, adds the bias, then subtracts the bias direction times
    /// AtkRangeOffset scaled by centerModifier. Example: bias (0,2), offset 1, modifier (1,1) moves
    /// the center to (0,1) from the base, while ModedAtkRange grows by 2 in y, so the far edge
    /// stays at 2 + AtkRange.y / 2 and the box grows back toward and past the unit.
    /// </summary>
    public Vector2 ModedAtkRangeCenter {
        get {
            var posOffset = Vector3.zero;
            Building thisBPBuilding;
            if(TryGetComponent(out thisBPBuilding))
            {
                if(PropManager.IsBuilding(thisBPBuilding.id))
                {
                    if(thisBPBuilding.space == ESpace.oneTwo ||
                        thisBPBuilding.space == ESpace.twoOne)
                    {
                        if(root != null)
                        {
                            posOffset = root.localPosition;
                        }
                    }
                }
            }
            return (Vector2)(transform.GetBottomL() + posOffset + AtkRangeBias - Vector3.Scale(AtkRangeBias.normalized * AtkRangeOffset, centerModifier));
        }
    }
    /// <summary>
    /// Same shift rules as ModedAtkRangeCenter, but based on GetSearchTargetCenter, so servants
    /// search around their rally flag, master or barrack instead of themselves.
    /// </summary>
    public Vector2 ModedSearchRangeCenter {
        get {
            var posOffset = Vector3.zero;
            Building thisBPBuilding;
            if(TryGetComponent(out thisBPBuilding))
            {
                if(PropManager.IsBuilding(thisBPBuilding.id))
                {
                    if(thisBPBuilding.space == ESpace.oneTwo ||
                        thisBPBuilding.space == ESpace.twoOne)
                    {
                        if(root != null)
                        {
                            posOffset = root.localPosition;
                        }
                    }
                }
            }
            return (Vector2)(GetSearchTargetCenter() + posOffset + AtkRangeBias - Vector3.Scale(AtkRangeBias.normalized * AtkRangeOffset, centerModifier));
        }
    }

    /// <summary>
    /// AtkRange plus twice AtkRangeOffset per axis, scaled by the absolute value of offsetModifier.
    /// Example: AtkRange (3,3), offset 1, modifier (1,0.5) gives (5,4).
    /// </summary>
    public Vector2 ModedAtkRange {
        get {
            Vector2 tempValue = Vector2.one * AtkRangeOffset;
            tempValue.x *= Mathf.Abs(offsetModifier.x);
            tempValue.y *= Mathf.Abs(offsetModifier.y);
            return (Vector2)AtkRange + 2 * tempValue;
        }
    }

    float atkRangeOffset = 0;
    public float AtkRangeOffset
    {
        get => atkRangeOffset;
        // Every assignment raises OnModRange, even when the value is unchanged; servants with a
        // barrack use it to rebuild their connected positions.
        set
        {
            atkRangeOffset = value;
            OnModRange?.Invoke();
        }
    }

    float searchRangeOffset = 0;
    public float SearchRangeOffset
    {
        get => searchRangeOffset;
        // Raises OnModRange like AtkRangeOffset, because it changes ModedExtraSearchRange and so
        // the search bound.
        set
        {
            searchRangeOffset = value;
            OnModRange?.Invoke();
        }
    }
    public float ExtraAtkProb = 0;
    public float CrtProb = 0;

    public bool extraNormalParallelBullet = false;
    public bool extraSpecialParallelBullet = false;

    /// <summary>
    /// When true, GetAllTargets searches two strips one unit wide, one vertical and one horizontal,
    /// through the search center instead of the full search box.
    /// </summary>
    public bool bCrossRange;

    public bool isMelee = false;

    /// <summary>
    /// When true, targets whose grid-snapped center is not in connectedPosInRange are skipped; that
    /// list is only rebuilt for servants with a barrack.
    /// </summary>
    public bool bIgnoreTargetInDisconnectArea = false;

    HPComponent _hpComp;
    /// <summary>
    /// Cached on first read; the Unity truthiness test repeats GetComponent while none is found or
    /// the cached one was destroyed.
    /// </summary>
    public HPComponent hpComp
    {
        get
        {
            if(!_hpComp)
            {
                _hpComp = GetComponent<HPComponent>();
            }
            return _hpComp;
        }
    }

    /// <summary>
    /// Raised by the range-offset setters; OnEnable adds SearchConnectedPosition to it for barrack
    /// servants.
    /// </summary>
    [HideInInspector]
    public UnityAction OnModRange;
    
    [HideInInspector]
    public UnityAction<AIAction> OnSetNewAction;
    [HideInInspector]
    public UnityAction<AIAction> OnExitAction;
    [HideInInspector]
    public UnityAction OnChangeAction;
    [HideInInspector]
    public UnityAction OnRevive;
    [HideInInspector]
    public UnityAction<FHitInfo> OnKillUnit;

    public float ctrlDbfResist;
    public float displacementDbfResist;
    

    public float BPOffset = 0;
    /// <summary>
    /// ModedMaxHP times the unmodified MoveForce, plus BPOffset; without an HPComponent only
    /// BPOffset is left. Example: 100 HP, MoveForce 2.5, offset 10 gives 260.
    /// </summary>
    public float BP {
        get
        {
            float bpCache = 0;
            if(hpComp) bpCache = hpComp.ModedMaxHP;
            bpCache *= MoveForce;
            return bpCache + BPOffset;
        }
    }

    /// <summary>
    /// Frame-skip slot. FixedUpdate assigns a random 1..120 while it is zero, since the int
    /// Random.Range excludes its upper bound.
    /// </summary>
    [HideInInspector]
    public int updateId;
    public int atkPropBounceTime;
    public int skillPropBounceTime;

    public AIAction ReviveAction;
    /// <summary>
    /// Set as the current action at the end of each OnEnable when assigned.
    /// </summary>
    public AIAction DebutAction;

    public FAIInfo aiInfo;
    [HideInInspector]
    public Vector3 orgIkTargetPos = default;

    /// <summary>
    /// Order is priority: Think tests groups from first to last. Awake numbers their actions in
    /// this same order.
    /// </summary>
    public List<FActionRequireInfo> ActionRequirementList = new List<FActionRequireInfo>();
    /// <summary>
    /// FixedUpdate switches to this action once the HPComponent reports death; while paused or at
    /// game over it is the only action left running.
    /// </summary>
    public AIAction DieAction = new AIActionDie();
    /// <summary>
    /// Holds the remaining actions of the group Think chose; Execute dequeues the next one each
    /// time the current action finishes.
    /// </summary>
    public Queue<AIAction> actionQueue = new Queue<AIAction>();

    public AIAction currentAction;
    /// <summary>
    /// Actions of a group whose requirements passed while the current action could not be
    /// interrupted; Execute starts them only after actionQueue is empty.
    /// </summary>
    protected AIAction[] bufferAction;

    public bool focusHomebase;

    public float MoveSpeedMod = 1;
    public float MoveSpeedOffset = 0;
    /// <summary>
    /// Counts disable-move requests; while above zero ModedMoveForce is zero.
    /// </summary>
    [HideInInspector]
    public int disableMoveStack;
    /// <summary>
    /// Adds up fixed steps, including ones skipped by the frame-skip gate, so Execute receives all
    /// the time since this unit last ran.
    /// </summary>
    float deltaTime;

    public float ExcludeRange = 0f;

    /// <summary>
    /// Grows the raw AtkRange by twice ExtraSearchRange per axis, ignoring the offsets used by
    /// GetSearchSize. Example: AtkRange (3,3) with extra 1 gives (5,5).
    /// </summary>
    public Vector2 GetSearchRange()
    {
        return new Vector2(AtkRange.x + 2 * ExtraSearchRange, AtkRange.y + 2 * ExtraSearchRange);
    }

    /// <summary>
    /// Gives each action an id that is unique across all groups, counting from 0 in list order;
    /// groups with two and three actions get 0,1 and then 2,3,4, which GetActionById relies on. It
    /// also keeps the skeleton's frame-skip count in step with GameManager.
    /// </summary>
    private void Awake()
    {
        int actionId = 0;
        foreach (var item in ActionRequirementList)
        {
            foreach (var act in item.actions)
            {
                act.actionId = actionId;
                actionId++;
            }
        }

        GameManager.Instance.OnFrameSkipCountMod += () =>
        {
            aiInfo.ownerSkeleAnim?.SetFrameSkipCount(GameManager.Instance.frameSkipCount);
        };
    }

    /// <summary>
    /// Fills only the references aiInfo is still missing, so a re-enabled instance keeps the ones
    /// it found before, then resets per-life state and subscribes to pause, damage and range
    /// events.
    /// </summary>
    void OnEnable()
    {
        if (aiInfo == null) aiInfo = new FAIInfo();
        if (!aiInfo.owner) aiInfo.owner = this;
        if (!aiInfo.ownerAnimator) aiInfo.ownerAnimator = GetComponent<Animator>();
        if (!aiInfo.ownerRigid) aiInfo.ownerRigid = GetComponent<Rigidbody2D>();
        if (!aiInfo.ownerCollider) aiInfo.ownerCollider = GetComponent<Collider2D>();
        if (!aiInfo.ownerSeeker) aiInfo.ownerSeeker = GetComponent<Seeker>();
        if (!aiInfo.ownerServant) aiInfo.ownerServant = GetComponent<Servant>();
        // On a first enable the skeleton is found and given the frame-skip count; on later enables
        // it is forced back to setup pose, and Update(0) applies that at once.
        if (!aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim = GetComponentInChildren<SkeletonAnimation>();
            aiInfo.ownerSkeleAnim?.SetFrameSkipCount(GameManager.Instance.frameSkipCount);
        }
        else
        {
            SetBodyState(EAIBodyState.none);
            aiInfo.ownerSkeleAnim.Update(0);
        }
        if (aiInfo.ownerSkeleAnim && aiInfo.ownerSkeleAnim.transform != transform) aiInfo.ownerSkeleAnim.transform.localScale = sizeScale * Vector3.one;
        if (!aiInfo.ownerNPC) aiInfo.ownerNPC = GetComponent<NPC>();
        if (!aiInfo.ownerSSv) aiInfo.ownerSSv = GetComponent<SServant>();
        if (!aiInfo.ownerMaster) aiInfo.ownerMaster = GetComponent<Master>();
        if (!aiInfo.ownerBuff) aiInfo.ownerBuff = GetComponent<BuffComponent>();

        if (!aiInfo.firePoint) aiInfo.firePoint = transform.FindDeepChild("firePoint");
        // Summon points are collected only while the list is empty, so the first set found is
        // reused.
        if (aiInfo.summonPoints.Count == 0) aiInfo.summonPoints = transform.FindChildren("summonPoint");
        // The first enable records the ik target's local position; later enables put it back
        // there, undoing any moves made during the previous life.
        if (!aiInfo.fPTarget)
        {
            aiInfo.fPTarget = transform.FindDeepChild("ikTarget");
            if(aiInfo.fPTarget)
            {
                orgIkTargetPos = aiInfo.fPTarget.localPosition;
            }
        }
        else
        {
            aiInfo.fPTarget.localPosition = orgIkTargetPos;
        }
        if (!aiInfo.ownerShadow) aiInfo.ownerShadow = transform.FindDeepChild("shadow");
        // Tied to this GameObject by CancelWith, so the delayed toggle is dropped if the object
        // goes away first.
        Timing.RunCoroutine(WeirdFixOfFirePoint().CancelWith(gameObject));

        // Clears per-life state so a reused instance does not start with the previous life's hit,
        // target or path.
        aiInfo.damageInfo = default;
        aiInfo.target = null;
        aiInfo.path = null;
        aiInfo.hitCount = 0;
        spawnPos = transform.position;

        foreach (var item in ActionRequirementList)
        {
            item.ResetAll();
        }

        // Snowfield maps give the rigidbody a fixed drag of 8.5.
        if(GameManager.Instance.SceneManager_TD != null &&
            GameManager.Instance.SceneManager_TD.thisScene == EScene.snowfield_td &&
            aiInfo.ownerRigid)
        {
            aiInfo.ownerRigid.drag = 8.5f;
        }

        if(hpComp)
        {
            hpComp.OnPostGetDamage += HpComp_OnPostGetDamage;
        }

        // The counter is reset before the new subscriptions, so pauses left from before the
        // disable do not carry over. During a wave break AIPause raises it to 1; otherwise
        // AIResume takes it to -1, floors it back to 0 and resumes requirements.
        aiPauseStack = 0;
        CutsceneManager.Instance.OnCutsceneBegin += AIPause;
        CutsceneManager.Instance.OnCutsceneEnd += AIResume;

        if(WaveManager.Instance)
        {
            WaveManager.Instance.OnBeingBreak += AIPause;
            WaveManager.Instance.OnEndBreak += AIResume;

            if(WaveManager.Instance.breaking)
            {
                AIPause();
            }
            else
            {
                AIResume();
            }
        }

        // Runs one frame later. Only servants that have a barrack at that point subscribe to
        // cell-tag updates and range changes and build their connected positions.
        UpdateEx.NextFrameRun(() =>
        {
            if(aiInfo.ownerServant && aiInfo.ownerServant.barrack)
            {
                LandManager.Instance.OnUpdateCellTag += SearchConnectedPositionOnUpdateCellTag;
                OnModRange += SearchConnectedPosition;
                SearchConnectedPosition();
            }
        });

        if (DebutAction != null)
        {
            SetCurrentAction(DebutAction);
        }
    }

    /// <summary>
    /// After 0.1 seconds the ik target's GameObject is switched off and on again, which reruns its
    /// own disable and enable handling.
    /// </summary>
    protected virtual IEnumerator<float> WeirdFixOfFirePoint()
    {
        yield return Timing.WaitForSeconds(0.1f);
        aiInfo.fPTarget?.gameObject.SetActive(false);
        aiInfo.fPTarget?.gameObject.SetActive(true);
    }

    /// <summary>
    /// Ends the current action first so its ExitAction runs, then removes the handlers OnEnable
    /// added; the barrack handlers are removed under the same servant-and-barrack test used to add
    /// them.
    /// </summary>
    void OnDisable()
    {
        SetCurrentAction(null);
        
        CutsceneManager.Instance.OnCutsceneBegin -= AIPause;
        CutsceneManager.Instance.OnCutsceneEnd -= AIResume;

        if(WaveManager.Instance)
        {
            WaveManager.Instance.OnBeingBreak -= AIPause;
            WaveManager.Instance.OnEndBreak -= AIResume;
        }

        if(hpComp)
        {
            hpComp.OnPostGetDamage -= HpComp_OnPostGetDamage;
        }

        if(aiInfo.ownerServant && aiInfo.ownerServant.barrack)
        {
            LandManager.Instance.OnUpdateCellTag -= SearchConnectedPositionOnUpdateCellTag;
            OnModRange -= SearchConnectedPosition;
        }
    }

    private int aiPauseStack = 0;

    /// <summary>
    /// The death check comes first, so a dead unit gets DieAction even while paused. When paused or
    /// at game over, any other action is cleared and the step ends, but a running DieAction keeps
    /// executing.
    /// </summary>
    void FixedUpdate()
    {
        if (hpComp && !hpComp.IsAlive() && DieAction != null && currentAction != DieAction)
        {
            SetCurrentAction(DieAction);
        }
        if (!bAIEnable || GameManager.Instance.SceneManager_TD != null && GameManager.Instance.SceneManager_TD.bGameOver)
        {
            if(currentAction != DieAction || currentAction == null)
            {
                if (currentAction != null)
                    SetCurrentAction(null);

                return;
            }
        }

        // Each unit runs on frames where fixedFrameCount and updateId have the same remainder by
        // the skip count. Example: skip 3, updateId 7 runs on frames where count % 3 is 1. An
        // action with exctEachFrame set runs on every frame.
        var frameSkipCountCache = GameManager.Instance.frameSkipCount;
        if (updateId == 0) updateId = UnityEngine.Random.Range(1, 121);
        deltaTime += Time.fixedDeltaTime;
        if (GameManager.Instance.fixedFrameCount % frameSkipCountCache != updateId % frameSkipCountCache)
        {
            if (currentAction == null || !currentAction.exctEachFrame) return;
        }

        // Thinking stops during cutscenes and game over, but Execute still advances whatever
        // action is current.
        if (!CutsceneManager.Instance.bOnCutscene && !(GameManager.Instance.SceneManager_TD != null && GameManager.Instance.SceneManager_TD.bGameOver))
        {
            Think();
        }

        Execute(deltaTime);
        deltaTime = 0;
    }

    /// <summary>
    /// Visits the actions of every group in list order, the same order Awake uses for ids.
    /// </summary>
    public void HandleEachAiAction(Action<AIAction> opration)
    {
        foreach(var reqInfo in ActionRequirementList)
        {
            foreach(var action in reqInfo.actions)
            {
                opration(action);
            }
        }
    }

    public void HandleEachAiRequirement(Action<AIRequirement> opration)
    {
        foreach(var reqInfo in ActionRequirementList)
        {
            foreach(var requirement in reqInfo.requirements)
            {
                opration(requirement);
            }
        }
    }

    /// <summary>
    /// Only the first of a set of nested pauses does the work: idle body, paused requirements, no
    /// action and cleared target, path and damage info. Later calls only raise the counter.
    /// </summary>
    public void AIPause()
    {
        aiPauseStack++;
        if(aiPauseStack > 1)
        {
            return;
        }

        SetBodyState(EAIBodyState.idle);
        for (int i = 0; i < ActionRequirementList.Count; i++)
        {
            ActionRequirementList[i].PauseAllRequirement();
        }
        SetCurrentAction(null);
        if (aiInfo != null)
        {
            aiInfo.target = null;
            aiInfo.path = null;
            aiInfo.damageInfo = default(FHitInfo);
        }
    }

    /// <summary>
    /// Parameterless overload so the method can be added to the cutscene and wave events, which
    /// need an exact no-argument signature; the optional parameter of the other overload does not
    /// satisfy that.
    /// </summary>
    public void AIResume()
    {
        AIResume(false);
    }

    /// <summary>
    /// Only the call that brings the counter to zero or below resumes anything; the counter is
    /// floored at zero and groups with no actions keep their requirements paused. With
    /// instantlyExe, Execute runs once with a single fixed step instead of waiting for FixedUpdate.
    /// </summary>
    public void AIResume(bool instantlyExe = false)
    {
        aiPauseStack--;
        if(aiPauseStack > 0)
        {
            return;
        }

        aiPauseStack = Mathf.Max(0, aiPauseStack);
        
        for (int i = 0; i < ActionRequirementList.Count; i++)
        {
            if(ActionRequirementList[i].actions.Length <= 0)
            {
                continue;
            }
            foreach(var req in ActionRequirementList[i].requirements)
            {
                req.Resume();
            }
        }

        if(instantlyExe)
            Execute(Time.fixedDeltaTime);
    }

    /// <summary>
    /// Runs only when there is no action or the current one can be interrupted. The first group
    /// whose requirements all pass refills actionQueue and starts its first action. If that action
    /// cannot be interrupted, a later passing group is buffered instead and the pass ends.
    /// MeetAllRequirements is called for each group visited.
    /// </summary>
    protected virtual void Think()
    {
        if (currentAction == null || currentAction.canBreak)
        {
            for (int i = 0; i < ActionRequirementList.Count; i++)
            {
                if (ActionRequirementList[i].actions.Length <= 0)
                {
                    continue;
                }
                var bMeetAllRequire = ActionRequirementList[i].MeetAllRequirements(aiInfo);
                if ((currentAction == null || currentAction.canBreak) && bMeetAllRequire)
                {
                    actionQueue.Clear();
                    foreach (var item in ActionRequirementList[i].actions)
                    {
                        actionQueue.Enqueue(item);
                    }
                    var action = actionQueue.Dequeue();

                    // If the group's first action is already current, it is not restarted and the
                    // group's requirements are not reset, but the queue still holds the group's
                    // other actions.
                    if (currentAction != action)
                    {
                        SetCurrentAction(action);
                        ActionRequirementList[i].ResetAllRequirement();
                    }

                    // When the group allows further thinking, later groups in the same pass may
                    // replace the action just set.
                    if (!ActionRequirementList[i].ContinueThink())
                    {
                        break;
                    }
                }
                else if (bMeetAllRequire)
                {
                    ActionRequirementList[i].ResetAllRequirement();
                    bufferAction = ActionRequirementList[i].actions;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Starts the current action if it is not ready, then ticks it in the same call if it became
    /// ready. When it is done, the next action comes from actionQueue, then from bufferAction, and
    /// otherwise the action is cleared.
    /// </summary>
    protected virtual void Execute(float tick)
    {
        if (currentAction != null && !currentAction.isReady)
        {
            currentAction.BeginActionBox();
        }
        
        if(currentAction != null && currentAction.isReady && !currentAction.isDone)
        {
            // Actions that run every frame are ticked in fixed-step slices, about tick divided by
            // the step times, so time saved up over skipped frames is replayed step by step; the
            // loop ends early once the action is not ready or is done.
            if(currentAction.exctEachFrame)
            {
                float frameEach = Time.fixedDeltaTime;
                for(int i = 0; i < tick / frameEach; i++)
                {
                    currentAction.TickActionBox(frameEach);

                    if(!currentAction.isReady || currentAction.isDone)
                    {
                        break;
                    }
                }
            }
            else
            {
                currentAction.TickActionBox(tick);
            }
            
        }

        if (currentAction != null && currentAction.isReady && currentAction.isDone)
        {
            if (actionQueue.Count > 0)
            {
                SetCurrentAction(actionQueue.Dequeue());
            }
            else if(bufferAction != null && bufferAction.Length > 0)
            {
                foreach (var item in bufferAction)
                {
                    actionQueue.Enqueue(item);
                }
                bufferAction = null;
                SetCurrentAction(actionQueue.Dequeue());
            }
            else
            {
                SetCurrentAction(null);
            }
        }
    }

    #region action
    /// <summary>
    /// switch the current action, if the new action is null, the current action will end.
    /// </summary>
    /// <param name="newAction"></param>
    public void SetCurrentAction(AIAction newAction)
    {
        // Exit handlers run even when the new action is the same object as the old one.
        // OnExitAction sees the old action before its ExitAction. With null, neither
        // OnSetNewAction nor OnChangeAction is raised.
        OnExitAction?.Invoke(currentAction);
        currentAction?.ExitAction();
        currentAction = newAction;
        if (currentAction == null) return;
        currentAction.aiInfo = aiInfo;
        OnSetNewAction?.Invoke(newAction);
        OnChangeAction?.Invoke();
    }
    #endregion

    /// <summary>
    /// A target to the left makes the x and z scale negative, a target to the right makes them
    /// positive, and a target at the same x changes nothing. The y scale is kept as is.
    /// </summary>
    public void SetFacing(float targetX)
    {
        if (bNoSetFacing) return;
        var oldScale = transform.localScale;
        if (targetX < transform.position.x)
        {
            flipFacing = true;
            if(bSetFacingByRoot)
            {
                oldScale = root.localScale;
                root.localScale = new Vector3(-Mathf.Abs(oldScale.x), oldScale.y, -Mathf.Abs(oldScale.z));
            }
            else
            {
                transform.localScale = new Vector3(-Mathf.Abs(oldScale.x), oldScale.y, -Mathf.Abs(oldScale.z));
            }
        }
        else if (targetX > transform.position.x)
        {
            flipFacing = false;
            if(bSetFacingByRoot)
            {
                oldScale = root.localScale;
                root.localScale = new Vector3(Mathf.Abs(oldScale.x), oldScale.y, Mathf.Abs(oldScale.z));
            }
            else
            {
                transform.localScale = new Vector3(Mathf.Abs(oldScale.x), oldScale.y, Mathf.Abs(oldScale.z));
            }
        }
    }

    public EAIBodyState GetBodyState() => currentBodyState;

    /// <summary>
    /// Returns without recording the state when aiInfo, its owner or the owner's active flag is
    /// missing. Most states prefer the Spine skeleton and fall back to the Animator, and the state
    /// is stored at the end.
    /// </summary>
    public void SetBodyState(EAIBodyState state, string ovrdAnimName = "", bool atkLoop = false)
    {
        if (aiInfo == null || !aiInfo.owner || !aiInfo.owner.gameObject.activeSelf) return;
        if (state == EAIBodyState.none)
        {
            // Clears Spine tracks and restores setup pose only when the state changes or the time
            // scale has drifted from 1.
            if (aiInfo.ownerSkeleAnim && (state != currentBodyState || !Mathf.Approximately(aiInfo.ownerSkeleAnim.AnimationState.TimeScale, 1f)))
            {
                aiInfo.ownerSkeleAnim.AnimationState.ClearTracks();
                aiInfo.ownerSkeleAnim.Skeleton.SetToSetupPose();
                aiInfo.ownerSkeleAnim.AnimationState.TimeScale = 1f;
            }
        }
        else if (state == EAIBodyState.idle)
        {
            // Idle restarts on tracks 0 and 1 when the state changes, track 0's time scale is not
            // 1, or another animation is showing. The Animator fallback is reached only when no
            // usable skeleton is found, and plays only on a state change.
            if(aiInfo.ownerSkeleAnim && aiInfo.ownerSkeleAnim.AnimationState != null
                && (state != currentBodyState
                    || aiInfo.ownerSkeleAnim.AnimationState.GetCurrent(0) != null && !Mathf.Approximately(aiInfo.ownerSkeleAnim.AnimationState.GetCurrent(0).TimeScale, 1f)
                    || aiInfo.ownerSkeleAnim.AnimationName != IdleAnimName))
            {
                if(aiInfo.ownerSkeleAnim.AnimationState.Data != null && aiInfo.ownerSkeleAnim.AnimationState.Data.SkeletonData != null && aiInfo.ownerSkeleAnim.AnimationState.Data.SkeletonData.FindAnimation(IdleAnimName) != null)
                {
                    aiInfo.ownerSkeleAnim.AnimationState.SetAnimation(0, IdleAnimName, true).TimeScale = 1f;
                    aiInfo.ownerSkeleAnim.AnimationState.SetAnimation(1, IdleAnimName, true).TimeScale = 1f;
                }
                else
                {
                    // A skeleton without the idle animation is reset through the none state, after
                    // which the last line still records idle.
                    SetBodyState(EAIBodyState.none);
                }
            }
            else if (aiInfo.ownerAnimator && !string.IsNullOrWhiteSpace(IdleAnimName) && state != currentBodyState)
            {
                aiInfo.ownerAnimator.Play(IdleAnimName);
                aiInfo.ownerAnimator.speed = 1;
            }
        }
        else if (state == EAIBodyState.run)
        {
            // The run animation's time scale follows ModedMoveForce / MoveForce, so slows are
            // visible. Example: 1.25 / 2.5 = 0.5. With MoveForce 0 the raw ModedMoveForce is used.
            // The skeleton is re-initialised before the animation is set, and there is no Animator
            // fallback.
            if (string.IsNullOrWhiteSpace(ovrdAnimName)) ovrdAnimName = RunAnimName;
            if (aiInfo.ownerSkeleAnim 
                    && (state != currentBodyState 
                    || aiInfo.ownerSkeleAnim.AnimationState.GetCurrent(0) != null && !Mathf.Approximately(aiInfo.ownerSkeleAnim.AnimationState.GetCurrent(0).TimeScale, ModedMoveForce / MoveForce)
                    || aiInfo.ownerSkeleAnim.AnimationName != ovrdAnimName)
                    && aiInfo.ownerSkeleAnim.AnimationState.Data.SkeletonData.FindAnimation(ovrdAnimName) != null)
            {
                aiInfo.ownerSkeleAnim.Initialize(true);
                var animSpd = MoveForce == 0 ? ModedMoveForce : ModedMoveForce / MoveForce;
                aiInfo.ownerSkeleAnim.AnimationState.SetAnimation(0, ovrdAnimName, true).TimeScale = animSpd;
            }
        }
        else if (state == EAIBodyState.die)
        {
            // If neither the override nor DieAnimName names an animation, the state is only
            // recorded. Spine clears track 1 and plays the death once on track 0; the Animator
            // fallback plays DieAnimName even when an override name was given.
            if (string.IsNullOrWhiteSpace(ovrdAnimName)) ovrdAnimName = DieAnimName;

            if (string.IsNullOrWhiteSpace(ovrdAnimName))
            {
                currentBodyState = state;
                return;
            }

            if (aiInfo.ownerSkeleAnim && state != currentBodyState
                    && aiInfo.ownerSkeleAnim.AnimationState.Data.SkeletonData.FindAnimation(ovrdAnimName) != null)
            {
                aiInfo.ownerSkeleAnim.AnimationState.SetEmptyAnimation(1, 0);
                aiInfo.ownerSkeleAnim.AnimationState.SetAnimation(0, ovrdAnimName, false).TimeScale = 1;
            }
            else if (aiInfo.ownerAnimator && state != currentBodyState)
            {
                aiInfo.ownerAnimator.Play(DieAnimName);
                aiInfo.ownerAnimator.speed = 1;
            }
        }
        else if ((state == EAIBodyState.attack))
        {
            // Attack replays on every call, whatever the current state, and here the Animator is
            // preferred over Spine. The Spine path clears track 0 and plays on track 1 at
            // AtkSpdMultiplier; if the animation would still outlast Interval, it is sped up
            // further. Example: length 1.2, multiplier 1.5 gives 0.8 s against an interval of
            // 0.667, so the scale becomes 1.5 * 1.2 = 1.8.
            if (string.IsNullOrWhiteSpace(ovrdAnimName)) ovrdAnimName = "atk";

            if (aiInfo.ownerAnimator)
            {
                aiInfo.ownerAnimator.Play(ovrdAnimName);
                aiInfo.ownerAnimator.speed = AtkSpdMultiplier;
            }
            else if (aiInfo.ownerSkeleAnim)
            {
                aiInfo.ownerSkeleAnim.AnimationState.SetEmptyAnimation(0, 0);
                var spine = aiInfo.ownerSkeleAnim.AnimationState.SetAnimation(1, ovrdAnimName, atkLoop);
                spine.TimeScale = AtkSpdMultiplier;
                var originSpeed = aiInfo.ownerSkeleAnim.state.Tracks.Items[1].AnimationEnd;
                if(originSpeed / AtkSpdMultiplier > Interval)
                {
                    aiInfo.ownerSkeleAnim.state.Tracks.Items[1].TimeScale *= originSpeed / AtkSpdMultiplier / Interval;
                }
            }
        }
        else if (state == EAIBodyState.anim)
        {
            // The talk animation also plays the NPC talk sound. Other names play once on track 0
            // with track 1 cleared, or through the Animator.
            if (ovrdAnimName == "talk") GetComponent<AudioComponent>()?.PlayAudio(AudioManager.AudioType.sfx_npc_talk);
            if (aiInfo.ownerSkeleAnim && aiInfo.ownerSkeleAnim.AnimationState.Data.SkeletonData.FindAnimation(ovrdAnimName) != null)
            {
                aiInfo.ownerSkeleAnim.AnimationState.SetEmptyAnimation(1, 0);
                aiInfo.ownerSkeleAnim.AnimationState.SetAnimation(0, ovrdAnimName, false).TimeScale = 1f;
            }
            else if (aiInfo.ownerAnimator)
            {
                aiInfo.ownerAnimator.Play(ovrdAnimName);
                aiInfo.ownerAnimator.speed = 1;
            }
        }
        currentBodyState = state;
    }

    /// <summary>
    /// For non-enemy servants with a barrack: an established rally flag's bottom, else the master's
    /// bottom, else the barrack's bottom when there is no flag id or no flag entry. A flag entry
    /// that is not yet established leaves the unit's own bottom. All other units use their own
    /// bottom, and a missing aiInfo or owner gives zero.
    /// </summary>
    public Vector3 GetSearchTargetCenter()
    {
        if (aiInfo == null || aiInfo.owner == null) { return Vector3.zero; }
        Vector3 targetCenter = aiInfo.owner.transform.GetBottomL();
        if (aiInfo.ownerServant != null)
        {
            if (aiInfo.ownerServant.barrack != null)
            {
                if (!aiInfo.ownerServant.bEnemy)
                {
                    if (aiInfo.ownerServant.barrack.followFlagId != EPropId.none && BuildManager.Instance.RallyFlagDict.ContainsKey(aiInfo.ownerServant.barrack.followFlagId) && BuildManager.Instance.RallyFlagDict[aiInfo.ownerServant.barrack.followFlagId].bEstablished)
                    {
                        targetCenter = BuildManager.Instance.RallyFlagDict[aiInfo.ownerServant.barrack.followFlagId].GetComponent<Transform>().transform.GetBottomL();
                    }
                    else if (aiInfo.ownerSSv != null && aiInfo.ownerSSv.master)
                    {
                        targetCenter = aiInfo.ownerSSv.master.transform.GetBottomL();
                    }
                    else if (aiInfo.ownerServant.barrack != null)
                    {
                        if (aiInfo.ownerServant.barrack.followFlagId == EPropId.none || !BuildManager.Instance.RallyFlagDict.ContainsKey(aiInfo.ownerServant.barrack.followFlagId))
                        {
                            targetCenter = aiInfo.ownerServant.barrack.transform.GetBottomL();
                        }
                    }
                }
            }
        }
        return targetCenter;
    }

    /// <summary>
    /// Box around ModedAtkRangeCenter sized by ModedAtkRange.
    /// </summary>
    public Bounds GetAtkBound()
    {
        return new Bounds(ModedAtkRangeCenter, ModedAtkRange);
    }

    /// <summary>
    /// Adds ModedExtraSearchRange once per axis, but a value of minus the axis size or less adds
    /// the axis size instead. Example: ModedAtkRange (4,4) with extra -1 gives (3,3); with extra -5
    /// it gives (8,8).
    /// </summary>
    public Vector2 GetSearchSize()
    {
        var x = ModedExtraSearchRange <= -ModedAtkRange.x ? ModedAtkRange.x : ModedExtraSearchRange;
        var y = ModedExtraSearchRange <= -ModedAtkRange.y ? ModedAtkRange.y : ModedExtraSearchRange;
        return ModedAtkRange + new Vector2(x, y);
    }

    public Bounds GetSearchBound()
    {
        var searchRangeCenter = ModedSearchRangeCenter;
        return new Bounds(searchRangeCenter, GetSearchSize());
    }

    /// <summary>
    /// Zero size tests a point. With ExcludeRange set, a square of side 2 * (ExcludeRange -
    /// ModedExtraSearchRange - AtkRangeOffset) around the search center removes anything touching
    /// it. Example: 3, 1 and 0 give a side of 4. When that difference is not positive the side is
    /// 0, yet Unity's inclusive Intersects still excludes anything covering the center.
    /// </summary>
    public bool InsideSearchRange(Vector3 point, Vector3 size = default)
    {
        Bounds tempBound = new Bounds(point, size);
        var SearchBound = GetSearchBound();
        if(ExcludeRange > 0)
        {
            Bounds exclBound = new Bounds(GetSearchBound().center, 2 * (ExcludeRange > (ModedExtraSearchRange + AtkRangeOffset) ? ExcludeRange - ModedExtraSearchRange - AtkRangeOffset : 0) * Vector2.one);
            return SearchBound.Intersects(tempBound) && (!exclBound.Intersects(tempBound));
        }
        else
        {
            return SearchBound.Intersects(tempBound);
        }
    }

    /// <summary>
    /// Same exclusion rule as InsideSearchRange, but the square's half size is ExcludeRange -
    /// AtkRangeOffset and it sits at the attack center.
    /// </summary>
    public bool InsideAtkRange(Vector3 point, Vector3 size = default)
    {
        Bounds tempBound = new Bounds(point, size);
        var AtkBound = GetAtkBound();
        if(ExcludeRange > 0)
        {
            Bounds exclBound = new Bounds(GetAtkBound().center, 2 * (ExcludeRange > AtkRangeOffset ? ExcludeRange - AtkRangeOffset : 0) * Vector2.one);
            return AtkBound.Intersects(tempBound) && (!exclBound.Intersects(tempBound));
        }
        else
        {
            return AtkBound.Intersects(tempBound);
        }
    }

    /// <summary>
    /// Refuses, in order, targets outside the connected area when that filter is on, untargetable
    /// targets, and AI targets whose receiver count has reached their resistModify unless this unit
    /// is already recorded as sending to them. A null target passes every check, ends the fight and
    /// clears the target.
    /// </summary>
    public void SetTarget(HPComponent target)
    {
        if(aiInfo.owner.bIgnoreTargetInDisconnectArea && !TargetInConnectedArea(target))
        {
            return;
        }
        if(target != null)
        {
            if(target.untargetable)
            {
                return;
            }
        }
        AIController targetAI;
        int targetResist;
        if(target && target.TryGetComponent(out targetAI) && GameManager.Instance.SceneManager_TD != null && 
            GameManager.Instance.SceneManager_TD.reciverList.TryGetValue(target, out targetResist) && targetResist >= targetAI.resistModify)
        {
            var senderReciverRecord = GameManager.Instance.SceneManager_TD.SenderReciverDict;
            if(!hpComp || !senderReciverRecord.ContainsKey(hpComp) || !senderReciverRecord[hpComp].Contains(target))
            {
                return;
            }
        }
        if(target && hpComp) GameManager.Instance.SceneManager_TD?.BeginFight(hpComp, target);
        else GameManager.Instance.SceneManager_TD?.TryEndFight(hpComp);

        aiInfo.target = target;
    }
    /// <summary>
    /// Only removes the target from the scene's receiver records; aiInfo.target is left unchanged.
    /// </summary>
    public void SetRemoveTarget(HPComponent target)
    {
        GameManager.Instance.SceneManager_TD?.RemoveReciver(target);
    }

    /// <summary>
    /// Snaps the target's center to the grid and needs an exact match in connectedPosInRange; a
    /// null target counts as connected.
    /// </summary>
    private bool TargetInConnectedArea(HPComponent target)
    {
        if(target != null)
        {
            Vector3 targetTransform = LandManager.Instance.SnapToGridPos(target.transform.GetCenter());
            var connectPosList = aiInfo.owner.connectedPosInRange;
            if(!connectPosList.Contains(targetTransform))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Refuses without an HPComponent, a TD scene manager, a Prop on the owner, or an enabled
    /// Collider2D on the target.
    /// </summary>
    public bool IsTargetCanSet(HPComponent target, bool onlyTarget = false)
    {
        Prop thisProp;
        Collider2D targetCollider;
        if (hpComp == null || GameManager.Instance.SceneManager_TD == null ||
             !aiInfo.owner.TryGetComponent(out thisProp) || !target.TryGetComponent(out targetCollider) || !targetCollider.enabled)
            return false;

        var senderReciverRecord = GameManager.Instance.SceneManager_TD.SenderReciverDict;
        // Units on layer 12 or 19 that are not bosses follow their own rules for targets outside
        // HealLayers and always return from this branch.
        if (!HealLayers.Contains(target.gameObject.layer))
        {
            if(gameObject.layer == 12 || gameObject.layer == 19){
                if(!PropManager.IsBoss(thisProp.id)){
                    bool thisIsReceiver = GameManager.Instance.SceneManager_TD.reciverList.ContainsKey(hpComp);
                    bool targetIsReceiver = GameManager.Instance.SceneManager_TD.reciverList.ContainsKey(target);
                    // A unit with sender records is refused when it already sends to the home base
                    // and is itself a receiver; otherwise it may target anything that has no
                    // sender record or that already sends to it.
                    if(senderReciverRecord.TryGetValue(hpComp, out var recivers)){
                        if((HomeBaseController.Instance && HomeBaseController.Instance.TryGetComponent<HPComponent>(out var _homebase) && 
                            recivers.Contains(_homebase)) && thisIsReceiver){
                            return false;
                        }else{
                            if(!senderReciverRecord.ContainsKey(target) || senderReciverRecord[target].Contains(hpComp)){
                                return true;
                            }else{
                                return false;
                            }
                        }
                    }else{
                        // Without sender records, receivers on layer 28 or 18 are refused, and
                        // other receivers are accepted only while their resistModify is above
                        // their stored count.
                        if(target.gameObject.layer == 28 || target.gameObject.layer == 18){
                            if(targetIsReceiver){
                                return false;
                            }
                        }
                        int targetResist = 0;
                        if(GameManager.Instance && GameManager.Instance.SceneManager_TD) GameManager.Instance.SceneManager_TD.reciverList.TryGetValue(target, out targetResist);
                        
                        if(targetIsReceiver){
                            var targetAI = target.GetComponent<AIController>();
                            if(!targetAI || targetAI.resistModify <= targetResist) return false;
                            else return true;
                        }
                        else return true;
                    }
                }
            }
        }
        
        // General rule: accept when onlyTarget is set, the stored count is at most 1, or the
        // target already sends to this unit; otherwise units on layers 15, 20 and 10 are refused
        // and all others accepted.
        int _targetResist = 0;
        if(GameManager.Instance && GameManager.Instance.SceneManager_TD) GameManager.Instance.SceneManager_TD.reciverList.TryGetValue(target, out _targetResist);

        if(onlyTarget || _targetResist <= 1 || (senderReciverRecord.ContainsKey(target) && senderReciverRecord[target].Contains(hpComp)))
            return true;
        else if(gameObject.layer == 15 || gameObject.layer == 20 || gameObject.layer == 10)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rules are tried in order and the first that applies wins; the final own-center return is
    /// reached only by enemy-layer units when there is neither a fake home base nor a home base.
    /// </summary>
    public Vector3 GetRallyPoint()
    {
        if (aiInfo.ownerNPC)
        {
            if (aiInfo.ownerNPC.viewPoint != default)
                return LandManager.Instance.GetClosestAvailLandPos(aiInfo.ownerNPC.viewPoint) + Vector3.up * .5f;
        }
        if (aiInfo.ownerServant && aiInfo.ownerServant.barrack && aiInfo.ownerServant.barrack.followFlagId != EPropId.none && BuildManager.Instance.RallyFlagDict.ContainsKey(aiInfo.ownerServant.barrack.followFlagId))
        {
            // While the followed flag is the building still being placed and is not yet
            // established, the last build position is used instead of the flag.
            if(!BuildManager.Instance.RallyFlagDict[aiInfo.ownerServant.barrack.followFlagId].bEstablished && BuildManager.Instance.newBuildingId == aiInfo.ownerServant.barrack.followFlagId)
            {
                return BuildManager.Instance.lastBuildPos;
            }
            return BuildManager.Instance.RallyFlagDict[aiInfo.ownerServant.barrack.followFlagId].transform.GetBottomL() + aiInfo.ownerServant.localRallyPoint;
        }
        else if (aiInfo.ownerSSv && aiInfo.ownerSSv.master)
        {
            return LandManager.Instance.GetClosestAvailLandPos(aiInfo.ownerSSv.master.transform.position) + Vector3.up * .5f;
        }
        else if(aiInfo.ownerServant && aiInfo.ownerServant.barrack && !aiInfo.ownerServant.bEnemy)
        {
            return LandManager.Instance.GetClosestAvailLandPos(aiInfo.ownerServant.barrack.transform.position + aiInfo.ownerServant.localRallyPoint) + Vector3.up * .5f;
        }
        else if (aiInfo.owner.TryGetComponent<PirateBoat>(out PirateBoat pirateBoat))
        {
            return pirateBoat.stopPos;
        }
        else if (aiInfo.owner.TryGetComponent<Gull>(out Gull gull))
        {
            if (gull.actualSteal > 0)
                return gull.landingPos;
            else
                return HomeBaseController.Instance.transform.GetCenter();
        }
        else if (GameManager.Instance.EnemyLayers.Contains(gameObject.layer))
        {
            if (GameManager.Instance.FakeHomeBase)
                return GameManager.Instance.FakeHomeBase.GetCenter();
            else if (HomeBaseController.Instance)
                return HomeBaseController.Instance.transform.GetCenter();
        }
        else if (!GameManager.Instance.EnemyLayers.Contains(gameObject.layer))
        {
            return aiInfo.owner.spawnPos + Vector3.up * .5f;
        }

        return transform.GetCenter();
    }

    /// <summary>
    /// Returns a pooled list, which the caller must give back to ListPool as the setters below do.
    /// A non-zero range replaces the search size or strip lengths for the overlap query, but each
    /// hit must still pass InsideSearchRange, so the result stays within the search bound.
    /// </summary>
    public List<Collider2D> GetAllTargets(LayerMask layer, bool bIncludeFullHealth = false, float range = 0)
    {
        var hits = ListPool<Collider2D>.Get();
        var searchBound = GetSearchBound();
        if(bCrossRange)
        {
            // The two strip queries are appended without merging, and each physics array is
            // released once its hits are copied.
            Collider2D[] hitsVertical = EasyPhysics.OverlapBoxAll(searchBound.center, new Vector2(1, Mathf.Approximately(range, 0) ? searchBound.size.y : range), 0, layer);
            foreach(Collider2D hit in hitsVertical)
            {
                if(hit) hits.Add(hit);
            }
            Framework.Physics.EasyPhysics.Release(hitsVertical);
            hitsVertical = EasyPhysics.OverlapBoxAll(searchBound.center, new Vector2(Mathf.Approximately(range, 0) ? searchBound.size.x : range, 1), 0, layer);
            foreach(Collider2D hit in hitsVertical)
            {
                if(hit) hits.Add(hit);
            }
            Framework.Physics.EasyPhysics.Release(hitsVertical);
        }
        else
        {
            Collider2D[] hitsNormal = EasyPhysics.OverlapBoxAll(searchBound.center, Mathf.Approximately(range, 0) ? searchBound.size : range * Vector2.one, 0, layer);
            foreach(Collider2D hit in hitsNormal)
            {
                if(hit) hits.Add(hit);
            }
            Framework.Physics.EasyPhysics.Release(hitsNormal);
        }

        // The unit's own collider is dropped so it never targets itself.
        hits.TryRemove(aiInfo.ownerCollider);
        var thisProp = GetComponent<Prop>();

        var actualHits = ListPool<Collider2D>.Get();
        foreach (var hit in hits)
        {
            var invalidThisHit = false;
            var hitHpComp = hit.GetComponent<HPComponent>();
            // Hits without an HPComponent, dead ones, and ones outside the search range, including
            // the excluded square, are filtered out.
            if (hit.transform == null || hitHpComp == null || !hitHpComp.IsAlive())
            {
                invalidThisHit = true;
            }
            else
            {
                if(!InsideSearchRange(hit.transform.GetCenter(), hit.bounds.size))
                {
                    invalidThisHit = true;
                }
            }

            // Heal searches drop full-HP targets unless bIncludeFullHealth is set, and drop units
            // on the opposite side by Prop id, except the home base.
            if (!invalidThisHit && layer == HealLayers)
            {

                if ((hitHpComp.HP >= hitHpComp.ModedMaxHP && !bIncludeFullHealth) ||
                    (hit.transform != HomeBaseController.Instance.transform && PropManager.OnOppositeSide(hit.GetComponent<Prop>().id, thisProp.id)))
                {
                    invalidThisHit = true;
                }
            }

            if (!invalidThisHit)
            {
                actualHits.Add(hit);
            }
        }
        ListPool<Collider2D>.Release(hits);

        return actualHits;
    }

    /// <summary>
    /// Lowest HP first. The first candidate that passes the connected-area test and IsTargetCanSet
    /// is taken, and the last candidate is checked with onlyTarget set, which lets it past the
    /// count rules. If nothing is accepted the previous target stays, and the return value is that
    /// target's Unity truthiness.
    /// </summary>
    public virtual bool SetLeastHpTarget(LayerMask layer, bool bIncludeFullHealth = false, float range = 0)
    {
        var hits = GetAllTargets(layer, bIncludeFullHealth, range);

        if (hits.Count > 0)
        {
            hits.Sort(CompareHitsByHp);

            var hitsCount = hits.Count;
            int hitIdx = -1;
            foreach (var h in hits)
            {
                hitIdx++;
                // This local hpComp is the candidate's component and hides the property of this
                // unit.
                var hpComp = h.GetComponent<HPComponent>();
                if (!aiInfo.owner.bIgnoreTargetInDisconnectArea || TargetInConnectedArea(hpComp))
                {
                    if (layer == HealLayers || IsTargetCanSet(hpComp, hitIdx >= hitsCount - 1))
                    {
                        if (layer == HealLayers)
                            aiInfo.target = hpComp;
                        else
                            SetTarget(hpComp);
                        break;
                    }
                }
            }
        }

        ListPool<Collider2D>.Release(hits);
        return aiInfo.target;
    }

    /// <summary>
    /// Ascending HP. On ties, targets on layers 18 or 21 sort after the others, since false orders
    /// before true.
    /// </summary>
    static int CompareHitsByHp(Collider2D hit1, Collider2D hit2)
    {
        float hpA = hit1.GetComponent<HPComponent>().HP;
        float hpB = hit2.GetComponent<HPComponent>().HP;
        var num = hpA.CompareTo(hpB);
        if (num != 0)
        {
            return num;
        }
        else
        {

            bool priorityOrderA = hit1.gameObject.layer == 18 || hit1.gameObject.layer == 21;
            bool priorityOrderB = hit2.gameObject.layer == 18 || hit2.gameObject.layer == 21;
            return priorityOrderA.CompareTo(priorityOrderB);
        }
    }

    /// <summary>
    /// Same selection rules as SetLeastHpTarget, but ordered by squared distance between centers,
    /// with the same layer tie rule.
    /// </summary>
    public virtual bool SetClosestTarget(LayerMask layer, bool bIncludeFullHealth = false, float range = 0)
    {
        var hits = GetAllTargets(layer, bIncludeFullHealth, range);

        if (hits.Count > 0)
        {
            Vector3 selfPosition = transform.GetCenter();

            hits.Sort((Collider2D hit1, Collider2D hit2) =>
            {
                var distanceA = Vector3.SqrMagnitude(hit1.transform.GetCenter() - selfPosition);
                var distanceB = Vector3.SqrMagnitude(hit2.transform.GetCenter() - selfPosition);

                var num = distanceA.CompareTo(distanceB);
                if (num != 0)
                {
                    return num;
                }
                else
                {
                    bool priorityOrderA = hit1.gameObject.layer == 18 || hit1.gameObject.layer == 21;
                    bool priorityOrderB = hit2.gameObject.layer == 18 || hit2.gameObject.layer == 21;
                    return priorityOrderA.CompareTo(priorityOrderB);
                }
            });

            var hitsCount = hits.Count;
            int hitIdx = -1;
            foreach (var h in hits)
            {
                hitIdx++;
                var hpComp = h.GetComponent<HPComponent>();
                if (!aiInfo.owner.bIgnoreTargetInDisconnectArea || TargetInConnectedArea(hpComp))
                {
                    if (layer == HealLayers || IsTargetCanSet(hpComp, hitIdx >= hitsCount - 1))
                    {
                        if (layer == HealLayers)
                            aiInfo.target = hpComp;
                        else
                            SetTarget(hpComp);
                        break;
                    }
                }
            }
        }

        ListPool<Collider2D>.Release(hits);
        return aiInfo.target;
    }

    /// <summary>
    /// Uses overlap order with no sorting. The first hit that SetTarget accepts becomes the main
    /// target, and later hits become additional targets without any checks, up to targetNum hits
    /// examined in total. With no hits, the previous target and list are kept.
    /// </summary>
    public void SetMultipleTargets(LayerMask layer, bool bIncludeFullHealth = false, float range = 0, int targetNum = 1)
    {
        var hits = GetAllTargets(layer, bIncludeFullHealth, range);

        if (hits.Count > 0)
        {
            aiInfo.target = null;
            aiInfo.additionalTargets = new List<HPComponent>();
            for (var i = 0; i < hits.Count && i < targetNum; i++)
            {
                var hpComp = hits[i].GetComponent<HPComponent>();

                // If SetTarget rejects a hit, aiInfo.target stays null, so the next hit is tried
                // as the main target.
                if (!aiInfo.target)
                {
                    if (layer == HealLayers)
                        aiInfo.target = hpComp;
                    else
                        SetTarget(hpComp);
                }
                else
                {
                    aiInfo.additionalTargets.Add(hpComp);
                }
            }
        }

        ListPool<Collider2D>.Release(hits);
    }

    /// <summary>
    /// First attack action of the requested kind in list order, or null.
    /// </summary>
    public AIActionBaseAttack GetAtkAction(bool special)
    {
        foreach(var req in ActionRequirementList)
        {
            foreach(var action in req.actions)
            {
                if(action is AIActionBaseAttack realAction && realAction.bSpecialAtk == special)
                {
                    return realAction;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null rather than an empty list when nothing matches.
    /// </summary>
    public List<AIActionBaseAttack> GetAtkActions(bool special)
    {
        List<AIActionBaseAttack> results = null;
        foreach(var req in ActionRequirementList)
        {
            foreach(var action in req.actions)
            {
                if(action is AIActionBaseAttack realAction && realAction.bSpecialAtk == special)
                {
                    if(results == null)
                    {
                        results = new List<AIActionBaseAttack>();
                    }
                    results.Add(realAction);
                }
            }
        }
        return results;
    }

    /// <summary>
    /// Unconstrained T; returns the first requirement of that type as an AIRequirement, or null.
    /// </summary>
    public AIRequirement GetRequirementOfType<T>()
    {
        foreach(var req in ActionRequirementList)
        {
            foreach(var requirement in req.requirements)
            {
                if(requirement is T result)
                {
                    return requirement;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null rather than an empty list when nothing matches.
    /// </summary>
    public List<T> GetRequirementsOfType<T>() where T : AIRequirement
    {
        List<T> results = null;
        foreach(var req in ActionRequirementList)
        {
            foreach(var requirement in req.requirements)
            {
                if(requirement is T result)
                {
                    if(results == null)
                    {
                        results = new List<T>();
                    }
                    results.Add(result);
                }
            }
        }
        return results;
    }

    public AIAction GetActionOfType<T>()
    {
        foreach(var req in ActionRequirementList)
        {
            foreach(var action in req.actions)
            {
                if(action is T result)
                {
                    return action;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search over the ids assigned in Awake.
    /// </summary>
    public AIAction GetActionById(int id)
    {
        foreach(var req in ActionRequirementList)
        {
            foreach(var action in req.actions)
            {
                if(action.actionId == id)
                {
                    return action;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search returning the first requirement whose requireId matches.
    /// </summary>
    public AIRequirement GetRequirementById(int id)
    {
        foreach(var req in ActionRequirementList)
        {
            foreach(var requirement in req.requirements)
            {
                if(requirement.requireId == id)
                {
                    return requirement;
                }
            }
        }
        return null;
    }

    [Tooltip("override GetRange function's return value when it's non minus")]
    public int range = -1;
    /// <summary>
    /// A non-negative range field is returned as is. Otherwise half of AtkRange minus 0.5 plus
    /// AtkRangeBias.Abs() per axis, taking the largest and flooring at 0. Example: AtkRange (5,3,0)
    /// with bias (0,1,0) gives (2,2,-0.5), so 2.
    /// </summary>
    public float GetRange()
    {
        if(range >= 0)
        {
            return range;
        }
        var atkRangeOffset = AtkRange / 2 -Vector3.one * 0.5f + AtkRangeBias.Abs();
        return Mathf.Max(0, Mathf.Max(atkRangeOffset.x, Mathf.Max(atkRangeOffset.y, atkRangeOffset.z)));
    }

    /// <summary>
    /// Largest AtkPrm.Heal among all attack actions, or 0 when there are none.
    /// </summary>
    public float GetHeal()
    {
        float heal = 0;
        foreach(var req in ActionRequirementList)
        {
            foreach(var action in req.actions)
            {
                if(action is AIActionBaseAttack atkAction){
                    heal = Mathf.Max(heal, (action as AIActionBaseAttack).AtkPrm.Heal);
                }
            }
        }
        return heal;
    }

    /// <summary>
    /// Hits sent by this unit's own transform are ignored; other hits are stored with their time
    /// for requirements to read through aiInfo.
    /// </summary>
    private void HpComp_OnPostGetDamage(FHitInfo info)
    {
        if (info.sender != transform)
        {
            aiInfo.damageInfo = info;
            aiInfo.lastHitTimestamp = Time.time;
        }
    }

    public void OnSpawn()
    {

    }
    public void OnDespawn()
    {

    }

    /// <summary>
    /// Rebuilds only when the changed cells overlap the current search bound.
    /// </summary>
    private void SearchConnectedPositionOnUpdateCellTag(Bounds bounds)
    {
        if(GetSearchBound().Intersects(bounds))
        {
            SearchConnectedPosition();
        }
    }

    /// <summary>
    /// Flood fill that runs only for barrack servants with bIgnoreTargetInDisconnectArea set.
    /// Starting half a unit above the barrack, it spreads one grid step at a time in four
    /// directions over walkable cells inside the search bound. Seeds are taken from the end of the
    /// list, and each position is added once, so the loop ends when every reachable cell has been
    /// expanded.
    /// </summary>
    private void SearchConnectedPosition()
    {
        if(!bIgnoreTargetInDisconnectArea || aiInfo == null || aiInfo.ownerServant == null || aiInfo.ownerServant.barrack == null)
        {
            return;
        }
        if(connectedPosInRange == null)
        {
            connectedPosInRange = new List<Vector2>();
        }
        if(connectedPosSeed == null)
        {
            connectedPosSeed = new List<Vector2>();
        }
        connectedPosInRange.Clear();
        connectedPosInRange.Add((Vector2)aiInfo.ownerServant.barrack.transform.position + Vector2.up * .5f);
        connectedPosSeed.Add((Vector2)aiInfo.ownerServant.barrack.transform.position + Vector2.up * .5f);
        while(connectedPosSeed.Count > 0)
        {
            Vector2 currentPosSeed = (Vector2)LandManager.Instance.SnapToGridPos(connectedPosSeed.RemoveLast());
            TryAddConnectedPos(currentPosSeed + Vector2.up);
            TryAddConnectedPos(currentPosSeed + Vector2.right);
            TryAddConnectedPos(currentPosSeed + Vector2.down);
            TryAddConnectedPos(currentPosSeed + Vector2.left);
        }
        return;
    }

    /// <summary>
    /// Adds a position only when it is new, walkable and inside the search bound, which is
    /// recomputed on every call.
    /// </summary>
    private void TryAddConnectedPos(Vector2 pos)
    {
        if(!connectedPosInRange.Contains(pos) && LandManager.Instance.IsAvailWalkPos(pos))
        {
            if(GetSearchBound().Contains(pos))
            {
                connectedPosInRange.Add(pos);
                connectedPosSeed.Add(pos);
            }
        }
    }

    /// <summary>
    /// Read through aiInfo.owner by TargetInConnectedArea to decide whether a target may be chosen.
    /// </summary>
    public List<Vector2> connectedPosInRange = new List<Vector2>();

    /// <summary>
    /// Work list for the flood fill; it is empty again each time SearchConnectedPosition returns.
    /// </summary>
    private List<Vector2> connectedPosSeed = new List<Vector2>(); 

    #region 添加debuff

    /// <summary>
    /// These helpers append one extra buff entry carrying only the buff id, and repeated calls
    /// append duplicates.
    /// </summary>
    public void AddBurnToAtkProp(AttackProp atkProp)
    {
        atkProp.ExtraAtkPropBuffInfoList.Add(new FBuffOvrdInfo { id = EBuffId.dbf_burn });
    }

    public void AddPoisonToAtkProp(AttackProp atkProp)
    {
        atkProp.ExtraAtkPropBuffInfoList.Add(new FBuffOvrdInfo { id = EBuffId.dbf_poison });
    }

    public void AddProbabilityParalysis(AttackProp atkProp)
    {
        atkProp.ExtraAtkPropBuffInfoList.Add(new FBuffOvrdInfo { id = EBuffId.dbf_probabilityParalysic });
    }

    #endregion
}

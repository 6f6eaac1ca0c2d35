/*
 * Runs one pooled attack object (projectile, laser, area, orbiting or thrown prop) from setup to
 * despawn. `SetupAllProp` calls `Setup` on this prop and each child `AttackProp`; `Setup` reads
 * the owner's `AIController` for layers, bounds and modifiers, applies modifier buffs, can spawn
 * spread copies and starts the chosen movement mode. `FixedUpdate` runs on a staggered frame slot:
 * it moves the prop by its mode flags, checks range and lifetime, and when trigger or particle
 * callbacks have put colliders into `cols` through `AddCols`, it runs `HandleCols` for damage,
 * heal and buffs and then `HandleBounce`. `Explode` spawns sub props and despawns through
 * `GameManager`. `OnDisable` resets the shared per-life state and undoes the buff-driven field
 * changes from `Setup`, so a pooled instance must be set up again before reuse.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DigitalRuby.ThunderAndLightning;
using Framework.Physics;
using MEC;
using Sirenix.OdinInspector;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Odin's `SerializedMonoBehaviour` is the base, so the inspector can serialize fields Unity alone
/// cannot, such as the buff override lists.
/// </summary>
public class AttackProp : SerializedMonoBehaviour
{
    /// <summary>
    /// Hash of the animator bool parameter, computed once; `Setup` sets it only when a
    /// `HitWaterEffect` is assigned and the object has an `Animator`.
    /// </summary>
    private static readonly int OnSea = Animator.StringToHash("OnSea");

    /// <summary>
    /// Per-prop multipliers; `HandleCols` combines them with the owner's `ownerAtkPrm` through
    /// `Mul` for every hit, so one prefab can scale any attacker's stats.
    /// </summary>
    public FAtkParam AtkPrm;
    /// <summary>
    /// Means different things per mode: impulse or force size for straight, missile and accelerate
    /// props, angular speed in radians per second for `bCircle`, and world units per second of beam
    /// growth for lasers. A value of zero also turns off the 30 second timeout in `FixedUpdate`.
    /// </summary>
    public float MoveForce = 30f;
    /// <summary>
    /// Torque added on every processed tick when a `Rigidbody2D` exists; in lockon mode a zero
    /// value makes the prop face its velocity instead.
    /// </summary>
    public float rotateForce = 0;
    public bool bTargetSelf = false;
    
    /// <summary>
    /// Only `OnParticleCollision` reads this flag: when true, particle hits add no colliders, so
    /// only trigger enters count.
    /// </summary>
    [Tooltip("ignore on trigger stay")]
    public bool bHitOnEnter = false;

    /// <summary>
    /// `HandleCols` stops after the first `MaxTargetNum` entries of `cols` in each hit round, and
    /// `FixedUpdate` swaps the main target to index 0 first, so with 1 only the target is hit when
    /// it overlaps.
    /// </summary>
    [Tooltip("How many cols can calculate hit in once col hit whick determain by hit interval")]
    public int MaxTargetNum = 1;
    
    /// <summary>
    /// When set, `AddCols` rejects any collider whose transform is not the current `target`.
    /// </summary>
    public bool bTargetOnly = false;
    /// <summary>
    /// `Setup` parents the prop to the owner's fire point, or to the owner itself when there is no
    /// fire point or when `bNoChildOfFP` is set.
    /// </summary>
    public bool bAtkPropChild = true;
    public bool bNoChildOfFP = false;
    /// <summary>
    /// When set, every processed tick copies the fire point's position, and also its rotation and
    /// the owner's facing sign on x unless `bPositionOnly`, and despawns the prop once the owner AI
    /// object is inactive.
    /// </summary>
    public bool bAtkPropFollowFP = false;
    public bool bPositionOnly = false;
    /// <summary>
    /// `Setup` forces a positive x scale and then rotates toward `newDir`; `HandleBounce` also
    /// turns the prop to face each new bounce direction.
    /// </summary>
    public bool bPointToTarget = true;
    /// <summary>
    /// Parabola props skip trigger callbacks entirely and move in `HandleParabola`, exploding when
    /// they land.
    /// </summary>
    public bool bParabola = false;
    /// <summary>
    /// Peak factor fed into `HandleParabola`'s vertical term; throws shorter than 2 units blend it
    /// down toward 0.2.
    /// </summary>
    public float parabolaHeight = 3f;
    /// <summary>
    /// Controls whether sub props spawned on hit or on explode receive this prop's buff override
    /// lists.
    /// </summary>
    public bool bPassBuffToSubProp = true;

    /// <summary>
    /// Remaining chained hops; each landing spawns a copy with one fewer hop that aims at a
    /// collider found ahead.
    /// </summary>
    [HideInInspector]
    public int parabolaJumpNum = 0;
    /// <summary>
    /// Orbits at radius 1 around the owner's center, angle = elapsed seconds × `MoveForce` radians,
    /// and explodes when the owner is gone or inactive.
    /// </summary>
    public bool bCircle = false;
    /// <summary>
    /// Pushes continuously along the begin-to-target direction; `HandleCols` then scales damage and
    /// force by (speed / `MoveForce`)².
    /// </summary>
    public bool bAccelerate = false;
    /// <summary>
    /// Homing mode: steers in `FixedUpdate`, gets a sideways impulse in `Setup`, and ignores
    /// colliders during its first 0.3 seconds in `AddCols`.
    /// </summary>
    public bool bMissile = false;
    /// <summary>
    /// Lets a missile pass through its target instead of exploding after 3 seconds; it only steers
    /// until it has hit the target.
    /// </summary>
    public bool bSkimOverTarget = false;
    /// <summary>
    /// Moves the prop onto the target position in `Setup`, and `HandleCols` then no longer uses
    /// `newDir` as the hit direction.
    /// </summary>
    public bool bOnTarget = false;
    /// <summary>
    /// A non-zero offset places the prop at the target plus the offset, pushes it back toward the
    /// target, and makes it explode once it is within about 0.32 units (squared distance 0.1) of
    /// `targetPos`.
    /// </summary>
    public Vector3 targetPosOffset;
    /// <summary>
    /// Snaps the prop to the center of the land cell under the target, or under the owner when
    /// there is no target.
    /// </summary>
    public bool bOnTargetLand = false;
    /// <summary>
    /// Pauses the target's AI and parents it under child 0; `OnDisable` resumes the AI, sets
    /// `bNoRecover` and unparents it.
    /// </summary>
    public bool bHoldTarget = false;
    /// <summary>
    /// Keeps the current speed but turns the velocity toward the target each tick; the prop
    /// explodes if the target is inactive or is being left behind.
    /// </summary>
    public bool bLockon = false;
    [Tooltip("atkprop's angle velocity when it can lockon, zero means force lockon the target")]
    public float lockonSpeed = 0f;
    
    /// <summary>
    /// Spawned once at the explode point unless `bSubAtkOnHit` is set, in which case one is spawned
    /// at each hit collider's center.
    /// </summary>
    public GameObject SubAttackProp;
    public float subSpawnDelay = 0;
    public bool bSubAtkOnHit = false;
    /// <summary>
    /// With `bSubAtkOnHit`, limits on-hit sub props to hits whose `FHitInfo` reports a critical.
    /// </summary>
    public bool bSubAtkOnCritical = false;
    /// <summary>
    /// Once `chargeTime` seconds have passed since `beginTime`, the prop explodes (spawning
    /// `SubAttackProp`) and is despawned.
    /// </summary>
    public bool bSubAtkByCharge = false;
    /// <summary>
    /// Copies this prop's local scale onto the sub prop that `Explode` spawns.
    /// </summary>
    public bool bInheritScale = false;
    public float chargeTime = 0.5f;
    /// <summary>
    /// Spawned on explode when `LandManager` reports cell tag -1 at the position; its presence also
    /// enables the `OnSea` animator update in `Setup`.
    /// </summary>
    public GameObject HitWaterEffect;
    /// <summary>
    /// Alternative explode spawn over land cells, checked only when the water effect did not fire.
    /// </summary>
    public GameObject LandModAtkProp;
    
    /// <summary>
    /// Compared against `Random.value`, so 0.3 spawns the land prop on roughly 30% of explosions
    /// over land.
    /// </summary>
    [Range(0, 1f)]
    public float LandModPossibility = 1f;

    /// <summary>
    /// How many hit can this attackProp take until explode
    /// </summary>
    [Tooltip("How many hit can this attackProp take until explode")]
    public int MaxHitNum = 1;

    /// <summary>
    /// Minimum seconds between hit rounds, enforced only when an owner AI exists; with
    /// `scaleIntervalByAtkSpd` it is divided by the attack speed multiplier, so 0.2 at ×2 speed
    /// becomes 0.1.
    /// </summary>
    public float HitInterval = 0.2f;
    public bool scaleIntervalByAtkSpd = true;
    /// <summary>
    /// Counts hit rounds; `FixedUpdate` only increments it while `MaxHitNum` is below 999, so 999
    /// or more means unlimited rounds.
    /// </summary>
    private int hitNum = 0;
    /// <summary>
    /// Per-collider cap on counted hits via `colHitTimes`; 0 or less means no cap.
    /// </summary>
    public int maxHitNumPerCol = 0;
    /// <summary>
    /// Zero means no round has happened yet, so the first round skips the interval check.
    /// </summary>
    private float lastHitTime = 0;

    /// <summary>
    /// Checked in `AddCols` against `effectedObj`; objects already in the set can still be re-added
    /// when the cap is full.
    /// </summary>
    [Tooltip("How many different col can interact within this atkProp's lifetime, 0 or minus mean no limit")]
    public int maxEffectedNum = 0;
    /// <summary>
    /// Purged at the end of each processed tick of inactive or dead objects, which frees slots
    /// under `maxEffectedNum`.
    /// </summary>
    private HashSet<GameObject> effectedObj = new HashSet<GameObject>();

    /// <summary>
    /// For an even total count of spread props, shifts every spread step by half a step so the fan
    /// is centered on the aim.
    /// </summary>
    public bool bSymmetry = false;
    public bool removeBuffOnExitCol = false;

    /// <summary>
    /// Base number of props fired per shot; `Setup` adds owner extras and buff offsets, and
    /// `OnDisable` subtracts the buff offsets again.
    /// </summary>
    public int AtkPropNum = 1;

    [Tooltip("0 means parallel, and distance interval fix to 1")]
    public float DeltaSpreadAngle = 15f;

    /// <summary>
    /// invoke from atkprop, only use in it's lifetime
    /// </summary>
    public List<FBuffOvrdInfo> AtkPropBuffInfoList = new List<FBuffOvrdInfo>();
    /// <summary>
    /// Filled by a parent prop when it spawns this one as a sub prop; cleared in `OnDisable`.
    /// </summary>
    [HideInInspector]
    public List<FBuffOvrdInfo> ExtraAtkPropBuffInfoList = new List<FBuffOvrdInfo>();
    /// <summary>
    /// Colliders already hit while bouncing; `HandleBounce` picks the first overlap not in this
    /// list unless `bRepeatTarget`.
    /// </summary>
    private List<Collider2D> bouncedList = new List<Collider2D>();
    /// <summary>
    /// Fixed buffer for `OverlapBoxNonAlloc`; overlaps beyond 10 are not seen by the bounce search.
    /// </summary>
    private Collider2D[] bounceCols = new Collider2D[10];
    /// <summary>
    /// Chain of colliders a reflecting laser has already visited; its size limits the chain against
    /// `reflectCount`.
    /// </summary>
    private List<Collider2D> reflectList = new List<Collider2D>();
    /// <summary>
    /// Buffs this split laser placed on a building; `OnDisable` removes them from `hitBdBuffComp`.
    /// </summary>
    protected List<FBuff> bdBfCache = new List<FBuff>();
    /// <summary>
    /// Modifier buffs read by `Setup` (scale, extra bullets, bounce count and more) and consumed by
    /// laser and barrier logic; `OnDisable` reverts their field changes and empties the list.
    /// </summary>
    [HideInInspector]
    public List<FBuff> AtkPropModBuffList = new List<FBuff>();
    /// <summary>
    /// Children spawned by a split laser; while non-empty, no further split children are spawned.
    /// </summary>
    protected List<AttackProp> laserChildList = new List<AttackProp>();
    public bool bBounce = false;
    public bool bRepeatTarget = false;
    public bool bLaser = false;
    /// <summary>
    /// Enables chained reflection in `Setup` and retargeting of the beam direction in
    /// `HandleLaser`.
    /// </summary>
    public bool bReflect = false;
    public int reflectCount = 0;
    /// <summary>
    /// The next link of a reflection chain; replaced on each setup and despawned 0.05 seconds after
    /// this prop is disabled.
    /// </summary>
    private AttackProp reflectedAtkProp;
    /// <summary>
    /// Sets laser length to the target distance plus 0.5 units.
    /// </summary>
    public bool bEndOnTarget = false;
    /// <summary>
    /// Shrinks the laser collider to a square at the beam tip so only the head hits.
    /// </summary>
    public bool bHeadHitOnly = false;
    /// <summary>
    /// The laser's aim point moves along `sweepDir` at `sweepSpeed` units per second.
    /// </summary>
    public bool bSweepLaser = false;
    private float sweepSpeed = 0f;
    /// <summary>
    /// Laser that stops at blocking geometry and spawns two perpendicular child lasers carrying the
    /// leftover range.
    /// </summary>
    public bool bSplitLaser = false;
    /// <summary>
    /// Building hit by the split laser's ray, cached on the first hit so buffs can be moved onto it
    /// and removed later.
    /// </summary>
    protected BuffComponent hitBdBuffComp;
    /// <summary>
    /// Range still available to a split laser; 0 makes `HandleLaser` seed it from the larger side
    /// of the owner's attack bound.
    /// </summary>
    [HideInInspector]
    public float remainRange = 0;
    /// <summary>
    /// Grows the prop in `Setup`, holds it for `blackholeTime` seconds, then shrinks it and
    /// despawns it.
    /// </summary>
    public bool bBlackhole = false;
    public float blackholeTime = 2f;
    /// <summary>
    /// Damage multiplier at the prop's center when `bCalcHitInfoByDist` is set, falling to ×1 at
    /// the edge.
    /// </summary>
    public float centerMultiplier = 2f;
    public bool bCalcHitInfoByDist;
    /// <summary>
    /// Replaces the per-index falloff: the main target takes full value and every other collider
    /// takes `attenMod` once.
    /// </summary>
    public bool bAttenuOnce;
    /// <summary>
    /// The four flags choose which values the falloff affects; the i-th collider in a round gets
    /// `attenMod`^i, e.g. 0.85² ≈ 0.72 for the third.
    /// </summary>
    public bool bForceAtten = true;
    public bool bDmgAtten = false;
    public bool bMDmgAtten = false;
    public bool bHealAtten = false;
    public float attenMod = 0.85f;
    
    /// <summary>
    /// Each hit collider's center becomes a point of the child lightning path, and `OnDisable`
    /// resets those points.
    /// </summary>
    public bool bLightning = false;
    /// <summary>
    /// Lightning collider spans the box between the prop and `targetPos`, plus 1 on each axis,
    /// instead of the owner's attack bound.
    /// </summary>
    public bool bUpdateCollider = false;
    /// <summary>
    /// Makes `AddCols` ignore all callbacks, so `cols` is filled only through the `Cols` property.
    /// </summary>
    [HideInInspector]
    public bool bAddColsExternal = false;
    /// <summary>
    /// Scales a flame to half the owner's attack width in `Setup`, either by reshaping its polygon
    /// (`bArc`) or by uniform scale.
    /// </summary>
    public bool bFlame = false;
    public bool bArc = false;
    [SerializeField]
    private float originDist = 0;
    
    /// <summary>
    /// Unscaled polygon path and its farthest x, captured once so repeated setups scale from the
    /// prefab shape.
    /// </summary>
    private ColData colData;

    public bool bParticle = false;
    
    /// <summary>
    /// Particle emission rate and start speed are these values times half the owner's attack width.
    /// </summary>
    public float initRate = 2.0f;
    public float initSpeed = 12;

    public EHitFxType hitFxType;
    public GameObject hitFx;
    /// <summary>
    /// Spawned at the prop's position each time `SetupAllProp` runs.
    /// </summary>
    public GameObject fireFx;
    /// <summary>
    /// Each effect is spawned in `Setup` and follows the prop (or a laser's end cap) until it
    /// deactivates, then lingers 0.8 seconds.
    /// </summary>
    public List<GameObject> VfxDelayDespawn;
    [HideInInspector]
    public Vector3 newDir;
    /// <summary>
    /// Scales x to half of the owner's attack range minus one, choosing the x or y range by whether
    /// the prop faces mostly horizontally.
    /// </summary>
    public bool bCross = false;
    public bool bScaleByOwnerAiRange = false;
    public bool bScaleByAiAtkRange = false;
    /// <summary>
    /// Multiplies damage by the hit body's speed^1.2, so a speed of 4 gives about ×5.28.
    /// </summary>
    public bool bMulTargetVelocity = false;
    /// <summary>
    /// After 0.1 seconds, explodes once the prop leaves the owner's attack bound grown by 1 unit;
    /// otherwise `maxRange` (if &gt; 0) limits travel distance from `beginPos`.
    /// </summary>
    public bool bOutRangeExplode = false;
    public float maxRange = 0;

    [HideInInspector]
    [Tooltip("spawn this atkProp target times, each respawn after several seconds")]
    public int extraDelaySpawnTimes;
    /// <summary>
    /// -1 means not set yet, so `SetupAllProp` starts from `extraDelaySpawnTimes`; respawned copies
    /// receive the remaining count before their setup.
    /// </summary>
    private int respawnTimesRemain = -1;
    public float respawnInterval;
    
    /// <summary>
    /// Write-only hook for the sweep speed used by `HandleLaser`.
    /// </summary>
    public float SweepSpeed { set { sweepSpeed = value; } }

    public Vector3 BeginPos => beginPos;
    public bool bShowHitFx = true;
    /// <summary>
    /// Makes the hit direction always point from the prop to the collider's center, ahead of every
    /// other rule.
    /// </summary>
    public bool useTgtDir;
    /// <summary>
    /// A collider whose `Prop` has this id is skipped in `HandleCols`; values of 0 or below disable
    /// the check.
    /// </summary>
    public EPropId ignorePropId;

    /// <summary>
    /// Colliders currently eligible for a hit round, filled by `AddCols` and emptied by `RemoveCol`
    /// and `OnDisable`.
    /// </summary>
    private List<Collider2D> cols = new List<Collider2D>(100);
    private Vector3 targetPos;
    private Vector3 beginPos;
    private float beginTime;
    private LayerMask hitLayers;
    private LayerMask healLayers;
    private Transform target;
    private Transform _owner;

    /// <summary>
    /// Setting the owner also caches its collider (so `AddCols` can skip self-hits) and its `Prop`
    /// (for facing direction lookups).
    /// </summary>
    private Transform owner
    {
        get => _owner;
        set
        {
            _owner = value;
            this.ownerCol = _owner.GetComponent<Collider2D>();
            this.ownerProp = _owner.GetComponent<Prop>();
        }
    }

    private Collider2D ownerCol;
    private Prop ownerProp;
    private AIController ownerAI;
    private Vector2 sweepDir;
    
    public AIController OwnerAI => ownerAI;
    /// <summary>
    /// Exposed so outside code can supply the colliders itself when `bAddColsExternal` is set.
    /// </summary>
    public List<Collider2D> Cols { get => cols; set => cols = value; }

    [HideInInspector]
    public GameObject orgAtkProp;
    /// <summary>
    /// Suppresses the owner's extra projectile bonuses when `Setup` decides how many props to
    /// spawn.
    /// </summary>
    public bool ignoreExtraAtkProp = false;
    
    private Rigidbody2D rigid;
    private FAtkParam ownerAtkPrm;
    public FAtkParam OwnerAtkPrm { get => ownerAtkPrm; set => ownerAtkPrm = value; }

    /// <summary>
    /// Zero means not yet captured: the first setup stores the prefab's local scale and later
    /// setups restore it on the pooled instance.
    /// </summary>
    private Vector3 orgScale;

    /// <summary>
    /// Owner attack and search bounds, copied in `Setup`; they drive range checks, laser length,
    /// bounce search size and several scales.
    /// </summary>
    private Bounds ownerAtkBound;
    private Bounds ownerSearchBound;
    /// <summary>
    /// Set once the main target has been hit; a skimming missile stops steering after that.
    /// </summary>
    private bool hitTarget;
    private SkeletonAnimation skeleAnim;
    [HideInInspector]
    public UnityAction<FHitInfo> OnHitTarget;
    [HideInInspector]
    public UnityAction<AttackProp> OnSpawnSubAtkProp;
    [HideInInspector]
    public UnityAction<AttackProp> OnExplode;
    [HideInInspector]
    public UnityAction OnDespawn;
    [HideInInspector]
    public UnityAction OnPreDespawn;

    [HideInInspector]
    public UnityAction<Collider2D> OnColliderEnter;
    [HideInInspector]
    public UnityAction<Collider2D> OnColliderExit;

    [HideInInspector]
    public bool spawnBySpAct = false;

    /// <summary>
    /// Time gathered over skipped fixed steps, handed to the mode handlers as one tick.
    /// </summary>
    private float deltaTime;
    /// <summary>
    /// Random slot from 0 to 59 that spreads props across the frames on which `FixedUpdate` does
    /// work.
    /// </summary>
    private int updateId;

    /// <summary>
    /// Buffs this prop applied per buff component, kept only with `removeBuffOnExitCol` so
    /// `RemoveCol` can take them off when the collider leaves.
    /// </summary>
    protected Dictionary<BuffComponent, List<FBuff>> _buffCompDict;
    
    /// <summary>
    /// Buffer index of the last random bounce pick, so a repeat bounce chooses a different slot.
    /// </summary>
    private int _lastColliderIndex = -1;
    /// <summary>
    /// Hits counted per collider during this life, checked against `maxHitNumPerCol`, cleared in
    /// `OnDisable`.
    /// </summary>
    private Dictionary<Collider2D, int> colHitTimes = new();

    void Start()
    {
        // The Spine event subscription only happens if `skeleAnim` is already assigned when
        // `Start` runs; `Setup` is where it gets assigned.
        if (skeleAnim != null && skeleAnim.AnimationState != null)
        {
            skeleAnim.AnimationState.Event += AnimationState_Event;
        }

        updateId = UnityEngine.Random.Range(0, 60);
        _buffCompDict = new Dictionary<BuffComponent, List<FBuff>>();
    }

    void OnDestroy()
    {
        if (skeleAnim != null && skeleAnim.AnimationState != null)
        {
            skeleAnim.AnimationState.Event -= AnimationState_Event;
        }
    }

    /// <summary>
    /// A Spine event named "shoot" makes the prop explode, which lets an animation time the impact.
    /// </summary>
    private void AnimationState_Event(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name == "shoot")
        {
            Explode();
        }
    }

    void FixedUpdate()
    {
        // Time builds up on every fixed step, even when this prop's slot is skipped, so the
        // handlers get the whole elapsed time.
        deltaTime += Time.fixedDeltaTime;

        int mod = GameManager.Instance.frameSkipCount;
        // Work happens only when the frame count and `updateId` fall in the same slot: with
        // `frameSkipCount` 3 and `updateId` 40 (slot 1), frames 1, 4, 7… run with a tick of about
        // three fixed steps.
        if (GameManager.Instance.fixedFrameCount % mod != updateId % mod) { return; }
        float tick = deltaTime; deltaTime = 0;

        // Only the first matching movement mode runs each tick; laser wins over parabola, parabola
        // over circle, and so on.
        if (bLaser)
        {
            HandleLaser(tick);
        }
        else if (bParabola)
        {
            HandleParabola(tick);
        }
        else if (bCircle)
        {
            float scalerScale = 1;
            // The radius is fixed at `scalerScale` = 1 around the owner's center.
            rigid.position = owner.GetCenter() + scalerScale * 
                             new Vector3(Mathf.Cos((Time.fixedTime - beginTime) * MoveForce),
                                 Mathf.Sin((Time.fixedTime - beginTime) * MoveForce));
            
            if (!owner || !owner.gameObject.activeSelf) { Explode(); }
        }
        else if (bAccelerate)
        {
            // Force points along the original begin-to-target line, not the current target
            // position; the torque sign spins the prop against its horizontal travel.
            rigid.AddForce((targetPos - beginPos).normalized * MoveForce);
            rigid.AddTorque(rigid.velocity.x > 0 ? -MoveForce * 5f : MoveForce * 5f);
        }
        else if (bMissile && target)
        {
            // A non-skimming missile gives up after 3 seconds or when its target deactivates.
            if ((!target.gameObject.activeSelf || Time.fixedTime - beginTime > 3f) && !bSkimOverTarget)
            {
                Explode();
            }
            else if ((!hitTarget && bSkimOverTarget && (Time.fixedTime - beginTime < 0.5f || (targetPos - ownerAtkBound.center).sqrMagnitude > (transform.position - ownerAtkBound.center).sqrMagnitude))
                     || !bSkimOverTarget)
            {
                Vector3 tgtDir = (target.GetCenter() - transform.position).normalized;
                // A dead target keeps the missile flying straight instead of turning back to a
                // corpse.
                if (target.TryGetComponent(out HPComponent hpComp) && !hpComp.IsAlive())
                {
                    tgtDir = transform.right;
                }

                // `weight` rises from 0 to 1 over the first second, blending a Perlin-noise wander
                // into full homing; at 0.25 s the homing term counts 0.25 and the wander 0.75.
                float weight = Mathf.Clamp01(Time.fixedTime - beginTime);
                int perlinW = 5;
                var noise = rigid.velocity.normalized * 2f + new Vector2(Mathf.PerlinNoise(perlinW * Time.time, 0) - 0.5f, Mathf.PerlinNoise(0, perlinW * Time.time) - 0.5f).normalized;
                rigid.velocity = (Vector3.Lerp(rigid.velocity, tgtDir * MoveForce, weight)) * weight + Vector3.Lerp(rigid.velocity, noise.normalized * MoveForce, 1 - weight) * (1 - weight);

                // Facing follows the velocity, mirrored when it points left.
                if (Vector3.Dot(rigid.velocity, Vector3.right) >= 0)
                {
                    transform.LookRight2D(rigid.velocity.normalized);
                }
                else
                {
                    transform.LookLeft2D(rigid.velocity.normalized);
                }
            }
        }
        else if (bLockon && target)
        {
            // Far away means moving more than 120° away from the target (dot below -0.5) while
            // over 2 units from it.
            bool bFarAway = Vector2.Dot(rigid.velocity.normalized, (target.position - transform.position).normalized) < -0.5f && Vector2.SqrMagnitude(transform.position - target.position) > 2 * 2;
            if (!target.gameObject.activeSelf || bFarAway)
            {
                Explode();
            }
            else
            {
                // `RotateTowards` turns the velocity by at most `lockonSpeed × Time.deltaTime`
                // radians, which inside `FixedUpdate` is one fixed step's worth, while the speed
                // stays the same.
                if (lockonSpeed > 0)
                {
                    Vector3 newD = Vector3.RotateTowards(rigid.velocity, target.position - transform.position, lockonSpeed * Time.deltaTime, 0.0f);
                    newD.z = 0;
                    rigid.velocity = rigid.velocity.magnitude * newD.normalized;
                }
                else
                {
                    // A zero turn rate snaps the velocity straight at the target.
                    rigid.velocity = rigid.velocity.magnitude * (target.position - transform.position).normalized;
                }
            }

            if (rotateForce == 0)
            {
                transform.LookRight2D(rigid.velocity.normalized);
            }
        }
        else if (targetPosOffset.sqrMagnitude > 0 && Vector2.SqrMagnitude(targetPos - transform.position) < 0.1f)
        {
            Explode();
        }

        if (bAtkPropFollowFP && ownerAI && ownerAI.aiInfo != null && ownerAI.aiInfo.firePoint)
        {
            transform.position = ownerAI.aiInfo.firePoint.position;
            if (!bPositionOnly)
            {
                transform.rotation = ownerAI.aiInfo.firePoint.rotation;
                // Keeps the prop's x scale sign matched to the owner's facing.
                float xScale = Mathf.Abs(transform.localScale.x) * (owner.localScale.x > 0 ? 1f : -1f);
                transform.localScale = new Vector3(xScale, transform.localScale.y, 1);
            }

            if (!ownerAI.gameObject.activeSelf)
            {
                GameManager.Instance.Despawn(transform);
            }
        }

        if (rigid)
        {
            rigid.AddTorque(rotateForce);
        }

        // Moving props that are not orbiting explode 30 seconds after `beginTime`; bounces reset
        // that clock.
        if (!bCircle && MoveForce > 0 && Time.fixedTime - beginTime > 30f) { Explode(); }

        // Grows the attack bound by 1 on each axis (0.5 per side), so a prop can leave it slightly
        // before exploding.
        var rangeBound = this.ownerAtkBound;
        rangeBound.size += Vector3.one;
        // With `maxRange` 5 and `bOutRangeExplode` off, the prop explodes once it is more than 5
        // units (squared 25) from `beginPos`.
        if ((bOutRangeExplode && Time.fixedTime - beginTime > 0.1f && !rangeBound.Contains(transform.GetCenter())) ||
            (!bOutRangeExplode && maxRange > 0 && (transform.position - beginPos).sqrMagnitude > maxRange * maxRange))
        {
            Explode();
        }
        else if (SubAttackProp && bSubAtkByCharge && chargeTime < Time.fixedTime - beginTime)
        {
            Explode();
            GameManager.Instance.Despawn(transform);
        }
        
        // A hit round needs gathered colliders and remaining rounds; everything below works on
        // `cols` as filled by `AddCols`.
        if (cols != null && cols.Count > 0 && hitNum < MaxHitNum)
        {
            if (ownerAI)
            {
                // 攻击间隔为攻速倒数
                if (lastHitTime > 0 && Time.time - lastHitTime <=
                    (scaleIntervalByAtkSpd ? HitInterval / ownerAI.AtkSpdMultiplier : HitInterval))
                {
                    return;
                }
            }

            // The round timestamp is set before the hit logic, so the interval also counts after a
            // round that hit nothing.
            lastHitTime = Time.time;

            // 强制打主目标
            if (target && target.TryGetComponent<Collider2D>(out var tgtCol))
            {
                // Moves the main target to the front, so `MaxTargetNum` and the index-based
                // falloff favor it.
                var tgtIndex = cols.IndexOf(tgtCol);
                if (cols.Contains(tgtCol))
                {
                    cols.Swap(0, tgtIndex);
                }
            }
            
            // `HandleCols` adds the colliders just hit to `bouncedList` before `HandleBounce`
            // looks for the next one, so a bounce skips them.
            HandleCols();
            HandleBounce();

            // The round is counted only while the prop is still active, since a bounce with no
            // next target has already exploded it.
            if (MaxHitNum < 999 && this.gameObject.activeSelf)
            {
                hitNum += 1;
            }

            if (hitNum >= MaxHitNum)
            {
                Explode();
            }
        }

        // Dropping dead or inactive objects frees `maxEffectedNum` slots for new colliders.
        effectedObj.RemoveWhere(g =>!g.activeSelf || (g.TryGetComponent<HPComponent>(out var hp) && !hp.IsAlive()));
    }

    /// <summary>
    /// Searches a box the size of the owner's search bound around the prop, using heal layers when
    /// the target is on a heal layer. It then sends the prop toward the chosen collider with a
    /// fresh impulse and restarts `beginTime`; with no candidate, it explodes.
    /// </summary>
    void HandleBounce()
    {
        if (!bBounce) return;

        Vector3 pos = transform.position;
        LayerMask lm = target && healLayers.Contains(target.gameObject.layer) ? healLayers : hitLayers;
        int cnt = Physics2D.OverlapBoxNonAlloc(pos, ownerSearchBound.size, 0, bounceCols, lm);
        Collider2D col = null;
        // Random repeat mode needs at least two overlaps, so a slot other than
        // `_lastColliderIndex` always exists for the loop to find.
        if (bRepeatTarget && cnt >= 2)
        {
            for (;!col;)
            {
                var randInd = Random.Range(0, cnt);
                var newCol = bounceCols[randInd];
                if (randInd != _lastColliderIndex && newCol)
                {
                    _lastColliderIndex = randInd;
                    col = newCol;
                    break;
                }
            }
        }
        else
        {
            // Default mode takes the first overlap not yet bounced to, in buffer order.
            for (int i = 0; i < cnt; i++)
            {
                if (!bouncedList.Contains(bounceCols[i]))
                {
                    col = bounceCols[i];
                    break;
                }
            }
        }

        if (col != null)
        {
            Vector3 dir = (col.transform.GetCenter() - pos).normalized;
            if (bPointToTarget)
            {
                transform.LookRight2D(dir);
            }

            // Clearing the velocity first makes the bounce speed depend only on `MoveForce`.
            rigid.velocity = Vector2.zero;
            rigid.AddForce(dir * MoveForce, ForceMode2D.Impulse);
            beginTime = Time.fixedTime;
        }
        else
        {
            Explode();
        }
    }

    /// <summary>
    /// Grows the laser's body (child 0) toward a target length and then refits the box collider.
    /// The length starts from the owner's attack width and is changed by splitting, end-on-target,
    /// max range and sweeping, in that order, since each later rule overrides the earlier ones.
    /// </summary>
    void HandleLaser(float tick)
    {
        // Angle between up and the beam direction, folded into 0–90 degrees.
        float sinValue = Vector2.Angle(Vector2.up, transform.right) % 90;
        float correctionFactor = 0.85f; // Magic number, to fit best

        // Half the attack width × 0.85, stretched for diagonal beams: with width 10, a vertical
        // beam gives 4.25, and at 45° it gives 4.25 / sin 45° ≈ 6.01.
        float initBoundX = correctionFactor * 0.5f * ownerAtkBound.size.x / (sinValue < 45 ? Mathf.Cos(Mathf.Deg2Rad * (sinValue)) : Mathf.Sin(Mathf.Deg2Rad * (sinValue)));
        
        if (bSplitLaser)
        {
            if (remainRange <= 0)
            {
                // The first split laser takes the larger side of the owner's attack bound as its
                // total range.
                if (ownerAtkBound.size.x > ownerAtkBound.size.y)
                {
                    remainRange = ownerAtkBound.size.x;
                }
                else
                {
                    remainRange = ownerAtkBound.size.y;
                }
            }

            initBoundX = remainRange;

            // The ray starts 0.5 units ahead along `newDir` and tests only the owner's block
            // layers within the remaining range.
            RaycastHit2D hit = EasyPhysics.Raycast(this.transform.position + this.newDir.normalized * 0.5f, this.newDir.normalized, remainRange, ownerAI.BlockLayers);
            if (hit.collider != null)
            {
                FAtkParam param = new FAtkParam(0);
                // Only a building that is not a home base is cached, and only on the first ray
                // hit.
                if (hitBdBuffComp == null && hit.collider.TryGetComponent(out Building b) && !hit.collider.TryGetComponent(out HomeBaseController _))
                {
                    hitBdBuffComp = hit.collider.GetComponent<BuffComponent>();
                }
                if (hitBdBuffComp != null)
                {
                    // Walks backward because matching buffs are removed from the list as it goes.
                    for (int i = AtkPropModBuffList.Count - 1; i >= 0; i--)
                    {
                        FBuff tmpModBf = AtkPropModBuffList[i];

                        // These two buffs move onto the building and are recorded in `bdBfCache`
                        // so `OnDisable` can take them off again.
                        if (tmpModBf.id == EBuffId.cardbf_bdIntensify || tmpModBf.id == EBuffId.cardbf_bdOverload)
                        {
                            hitBdBuffComp.AddBuff(tmpModBf);
                            bdBfCache.Add(tmpModBf);
                            AtkPropModBuffList.Remove(tmpModBf);
                        }
                        else if (tmpModBf.id == EBuffId.cardbf_mDmgOffsetBySplit)
                        {
                            // Turns the split buff into extra magic damage for the children: `val`
                            // × owner magic damage.
                            param.MDamage += tmpModBf.val * OwnerAtkPrm.MDamage;
                            AtkPropModBuffList.Remove(tmpModBf);
                        }
                    }
                }
                // Steps the hit point back 0.5 units from the wall so the children start in open
                // space.
                Vector2 hitPoint = hit.point - (Vector2)this.newDir.normalized * 0.5f;
                float hitDistance = ((Vector2)this.transform.position - hitPoint).magnitude;
                // Children spawn once per laser, on each perpendicular side that is free for 1
                // unit, and carry the leftover range. Passing `this` as parent keeps them from
                // spawning spread copies.
                if (remainRange > hitDistance && laserChildList.Count <= 0)
                {
                    Vector3 crossDir = Vector3.Cross(this.newDir, Vector3.forward).normalized;
                    RaycastHit2D hitcross0 = EasyPhysics.Raycast(hitPoint,crossDir, 1, ownerAI.BlockLayers);
                    if (hitcross0.collider == null)
                    {
                        AttackProp ap0 = GameManager.Instance.Spawn(this.gameObject, hitPoint)
                            .GetComponent<AttackProp>();
                        ap0.remainRange = this.remainRange - hitDistance;
                        ap0.SetupAllProp(this.owner, ownerAtkPrm + param, null, crossDir, this);
                        ap0.newDir = crossDir;
                        laserChildList.Add(ap0);
                    }

                    RaycastHit2D hitcross1 = EasyPhysics.Raycast(hitPoint,-crossDir, 1, ownerAI.BlockLayers);
                    if (hitcross1.collider == null)
                    {
                        AttackProp ap1 = GameManager.Instance.Spawn(this.gameObject, hitPoint)
                            .GetComponent<AttackProp>();
                        ap1.remainRange = this.remainRange - hitDistance;
                        ap1.SetupAllProp(this.owner, ownerAtkPrm + param, null, -crossDir, this);
                        ap1.newDir = -crossDir;
                        laserChildList.Add(ap1);
                    }
                }
                // The beam never reaches past the blocking hit.
                initBoundX = System.Math.Min(initBoundX, hitDistance);
            }
        }

        if (bEndOnTarget && target != null)
        {
            initBoundX = (target.position - transform.position).magnitude + 0.5f;
        }
        else if (target == null && maxRange != 0)
        {
            initBoundX = maxRange;
        }

        if (bReflect && target != null)
        {
            // The parent's x scale sign picks the facing helper, so a mirrored owner still aims at
            // the target.
            if (this.transform.parent.localScale.x >= 0)
            {
                this.transform.LookRight2D(target.position - this.transform.position);
            }
            else
            {
                this.transform.LookLeft2D(target.position - this.transform.position);
            }
        }

        // Child 0's local x scale is the beam length; dividing by the world x scale converts a
        // world length into that local value.
        var trans = this.transform.GetChild(0);
        float scale = Mathf.Abs(trans.parent.lossyScale.x);

        if (bSweepLaser)
        {
            // The sweep moves the aim point along `sweepDir`, and the beam is re-aimed and resized
            // to reach it.
            targetPos += (Vector3)sweepDir * (sweepSpeed * tick);

            if (this.transform.parent.localScale.x >= 0)
            {
                this.transform.LookRight2D(targetPos - this.transform.position);
            }
            else
            {
                this.transform.LookLeft2D(targetPos - this.transform.position);
            }

            initBoundX = (targetPos - this.transform.position).magnitude;
        }

        // Growth is `MoveForce` world units per second: with 40 and a 0.06 s tick the beam grows
        // 2.4 units, then the next check clamps it to the target length.
        if (trans.localScale.x < initBoundX / scale)
        {
            trans.localScale += Vector3.right * (tick * MoveForce) / scale;
        }

        if (trans.localScale.x >= initBoundX / scale)
        {
            trans.localScale = new Vector3(initBoundX / scale, trans.localScale.y, 1);
        }

        // Child 1, the end cap, follows the tip marker under the beam body.
        this.transform.GetChild(1).position = trans.GetChild(0).position;

        // 射线碰撞，collider 碰撞，单独处理
        var boxCol = this.GetComponent<BoxCollider2D>();
        // The square's side is the collider's smaller side, so only a small region at the beam tip
        // hits.
        if (bHeadHitOnly)
        {
            // 正方形
            var minSide = Mathf.Min(boxCol.size.x, boxCol.size.y);
            boxCol.offset = new Vector2(trans.localScale.x, 0);
            boxCol.size = new Vector2(minSide, minSide);
            return;
        }

        // The box is centered on the beam's midpoint, 1 unit longer than the beam and 1 unit tall.
        boxCol.offset = new Vector2(trans.localScale.x * 0.5f, 0);
        boxCol.size = new Vector2(trans.localScale.x + 1f, 1);
    }

    /// <summary>
    /// Moves the prop along the straight begin-to-target line at `MoveForce` and adds a vertical
    /// speed that is positive over the first half of the horizontal distance and negative over the
    /// second, which traces an arc. On landing it may spawn a chained hop, and then it explodes.
    /// </summary>
    void HandleParabola(float tick)
    {
        Vector3 dir = targetPos - beginPos;
        float dist = dir.magnitude;

        // A zero-length throw has no direction and is not moved.
        if (dist <= 0)
        {
            return;
        }

        float g = parabolaHeight;
        float distanceX = Mathf.Abs(dir.x);
        float distanceXCur = Mathf.Abs(transform.position.x - BeginPos.x);
        
        // Short throws flatten the arc: a 1-unit throw with height 3 uses 0.2 + 0.5 × 2.8 = 1.6.
        if (dist < 2f)
        {
            g = Mathf.Lerp(0.2f, parabolaHeight, dist / 2f);
        }

        // Example: g 3, distance 6, tick 0.02 at the start gives 0.5 × 3 / 6 / 0.02 = 12.5 units
        // per second up, i.e. 0.25 units per tick; dividing by tick makes each tick's rise
        // independent of tick length.
        float g_delta = (0.5f - distanceXCur / distanceX) * g / dist / tick;
        // A purely vertical throw has `distanceX` 0, which makes this infinite or NaN, so the arc
        // term is dropped.
        if (g_delta is <= float.NegativeInfinity or >= float.PositiveInfinity || float.IsNaN(g_delta))
        {
            g_delta = 0f;
        }
        
        // The aim point follows a moving target only during the first half of the flight.
        if (distanceXCur < 0.5f * distanceX && target)
        {
            targetPos = target.GetCenter();
        }

        Vector3 vec = dir.normalized * MoveForce + Vector3.up * g_delta;
        rigid.position = transform.position + vec * tick;

        // Lands after passing the horizontal distance, or, for a vertical throw, after crossing
        // the target's height.
        if (distanceXCur > distanceX ||
            (distanceX <= 0f && ((dir.y > 0f && transform.position.y > targetPos.y) || (dir.y < 0 && transform.position.y < targetPos.y))))
        {
            if (parabolaJumpNum > 0)
            {
                // The search box sits ahead of the landing point (half of the throw plus 1.5
                // units), is the throw distance minus 1.5 long and 3 wide, and is rotated to the
                // travel angle.
                Vector3 pos = transform.position + 0.5f * (dir + dir.normalized * 3);
                Vector2 size  = new Vector2(dist - 1.5f, 3);
                Vector3 to = Vector3.left;
                float angle = Vector3.Angle(to, (transform.position- beginPos).normalized);
                var col = EasyPhysics.OverlapBox(pos, size, angle, hitLayers);
                // A healing throw falls back to heal layers when no hit-layer collider is found.
                if (ownerAtkPrm.Heal > 0)
                {
                    if (col == null || !col.isActiveAndEnabled)
                    {
                        col = EasyPhysics.OverlapBox(pos, size, angle, healLayers);
                    }
                }

                GameManager.Instance.Spawn(gameObject, transform.position)
                    .TryGetComponent(out AttackProp jumpAtkProp);
                jumpAtkProp.parabolaJumpNum = parabolaJumpNum - 1;
                // Without a collider the hop continues in the same direction; otherwise it aims at
                // the found collider.
                if (col == null)
                {
                    jumpAtkProp.Setup(owner, ownerAtkPrm, null, dir);
                }
                else
                {
                    jumpAtkProp.Setup(owner, ownerAtkPrm, col.transform, new Vector3());
                }
                
            }

            Explode();
        }

        // Props with frozen rotation face their motion; others spin with a torque whose sign
        // follows the horizontal velocity.
        if (rigid.freezeRotation)
        {
            transform.LookRight2D(vec.normalized);
        }
        else
        {
            rigid.AddTorque(rigid.velocity.x > 0 ? MoveForce * 5f : -MoveForce * 5f);
        }

    }

    /// <summary>
    /// Builds one `FHitInfo` for each of the first `MaxTargetNum` colliders in `cols`: hit
    /// direction, combined and attenuated parameters, owner modifiers and percent-of-HP bonuses. It
    /// then routes the hit to heal or damage, spawns on-hit sub props and records bounce or
    /// lightning state.
    /// </summary>
    void HandleCols()
    {
        for (int i = 0; i < cols.Count; i++)
        {
            var col = cols[i];
            if (i >= MaxTargetNum)
            {
                break;
            }
            
            // The count goes up even when the cap below then skips the collider.
            if (!colHitTimes.ContainsKey(col))
                colHitTimes[col] = 1;
            else
                colHitTimes[col]++;
            
            if (maxHitNumPerCol > 0)
            {
                if (colHitTimes[col] > maxHitNumPerCol)
                    continue;
            }
            
            
            if ((int)ignorePropId > 0 && col.TryGetComponent<Prop>(out var ignoreProp) && ignoreProp.id == ignorePropId)
            {
                continue;
            }
            
            FHitInfo info = new FHitInfo();
            info.atkProp = this;

            // Hit direction priority: `useTgtDir`, then velocity for plain moving props, then
            // sweep direction, then `newDir`, and finally prop-to-collider.
            float atten;
            if (useTgtDir) // 始终朝向目标
            {
                info.hitDir = (col.transform.GetCenter() - this.transform.GetCenter()).normalized;
            }
            else if (!bParabola && !bAccelerate && !bMissile && !bSweepLaser && this.MoveForce > 0)
            {
                info.hitDir = rigid.velocity.normalized;
            }
            else if (bSweepLaser && sweepDir != default)
            {
                info.hitDir = sweepDir;
            }
            else if (owner && !bOnTarget && newDir != default)
            {
                info.hitDir = newDir;
            }
            else
            {
                info.hitDir = (col.transform.GetCenter() - this.transform.GetCenter()).normalized;
            }

            info.hitRelatedPos = col.transform.position - this.transform.position;

            // Falloff by index: full value for index 0, 0.85 for index 1 and 0.7225 for index 2 at
            // the default `attenMod`.
            info.atkParam = AtkPrm.Mul(ownerAtkPrm);
            atten = Mathf.Pow(attenMod, i);
            if (bAttenuOnce)
            {
                atten = col.transform == target ? 1f : attenMod;
            }
            
            info.atkParam.Damage *= bDmgAtten ? atten : 1f;
            info.atkParam.MDamage *= bMDmgAtten ? atten : 1f;
            info.atkParam.Heal *= bHealAtten ? atten : 1f;
            info.atkParam.Force *= bForceAtten ? atten : 1f;
            
            // Owner AI modifiers: buff value and duration are scaled, crit damage is scaled and
            // then offset, and crit rate is offset.
            info.atkParam.buffVal *= ownerAI.BuffValMod;
            info.atkParam.buffDuration *= ownerAI.BuffDrtnMod;

            info.atkParam.CrtD *= ownerAI.CrtDMod;
            info.atkParam.CrtD += ownerAI.CrtDOffset;
            info.atkParam.CrtR += ownerAI.CrtRMod;

            info.sender = owner;
            info.reciever = col.transform;

            // `AddCols` only admits colliders that had an `HPComponent`, which this relies on.
            HPComponent hpComp = col.GetComponent<HPComponent>();
            // Percent-of-max-HP terms are added after falloff, so they are not attenuated.
            info.atkParam.Damage += info.atkParam.DmgHpPctg * hpComp.ModedMaxHP;
            info.atkParam.Heal += info.atkParam.HealHpPctg * hpComp.ModedMaxHP;
            
            if (bMulTargetVelocity && col.attachedRigidbody)
            {
                info.atkParam.Damage *= Mathf.Pow(col.attachedRigidbody.velocity.magnitude, 1.2f);
                info.atkParam.MDamage *= Mathf.Pow(col.attachedRigidbody.velocity.magnitude, 1.2f);
            }

            if (bAccelerate)
            {
                // At half of `MoveForce` speed, damage, magic damage and force are × 0.25.
                info.atkParam.Damage *= rigid.velocity.sqrMagnitude / (MoveForce * MoveForce);
                info.atkParam.MDamage *= rigid.velocity.sqrMagnitude / (MoveForce * MoveForce);
                info.atkParam.Force *= rigid.velocity.sqrMagnitude / (MoveForce * MoveForce);
            }
            
            if (bCalcHitInfoByDist)
            {
                // With scale (2, 2) the base is 8; a collider 2 units away gives ratio 0.5, and
                // with `centerMultiplier` 2 the multiplier is 1.5; `Lerp` clamps ratios of 1 or
                // more to ×1.
                var baseInfo = this.transform.localScale.x * this.transform.localScale.x + this.transform.localScale.y * this.transform.localScale.y;
                var ratio = Vector3.SqrMagnitude(col.transform.position - this.transform.position) / baseInfo;
                var val = Mathf.Lerp(centerMultiplier, 1f, ratio);
                info.atkParam.Damage *= val;
                info.atkParam.MDamage *= val;
                info.atkParam.Force *= val;
            }

            // 折中方案：如果治疗buff的layer跟打人的一样，则不会生效
            if (healLayers.Contains(col.gameObject.layer) && !hitLayers.Contains(col.gameObject.layer))
            {
                // Heal path: buffs are applied first, and the heal is sent only above 0.1.
                HandleBuff(col.gameObject, info);
                
                if (info.atkParam.Heal > 0.1f)
                {
                    hpComp.GetHeal(info);
                }

                if (col.transform == target)
                {
                    hitTarget = true;
                }
                
                OnHitTarget?.Invoke(info);
            }
            else if (hitLayers.Contains(col.gameObject.layer) ||
                     (bTargetSelf && col.transform == owner))
            {
                // Damage path, also taken for the owner itself when `bTargetSelf` is set; damage
                // is sent only if physical or magic damage is above 0.1.
                HandleBuff(col.gameObject, info);
                
                if (info.atkParam.Damage > 0.1f || info.atkParam.MDamage > 0.1f)
                {
                    hpComp.GetDamage(info);
                }

                if (col.transform == target)
                {
                    hitTarget = true;
                }

                OnHitTarget?.Invoke(info);
            }

            if (SubAttackProp && bSubAtkOnHit)
            {
                if (!bSubAtkOnCritical || info.bCritical)
                {
                    AttackProp subAtkProp = GameManager.Instance.Spawn(SubAttackProp,
                        (col.transform.GetCenter()))
                        .GetComponent<AttackProp>();
                    // The sub prop targets the collider it spawned on, and receives the buff lists
                    // unless `bPassBuffToSubProp` is off.
                    subAtkProp?.SetupAllProp(owner, ownerAtkPrm, col.transform, new Vector3());
                    
                    if (subAtkProp != null && bPassBuffToSubProp)
                    {
                        subAtkProp.ExtraAtkPropBuffInfoList.AddRange(AtkPropBuffInfoList);
                        subAtkProp.ExtraAtkPropBuffInfoList.AddRange(ExtraAtkPropBuffInfoList);
                    }
                    
                    OnSpawnSubAtkProp?.Invoke(subAtkProp);
                }
            }

            if (bBounce)
            {
                if (!bouncedList.Contains(col))
                {
                    bouncedList.Add(col);
                }
            }
            else if (bLightning)
            {
                // Each hit moves one lightning path point to the collider's center; hits beyond
                // the path's point count end the loop.
                if (i < (base.GetComponentInChildren<LightningBoltPathScript>()).LightningPath.Count - 1)
                { 
                    base.transform.GetChild(0).GetChild(i).position = col.transform.GetCenter();
                    base.transform.GetChild(0).GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Applies buffs from three sources in order: poison-type modifier buffs, configured overrides
    /// (where a 0 field falls back to the hit's parameter) and buffs inherited from a parent prop.
    /// Each added buff is recorded for removal on exit when that option is on.
    /// </summary>
    private void HandleBuff(GameObject hitObj, FHitInfo info)
    {
        if (!hitObj.TryGetComponent<BuffComponent>(out var buffComp))
        {
            return;
        }

        FBuff cachedBuff = null;
        if (AtkPropModBuffList != null && AtkPropModBuffList.Count > 0)
        {
            foreach (var buff in AtkPropModBuffList)
            {
                if (buff.id == EBuffId.dbf_poison || buff.id == EBuffId.dbf_thiefPoison)
                {
                    cachedBuff = buffComp.AddBuff(buff);
                    CacheAddedBuff(buffComp, cachedBuff);
                }
            }
        }

        if (AtkPropBuffInfoList != null && AtkPropBuffInfoList.Count > 0)
        {
            foreach (var buffOvrdInfo in AtkPropBuffInfoList)
            {
                if (buffOvrdInfo.id == EBuffId.none)
                {
                    continue;
                }

                var ovrdVal = buffOvrdInfo.ovrdVal == 0 ? info.atkParam.buffVal : buffOvrdInfo.ovrdVal;
                var ovrdDuration = buffOvrdInfo.ovrdDuration == 0 ? info.atkParam.buffDuration : buffOvrdInfo.ovrdDuration;
                var ovrdPsblty = buffOvrdInfo.ovrdPossibility == 0 ? info.atkParam.buffPsblty : buffOvrdInfo.ovrdPossibility;
                cachedBuff = buffComp.AddBuff(buffOvrdInfo.id, ovrdVal, ovrdDuration, ovrdPsblty, info);
                CacheAddedBuff(buffComp, cachedBuff);
            }
        }

        if (ExtraAtkPropBuffInfoList != null && ExtraAtkPropBuffInfoList.Count > 0)
        {
            foreach (var offeredBuffInfo in ExtraAtkPropBuffInfoList)
            {
                if (offeredBuffInfo.id == EBuffId.none)
                {
                    continue;
                }

                cachedBuff = buffComp.AddBuff(offeredBuffInfo, info);
                CacheAddedBuff(buffComp, cachedBuff);
            }
        }
        
    }

    /// <summary>
    /// Records an added buff under its component only when exit removal is enabled and `AddBuff`
    /// returned a buff.
    /// </summary>
    private void CacheAddedBuff(BuffComponent buffComp, FBuff buff)
    {
        if (!removeBuffOnExitCol || buff == null)
        {
            return;
        }

        if (!_buffCompDict.ContainsKey(buffComp))
        {
            _buffCompDict[buffComp] = new List<FBuff>();
        }

        _buffCompDict[buffComp].Add(buff);
    }

    /// <summary>
    /// Plays the hit sound, spawns the sub prop and any water effect or land prop, fires
    /// `OnExplode`, and despawns unless an `AutoDespawn` component will do it on its timer.
    /// </summary>
    public void Explode()
    {
        GetComponent<AudioComponent>()?.PlayAudio(AudioManager.AudioType.sfx_atkprop_hit);
        
        // A moving prop exploding more than 1 unit from its aim point uses its current position,
        // so the sub prop appears where it actually burst.
        if (Vector2.SqrMagnitude(targetPos - transform.position) > 1f && MoveForce > 0)
        {
            targetPos = transform.position;
        }

        if (SubAttackProp && !bSubAtkOnHit)
        {
            Transform tmp = GameManager.Instance.Spawn(SubAttackProp, targetPos);
            var subAtkProp = tmp.GetComponent<AttackProp>();
            if (bInheritScale)
            {
                tmp.localScale = this.transform.localScale;
            }

            FAtkParam param = new FAtkParam(0);
            if (AtkPropModBuffList != null)
            {
                foreach (var buff in AtkPropModBuffList)
                {
                    // Only scale-offset modifier buffs pass to the sub prop.
                    if (buff.id == EBuffId.basebf_atkPropScaleOffset && subAtkProp != null)
                    {
                        subAtkProp.AtkPropModBuffList.Add(buff);
                    }
                }
            }
            if (subAtkProp != null)
            {
                subAtkProp.SetupAllProp(owner, ownerAtkPrm + param, target);
                if (bPassBuffToSubProp)
                {
                    subAtkProp.ExtraAtkPropBuffInfoList.AddRange(ExtraAtkPropBuffInfoList);
                    subAtkProp.ExtraAtkPropBuffInfoList.AddRange(AtkPropBuffInfoList);
                }

                OnSpawnSubAtkProp?.Invoke(subAtkProp);
            }
            else
            {
                print("missing atkprop on sub atk prop");
            }
        }

        // Water and land checks both read `LandManager`'s cell tag at the explode position; only
        // one of the two branches can run.
        if (HitWaterEffect && LandManager.Instance.GetCellTag(transform.position) == -1)
        {
            GameManager.Instance.Spawn(HitWaterEffect, transform.position);
        }
        else if (LandModAtkProp && LandManager.Instance.GetCellTag(transform.position) == (int)ETilemapTag.land && Random.value < LandModPossibility)
        {
            var comp = GameManager.Instance.Spawn(LandModAtkProp, transform.position).GetComponent<AttackProp>();
            comp?.SetupAllProp(owner, ownerAtkPrm, target);
        }

        OnExplode?.Invoke(this);
        if (!GetComponent<AutoDespawn>())
        {
            // `OnPreDespawn` is cleared before despawning, so a respawn callback runs only once.
            OnPreDespawn?.Invoke();
            this.OnPreDespawn = null;
            GameManager.Instance.Despawn(transform);
        }
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        // Parabola props take no trigger hits; they act only when they land.
        if (bParabola) { return; }

        AddCols(col);
        OnColliderEnter?.Invoke(col);

        if (col.TryGetComponent<Prop>(out var prop))
        {
            // Hitting these two prop ids triggers this prop's barrier modifier buffs.
            if (prop.id == EPropId.pi_roadBlock_s || prop.id == EPropId.pi_bomb)
            {
                HitBarrierAction(col);
            }
        }
    }

    private void OnTriggerExit2D(Collider2D col)
    {
        if (bParabola)
        {
            return;
        }

        RemoveCol(col);
        OnColliderExit?.Invoke(col);
    }

    /// <summary>
    /// Applies each barrier-related modifier buff: extend the travel range, split into copies, or
    /// spawn a reflected prop.
    /// </summary>
    private void HitBarrierAction(Collider2D col)
    {
        foreach (var buff in AtkPropModBuffList)
        {
            if (buff.id == EBuffId.atkprpbf_lengthenRangeByBarrier )
            {
                // A fresh range starts at the larger side of the attack bound, and each buff adds
                // `val`; the prop then switches from bound-exit to distance-based range.
                if (maxRange == 0) { maxRange = Mathf.Max(ownerAtkBound.size.x, ownerAtkBound.size.y); }
                maxRange += buff.val;
                bOutRangeExplode = false;
            }
            else if (buff.id == EBuffId.atkprpbf_splitByBarrier )
            {
                Timing.RunCoroutine(SpawnSplitedAtkProp((int)buff.val));
            }
            else if (buff.id == EBuffId.atkprpbf_reflectByBarrier )
            {
                // The reflected prop spawns 1 unit above the barrier, flies along the owner's
                // facing with range `val` and speed 10 × `val`, and is despawned after 1 second.
                var newAp = (GameManager.Instance.Spawn(buff.atkProp.gameObject, col.transform.position + Vector3.up))
                    .GetComponent<AttackProp>();
                var dir = ownerProp.id.GetRotatableDir().GetVector2();
                newAp.maxRange = buff.val;
                newAp.MoveForce = 10f * buff.val;
                newAp.Setup(owner, ownerAtkPrm, null, dir);
                GameManager.Instance.Despawn(newAp.transform, 1f);
            }
        }
    }

    /// <summary>
    /// Spawns `splitNum` copies at the current position, alternating between the two directions
    /// perpendicular to the prop's facing. Waits 0.035 s before copies 2, 4 and so on, so they
    /// leave in pairs.
    /// </summary>
    IEnumerator<float> SpawnSplitedAtkProp(int splitNum)
    {
        float spawnDelay = 0.035f;
        Vector3 initDir = transform.right;
        initDir = Quaternion.Euler(0, 0, (Random.value > 0.5f ? 90 : -90)) * initDir;
        Vector3 pos = this.transform.position;
        for (int i = 0; i < splitNum; i++)
        {
            yield return Timing.WaitForSeconds((i % 2 == 0 && i > 1) ? spawnDelay : 0);
            initDir = -initDir;
            var splitAtkProp = GameManager.Instance.Spawn(this.gameObject, pos).GetComponent<AttackProp>();
            splitAtkProp.bOutRangeExplode = false;
            splitAtkProp.maxRange = Mathf.Max(ownerAI.AtkRange.x, ownerAI.AtkRange.y);
            // The copy loses the split buff so it cannot split again on a barrier.
            splitAtkProp.AtkPropModBuffList.RemoveAll(b => b.id == EBuffId.atkprpbf_splitByBarrier);
            // The copy's range overrides are restored when it despawns, so the pooled instance
            // goes back to its prefab settings.
            splitAtkProp.OnDespawn += () =>
            {
                splitAtkProp.bOutRangeExplode = true;
                splitAtkProp.maxRange = 0f;
            };
            splitAtkProp.SetupAllProp(owner, ownerAtkPrm, targetDir: initDir);
        }
    }

    /// <summary>
    /// Particle hits add a collider only if it has not already been hit by a bounce.
    /// </summary>
    void OnParticleCollision(GameObject other)
    {
        if (!bHitOnEnter && other != null && other.TryGetComponent<Collider2D>(out var col))
        {
            if (!bouncedList.Contains(col))
            {
                AddCols(col);
            }
        }
    }

    /// <summary>
    /// Admits a collider into `cols` only if every gate passes: the missile grace period, external
    /// mode, duplicates, the owner's own collider, an unset attack parameter, target-only mode, a
    /// missing `HPComponent`, and the `maxEffectedNum` cap. It must also have positive damage on a
    /// hit layer or positive heal on a heal layer.
    /// </summary>
    private void AddCols(Collider2D collision)
    {
        if (bMissile)
        {
            // Missiles ignore contacts during their first 0.3 seconds.
            if (Time.fixedTime - beginTime < 0.3f)
            {
                return;
            }
        }

        if (bAddColsExternal)
        {
            return;
        }

        if (cols.Contains(collision) || (!bTargetSelf && collision == ownerCol) ||
            (ownerAtkPrm == default(FAtkParam)) || 
            (bTargetOnly && collision.transform != target) || !collision.TryGetComponent<HPComponent>(out HPComponent hPComponent))
        {
            return;
        }

        if (maxEffectedNum > 0 && effectedObj.Count >= maxEffectedNum && !effectedObj.Contains(collision.gameObject))
        {
            return;
        }

        bool bHit = this.hitLayers.Contains(collision.gameObject.layer);
        bool bHeal = this.healLayers.Contains(collision.gameObject.layer);
        if ((bHit && (ownerAtkPrm.Damage + ownerAtkPrm.MDamage > 0)) || (bHeal && ownerAtkPrm.Heal > 0))
        {
            effectedObj.Add(collision.gameObject);
            cols.Add(collision);
        }
    }

    /// <summary>
    /// Removes the collider from `cols` and, with `removeBuffOnExitCol`, takes off every buff this
    /// prop recorded on its still-active buff component.
    /// </summary>
    private void RemoveCol(Collider2D collision)
    {
        if (this.cols != null)
        {
            this.cols.TryRemove(collision);
        }

        if (removeBuffOnExitCol && collision != null &&
            collision.TryGetComponent<BuffComponent>(out var buffComp) && buffComp.gameObject.activeInHierarchy &&
            _buffCompDict != null && _buffCompDict.TryGetValue(buffComp, out var buffs))
        {
            for (int i = buffs.Count - 1; i >= 0; i--)
            {
                buffComp.RemoveBuff(buffs[i]);
            }

            _buffCompDict.Remove(buffComp);
        }
    }

    /// <summary>
    /// Resets all per-life state for pool reuse: colliders, counters, target hold, velocity, buff
    /// lists and callbacks. It also undoes each field increment that `Setup` made from modifier
    /// buffs, so the next setup starts from prefab values.
    /// </summary>
    void OnDisable()
    {
        if (bLightning)
        {

            // Hides and recenters every lightning path point that `HandleCols` might have moved.
            for (int i = 0; i < (base.GetComponentInChildren<LightningBoltPathScript>()).LightningPath.Count - 1; i++)
            { 
                base.transform.GetChild(0).GetChild(i).localPosition = Vector3.zero;
                base.transform.GetChild(0).GetChild(i).gameObject.SetActive(false);
            }
        }
        else if (bMissile)
        {
            if (this.TryGetComponent(out TrailRenderer tr))
            {
                tr.Clear();
            }
        }

        // Removes the buffs a split laser placed on a building.
        if (hitBdBuffComp != null)
        {
            foreach(FBuff buff in this.bdBfCache)
            {
                hitBdBuffComp.RemoveBuff(buff);
            }
            this.bdBfCache.Clear();
            hitBdBuffComp = null;
        }

        cols.Clear();
        effectedObj.Clear();
        laserChildList.Clear();
        remainRange = 0;

        // A held target is released: AI resumed, `bNoRecover` set, and unparented from this prop.
        if (target && bHoldTarget)
        {
            target.GetComponent<AIController>()?.AIResume();
            target.GetComponent<HPComponent>().bNoRecover = true;
            target.SetParent(null);
        }

        target = null;

        if (rigid)
        {
            rigid.velocity = Vector2.zero;
        }

        targetPos = new Vector3();
        beginPos = new Vector3();
        hitNum = 0;
        lastHitTime = 0;
        bouncedList.Clear();
        reflectList.Clear();
        
        ExtraAtkPropBuffInfoList.Clear();
        
        colHitTimes.Clear();

        respawnTimesRemain = -1;

        //动态数据buff移除
        for (int i = AtkPropModBuffList.Count - 1; i >= 0; i--)
        {
            FBuff tmpModBf = AtkPropModBuffList[i];
            if (tmpModBf.id == EBuffId.basebf_modAtkPropBounceNumOffset && bBounce)
            {
                MaxHitNum -= (int)tmpModBf.val;
            }
            else if (tmpModBf.id == EBuffId.basebf_modAtkPropExtraBullet)
            {
                AtkPropNum -= (int)tmpModBf.val;
            }
            else if (tmpModBf.id == EBuffId.atkprpbf_laserReflectCountOffset)
            {
                reflectCount -= (int)tmpModBf.val;
            }
            else if (tmpModBf.id == EBuffId.atkprpbf_attenuOffset)
            {
                attenMod -= tmpModBf.val;
            }
            else if (tmpModBf.id == EBuffId.atkprpbf_lengthenRangeByBarrier )
            {
                this.bOutRangeExplode = true;
                this.maxRange = 0;
            }
            AtkPropModBuffList.Remove(tmpModBf);
        }

        // The reflection chain's next link is despawned 0.05 seconds later.
        var refAtkProp = this.reflectedAtkProp;
        this.reflectedAtkProp = null;
        if (refAtkProp != null)
        {
            GameManager.Instance.Despawn(refAtkProp.transform, 0.05f);
        }
        hitTarget = false;
        OnExplode = null;
        OnHitTarget = null;
        OnSpawnSubAtkProp = null;
        OnColliderEnter = null;
        // Kills this object's tweens with completion, ending the blackhole scale sequence.
        DOTween.Kill(gameObject, true);
        // `OnDespawn` runs after the reset, so its handlers can restore fields on the pooled
        // instance.
        OnDespawn?.Invoke();
        OnDespawn = null;
    }

    /// <summary>
    /// Sets up this prop and each child `AttackProp`, including inactive ones, plays start effects,
    /// and arranges delayed respawns. With `extraDelaySpawnTimes` 2, the original despawn spawns a
    /// copy with 1 left and that copy's despawn spawns one with 0 left.
    /// </summary>
    public void SetupAllProp(Transform inOwner, FAtkParam inAtkPrm, Transform trgt = null, Vector3 targetDir = default,
        AttackProp parentAtkProp = null, GameObject orgAtkPropArg = null)
    {
        this.orgAtkProp = orgAtkPropArg;
        AttackProp[] attkProps = GetComponentsInChildren<AttackProp>(true);
        if (fireFx != null)
        {
            GameManager.Instance.Spawn(fireFx, transform.position);
        }
        foreach (var atkProp in attkProps)
        {
            atkProp.Setup(inOwner, inAtkPrm, trgt, targetDir, parentAtkProp);
        }
        GetComponent<AudioComponent>()?.PlayAudio(AudioManager.AudioType.sfx_atkprop_start);
        
        respawnTimesRemain = respawnTimesRemain > -1 ? respawnTimesRemain : extraDelaySpawnTimes;

        if (respawnTimesRemain > 0)
        {
            this.OnPreDespawn += () =>
            {
                // The respawn appears at this prop's begin position under the same parent, with
                // cloned modifier buffs and the same setup arguments.
                var respawnAtkPorp = GameManager.Instance.Spawn(gameObject, beginPos, transform.parent).GetComponent<AttackProp>();
                respawnAtkPorp.respawnTimesRemain = respawnTimesRemain - 1;
                respawnAtkPorp.orgScale = orgScale;
                foreach (var buff in AtkPropModBuffList)
                {
                    respawnAtkPorp.AtkPropModBuffList.Add(buff.Clone());
                }

                respawnAtkPorp.SetupAllProp(inOwner, inAtkPrm, trgt, targetDir, parentAtkProp);
            };
        }
    }

    /// <summary>
    /// Configures one prop for a new life. It restores scale, applies modifier buffs, resolves
    /// target and direction, spawns spread copies for root props, reads layers and bounds from the
    /// owner AI, places and parents the prop, runs the per-mode setup, and finally stores the
    /// attack parameters. The order matters: `owner` and `ownerAI` are assigned partway through,
    /// and the parameters last.
    /// </summary>
    void Setup(Transform inOwner, FAtkParam inAtkPrm, Transform trgt, Vector3 targetDir,
        AttackProp parentAtkProp = null)
    {
        // First use captures the prefab's local scale; later uses restore it before the buff scale
        // is applied again.
        if (this.orgScale == Vector3.zero)
        {
            this.orgScale = transform.localScale;
        }
        else
        {
            this.transform.localScale = this.orgScale;
        }

        if (VfxDelayDespawn != null)
        {
            foreach (var vfx in VfxDelayDespawn)
            {
                if (bLaser)
                {
                    Timing.RunCoroutine(VfxFollowTarget(vfx, transform.GetChild(1), transform.position));
                }
                else
                {
                    Timing.RunCoroutine(VfxFollowTarget(vfx, transform, transform.position));
                }
            }
        }

        float scale = 1;
        float widthScale = 1;
        // Modifier buffs add up: two scale offsets of 0.2 give a final ×1.4 size.
        foreach (var buff in AtkPropModBuffList)
        {
            if (buff.id == EBuffId.basebf_atkPropScaleOffset)
            {
                scale += buff.val;
            }
            else if (buff.id == EBuffId.basebf_modAtkPropBounceNumOffset && bBounce)
            {
                MaxHitNum += (int)buff.val;
            }
            else if (buff.id == EBuffId.atkprpbf_laserWidthOffset && bLaser)
            {
                widthScale += buff.val;
            }
            else if (buff.id == EBuffId.basebf_modAtkPropExtraBullet)
            {
                AtkPropNum += (int)buff.val;
            }
            else if (buff.id == EBuffId.atkprpbf_laserReflectCountOffset)
            {
                reflectCount += (int)buff.val;
            }
            else if (buff.id == EBuffId.atkprpbf_attenuOffset)
            {
                attenMod += buff.val;
            }
        }

        if (trgt)
        {
            target = trgt;
            targetPos = target.GetCenter();
        }
        else
        {
            targetPos = transform.position + targetDir;
        }

        // Without an explicit direction, the prop aims at the target's center.
        if (target && (targetDir == default))
        {
            targetDir = target.GetCenter() - this.transform.GetCenter();
        }

        beginPos = transform.GetCenter();
        newDir = targetDir;
        ownerAI = inOwner.GetComponent<AIController>();

        ownerAtkBound = ownerAI.GetAtkBound();
        ownerSearchBound = ownerAI.GetSearchBound();
        
        // Only root props (no parent prop, not a child of one) that are not lasers or blackholes
        // spawn extra copies.
        if (!parentAtkProp)
        {
            if (!transform.parent || !transform.parent.GetComponent<AttackProp>())
            {
                if (!bLaser && !bBlackhole)
                {
                    int extraCount = (int)ownerAI.ExtraAtkProp;
                    if (ignoreExtraAtkProp)
                    {
                        extraCount = 0;
                    }

                    int num = AtkPropNum + extraCount;
                    if (spawnBySpAct)
                    {
                        num = AtkPropNum + (ignoreExtraAtkProp ? 0 : ownerAI.ExtraSpecialAtkProp);
                    }
                    else
                    {
                        num = AtkPropNum + (ignoreExtraAtkProp ? 0 : ownerAI.ExtraNormalAtkProp);
                    }

                    // The fractional part of the owner's extra count is a chance: 1.3 gives a 30%
                    // chance of one more prop.
                    if (Random.value < ownerAI.ExtraAtkProp - extraCount && !ignoreExtraAtkProp)
                    {
                        num += 1;
                    }

                    if (num > 1)
                    {
                        // A multi-prop spread needs a direction, so it defaults to right.
                        if (newDir == default)
                        {
                            newDir = Vector3.right;
                        }
                    }

                    // `num` is the total count including this prop; copies are spawned with this
                    // prop as parent so they do not spawn copies themselves.
                    SpawnExtraAttackProp(num, inOwner, inAtkPrm);
                }
            }
        }

        if (!rigid)
        {
            rigid = GetComponent<Rigidbody2D>();
        }

        if (!skeleAnim)
        {
            skeleAnim = GetComponent<SkeletonAnimation>();
        }

        if (this.TryGetComponent<AutoDespawn>(out var despawn) && inAtkPrm.autoDespawnTime != 0)
        {
            despawn.DespawnAfterSecond = inAtkPrm.autoDespawnTime;
        }

        owner = inOwner;

        healLayers = ownerAI.HealLayers;
        hitLayers = ownerAI.HitLayers;
        // The AI's current target layer is added to the hit mask unless it is a heal layer.
        if (ownerAI.aiInfo != null && ownerAI.aiInfo.target &&
            !healLayers.Contains(ownerAI.aiInfo.target.gameObject.layer))
        {
            hitLayers |= (1 << ownerAI.aiInfo.target.gameObject.layer);
        }

        // An enemy-layer owner whose hit mask contains layer 13 also gets layer 23.
        if (GameManager.Instance && GameManager.Instance.EnemyLayers.Contains(owner.gameObject.layer) && hitLayers.Contains(13))
        {
            hitLayers |= (1 << 23);
        }

        // Offset and on-target props start at the target plus the offset and are pushed back along
        // the offset.
        if (targetPosOffset.sqrMagnitude > 0 || bOnTarget)
        {
            transform.position = targetPos + targetPosOffset;
            rigid.AddForce(-targetPosOffset.normalized * MoveForce);
        }

        if (bPointToTarget)
        {
            this.transform.localScale = new Vector3(System.Math.Abs(this.transform.localScale.x), this.transform.localScale.y);
            transform.LookRight2D(this.transform.rotation * newDir.normalized);
        }

        if (bAtkPropChild && ownerAI.aiInfo.firePoint && !bNoChildOfFP)
        {
            transform.SetParent(ownerAI.aiInfo.firePoint);
        }
        else if (bAtkPropChild)
        {
            transform.SetParent(ownerAI.transform);
        }

        // The captured local scale is reapplied after reparenting.
        if (this.orgScale == Vector3.zero)
        {
            this.orgScale = transform.localScale;
        }
        else
        {
            this.transform.localScale = this.orgScale;
        }

        if (bLaser)
        {
            this.transform.localScale = Vector3.one;
            this.transform.GetChild(0).localScale = Vector3.one;
            this.transform.GetChild(1).localPosition = Vector3.zero;
            // Lasers face the aim direction, mirrored when the owner's x scale is negative.
            if (owner.localScale.x >= 0)
            {
                transform.LookRight2D(newDir.normalized);
            }
            else
            {
                transform.LookLeft2D(newDir.normalized);
            }

            // The reflection chain grows while it has at most `reflectCount` entries; the first
            // entry is the current target. A random collider in the attack-bound box becomes the
            // next link.
            if (reflectCount > 0 && this.reflectList.Count <= this.reflectCount && this.target != null)
            {
                if (this.reflectList.Count == 0)
                {
                    this.reflectList.Add(this.target.GetComponent<Collider2D>());
                }

                if (this.reflectedAtkProp != null)
                {
                    GameManager.Instance.Despawn(this.reflectedAtkProp.transform);
                    this.reflectedAtkProp = null;
                }

                LayerMask lm = target && healLayers.Contains(target.gameObject.layer) ? healLayers : hitLayers;
                var cols = EasyPhysics.OverlapBoxAll(base.transform.position,
                    ownerAtkBound.size, 0, lm);
                if (cols.TryLength() > 0)
                {
                    Collider2D nextCol = cols.TryRandomItem();
                    this.reflectList.Add(nextCol);
                    // Buff and effect lists are copied now, because this prop's lists are cleared
                    // when it is disabled.
                    var atkPropModList = this.AtkPropModBuffList.ToList();
                    var atkPropBuffList = this.ExtraAtkPropBuffInfoList.ToList();
                    var delayDespawnFX = this.VfxDelayDespawn.ToList();
                    // After 0.05 s the next link spawns at the current target as its child,
                    // carrying the chain and buffs; it is set up with this prop as parent so it
                    // does not spread.
                    UpdateEx.DelayRun(0.05f, () =>
                    {
                        if (this.target == null)
                        {
                            return;
                        }

                        this.reflectedAtkProp = GameManager.Instance
                            .Spawn(this.orgAtkProp, this.target.position, this.target)
                            .GetComponent<AttackProp>();
                        this.reflectedAtkProp.reflectList.Clear();
                        this.reflectedAtkProp.AtkPropModBuffList = atkPropModList;
                        this.reflectedAtkProp.ExtraAtkPropBuffInfoList = atkPropBuffList;
                        this.reflectedAtkProp.VfxDelayDespawn = delayDespawnFX;
                        foreach (Collider2D col in this.reflectList)
                        {
                            this.reflectedAtkProp.reflectList.Add(col);
                        }

                        // Keeps the link under its target instead of the fire point;
                        // `bAtkPropChild` is restored when it despawns.
                        this.reflectedAtkProp.bAtkPropChild = false;
                        var bp = this.reflectedAtkProp;
                        bp.OnDespawn += () =>
                        {
                            if (bp)
                            {
                                bp.bAtkPropChild = true;
                            }
                        };
                        this.reflectedAtkProp.SetupAllProp(this.owner, this.ownerAtkPrm, nextCol.transform,
                            parentAtkProp: this, orgAtkPropArg: this.orgAtkProp);
                    });
                }
            }

            if (bSweepLaser)
            {
                // The sweep runs perpendicular to the owner's facing, on the side where
                // `targetDir` lies (sign of the cross product's z).
                var dir = ownerProp.id.GetRotatableDir().GetVector2();
                var res = Vector3.Cross(targetDir, dir);
                sweepDir = (Vector2)(Quaternion.Euler(0, 0 , (res.z > 0 ? 90 : -90)) * dir);
                targetPos = transform.position + targetDir;
            }
        }
        else if (bBlackhole)
        {
            // Both tweens are tagged with the object so `OnDisable` can kill them; the second
            // shrinks the prop after `blackholeTime` and despawns it.
            transform.DOScale(ownerAtkBound.size.x * 1.4f + 0.25f, 0.2f).SetId(gameObject);
            transform.DOScale(Vector3.zero, 0.2f).SetId(gameObject).SetDelay(blackholeTime).OnComplete(() =>
            {
                if (transform && gameObject.activeSelf)
                {
                    GameManager.Instance.Despawn(transform);
                }
            });
        }
        else if (bLightning)
        {
            BoxCollider2D boxCol = this.transform.GetComponent<BoxCollider2D>();
            if (bUpdateCollider)
            {
                // The collider covers the box between the prop and the aim point, padded by 1.
                Bounds bound = UnityExtension.GetBoundByPoints(new List<Vector3>() { transform.position, targetPos });
                boxCol.size = bound.size + Vector3.one;
                boxCol.offset = bound.center - transform.position;
            }
            else
            {
                boxCol.size = ownerAtkBound.size;
                boxCol.offset = owner.GetCenter() - transform.position;
            }
        }
        else if (bMissile)
        {
            if (rigid)
            {
                // The launch kick is perpendicular to the aim; for a horizontal aim to either side
                // the cross product gives straight up.
                rigid.AddForce(Vector3.Cross(newDir, newDir.x < 0 ? Vector3.forward : Vector3.back).normalized * MoveForce, ForceMode2D.Impulse);
            }
        }
        else if (bOnTarget)
        {
            // An on-target prop without a target is despawned at once.
            if (!target)
            {
                GameManager.Instance.Despawn(transform);
            }
            else
            {
                if (bHoldTarget)
                {
                    target.GetComponent<AIController>()?.AIPause();
                    target.SetParent(transform.GetChild(0));
                    if (target.TryGetComponent<Rigidbody2D>(out var rgd))
                    {
                        // A held target is snapped onto child 0, through its rigidbody when it has
                        // one.
                        rgd.position = transform.GetChild(0).position;
                    }
                    else
                    {
                        target.position = transform.GetChild(0).position;
                    }
                }
            }
        }
        else if (bOnTargetLand)
        {
            FLandInfo landInfo = LandManager.Instance.GetLandByPos(ownerAI.transform.position);
            if (target)
            {
                landInfo = LandManager.Instance.GetLandByPos(target.position);
            }

            if (landInfo != null)
            {
                transform.position = landInfo.CenterPos;
            }
        }
        else if (bCross)
        {
            // Facing mostly horizontal (|dot| > 0.6) uses the x range: an x range of 5 with no
            // offset gives scale 2.
            if (Vector3.Dot(transform.right, Vector3.right) > 0.6 || Vector3.Dot(transform.right, Vector3.right) < -0.6)
            {
                transform.localScale = new Vector3((ownerAI.AtkRange.x - 1) / 2 + ownerAI.AtkRangeOffset, 1, 1);
            }
            else
            {
                transform.localScale = new Vector3((ownerAI.AtkRange.y - 1) / 2 + ownerAI.AtkRangeOffset, 1, 1);
            }
        }
        else if (!bParabola && !bAccelerate && !bMissile && !bOnTarget && MoveForce > 0)
        {
            if (rigid)
            {
                rigid.AddForce(newDir.normalized * MoveForce, ForceMode2D.Impulse);
            }
        }
        else if (bFlame)
        {
            float size = ownerAtkBound.size.x * 0.5f;
            if (bArc)
            {
                if (colData == null)
                {
                    colData = new ColData();
                    colData.orgPath = GetComponent<PolygonCollider2D>().GetPath(0);
                    // The original path and its farthest x are captured once from the polygon
                    // collider.
                    colData.orgRange = colData.orgPath.OrderByDescending(p => p.x).First().x;
                }

                Vector2[] newPath = new Vector2[colData.orgPath.Length];
                for (int i = 0; i < colData.orgPath.Length; i++)
                {
                    // Example: `orgRange` 4, target size 6, point (4, 1), `originDist` 2 gives x 6
                    // and y = (6 + 2) / (4 + 2) × 1 ≈ 1.33, fanning out from 2 units behind.
                    newPath[i].x = colData.orgPath[i].x / colData.orgRange * size;
                    newPath[i].y = (newPath[i].x + originDist) / (colData.orgPath[i].x + originDist) *
                                   colData.orgPath[i].y;
                }

                GetComponent<PolygonCollider2D>().SetPath(0, newPath);
            }
            else
            {
                transform.localScale = Vector3.one * (size * 1.5f);
            }

            if (bAtkPropChild && !bNoChildOfFP)
            {
                // A parented flame keeps its parent's rotation.
                transform.localRotation = Quaternion.identity;
            }
        }

        if (bParticle)
        {
            float size = ownerAtkBound.size.x * 0.5f;
            var ps = GetComponent<ParticleSystem>();
            if (ps)
            {
                var main = ps.main;
                main.startSpeed = initSpeed * size;
                var em = ps.emission;
                em.rateOverTime = initRate * size;
            }
        }

        if (HitWaterEffect && TryGetComponent<Animator>(out var anim))
        {
            anim.SetBool(OnSea, LandManager.Instance.GetCellTag(this.transform.position) == -1);
        }

        if (bScaleByOwnerAiRange)
        {
            transform.localScale = ownerAI.GetSearchRange();
        }
        else if (bScaleByAiAtkRange)
        {
            transform.localScale = ownerAI.GetAtkBound().size;
        }

        // The modifier-buff scale multiplies whatever scale the mode chose; a laser applies the
        // width modifier on its body's y.
        transform.localScale *= scale;
        if (bLaser)
        {
            Vector3 tmp = new Vector3(1, widthScale, 1);
            transform.GetChild(0).localScale = Vector3.Scale(transform.localScale, tmp);
        }

        // `beginTime` starts the timers for lifetime, charge, missile steering and range grace.
        beginTime = Time.fixedTime;

        if (parabolaJumpNum > 0)
        {
            print(inAtkPrm);
        }

        this.ownerAtkPrm = inAtkPrm;

        // When the owner and target centers are within about 0.71 units (squared 0.5), the target
        // is added directly; this comes after `ownerAtkPrm` is stored because `AddCols` rejects an
        // unset parameter.
        if (owner && target && Vector2.SqrMagnitude(owner.GetCenter() - target.GetCenter()) < 0.5f)
        {
            AddCols(target.GetComponent<Collider2D>());
        }
    }

    /// <summary>
    /// Spawns copies for indices above 0. The spread step for index i is 1 → -1, 2 → +1, 3 → -2, 4
    /// → +2, shifted by 0.5 with `bSymmetry` and an even count. In angle mode the step times
    /// `DeltaSpreadAngle` rotates the direction: 3 props at 15° give copies at -15° and +15°. In
    /// parallel mode the copies are eased sideways by the step in units.
    /// </summary>
    void SpawnExtraAttackProp(int extraNum, Transform inOwner, FAtkParam inAtkPrm)
    {
        var copydir = newDir;
        var ai = inOwner.GetComponent<AIController>();
        for (int i = extraNum - 1; i >= 0; i--)
        {
            // Integer division: i = 3 gives (2 / 2) + 1 = 2 and i = 2 gives 0 + 1 = 1.
            var val = (i - 1) / 2 + 1.0f;
            val *= (i % 2 == 0 ? 1f : -1);
            val += (bSymmetry && extraNum % 2 == 0 ? 0.5f : 0);

            if (DeltaSpreadAngle > 0 && !ai.extraNormalParallelBullet)
            {
                if (i > 0)
                {
                    GameManager.Instance.Spawn(gameObject, transform.position)
                            .GetComponent<AttackProp>()
                        ?.SetupAllProp(inOwner, inAtkPrm, null,
                            Quaternion.AngleAxis(val * DeltaSpreadAngle, Vector3.forward) * copydir, this);
                }
                else
                {
                    copydir = Quaternion.AngleAxis(val * DeltaSpreadAngle, Vector3.forward) * copydir;
                }
            }
            else if (DeltaSpreadAngle == 0 || ai.extraNormalParallelBullet)
            {
                if (i > 0)
                {
                    // The sideways offset is the step along local y, rotated into the aim
                    // direction.
                    Vector3 tmp = Quaternion.FromToRotation(Vector3.right, newDir) * new Vector3(0, val, 0);
                    Transform atkProp = GameManager.Instance.Spawn(gameObject, transform.position);
                    atkProp.GetComponent<AttackProp>()?.SetupAllProp(inOwner, inAtkPrm, null, newDir,
                        this);
                    Timing.RunCoroutine(EaseForParallelExtraProp(atkProp, tmp));
                }
            }
        }
    }

    /// <summary>
    /// Moves the copy by `relateInitPos` in per-frame slices of `deltaTime / interval`, reaching
    /// about the full offset after 0.1 seconds.
    /// </summary>
    IEnumerator<float> EaseForParallelExtraProp(Transform atkProp, Vector3 relateInitPos)
    {
        var timestamp = Time.time;
        var interval = 0.1f;
        while (Time.time - timestamp < interval)
        {
            yield return Timing.WaitForOneFrame;
            atkProp.position += relateInitPos / (interval / Time.deltaTime);
        }
    }
    
    /// <summary>
    /// Spawns the effect, restarts its particle system after one frame, follows the target each
    /// frame while it is active in the hierarchy, then lingers 0.8 seconds before despawning.
    /// </summary>
    IEnumerator<float> VfxFollowTarget(GameObject vfx, Transform tgt, Vector3 orgPos)
    {
        var vfxObj = GameManager.Instance.Spawn(vfx, orgPos);
        if (vfxObj.TryGetComponent<ParticleSystem>(out var ps))
        {
            ps.Pause();
            yield return Timing.WaitForOneFrame;
            ps.Play();
        }
        vfxObj.position = orgPos;
        
        while (tgt.gameObject.activeInHierarchy)
        {
            yield return Timing.WaitForOneFrame;
            vfxObj.position = tgt.position;
        }

        yield return Timing.WaitForSeconds(0.8f);
        GameManager.Instance.Despawn(vfxObj);
    }

    /// <summary>
    /// Unscaled arc polygon: `orgRange` is the largest x of `orgPath`.
    /// </summary>
    private class ColData
    {
        public Vector2[] orgPath;
        public float orgRange;
    }
}

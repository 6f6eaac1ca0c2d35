/*
 * Runs a Spine-animated attack. AIActionBaseAttack turns the owner's attack stats into the
 * FAtkParam used when firing, and into rounded strings for skill descriptions. AIActionSpineAttack
 * scales the owner's attack speed, plays AnimationName and subscribes to the Spine Event and
 * Complete callbacks. TickAction keeps facing and the fire-point aim marker on a living target,
 * applies run force and ends the action after the owner's Interval. AnimationState_Event spawns
 * the attack prop on 'shoot' or 'firePoint…' events and freezes track 1 on 'hold'. ExitAction
 * reverses the speed change, unsubscribes, despawns active fire-point children and clears the
 * path.
 */
using UnityEngine;
using Spine;
using FollowHero;
using I2.Loc;
using Spine.Unity;
using System;
using UnityEngine.Events;

public class AIActionBaseAttack : AIAction
{
    /// <summary>
    /// Played by BeginAction; its completion, like that of 'atk', also returns the owner to idle.
    /// </summary>
    public string AnimationName;
    /// <summary>
    /// Multiplies the owner's AtkSpeedMod while the action runs, and divides the interval shown by
    /// GetAtkInterval.
    /// </summary>
    public float BaseAtkSpdMod = 1f;
    [Tooltip("0 means not use")]
    public float OverrideAtkSpd = 0f;
    public float DmgMod = 1f;
    public float MDmgMod = 1f;
    [Tooltip("zero or minus means overwirte by atkPrm's value")]
    public float healMod = 0f;
    public GameObject AtkProp;
    public FAtkParam AtkPrm;
    public bool ignoreExtraAtkProp;

    [HideInInspector]
    public UnityAction<AttackProp> OnSpawnAtkProp; //除了在spine事件觸發前外，額外生成的外部prefab在生成後可以進來再修改prefab。
    [HideInInspector]
    public UnityAction<AttackProp> OnPreSpawnAtkProp; //在bullet還未被生成前可以直接戳。
    public bool bSpecialAtk = false;

    //技能描述時顯示用
    protected string GetAtkInterval()
    {
        if (aiInfo == null || aiInfo.owner == null)
            return "null ref";

        if (OverrideAtkSpd > 0f)
        {
            // With an override speed the shown interval is 20 / OverrideAtkSpd / BaseAtkSpdMod,
            // rounded to two decimals; e.g. override 10 with mod 1 shows 2.
            return string.Format($"{Mathf.Round(20f / OverrideAtkSpd / BaseAtkSpdMod * 100f) / 100f}");
        }
        else if (BaseAtkSpdMod == 0)
            return "error";

        // Without an override the owner's Interval is divided by the mod, e.g. 1.5 / 2 shows 0.75.
        return (Mathf.Round(aiInfo.owner.Interval / BaseAtkSpdMod * 100f) / 100f).ToString();
    }
    protected string GetAtk(bool isDmg)
    {
        if (aiInfo == null || aiInfo.owner == null)
            return "null ref";

        var owner = aiInfo.owner;
        // Display value: (ModedBaseAtk × DmgMod or MDmgMod + flat offset) × (1 + percentage) × (1
        // + temporary percentage), with bSpecialAtk choosing special or normal offsets. E.g. base
        // 100, mod 1.2, offset 10, percentage 0.1 gives (120 + 10) × 1.1 = 143.
        return (Mathf.Round((owner.ModedBaseAtk
            * (isDmg ? DmgMod : MDmgMod)
            + (bSpecialAtk ? owner.SpecialAtkExtraOffset : owner.NormalAtkExtraOffset))
            * (1 + (bSpecialAtk ? owner.SpecialAtkPctgOffset : owner.NormalAtkPctgOffset))
            * (1 + (bSpecialAtk ? owner.tempSpecialAtkPctgOffset : owner.tempNormalAtkPctgOffset))
            * 100f) / 100f).ToString();
    }

    protected string GetHeal()
    {
        if (aiInfo == null || aiInfo.owner == null)
            return "null ref";

        // A zero or negative healMod shows the AtkPrm.Heal value as set, instead of a computed
        // one.
        if(healMod <= 0)
        {
            return AtkPrm.Heal.ToString();
        }
        return (Mathf.Round(aiInfo.owner.ModedBaseAtk * healMod * 100f) / 100f).ToString();
    }

    //注意：套用的數值與 GetAtk()不同
    protected void SetAtkPrm()
    {
        if (aiInfo == null) 
            return;

        // Here ModedAtk is used and the flat offset is added before the mod: Damage = (ModedAtk +
        // offset) × DmgMod × both percentage factors, while Heal gets no percentage factors.
        var owner = aiInfo.owner;
        var finalPercentage = (1 + (bSpecialAtk ? owner.SpecialAtkPctgOffset : owner.NormalAtkPctgOffset))
            * (1 + (bSpecialAtk ? owner.tempSpecialAtkPctgOffset : owner.tempNormalAtkPctgOffset));
        var finalExtraAtk = bSpecialAtk ? owner.SpecialAtkExtraOffset : owner.NormalAtkExtraOffset;
        var basedAtk = owner.ModedAtk + finalExtraAtk;
        // A negative mod leaves the existing Damage or MDamage untouched, just as a healMod of
        // zero or less leaves Heal untouched.
        if (DmgMod >= 0)
            AtkPrm.Damage = basedAtk * DmgMod * finalPercentage;
        if (MDmgMod >= 0)
            AtkPrm.MDamage = basedAtk * MDmgMod * finalPercentage;
        if (healMod > 0)
            AtkPrm.Heal = basedAtk * healMod;
    }

    public FAtkParam GetModedAtkPrm()
    {
        // Recomputes from the owner's current stats, so callers see modifiers that changed since
        // the last shot.
        SetAtkPrm();
        return AtkPrm;
    }
}

public class AIActionSpineAttack : AIActionBaseAttack
{
    /// <summary>
    /// A non-zero value fixes the aim along this direction, 10000 units out, and also keeps the
    /// attack pose on exit instead of switching to idle.
    /// </summary>
    public Vector3 fixFireDir;
    /// <summary>
    /// Snaps the aim vector with SnapToAxisAligned and skips the fire-point side check in
    /// TickAction.
    /// </summary>
    public bool bAimFourDir = false;
    public bool bIncludeFullHealth = false; //對象血量大於或等於上限值不會觸發狀態。

    public GameObject beginFX;
    /// <summary>
    /// Last spawned beginFX, despawned in TickAction when a hold times out.
    /// </summary>
    protected Transform fx;

    [Header("Dash on shoot")]
    [Tooltip("use fixed direction during the dashing")]
    public bool fixedDirDash = false;
    /// <summary>
    /// When true, run force waits until a fire event; when false, eventBeenFired starts true and
    /// run force applies from the first tick.
    /// </summary>
    public bool useAnimEvent;
    /// <summary>
    /// Impulse applied on each fire event toward orgFirePointPos.
    /// </summary>
    public float dashForce = 0f; //施放技能時位移，如惡魔獵手的踏步斬。
    [Tooltip("Run during attack animation")]
    public float runForce = 0;

    [Space(10)]
    //暫時性停住此動畫
    public float HoldTime = 0f;
    public bool bSweepLaser = false; //掃射後停住
    public bool bClearFpByEndHold = false;
    protected float holdTimer = 0f;

    [Space(10)]
    public bool setPosToTarget = false; //與目標座標相同

    //施放時的目標條件要寫在條件判斷前的option
    //但命中效果要寫在這。
    public bool bHitDirAwayFromBase = false; //命中效果遠離基地
    public bool bKeepSearchTarget = false; //後搖結束後持續搜尋目標。
    [Tooltip("determain if remove tgt when action end")]
    public bool keepTgt = false;

    protected Vector3 targetDir;
    /// <summary>
    /// Start of the Interval timeout; a hold moves it HoldTime seconds into the future.
    /// </summary>
    protected float fireTime = 0f;
    protected bool eventBeenFired = false; //事件中設定為生成角色時為true，關閉dash。
    protected bool loopAnim = false;

    public override void BeginAction()
    {
        // Reversed by the division in ExitAction, so BeginAction and ExitAction must stay paired
        // or the owner's modifier drifts.
        aiInfo.owner.AtkSpeedMod *= BaseAtkSpdMod;
        aiInfo.owner.overrideAtkSpd = OverrideAtkSpd;
        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.attack, AnimationName, loopAnim);
            aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
            aiInfo.ownerSkeleAnim.AnimationState.Complete += AnimationState_Complete;
        }
        fireTime = Time.fixedTime;
        if (aiInfo.target && aiInfo.target.IsAlive())
        {
            // Captured once for fixed-direction dashing; with no live target the owner's right
            // vector is used.
            targetDir = (aiInfo.targetCenter - aiInfo.ownerCenter).normalized;
        }
        else
        {
            targetDir = aiInfo.owner.transform.right;
        }
        // Without animation events, firing counts as already happened, so run force applies
        // immediately.
        eventBeenFired = !useAnimEvent;

        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        if(holdTimer > 0)
        {
            // When the hold runs out, track 1 resumes at the owner's AtkSpdMultiplier and the
            // beginFX is despawned; with bClearFpByEndHold, active fire-point children are
            // despawned too, walked from the last index down.
            holdTimer -= tick;
            //結束持續發動的動畫
            if (holdTimer <= 0)
            {
                if (aiInfo.ownerSkeleAnim.AnimationState.Tracks.Count > 1
                    && aiInfo.ownerSkeleAnim.AnimationState.Tracks.Items[1] != null)
                {
                    aiInfo.ownerSkeleAnim.AnimationState.Tracks.Items[1].TimeScale = aiInfo.owner.AtkSpdMultiplier;

                    if (fx != null && fx.gameObject.activeSelf) //如果按時間結束掃射，把掃射的效果特效也關閉。
                    {
                        GameManager.Instance.Despawn(fx);
                    }

                    if (bClearFpByEndHold && aiInfo.firePoint)
                    {
                        for (var i = aiInfo.firePoint.childCount - 1; i >= 0; i--)
                        {
                            if (aiInfo.firePoint.GetChild(i).gameObject.activeSelf)
                            {
                                GameManager.Instance.Despawn(aiInfo.firePoint.GetChild(i));
                            }
                        }
                    }
                }
            }
        }

        if (aiInfo.target && aiInfo.target.IsAlive())
        {
            // Facing follows the target unless a fixed-direction dash has already started, which
            // keeps the dash facing set below.
            if (!fixedDirDash || !eventBeenFired)
            {
                aiInfo.owner.SetFacing(aiInfo.target.transform.position.x);
            }
            //要射擊的座標
            if (aiInfo.fPTarget)
            {
                var pTarget = aiInfo.targetCenter - aiInfo.ownerCenter;
                if(!bAimFourDir && aiInfo.firePoint)
                {
                    // Aims from the fire point only when its direction to the target agrees with
                    // the owner center's (positive dot); otherwise the vector from the center is
                    // kept.
                    pTarget = aiInfo.targetCenter - aiInfo.firePoint.position;
                    var normFromFirePoint = pTarget.normalized;
                    pTarget = aiInfo.targetCenter - aiInfo.ownerCenter;
                    if (Vector3.Dot(normFromFirePoint, pTarget.normalized) > 0)
                    {
                        pTarget = aiInfo.targetCenter - aiInfo.firePoint.position;
                    }
                }
                if (fixFireDir != default(Vector3))
                {
                    pTarget = fixFireDir.normalized * 10000;
                }
                if (bAimFourDir)
                    pTarget = pTarget.SnapToAxisAligned() * 10000;
                // The marker sits at the fire point (or the owner's center) plus the aim vector;
                // bSweepLaser then overrides it to the target center itself.
                aiInfo.fPTarget.position = (aiInfo.firePoint ? aiInfo.firePoint.position : aiInfo.ownerCenter) + pTarget;

                if (bSweepLaser)
                    aiInfo.fPTarget.position = aiInfo.targetCenter;
            }

            if(aiInfo.ownerRigid && !Mathf.Approximately(runForce, 0f))
            {
                if (eventBeenFired)
                {
                    if (fixedDirDash)
                    {
                        aiInfo.ownerRigid.AddForce(targetDir * runForce);
                        aiInfo.owner.SetFacing(aiInfo.owner.transform.position.x + targetDir.x);
                    }
                    else if (aiInfo.fPTarget)
                    {
                        aiInfo.ownerRigid.AddForce((aiInfo.fPTarget.position - aiInfo.owner.transform.position).normalized * runForce);
                    }
                }
            }

            
            // The timeout only applies when Interval is above 0 and below 999; other values keep
            // the attack running while the target lives.
            if (Time.fixedTime - fireTime > aiInfo.owner.Interval && aiInfo.owner.Interval < 999 && aiInfo.owner.Interval > 0)
            {
                isDone = true;
            }

            // For a target on a heal layer, the action stops and drops the target once the target
            // is at or above max HP, unless bIncludeFullHealth is set.
            if(aiInfo.owner.HealLayers.Contains(aiInfo.target.gameObject.layer) && !bIncludeFullHealth && aiInfo.target.HP >= aiInfo.target.ModedMaxHP)
            {
                aiInfo.target = null;
                isDone = true;
            }

            if(bKeepSearchTarget)
            {
                //射程範圍外就重新刷新tgt
                if (!aiInfo.owner.InsideAtkRange(aiInfo.targetCenter))
                {
                    aiInfo.owner.SetTarget(null);
                }
            }
        }
        else
        {
            // Target lost or dead: unless a hold is still counting down, the target is cleared and
            // optionally reacquired. The action ends after Interval, or at once when attack speed
            // is zero and no new target was found.
            if (holdTimer <= 0 || HoldTime >= 999)
            {
                aiInfo.owner.SetTarget(null);
                if (bKeepSearchTarget)
                {
                    aiInfo.owner.SetClosestTarget(aiInfo.owner.HitLayers);
                }

                if (Time.fixedTime - fireTime > aiInfo.owner.Interval || (aiInfo.owner.ModedAtkSpd == 0 && !aiInfo.target))
                {
                    isDone = true;
                }
            }
        }
    }

    public override void ExitAction()
    {
        aiInfo.owner.AtkSpeedMod /= BaseAtkSpdMod;
        aiInfo.owner.overrideAtkSpd = 0f;
        base.ExitAction();

        if (aiInfo == null)
        {
            return;
        }

        if (aiInfo.ownerSkeleAnim)
        {
            // A fixed fire direction leaves the attack pose in place rather than switching to
            // idle.
            if (fixFireDir == default(Vector3))
            {
                aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle, "");
            }
            aiInfo.ownerSkeleAnim.AnimationState.Event -= AnimationState_Event;
            aiInfo.ownerSkeleAnim.AnimationState.Complete -= AnimationState_Complete;
        }

        if (aiInfo.firePoint)
        {
            // Walked from the last child down while despawning active children, matching the loops
            // in TickAction and AnimationState_Complete.
            for(var i = aiInfo.firePoint.childCount - 1; i >= 0; i--)
            {
                if(aiInfo.firePoint.GetChild(i).gameObject.activeSelf)
                {
                    GameManager.Instance.Despawn(aiInfo.firePoint.GetChild(i));
                }
            }
        }

        // A target the owner can no longer set is dropped unless keepTgt is true.
        if (aiInfo.target && !aiInfo.owner.IsTargetCanSet(aiInfo.target) && !keepTgt)
        {
            aiInfo.owner.SetTarget(null);
        }
        if (!aiInfo.target || !aiInfo.target.IsAlive())
        {
            // Without a live target, the aim marker returns to the owner's stored local position,
            // but only if one was stored (non-default).
            if (aiInfo.fPTarget)
            {
                if(aiInfo.owner.orgIkTargetPos != default)
                {
                    aiInfo.fPTarget.localPosition = aiInfo.owner.orgIkTargetPos;
                }
            }
        }

        // Only a positive runForce stops the body on exit; with zero or negative runForce the
        // velocity is left as it is.
        if (runForce > 0)
        {
            aiInfo.ownerRigid.velocity = Vector3.zero;
        }

        aiInfo.path = null;
        fireTime = 0f;
        holdTimer = 0f;
    }

    /// <summary>
    /// Handles Spine events of the attack: 'firePoint…' and 'shoot' fire a prop, 'hold' starts a
    /// freeze; names can match more than one branch.
    /// </summary>
    protected virtual void AnimationState_Event(TrackEntry trackEntry, Spine.Event e)
    {
        //要發射子彈了
        bool bFire = false;
        // orgFirePointPos is the aim end point; Vector3.zero stands for none, and the firePoint
        // branch then fills it from the matching ikTarget child.
        var orgFirePointPos = aiInfo.fPTarget ? aiInfo.fPTarget.position : Vector3.zero;
        var lensOffsetUpDate = 0f;
        // E.g. event 'firePointL' gives suffix 'L', takes the child 'firePointL' as fire point and
        // falls back to 'ikTargetL' for the aim point.
        if (e.Data.Name.StartsWith("firePoint", StringComparison.Ordinal))
        {
            var suffix = e.Data.Name.Replace("firePoint", "");
            if(orgFirePointPos == Vector3.zero)
            {
                orgFirePointPos = aiInfo.owner.transform.FindDeepChild("ikTarget" + suffix).position;
            }
            var fPTm = aiInfo.owner.transform.FindDeepChild(e.Data.Name);
            if (aiInfo.firePoint == null || aiInfo.firePoint.name != e.Data.Name)
            {
                if(fPTm != null)
                    aiInfo.firePoint = fPTm;
            }

            if (bSweepLaser)
            {
                //based on boundSize
                var lens = 0f;
                // For sweep lasers, the aim start moves outside the attack bounds on the suffix
                // side, and (lens − 0.25) / HoldTime becomes the sweep speed. E.g. bounds 2 wide
                // with suffix R give lens 1.3, and with HoldTime 2 a speed of 0.525.
                switch (suffix)
                {
                    case "L":
                        lens = 0.5f * aiInfo.owner.GetAtkBound().size.x + 0.3f;
                        orgFirePointPos.x = aiInfo.owner.transform.position.x - lens;
                        break;
                    case "R":
                        lens = 0.5f * aiInfo.owner.GetAtkBound().size.x + 0.3f;
                        orgFirePointPos.x = aiInfo.owner.transform.position.x + lens;
                        break;
                    case "U":
                        lens = 0.5f * aiInfo.owner.GetAtkBound().size.y;
                        orgFirePointPos.y = aiInfo.owner.transform.position.y + lens + 0.8f; //y軸比較偏
                        break;
                    case "D":
                        lens = 0.5f * aiInfo.owner.GetAtkBound().size.y;
                        orgFirePointPos.y = aiInfo.owner.transform.position.y - lens + 0.8f;
                        break;
                }
                lensOffsetUpDate = (lens - 0.25f)/ HoldTime;
            }
            bFire = true;
        }

        if (e.Data.Name == "shoot" || bFire)
        {
            if (setPosToTarget && aiInfo.target != null)
            {
                // setPosToTarget teleports the owner onto the target before the prop is spawned,
                // so the start position below follows the new location.
                aiInfo.owner.transform.position = aiInfo.target.transform.position;
            }

            eventBeenFired = true;

            //AtkProp prefab 會對應
            var startPos = !aiInfo.firePoint || AtkProp.GetComponent<AttackProp>().bNoChildOfFP  ? aiInfo.owner.transform.position : aiInfo.firePoint.position;
            //扣掉startPos 就變成方向
            
            //投射物 
            var propTm = GameManager.Instance.Spawn(AtkProp, startPos);
            var atkPropCmp = propTm?.GetComponent<AttackProp>();
            if (atkPropCmp != null)
            {
                atkPropCmp.ignoreExtraAtkProp = ignoreExtraAtkProp;
                atkPropCmp.spawnBySpAct = bSpecialAtk; //視為技能攻擊
            }
            // Starts at zero, collects additions from the ModAtkProp hook, and is summed with
            // AtkPrm when the prop is set up.
            FAtkParam exAtkPrm = new FAtkParam(0);
            if (atkPropCmp != null) //AtkProp有AttackProp才需要執行
            {
                ModAtkProp(atkPropCmp, ref exAtkPrm);
            }

            // Recomputed at every shot, after ModAtkProp, so the prop receives the current stats.
            SetAtkPrm();

            if (bHitDirAwayFromBase)
            {
                var basePos = HomeBaseController.Instance.transform.position;
                var propPos = propTm.position;
                //計算步驟前為propPos。這一步準備為位移向量。
                orgFirePointPos = (propPos - basePos).normalized + propPos;
            }

            if (bSweepLaser)
            {
                atkPropCmp.SweepSpeed = lensOffsetUpDate;
            }

            // Pre-spawn listeners can edit the prop before SetupAllProp; the direction handed over
            // is orgFirePointPos minus the prop's position.
            OnPreSpawnAtkProp?.Invoke(atkPropCmp);

            atkPropCmp?.SetupAllProp(aiInfo.owner.transform, AtkPrm + exAtkPrm, aiInfo.target?.transform, orgFirePointPos - propTm.position, null, AtkProp);
            
            aiInfo.hitCount++;
            OnSpawnAtkProp?.Invoke(atkPropCmp);

            var right = 1f;
            //生成前方的前置特效
            if (beginFX)
            {
                if (aiInfo.firePoint)
                {
                    fx = GameManager.Instance.Spawn(beginFX, aiInfo.firePoint.position, aiInfo.firePoint);
                    if (aiInfo.fPTarget)
                        fx.right = aiInfo.fPTarget.position - aiInfo.firePoint.position;
                }
                else
                {
                    fx = GameManager.Instance.Spawn(beginFX, aiInfo.owner.transform.position);
                    fx.right = aiInfo.owner.transform.right;
                }
                right = aiInfo.owner.transform.localScale.x;
                fx.localScale = new Vector3(right, 1f, 1f);
            }

            if (aiInfo.ownerRigid && !Mathf.Approximately(dashForce, 0f))
            {
                // The dash impulse points from the owner toward orgFirePointPos, which
                // bHitDirAwayFromBase may already have replaced.
                aiInfo.ownerRigid.AddForce((orgFirePointPos - aiInfo.owner.transform.position).normalized * dashForce, ForceMode2D.Impulse);
            }
        }

        if (e.Data.Name == "hold")
        {
            holdTimer = HoldTime;
            // Moving fireTime forward by HoldTime makes the Interval timeout in TickAction count
            // from the end of the hold.
            fireTime = Time.fixedTime + HoldTime;

            //all idle animation will freeze
            if (aiInfo.ownerSkeleAnim.AnimationState.Tracks.Count > 1 && aiInfo.ownerSkeleAnim.AnimationState.Tracks.Items[1] != null)
            {
                aiInfo.ownerSkeleAnim.AnimationState.Tracks.Items[1].TimeScale = 0f;
            }
        }
    }

    /// <summary>
    /// Hook for subclasses, called only when the spawned prop has an AttackProp, before stats are
    /// recomputed and the prop is set up.
    /// </summary>
    protected virtual void ModAtkProp(AttackProp atkProp, ref FAtkParam exAtkParam)
    {

    }

    protected virtual void AnimationState_Complete(TrackEntry trackEntry)
    {
        // Runs only while no hold is counting down and Interval is non-zero and below 999;
        // completion of the attack or 'atk' animation then returns the owner to idle and despawns
        // active fire-point children.
        if (aiInfo.ownerSkeleAnim && aiInfo.owner.Interval != 0 && aiInfo.owner.Interval < 999 && holdTimer <= 0)
        {
            if (trackEntry.Animation.Name == AnimationName 
                || trackEntry.Animation.Name == "atk")
            {
                //恆退出
                aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle, "");
                if (aiInfo.firePoint)
                {
                    for (var i = aiInfo.firePoint.childCount - 1; i >= 0; i--)
                    {
                        if (aiInfo.firePoint.GetChild(i).gameObject.activeSelf)
                        {
                            GameManager.Instance.Despawn(aiInfo.firePoint.GetChild(i));
                        }
                    }
                }
            }
        }
    }
}

/*
 * Moves an AI owner along an A* path toward its target. BeginAction asks the owner's Seeker for a
 * multi-target path and subscribes to Spine animation events. TickAction then runs each frame:
 * once the path is complete, it picks a waypoint and MoveDir pushes the rigidbody toward it. The
 * canMove flag, set by Spine 'move' and 'pause' events, gates that force, while facing and the run
 * animation still update. The walk ends on arrival (ActionAfterMove), a path error, unwalkable
 * ground or refreshByExitAct; otherwise, after refreashPathTime, it clears isReady.
 * AIActionGoPathEndByInterval runs the same walk under a time limit.
 */
using Pathfinding;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;

public class AIActionGoPath : AIAction
{
    public float refreashPathTime = 1.0f; //搜尋路徑的間隔時間，若歸零則只執行一次。
    public string ovrdAnimName = ""; //是否要換成其他動畫。
    public bool refreshByExitAct; //數秒後離開而非找新路徑。
    public bool bConstraintArea; //是否要考慮避開其他單位的佈局。
    protected bool canMove = true; //是否受到icm等事件的影響，禁止移動。
    /// <summary>
    /// Index into aiInfo.path.vectorPath of the point being steered to; TickAction resets it to 0
    /// whenever a different path object appears.
    /// </summary>
    public int currentWaypoint = 0;
    /// <summary>
    /// Path seen on the previous tick, compared by reference to detect that a new path has arrived.
    /// </summary>
    protected Path lastPath;
    protected Vector3 targetPos;
    protected Vector3 targetPosNext;
    protected float lastTime; //上一次更新路徑的時間。

    private Enemy _enemy;
    private float lastRefreshTime;
    protected float NextWaypointDist => 0.1f; //到下一個點算抵達目標的距離。
    /// <summary>
    /// Caches the owner's Enemy component on first access; while the owner has none, every access
    /// repeats the lookup and yields null.
    /// </summary>
    protected Enemy enemy
    {
        get
        {
            if (!_enemy)
            {
                aiInfo.owner.TryGetComponent(out _enemy);
            }
            return _enemy;
        }
    }

    public override void BeginAction()
    {
        if (aiInfo.target && aiInfo.target.IsAlive()) //如果有目標
        {
            // The end positions come from GetTargetMultiCloseEndPos around the target; with
            // pathsForAll false the search settles on one of them rather than computing a path to
            // each.
            aiInfo.path = MultiTargetPath.Construct(aiInfo.ownerCenter, PathFindingUtility.GetTargetMultiCloseEndPos(aiInfo.ownerCenter, aiInfo.target.transform));

            (aiInfo.path as MultiTargetPath).pathsForAll = false;
            aiInfo.path.nnConstraint.constrainArea = bConstraintArea; //用來判斷nearest node的條件，怕其他單位卡到
            aiInfo.ownerSeeker.StartPath(aiInfo.path);
        }
        else
        {
            // With no live target the action finishes at once, yet the event subscription below
            // still happens and is removed again in ExitAction.
            isDone = true;
        }

        if (aiInfo.ownerSkeleAnim)
        {
            aiInfo.ownerSkeleAnim.AnimationState.Event += AnimationState_Event;
        }

        // Start of the refreashPathTime countdown checked at the end of TickAction.
        lastTime = Time.fixedTime;

        canMove = true;
        exctEachFrame = true;
        base.BeginAction();
    }

    /// <summary>
    /// The animation decides when the body advances: after 'pause' MoveDir is not called, 'move'
    /// resumes it; other event names change nothing.
    /// </summary>
    protected void AnimationState_Event(Spine.TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name == "move")
        {
            canMove = true;
        }
        else if (e.Data.Name == "pause")
        {
            canMove = false;
        }
    }

    /// <summary>
    /// 嘗試更新目前的路徑位置
    /// </summary>
    /// <returns>是否停止更新，done代表已經途徑終點</returns>
    private bool UpdateCurrentWayPoint()
    {
        float interval = 0.5f;
        // Returns true to make TickAction skip steering this tick, either on arrival or on the
        // half-second skip below.
        if (aiInfo.path == null)
        {
            return false;
        }

        // The first call after each 0.5 s interval returns true before any waypoint scan, so one
        // tick every half second applies no force.
        if (Time.time - lastRefreshTime > interval)
        {
            lastRefreshTime = Time.time;
            return true;
        }

        var pathCount = aiInfo.path.vectorPath.Count;
        var i = 0;
        var exceptZeroDisSqrMag = 0.01f;
        // Scans every point, without stopping on a match: a point within 0.5 units (squared 0.25)
        // sets currentWaypoint to the point after it, so the last close point wins. E.g. an owner
        // 0.3 units from point 2 of 5 gets currentWaypoint 3.
        for (; i < pathCount; i++)
        {
            float distToTarget = Vector2.SqrMagnitude(aiInfo.ownerCenter - aiInfo.path.vectorPath[i]);
            if (distToTarget <= 0.25f) //到達某一個路徑點的距離
            {
                if (i + 1 < aiInfo.path.vectorPath.Count)
                {
                    currentWaypoint = i + 1;
                }
                else if (distToTarget <= exceptZeroDisSqrMag)
                {
                    ActionAfterMove();
                    return true;
                }
                else
                {
                    break;
                }
            }
        }

        //最後一步路徑走到終點（較特別是終點與出發點距離為零）
        float distToLast = Vector2.SqrMagnitude(aiInfo.ownerCenter - aiInfo.path.vectorPath[pathCount - 1]);
        if (distToLast < exceptZeroDisSqrMag) 
        {
            ActionAfterMove();
            return true;
        }

        return false;
    }

    /// <summary>
    /// 當繩子未招穩，怪物走到上一次的位置。重刷一次路徑。
    /// 有可能對應怪物的devX, devY > 0。
    /// </summary>
    /// <returns>不再需要更新</returns>
    protected bool UpdatePathBySpawn()
    {
        // Takes the path stored on the spawner's PathFinder when the owner has none. Returns false
        // once a non-null vPath is assigned and the enemy's buildVersion is synced with
        // BuildManager, and true otherwise.
        var enemy = this.enemy;
        var bOnWire = enemy && enemy.gameObject.layer != 12
            && enemy.gameObject.layer != 19;
        if(enemy && enemy.spawner && !bOnWire)
        {
            PathFinder pathFinder = null;
            // Only layers 12 and 19 get past the check above; layer 19 reads the second child of
            // the spawner's first child, layer 12 the first.
            if (enemy.gameObject.layer != 19)
                enemy.spawner.GetChild(0).GetChild(0).TryGetComponent(out pathFinder); //0是草坪，0是pos，1是pathfinder
            else
                enemy.spawner.GetChild(0).GetChild(1).TryGetComponent(out pathFinder);
            if (pathFinder && pathFinder.vPath != null) //非空
            {
                aiInfo.path = pathFinder.vPath;
                enemy.buildVersion = BuildManager.Instance.buildVersion;
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// 檢查是否走岔路了，檢查的方法套乘積角度
    /// </summary>
    /// <returns></returns>
    protected bool DeviatePathCheck()
    {
        // Returns true when the owner is off the path. It tests each segment from point i to i+1,
        // starting at i = 1. The owner counts as on a segment when its squared perpendicular
        // distance to the line (sin² of the angle times |ac|²) is at most 0.25 and its nearer end
        // is no farther than the segment length, or when it is within 0.1 units of point i.
        var rtn = true;
        if (aiInfo.path == null)
        {
            // With no path, the spawner's path is borrowed; if none is available the owner is
            // reported as deviated.
            if (UpdatePathBySpawn())
                return rtn;
        }

        var pathCount = aiInfo.path.vectorPath.Count;
        var i = 1;
        Vector3 a, b, c, ca, ac;
        Vector3 cClosestPos = Vector3.zero;
        var alignCheck = 0.25f;
        for (; i < pathCount - 1; i++)
        {
            a = aiInfo.path.vectorPath[i];
            b = aiInfo.path.vectorPath[i + 1];
            c = aiInfo.ownerCenter;

            ca = b - a;
            ac = c - a;
            cClosestPos = c - b;

            if ((Vector3.Cross(ca.normalized, ac.normalized).sqrMagnitude * ac.sqrMagnitude <= alignCheck
                && Mathf.Min(ac.sqrMagnitude, cClosestPos.sqrMagnitude) <= ca.sqrMagnitude) || ac.sqrMagnitude <= 0.01f) //沒那麼偏，且位置合理
            {
                rtn = false;
            }
        }
        // Being within 0.5 units of the far end of the last tested segment forces a deviated
        // result; with only two points cClosestPos stays zero, so true is returned.
        if ((i == pathCount - 1) && cClosestPos.sqrMagnitude <= alignCheck)
            rtn = true;
        return rtn;
    }

    public override void TickAction(float tick)
    {
        // Steering only runs once the seeker has finished a non-empty path; before that, only the
        // refresh timer below is checked.
        if (aiInfo.path != null && aiInfo.path.CompleteState == PathCompleteState.Complete
            && aiInfo.path.vectorPath.Count > 0) //暫時路徑沒走完前都寫在這。
        {
            if (lastPath == null //上一次沒有路徑
                || lastPath != aiInfo.path) //不是同一個路徑
            {
                currentWaypoint = 0;
                lastPath = aiInfo?.path;
            }

            if (UpdateCurrentWayPoint()) //沒有更新路徑
                return;
            targetPos = aiInfo.path.vectorPath[currentWaypoint]; //終點成為下一個位置
            // Vector3.zero marks "no look-ahead point"; MoveDir compares against default(Vector3)
            // to skip the turn handling.
            targetPosNext = Vector3.zero;
            // Looks ahead for a turn. If the owner-to-previous-point offset is nearly
            // perpendicular to this point's offset from targetPos (|dot| below 0.2), the previous
            // point becomes the target and this one the follow-up. Otherwise the first point at
            // least 1 unit from targetPos becomes targetPosNext.
            for (int i = currentWaypoint + 1; i < aiInfo.path.vectorPath.Count; i++)
            {
                var pos = aiInfo.path.vectorPath[i];
                var center = aiInfo.ownerCenter;

                if (Mathf.Abs(Vector3.Dot(aiInfo.path.vectorPath[i - 1] - center, pos - targetPos)) < 0.2f)
                {
                    targetPos = aiInfo.path.vectorPath[i - 1];
                    targetPosNext = pos;
                    break;
                }
                else if (Vector3.SqrMagnitude(aiInfo.path.vectorPath[i] - targetPos) >= 1f)
                {
                    targetPosNext = aiInfo.path.vectorPath[i];
                    break;
                }
            }
            var ownerPos = aiInfo.ownerCenter;
            // Only used for facing below; MoveDir computes its own direction from targetPos.
            var moveDir = (targetPos - ownerPos).normalized; //物理單位要修正質量。

            // A true result from the hook skips force, facing and the run animation for this tick.
            if (ActionBeforeMove())
            {
                return;
            }

            if (canMove)
            {
                MoveDir(tick);
            }

            // Facing is aimed at a point offset from the owner's x by the horizontal component of
            // the unit move direction.
            aiInfo.owner.SetFacing(aiInfo.owner.transform.position.x + moveDir.x);
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.run, ovrdAnimName, false);
        }
        else if (aiInfo.path != null && aiInfo.path.error) //有記錄路徑但是卡住了
        {
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle, "");
            isDone = true;
            return;
        }

        // Reached even while the path is still being searched, so a slow search is also subject to
        // the timeout; a value of zero or less never enters here.
        if (refreashPathTime > 0 && Time.fixedTime - lastTime > refreashPathTime)
        {
            lastTime = Time.fixedTime;
            // Unwalkable ground or refreshByExitAct end the action.
            if (!LandManager.Instance.IsAvailWalkPos(aiInfo.ownerCenter)) //踩空會掉下畫面中心。找路的範圍太大。
            {
                isDone = true; //檢查前一步是否為空地。
                return;
            }

            if (refreshByExitAct)
            {
                isDone = true;
                return;
            }

            // Otherwise clearing isReady is the only effect, and lastTime has already restarted
            // the countdown.
            isReady = false;
        }
    }

    public void MoveDir(float tick)
    {
        //朝著移動方向給物理力。
        var ownerPos = aiInfo.ownerCenter;
        var moveDir = targetPos - ownerPos;
        // If this tick's travel (speed × tick) would pass targetPos, the next waypoint becomes
        // current for later ticks; this tick still pushes toward the old targetPos. E.g. speed 5
        // and tick 0.02 cover 0.1 units, more than a 0.08-unit gap.
        if (aiInfo.ownerRigid.velocity.sqrMagnitude * tick * tick > moveDir.sqrMagnitude) //速度在這個tick會走過頭。需要換方向
        {
            if (aiInfo.path.vectorPath.Count > currentWaypoint + 1)
            {
                currentWaypoint += 1;
            }
        }

        // Force is ModedMoveForce × mass × 8, so the resulting acceleration does not depend on the
        // body's mass.
        var fixedMoveMod = aiInfo.owner.ModedMoveForce;

        if (targetPosNext != default(Vector3)) //接下來要走的方向。可與即將要走的方向夾角做判斷。
        {
            var moveDirNorm = moveDir.normalized;
            var nextDiff = targetPosNext - ownerPos;
            var relative = Vector3.Dot(moveDirNorm, nextDiff.normalized);
            if (Mathf.Abs(relative) < 0.26f) //前後兩向量大致垂直。
            {
                //浮點數運算不穩定，往下個方向走的力道降為1/4。
                fixedMoveMod = fixedMoveMod <= 1f ? fixedMoveMod : Mathf.Pow(fixedMoveMod, 0.25f);
            }
            else if (relative < -0.9f) //過頭了
            {
                // When the follow-up point lies almost opposite the current target direction (dot
                // below -0.9), the push goes toward targetPosNext instead.
                moveDir = targetPosNext - ownerPos;
            }
        }

        aiInfo.ownerRigid.AddForce(moveDir.normalized * fixedMoveMod * aiInfo.ownerRigid.mass * 8);
    }

    /// <summary>
    /// 行動前先執行的策略，回傳true則這一物理偵結束
    /// </summary>
    /// <returns></returns>
    public virtual bool ActionBeforeMove()
    {
        // The default never interrupts movement.
        return false;
    }

    /// <summary>
    /// 到達最終地點後的動作
    /// </summary>
    public virtual void ActionAfterMove()
    {
        aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle, "");
        // Called from UpdateCurrentWayPoint on arrival; an override replaces both the idle state
        // and the isDone flag set here.
        isDone = true;
    }

    public override void ExitAction()
    {
        base.ExitAction();
        if(aiInfo != null && aiInfo.ownerSkeleAnim)
        {
            // Removes the handler that BeginAction added, so repeated runs of the action do not
            // stack subscriptions.
            aiInfo.ownerSkeleAnim.AnimationState.Event -= AnimationState_Event;
        }
    }
}

//走一定時間
public class AIActionGoPathEndByInterval : AIActionGoPath
{
    public bool calcIntervalByAtkSpd; //依照攻速計算間隔計時
    public float atkSpdMod = 1f;
    public float interval = 0f; //希望暫時性修正走路時間的結束
    /// <summary>
    /// Fixed time at BeginAction, the start of the walk's time limit.
    /// </summary>
    protected float beginMoveTimestamp = 0f;

    public override void BeginAction()
    {
        if (calcIntervalByAtkSpd)
        {
            // Undone by the division in ExitAction, so each BeginAction has to be matched by one
            // ExitAction to restore the owner's modifier.
            aiInfo.owner.AtkSpeedMod *= atkSpdMod; //走路動畫頻率提升
        }
        beginMoveTimestamp = Time.fixedTime;
        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        // The limit is the owner's Interval when calcIntervalByAtkSpd is set, otherwise the
        // interval field; e.g. interval 2 ends the walk on the first tick more than 2 s after
        // BeginAction, switching the owner to idle.
        if (Time.fixedTime > beginMoveTimestamp + (calcIntervalByAtkSpd ? aiInfo.owner.Interval : interval))
        {
            aiInfo.owner.SetBodyState(AIController.EAIBodyState.idle, "");
            isDone = true;
        }
        else
        {
            base.TickAction(tick);
        }
    }

    public override void ExitAction()
    {
        if (calcIntervalByAtkSpd)
        {
            aiInfo.owner.AtkSpeedMod /= atkSpdMod;
        }
        base.ExitAction();
    }
}

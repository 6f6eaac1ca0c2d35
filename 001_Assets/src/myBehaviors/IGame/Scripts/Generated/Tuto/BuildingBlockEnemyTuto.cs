/*
 * Tutorial shown when the path finder reports that an enemy path crosses a building. The reported
 * position is stored, detection begins, and detection is ended again 4 seconds later.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class BuildingBlockEnemyTuto : InteractEvent
{
    private Vector3 enemyBlockBdPos;
    public override void AssignEventTrigger()
    {
        PathFinder.OnPathCrossBd += SetBlockPos;
    }

    public override void UnassignEventTrigger()
    {
        PathFinder.OnPathCrossBd -= SetBlockPos;
    }

    //收到敌人封堵消息后
    //开始引导并设置结束时间 -- 4s后结束
    private void SetBlockPos(Vector3 pos)
    {
        enemyBlockBdPos = pos;
        TryBeginDetecting();
        // Each report schedules its own end call, so repeated reports within 4 seconds each add
        // one more.
        UpdateEx.DelayRun(4f, EndDetecting);
    }

    //持续时间: 当 TryBeginDetecting() 到 EndDetecting() 总计 4s
    //并行事件: EnemyBlockAlarmTuto.cs
    public override IEnumerator<float> EventProgression()
    {
        var infoBoard = InteractEventManager.Instance.infoBoard;
        var hand = InteractEventManager.Instance.handIndicator;
        hand.gameObject.SetActive(true);
        hand.SwitchToPointer();
        hand.SetTarget(null);
        hand.SetTargetPos(enemyBlockBdPos);
        infoBoard.gameObject.SetActive(true);
        //不要遮挡关卡选台
        InteractEventManager.Instance.SetInfoBoardPos(0.5f, 0.3f);
        SetLocalTime();

        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        yield return Timing.WaitForSeconds(0.5f);
        // Advances on a click or 15 seconds after SetLocalTime. The timer is reset before the
        // second text, so that text gets its own 15 seconds.
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(15f));
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));
        SetLocalTime();
        yield return Timing.WaitForSeconds(0.5f);
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(15f));

        //恢复原状
        hand.gameObject.SetActive(false);
        hand.SetTargetPos(Vector3.zero);
        infoBoard.gameObject.SetActive(false);
    }
}

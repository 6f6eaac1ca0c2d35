/*
 * Tutorial step about removing a placed card, whose detection window is open only while a build is
 * in progress, from BuildManager's begin-build event to its end-build event. Once started, the
 * progression shows the info board, yields the stop value, then lights up the remove button and
 * waits for a click, a removal in progress, or a timeout.
 */
using MEC;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

// 0: 移除卡牌教學
// 1: none
public class RemoveBdTuto : InteractEvent
{

    public override void AssignEventTrigger()
    {
        // If BuildManager is absent at assignment no handler is attached, and the unassign below
        // likewise does nothing.
        if (BuildManager.Instance != null)
        {
            BuildManager.Instance.OnBeginBuild += BeginBuild;
            BuildManager.Instance.OnEndBuild += EndBuild;
        }
    }

    public override void UnassignEventTrigger()
    {
        if (BuildManager.Instance != null)
        {
            BuildManager.Instance.OnBeginBuild -= BeginBuild;
            BuildManager.Instance.OnEndBuild -= EndBuild;
        }
    }

    private void BeginBuild(EPropId id, int i) {
        this.TryBeginDetecting();
    }
    private void EndBuild(Building bd) {
        this.EndDetecting();
    }

    /// <summary>
    /// interact事件的執行流程，事件的內容。
    /// return 'float.NegativeInfinity' to stop
    /// </summary>
    /// <returns></returns>
    public override IEnumerator<float> EventProgression()
    {
        // 顯示資訊板子
        InteractEventManager.Instance.infoBoard.gameObject.SetActive(true);
        var infoBoard = InteractEventManager.Instance.infoBoard;

        // 移除卡牌教學
        yield return float.NegativeInfinity;
        UIManager.Instance.UIBdRmvBtn.SweepLight();
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));

        // 開始計時器
        SetLocalTime();

        // BuildManager is read once here; the wait predicate below polls its bRemovingBd flag on
        // each check.
        var bm = BuildManager.Instance;
        yield return Timing.WaitForSeconds(0.65f);
        yield return Timing.WaitUntilTrue(() =>
                OnMouseClick() || bm.bRemovingBd || AfterLastSetLocalTime(3));

        // 隱藏資訊板子
        InteractEventManager.Instance.infoBoard.gameObject.SetActive(false);
        infoBoard.gameObject.SetActive(false);
    }
}

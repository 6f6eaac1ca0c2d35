/*
 * Tutorial step that runs when the player starts building a prop on the Barrier or Building layer
 * in a tower-defense scene. OnBeginBuild and OnEndBuild, hooked to BuildManager, keep isInBuilding
 * current and start or end detection. EventProgression reads that flag to move from the first hint
 * to the later ones.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class BlockTuto : InteractEvent
{
    //当前是否正处于建造中
    private bool isInBuilding = false;

    public override void AssignEventTrigger()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            BuildManager.Instance.OnBeginBuild += OnBeginBuild;
            BuildManager.Instance.OnEndBuild += OnEndBuild;
        }
    }

    public override void UnassignEventTrigger()
    {
        if (GameManager.Instance.SceneManager_TD != null)
        {
            BuildManager.Instance.OnBeginBuild -= OnBeginBuild;
            BuildManager.Instance.OnEndBuild -= OnEndBuild;
        }
    }

    //构筑物/路障开始建造timing
    private void OnBeginBuild(EPropId id, int btnIndex)
    {
        // The flag is set for every prop, including those that do not start the tutorial.
        isInBuilding = true;
        Prop prop = PropManager.GetProp(id);
        //只检测构筑物
        if (prop.gameObject.layer == LayerMask.NameToLayer("Barrier") ||
            prop.gameObject.layer == LayerMask.NameToLayer("Building"))
        {
            TryBeginDetecting();
        }
    }

    //构筑物/路障结束建造timing
    private void OnEndBuild(Building buildComp)
    {
        isInBuilding = false;
        //结束引导
        EndDetecting();
    }

    public override IEnumerator<float> EventProgression()
    {
        var infoBoard = InteractEventManager.Instance.infoBoard;
        infoBoard.gameObject.SetActive(true);
        InteractEventManager.Instance.SetInfoBoardPos(0.4f, 0.35f);
        //点击建造界面内的构筑物，那里放置“放置问题提示”
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        SetLocalTime();

        yield return Timing.WaitForSeconds(0.5f);
        // Moves on when building is cancelled or ended, or 4 seconds after SetLocalTime, whichever
        // comes first. The 0.5-second wait keeps the first hint visible for a moment.
        yield return Timing.WaitUntilTrue(() => !isInBuilding || AfterLastSetLocalTime(4f));

        //取消建造后指引信息变化
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));        
        yield return Timing.WaitForSeconds(0.65f);
        // Each later hint waits for a click after a short pause.
        yield return Timing.WaitUntilTrue(OnMouseClick);
        InteractEventManager.Instance.SetInfoBoardText(GetText(2));
        yield return Timing.WaitForSeconds(1f);
        yield return Timing.WaitUntilTrue(OnMouseClick);
        //结尾恢复原状，用完置空
        InteractEventManager.Instance.ResetInfoBoardPos();
        infoBoard.gameObject.SetActive(false);
    }
}

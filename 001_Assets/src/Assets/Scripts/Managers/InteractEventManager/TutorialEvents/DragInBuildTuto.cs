/*
 * Suggests dragging the camera while building, once the player has pushed a building to the screen
 * edge often but barely dragged the camera. Two counters grow from UILookAroundPanel and
 * PlayerController events and nothing here resets them, so OnBeginDrag compares running totals.
 * EventProgression places the board and a drag-right hand by the current build or skill state and
 * hides them after a click or 6 seconds.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class DragInBuildTuto : InteractEvent
{
    private int dragBuildingToScreenEdgeTimes;
    private int dragCameraInBuildTimes;
    
    public override void AssignEventTrigger()
    {
        UILookAroundPanel.OnDragByScreenEdge += OnBeginDrag;
        PlayerController pc = PlayerController.Instance;
        pc.OnDragCameraDuringBuild += DragCameraDuringBuild;
    }
    
    public override void UnassignEventTrigger()
    {
        UILookAroundPanel.OnDragByScreenEdge -= OnBeginDrag;
        PlayerController pc = PlayerController.Instance;
        pc.OnDragCameraDuringBuild -= DragCameraDuringBuild;
    }

    private void DragCameraDuringBuild()
    {
        dragCameraInBuildTimes++;
    }
    
    private void OnBeginDrag()
    {
        dragBuildingToScreenEdgeTimes++;
        // Fires on the fifth edge drag and on each later one while camera drags stay at zero or
        // one; 5 edge drags with 2 camera drags do not trigger.
        if (dragBuildingToScreenEdgeTimes > 4 && dragCameraInBuildTimes <= 1)
        {
            TryBeginDetecting();
            UpdateEx.DelayRun(1f, EndDetecting);
        }
    }

    public override IEnumerator<float> EventProgression()
    {
        Transform infoBoard = InteractEventManager.Instance.infoBoard;
        HandIndicator hand = InteractEventManager.Instance.handIndicator;

        infoBoard.gameObject.SetActive(true);
        hand.gameObject.SetActive(true);
        hand.SwitchToDragRight();
        Vector2 infoBoardPos =
            (BuildManager.Instance.newBuilding == null) ? Vector2.zero : new Vector2(0.3f, 0.2f);
        // The skill circle check runs second, so it wins: with both a new building and a skill
        // circle the board goes to (0.7, 0.2), and with neither it stays at zero; the hand
        // position follows the same rule.
        infoBoardPos =
            (PlayerController.Instance.skillCircle == null) ? infoBoardPos : new Vector2(0.7f, 0.2f);
        InteractEventManager.Instance.SetInfoBoardPos(infoBoardPos.x, infoBoardPos.y);
        Vector2 handPos =
            (BuildManager.Instance.newBuilding == null) ? Vector2.zero : new Vector2(0.2f, 0.7f);
        handPos =
            (PlayerController.Instance.skillCircle == null) ? handPos : new Vector2(0.8f, 0.7f);
        InteractEventManager.Instance.SetHandPosRelateToScreen(handPos.x, handPos.y);
        SetLocalTime();
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        
        yield return Timing.WaitForSeconds(0.5f);
        
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(6f));
        
        infoBoard.gameObject.SetActive(false);
        hand.SetTarget(null);
        hand.SwitchToClicker();
        hand.gameObject.SetActive(false);
    }
}

/*
 * Teaches card placement. Detection runs from game start until the next-wave button is clicked.
 * The progression shows a drag-up hand over the build button and moves the info board aside. It
 * changes the text once a new building exists and finishes after at least one card is discarded.
 * At the end it restores the board position and hides the hand and board.
 */
using MEC;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 出牌教學
/// </summary>
public class PlaceCardTuto : InteractEvent
{
    public override void AssignEventTrigger()
    {
        if (GameManager.Instance.SceneManager_TD != null && WaveManager.Instance != null)
        {
            GameManager.Instance.SceneManager_TD.OnGameStart += TryBeginDetecting;
            WaveManager.Instance.OnClickNextWaveBtn += EndDetecting;
        }
    }

    public override void UnassignEventTrigger()
    {
        if (GameManager.Instance.SceneManager_TD != null && WaveManager.Instance != null)
        {
            GameManager.Instance.SceneManager_TD.OnGameStart -= TryBeginDetecting;
            WaveManager.Instance.OnClickNextWaveBtn -= EndDetecting;
        }
    }

    public override IEnumerator<float> EventProgression()
    {
        var infoBoard = InteractEventManager.Instance.infoBoard;
        HandIndicator hand = InteractEventManager.Instance.handIndicator;
        infoBoard.gameObject.SetActive(true);
        hand.gameObject.SetActive(true);
        hand.SwitchToDragUp();
        hand.SetRectTarget(UIManager.Instance.UIBuildPanel.GetComponentInChildren<BuildBtn>().rectTransform());
        // 先把infoBoard位置挪開
        Vector3 orgPosition = infoBoard.position;
        var parentSizeDelta = infoBoard.parent.GetComponent<RectTransform>().sizeDelta;
        // Measured from the parent's center: a 1000 by 600 parent gives (400-500, 120-300) =
        // (-100, -180).
        infoBoard.localPosition = Vector2.Scale(parentSizeDelta, new Vector2(0.4f, 0.2f)) - parentSizeDelta / 2;
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));
        yield return Timing.WaitForSeconds(0.65f);

        yield return Timing.WaitUntilTrue(() => BuildManager.Instance.newBuilding != null);
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));
        yield return Timing.WaitUntilTrue(() => BuildManager.Instance.DiscardCards.Count > 0);

        // reset infoBoard 位置
        infoBoard.position = orgPosition;
        hand.SwitchToClicker();
        hand.SetRectTarget(null);
        hand.gameObject.SetActive(false);
        infoBoard.gameObject.SetActive(false);
    }
}

/*
 * Explains coins when a build button reports not enough coin: that hint calls TryBeginDetecting
 * and schedules EndDetecting through UpdateEx.DelayRun with 2. EventProgression shows two info
 * board pages, the first with the hand pointing at the coin text. Each page stays at least 0.5
 * seconds and advances on a click or 3 seconds after its SetLocalTime.
 */
using System.Collections.Generic;
using MEC;
using UnityEngine;

/// 当金币不足无法选卡和刷新卡牌时，展示UI
public class CoinTuto : InteractEvent
{
    public override void AssignEventTrigger()
    {
        BuildBtn.OnHintNotEnoughCoin += OnHintNotEnoughCoin;
    }

    public override void UnassignEventTrigger()
    {
        BuildBtn.OnHintNotEnoughCoin -= OnHintNotEnoughCoin;
    }
    
    private void OnHintNotEnoughCoin()
    {
        TryBeginDetecting();
        UpdateEx.DelayRun(2f, EndDetecting);
    }

    public override IEnumerator<float> EventProgression()
    {
        // Prepare 
        Transform infoBoard = InteractEventManager.Instance.infoBoard;
        HandIndicator hand = InteractEventManager.Instance.handIndicator;
        
        hand.gameObject.SetActive(true);
        hand.SwitchToPointer();
        hand.SetRectTarget(UIManager.Instance.UIBuildPanel.coinText.rectTransform(), Vector2.zero);
        infoBoard.gameObject.SetActive(true);
        InteractEventManager.Instance.SetInfoBoardPos(0.65f, 0.35f);
        SetLocalTime();
        InteractEventManager.Instance.SetInfoBoardText(GetText(0));

        yield return Timing.WaitForSeconds(0.5f);
        
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(3f));
        
        InteractEventManager.Instance.SetInfoBoardText(GetText(1));
        
        // The hand is hidden before the second page, which shows the board alone.
        hand.SetRectTarget(null);
        hand.gameObject.SetActive(false);
        SetLocalTime();
        
        yield return Timing.WaitForSeconds(0.5f);
        
        yield return Timing.WaitUntilTrue(() => OnMouseClick() || AfterLastSetLocalTime(3f));
        
        infoBoard.gameObject.SetActive(false);
    }
    
    
}

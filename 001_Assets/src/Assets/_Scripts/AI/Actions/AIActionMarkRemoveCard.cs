/*
 * Marks a random card in the player's hand and runs a countdown of Interval seconds on that card's
 * build button. When the countdown ends, the card moves from the hand to the discard pile. The
 * action finishes early if the marked card leaves the hand some other way. ExitAction stops the
 * coroutine and clears the mark.
 */
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using UnityEngine;
using UnityEngine.UI;

public class AIActionMarkRemoveCard : AIActionPlayAnim
{
    public GameObject removeCountDown;

    protected FCardInfo markCard = null;
    protected int markCardIndex = -1;
    protected CoroutineHandle handler;
    protected Text countDown;
    public override void BeginAction()
    {
        // A card is chosen only if the hand is non-empty and none is marked yet. Otherwise
        // markCardIndex stays -1 and the coroutine ends the action at once.
        if(BuildManager.Instance?.InHandCards?.Count > 0 && markCard == null){
            markCardIndex = Random.Range(0, BuildManager.Instance.InHandCards.Count);
            markCard = BuildManager.Instance.InHandCards[markCardIndex];
        }
        handler = Timing.RunCoroutine(RemoveCardCountDown());
        base.BeginAction();
    }

    public override void TickAction(float tick)
    {
        if(markCardIndex != -1 && GameManager.Instance.SceneManager_TD && BuildManager.Instance.InHandCards != null && !BuildManager.Instance.InHandCards.Contains(markCard))
            isDone = true;
    }

    IEnumerator<float> RemoveCardCountDown()
    {
        if(markCardIndex < 0){
            isDone = true;
            yield break;
        }

        float beginTime = Time.time;
        Transform btn = UIManager.Instance.UIBuildPanel.GetBuildBtnByIndex(markCardIndex);
        // Example: Interval 3 spawns fading labels showing 3, 2 and 1, one per second, before the
        // card is discarded.
        while (Time.time - beginTime < Interval)
        {
            countDown = (GameManager.Instance.Spawn(removeCountDown, btn)).GetComponent<Text>();
            countDown.text = Mathf.CeilToInt(Interval - Time.time + beginTime).ToString();
            countDown.color = new Color(countDown.color.r, countDown.color.g, countDown.color.b, 1);
            countDown.DOFade(0, 1f);
            yield return Timing.WaitForSeconds(1);
        }

        // If the building being placed came from the marked card, placement is cancelled before
        // the card is discarded.
        if(BuildManager.Instance.newBuilding && BuildManager.Instance.newBuilding.GetComponent<Building>().inCard == markCard){
            BuildManager.Instance.CancelBuild();
        }
        BuildManager.Instance.DiscardCards.Add(markCard);
        BuildManager.Instance.InHandCards.Remove(markCard);
        UIManager.Instance.UIBuildPanel.RefreshPanel();
    }

    public override void ExitAction()
    {
        Timing.KillCoroutines(handler);
        markCardIndex = -1;
        markCard = null;
        if (countDown)
            GameManager.Instance.Despawn(countDown.transform);
        base.ExitAction();
    }
}

/*
 * On the Spine "shoot" event, adds one copy of each card id in cardList to the TD scene deck, then
 * passes every event on to the base handler.
 */
using System.Collections.Generic;
using Spine;
using UnityEngine;
using Event = Spine.Event;

public class AIActionInsertCardToPlayer : AIActionPlayAnim
{
    public List<EPropId> cardList = new List<EPropId>();
    protected override void AnimationState_Event(TrackEntry trackEntry, Event e)
    {
        if (e.Data.Name == "shoot")
        {
            foreach (var ecpId in cardList)
            {
                var cardInfo = new FCardInfo(ecpId);
                GameManager.Instance.SceneManager_TD.AddCardToDeck(cardInfo, 1, 0);
            }
        }
        base.AnimationState_Event(trackEntry, e);
    }
}

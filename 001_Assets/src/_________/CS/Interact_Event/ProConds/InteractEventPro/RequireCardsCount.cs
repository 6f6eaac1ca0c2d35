/*
 * Checks whether a card count lies in the inclusive range minCardsCount to maxCardsCount. The
 * first flag that is set, in the order hand, pile, discard, picks the collection to count; with no
 * flag set, AllCards is counted.
 */
using UnityEngine;

public class RequireCardsCount : InteractEventRequirement
{
    public int minCardsCount;
    public int maxCardsCount;
    public bool handCard;
    public bool pileCard;
    public bool discardCard;

    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        // Flags are not combined: if handCard and pileCard are both set, only the hand is counted.
        if(handCard)
            return BuildManager.Instance.InHandCards.Count >= minCardsCount && BuildManager.Instance.InHandCards.Count <= maxCardsCount;
        if(pileCard)
            return BuildManager.Instance.InPileCards.Count >= minCardsCount && BuildManager.Instance.InPileCards.Count <= maxCardsCount;
        if(discardCard)
            return BuildManager.Instance.DiscardCards.Count >= minCardsCount && BuildManager.Instance.DiscardCards.Count <= maxCardsCount;
        return BuildManager.Instance.AllCards.Count >= minCardsCount && BuildManager.Instance.AllCards.Count <= maxCardsCount;
    }
}

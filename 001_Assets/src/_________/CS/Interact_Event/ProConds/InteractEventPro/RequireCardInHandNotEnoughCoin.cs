/*
 * Satisfied when at least one hand card costs more than the player's current coins; an empty hand
 * fails.
 */
using System.Linq;

public class RequireCardInHandNotEnoughCoin : InteractEventRequirement
{
    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return BuildManager.Instance.InHandCards.Any(c => c.GetCardPrice() > PlayerController.Instance.Coin.Value);
    }
}

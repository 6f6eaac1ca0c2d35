/*
 * Satisfied while the player's coins lie between minCoinCount and maxCoinCount, both ends
 * inclusive. For example, the range 0 to 100 accepts 100 but not 101.
 */
using UnityEngine;

public class RequireCoinCount : InteractEventRequirement
{
    public int minCoinCount;
    public int maxCoinCount;

    public override bool IsSatisfied(InteractEventInfo interactEvent)
    {
        return PlayerController.Instance.Coin.Value >= minCoinCount && PlayerController.Instance.Coin.Value <= maxCoinCount;
    }
}

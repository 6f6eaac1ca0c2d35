/*
 * Takes coins from the player for a gull. The amount is stealAmount, capped at the player's
 * current coins, and is stored as actualSteal. Example: with 30 coins and a stealAmount of 50, 30
 * coins are taken.
 */
using UnityEngine;
using cfg;
using AYellowpaper.SerializedCollections;
using UnityEngine.Events;
using Gondola.Fresh.SoundFramework;
using Spine.Unity;
using Spine;
using Pathfinding;

public class AIActionStealCoin : AIAction
{
    protected Gull gull;
    public override void BeginAction()
    {
        gull = aiInfo.owner.GetComponent<Gull>();
        if (PlayerController.Instance.Coin.Value > gull.stealAmount)
        {
            gull.actualSteal = gull.stealAmount;
        } else
        {
            gull.actualSteal = PlayerController.Instance.Coin.Value;
        }
        PlayerController.Instance.AddCoin(-gull.actualSteal);
        
        base.BeginAction();
    }
}

/*
 * A target that accumulates the coin amounts the player spends.
 */
using UnityEngine;
using UnityEngine.Events;

public class CostTargetCoinAccumulated : TaskTarget
{
    public override void AddDelegate()
    {

        PlayerController.Instance.OnCostCoin += OnCostCoin;

    }
    public override void RemoveDelegate()
    {

        PlayerController.Instance.OnCostCoin -= OnCostCoin;

    }
    private void OnCostCoin(int count)
    {
        // Adds the amount of each spend.
        TargetProgress += count;
    }

}

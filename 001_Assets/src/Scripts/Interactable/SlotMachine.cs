/*
 * A pay-to-play slot machine building. On establishment it loads its starting bonus pool,
 * interaction limit and win chance from installation data. After the click animation, a random
 * roll below possibility pays out the whole pool as coins and resets it from data; otherwise the
 * play price is added to the pool. When the result animation ends, the building is removed if no
 * more interactions are allowed, or else it plays its off animation.
 */
using UnityEngine;
using Proxima.TD;
using UnityEngine.Events;
using static UnityExtension;
using static TeamManager;
using static ItemManager;

public class SlotMachine : InteractiveMachine
{
    public float possibility = 0.5f;
    public int price=5;
    /// <summary>
    /// Grows by the current price on each loss and resets to the data value after a win.
    /// </summary>
    private int bonusPool;
    public string successAnim;
    public string failAnim;


    public override void OnEnable()
    {
        base.OnEnable();
        thisBuilding.OnEstablished += OnEstablished;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        thisBuilding.OnEstablished -= OnEstablished;
    }

    public override Prop GetProp(Transform btn = null)
    {
        return GetComponent<Prop>();
    }

    private void OnEstablished()
    {
        SlotMachineData data = (SlotMachineData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id];
        bonusPool = data.bonusPool;
        MaxInteractNum = data.interactCount;
        possibility = data.possibility;
    }

    public override int GetPrice(Transform btn = null)
    {
        float discount = 1;
        foreach (var bf in BuffManager.Instance.OwnedTreasureBuff)
        {
            if (bf.id == EBuffId.tcbf_cheaperNpcAndMercenary)
            {
                discount *= bf.val;
            }
        }

        // Example: price 5 with a 0.72 discount gives ceil(3.6) = 4 coins.
        return Mathf.CeilToInt(price * discount);
    }

    protected override void AnimationState_Complete(Spine.TrackEntry trackEntry)
    {
        if(trackEntry.Animation.Name == clickAnim)
        {
            // Random.value lies in [0, 1], so a possibility of 0.5 wins about half the plays.
            if(Random.value < possibility)
            {
                var totalNum = bonusPool;
                // Spawns bonusPool coins; the fifth argument is 720 divided by the coin count in
                // integer math, e.g. 36 coins gives 20.
                ItemManager.Instance.SpawnItem(EPropId.misc_coin, transform.FindDeepChild("coins").position, Vector3.up,totalNum, 720 / totalNum,1);
                skeleAnim.AnimationState.SetAnimation(0, successAnim, false);
                SlotMachineData data = (SlotMachineData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id];
                bonusPool = data.bonusPool;
            }
            else
            {
                // Uses the price at the time of the roll, so a discount shrinks what the pool
                // gains.
                bonusPool += GetPrice();
                skeleAnim.AnimationState.SetAnimation(0, failAnim, false);
            }
        }
        else if(trackEntry.Animation.Name == successAnim || trackEntry.Animation.Name == failAnim)
        {
            // Interaction is re-enabled only after the result animation, before the limit is
            // checked.
            canInteract = true;
            if (!CheckInteractable())
            {
                BuildManager.Instance.RemoveBuild(transform);
            }
            else
            {
                skeleAnim.AnimationState.SetAnimation(0, turnoffAnim, false);
            }
        }
    }

    public override string GetInfo(Transform btn = null)
    {
        string info = "";
        // Only slot 0 has text, formatted with the win chance as a percent and the pool, e.g. 0.5
        // shows as 50.
        if(btn.parent.GetSiblingIndex() == 0)
        {
            info = string.Format(I2.Loc.LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/"
                + GetComponent<Prop>().id.ToString() + "/" + (0).ToString() + "/" + ETranslateType.PropInteractiveInfo.ToString()),
                possibility * 100, bonusPool);
        }
        return info;
    }
}

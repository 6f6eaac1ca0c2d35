/*
 * Runs an interactive machine with two paid-free options that each spawn coins. Option 0 gives
 * coinNum coins outright; option 1 gives coinNumForHurtBase coins but takes a share of the home
 * base's max heart. The option count, tooltips and payout all read the machine's CoinGivingData,
 * which is looked up by building id on every access.
 */
using I2.Loc;
using UnityEngine;

public class CoinGiving : InteractiveMachine
{
    public int CoinNum;
    public string standbyAnim;
    
    private CoinGivingData coinGivingData => CraftManager.Instance.InstallationDatasDict[thisBuilding.id] as CoinGivingData;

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
    private void Update()
    {
        // Every 280th frame, when track 0 is playing "idle", it plays standbyAnim once over it.
        if(Time.frameCount % 280 == 0 && skeleAnim?.AnimationState?.GetCurrent(0)?.Animation.Name == "idle")
        {
            skeleAnim?.AnimationState.SetAnimation(0, standbyAnim, false);
        }
    }
    /// <summary>
    /// Offers only the first option when the base's current heart is not above the damage option 1
    /// would deal. For example, MaxHeart 20 with baseDmgPctg 0.25 gives 5, so a base at 5 hearts or
    /// fewer sees one button.
    /// </summary>
    public override int GetBtnNum()
    {
        float amount = HomeBaseController.Instance.MaxHeart * coinGivingData.baseDmgPctg;
        if (HomeBaseController.Instance.Heart <= Mathf.FloorToInt(amount))
        {
            return 1;
        }
        return 2;
    }
    void OnEstablished()
    {
        CoinNum = coinGivingData.coinNum;
    }
    public override string GetInfo(Transform btn = null)
    {
        string tipText = "";
        // The option is chosen by the index of the button's parent among its siblings, matching
        // the layout GetBtnNum exposes.
        if (btn.parent.GetSiblingIndex() == 0)
        {
            tipText = LocalizationManager.GetTranslation($"{ETranslateType.Prop}/{thisBuilding.id}/0/{ETranslateType.PropInteractiveInfo}");
            return string.Format(tipText, coinGivingData.coinNum);
        }
        else if(btn.parent.GetSiblingIndex() == 1)
        {
            tipText = LocalizationManager.GetTranslation($"{ETranslateType.Prop}/{thisBuilding.id}/1/{ETranslateType.PropInteractiveInfo}");
            // The percentage is multiplied by 100 for display, so 0.25 appears as 25.
            return string.Format(tipText, coinGivingData.coinNumForHurtBase, coinGivingData.baseDmgPctg * 100);
        }
        return tipText;
    }
    public override int GetPrice(Transform btn = null)
    {
        return 0;
    }
    public override void OnInteract(Transform btn = null)
    {
        int num = 0;
        if (btn.parent.GetSiblingIndex() == 0)
        {
            num = coinGivingData.coinNum;
        }
        else if(btn.parent.GetSiblingIndex() == 1)
        {
            num = coinGivingData.coinNumForHurtBase;
            float amount = HomeBaseController.Instance.MaxHeart * coinGivingData.baseDmgPctg;
            // The damage is floored the same way GetBtnNum floors it, so the visibility check and
            // the actual loss agree.
            HomeBaseController.Instance.Heart -= Mathf.FloorToInt(amount);
        }
        // The coins spawn at the "coins" child. The last argument is 720 divided by the coin
        // count, for example 72 for 10 coins.
        ItemManager.Instance.SpawnItem(EPropId.misc_coin, base.transform.FindDeepChild("coins").position, Vector3.up, num, 720 / num);
        base.OnInteract(btn);
    }
}

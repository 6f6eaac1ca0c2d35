/*
 * Runs a two-button savings building. Button 0 deposits coins plus interest into
 * GameManager.PiggyBankCoin, capped at maxSaving. Button 1 withdraws up to maxWithdrawal. The
 * interaction limit and interest come from installation data when the building is established.
 * Button labels and texts are localized through keys built from the Prop id and button index. The
 * balance is saved only once the current mission has passed.
 */
using System.Linq;
using DG.Tweening;
using MEC;
using UnityEngine;
using Random = UnityEngine.Random;

public class PiggyBank : InteractiveMachine
{
    #region PropertyEx

    public int savingAmount = 8;
    public int maxWithdrawal = 12;
    public int maxSaving = 999;
    private int savingInterest;

    #endregion

    #region basic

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

    private void OnEstablished()
    {
        PiggyBankData pbd = (PiggyBankData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id];
        MaxInteractNum = pbd.interactCount;
        savingInterest = pbd.interest;
    }

    #endregion

    #region interactive machine

    public override int GetBtnNum()
    {
        return 2;
    }

    /// <summary>
    /// Withdrawing costs nothing. A deposit costs savingAmount or the room left under the cap,
    /// whichever is smaller. With maxSaving 999 and a balance of 995, the price is 4.
    /// </summary>
    public override int GetPrice(Transform btn = null)
    {
        if (btn && btn.parent.GetSiblingIndex() == 1)
        {
            return 0;
        }

        int remainCoin = maxSaving - GameManager.Instance.PiggyBankCoin;
        return Mathf.Min(savingAmount, remainCoin);
    }

    public override string GetInfo(Transform btn = null)
    {
        if (!btn)
        {
            return base.GetInfo(btn);
        }

        string info = "";
        if (btn.parent.GetSiblingIndex() == 0)
        {
            // Without a button, GetPrice returns the deposit price, which fills the first
            // placeholder.
            info = string.Format(
                I2.Loc.LocalizationManager.GetTranslation(
                    ETranslateType.Prop + "/" + GetComponent<Prop>().id + "/" + 0 + "/" +
                    ETranslateType.PropInteractiveInfo)!,
                GetPrice());
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            // The withdraw text receives the amount that would be paid out, then the full balance.
            int remain = GameManager.Instance.PiggyBankCoin;
            int withdrawal = Mathf.Min(remain, maxWithdrawal);
            info = string.Format(
                I2.Loc.LocalizationManager.GetTranslation(
                    ETranslateType.Prop + "/" + GetComponent<Prop>().id + "/" + 1 + "/" +
                    ETranslateType.PropInteractiveInfo)!, withdrawal, remain);
        }

        return info;
    }

    public override string GetName(Transform btn = null)
    {
        if (!btn)
        {
            return base.GetName(btn);
        }

        string name = "";
        if (btn.parent.GetSiblingIndex() == 0)
        {
            name = I2.Loc.LocalizationManager.GetTranslation(
                ETranslateType.Prop + "/" + GetComponent<Prop>().id + "/" + 0 + "/" +
                ETranslateType.PropInteractiveName)!;
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            name = I2.Loc.LocalizationManager.GetTranslation(
                ETranslateType.Prop + "/" + GetComponent<Prop>().id + "/" + 1 + "/" +
                ETranslateType.PropInteractiveName)!;
        }

        return name;
    }

    public override void OnInteract(Transform btn = null)
    {
        if (btn.parent.GetSiblingIndex() == 0)
        {
            // Interest is added on top of the price paid and then clamped. A balance of 995 with
            // price 4 and interest 2 would reach 1001 and is cut to 999.
            GameManager.Instance.PiggyBankCoin += GetPrice() + savingInterest;
            GameManager.Instance.PiggyBankCoin = Mathf.Min(GameManager.Instance.PiggyBankCoin, maxSaving);
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            // A withdrawal pays at most the balance. With 5 saved and a cap of 12, it pays 5 and
            // leaves 0.
            int withdrawal = Mathf.Min(GameManager.Instance.PiggyBankCoin, maxWithdrawal);
            PlayerController.Instance.AddCoin(withdrawal, false);
            GameManager.Instance.PiggyBankCoin -= withdrawal;
        }

        // The base interaction runs after the balance has already changed.
        base.OnInteract(btn);

        if (GameManager.Instance.SceneManager_TD.currentMission.bPassed)
        {
            GameManager.Instance.SavePiggyBank();
        }
    }

    #endregion
}

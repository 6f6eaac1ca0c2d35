/*
 * Runs a pirate boat that can be paid to stop fighting. Button 0 is a bribe that always succeeds.
 * Button 1 is a cheaper bet that succeeds with a chance taken from an HP-based curve, or from a
 * fixed value when no curve or HP component is present. Both outcomes are charged. Success turns
 * the boat into an ally through Bribed. Failure shows deny effects and reopens interaction after a
 * second. Static events report when the boat spawns and when it is defeated.
 */
using System.Collections.Generic;
using MEC;
using Spine;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

public class PirateBoat : Interactable
{
    #region PropertyEx

    [HideInInspector] public Vector3 stopPos;
    [HideInInspector] public bool bBribed;

    [Tooltip("x for hp pctg, y for psblt")]
    public AnimationCurve betBribePsbltCurve;

    public GameObject confirmVfx;
    public GameObject confirmIcon;
    public GameObject denyVfx;
    public GameObject denyIcon;

    public int TotalPlayNum = 999;
    public int bribePrice = 20;
    public int betPrice = 5;
    public float betBribePsblt = 0.3f;

    public static UnityEngine.Events.UnityAction OnPirateBoatSpawn;
    public static UnityEngine.Events.UnityAction OnPirateBoatDefeat;

    #endregion

    private void Start()
    {
        HPComponent hpComp = GetComponent<HPComponent>();
        hpComp.OnDie += OnDie;
        OnPirateBoatSpawn?.Invoke();
    }

    /// <summary>
    /// On death, the boat drops its contents and raises the defeat event.
    /// </summary>
    private void OnDie(FHitInfo info)
    {
        GetComponent<Prop>().SpawnContains();
        OnPirateBoatDefeat?.Invoke();
    }

    public override int GetPrice(Transform btn = null)
    {
        float priceOffset = 1;
        foreach (FBuff buff in BuffManager.Instance.OwnedTreasureBuff)
        {
            if (buff.id == EBuffId.tcbf_cheaperNpcAndMercenary)
            {
                priceOffset *= buff.val;
            }
        }

        // Any slot other than 1, including no button at all, is priced as the bribe. Both prices
        // use the multiplied treasure discounts and round up.
        if (btn && btn.parent.GetSiblingIndex() == 1)
        {
            return Mathf.CeilToInt(betPrice * priceOffset);
        }

        return Mathf.CeilToInt(bribePrice * priceOffset);
    }

    public override int GetBtnNum()
    {
        return 2;
    }

    public override bool CheckInteractable()
    {
        // The boat stays usable only below TotalPlayNum interactions and while not bribed.
        return base.CheckInteractable() && interactCount < TotalPlayNum && !bBribed;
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
            info = I2.Loc.LocalizationManager.GetTranslation($"{ETranslateType.Prop}/{GetComponent<Prop>().id}/0/{ETranslateType.PropInteractiveInfo}")!;
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            string path = $"{ETranslateType.Prop}/{GetComponent<Prop>().id}/1/{ETranslateType.PropInteractiveInfo}";
            // The shown chance is a percentage. The curve result is rounded, so 0.456 displays as
            // 46; the fallback shows 30 for 0.3.
            float psblt = betBribePsblt * 100;
            if (TryGetComponent(out HPComponent hpComp) && betBribePsbltCurve != null)
            {
                psblt = Mathf.Round(betBribePsbltCurve.Evaluate(hpComp.GetHPPctg()) * 100);
            }

            info = string.Format(I2.Loc.LocalizationManager.GetTranslation(path)!, psblt);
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
            name = I2.Loc.LocalizationManager.GetTranslation($"{ETranslateType.Prop}/{GetComponent<Prop>().id}/0/{ETranslateType.PropInteractiveName}")!;
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            name = I2.Loc.LocalizationManager.GetTranslation($"{ETranslateType.Prop}/{GetComponent<Prop>().id}/1/{ETranslateType.PropInteractiveName}")!;
        }

        return name;
    }

    public override void OnInteract(Transform btn = null)
    {
        InteractUIPanel.RefreshPanel(this);
        canInteract = false;
        base.OnInteract(btn);
        // The result is cleared before the roll, so a failed bet leaves the boat hostile.
        bBribed = false;

        if (btn.parent.GetSiblingIndex() == 0)
        {
            bBribed = true;
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            if (TryGetComponent(out HPComponent hpComp) && betBribePsbltCurve != null)
            {
                float psblt = betBribePsbltCurve.Evaluate(hpComp.GetHPPctg());
                // Random.value is compared with a strict less-than, so a chance of 0 never
                // succeeds.
                bBribed = Random.value < psblt;
            }
            else
            {
                bBribed = Random.value < betBribePsblt;
            }
        }

        Transform confirmPoint = GetComponent<AIController>().aiInfo.firePoint;
        // The price is charged after the roll, whatever the outcome.
        PlayerController.Instance.CostCoin(GetPrice(btn));
        if (bBribed)
        {
            Bribed();

            #region vfx

            Transform vfxT =
                GameManager.Instance.Spawn(confirmVfx, confirmPoint.position + confirmPoint.right * 0.5f);
            Transform iconT =
                GameManager.Instance.Spawn(confirmIcon, confirmPoint.position + confirmPoint.right * 0.5f);
            iconT.GetComponent<UnityEngine.Animation>().Play();
            UpdateEx.DelayRun(1.2f, () =>
            {
                GameManager.Instance.Despawn(vfxT);
                GameManager.Instance.Despawn(iconT);
            });

            #endregion
        }
        else
        {
            #region vfx

            Transform vfxT =
                GameManager.Instance.Spawn(denyVfx, confirmPoint.position + confirmPoint.right * 0.5f);
            Transform iconT =
                GameManager.Instance.Spawn(denyIcon, confirmPoint.position + confirmPoint.right * 0.5f);
            iconT.GetComponent<UnityEngine.Animation>().Play();
            // After a failure, interaction reopens at 1 second, just before the effects are
            // removed at 1.2 seconds.
            UpdateEx.DelayRun(1, () => { canInteract = true; });
            UpdateEx.DelayRun(1.2f, () =>
            {
                GameManager.Instance.Despawn(vfxT);
                GameManager.Instance.Despawn(iconT);
            });

            #endregion
        }
    }

    /// <summary>
    /// Turns the boat into an ally: it changes layer, stops being an enemy and rebuilds its HP bar.
    /// Every sender in SenderReciverDict that lists this boat among its receivers loses its AI
    /// target. The senders are gathered first, and then the boat removes itself from the
    /// dictionary.
    /// </summary>
    public void Bribed()
    {
        bBribed = true;
        gameObject.layer = 10;
        List<HPComponent> drs = new List<HPComponent>();
        GetComponent<HPComponent>().isEnemy = false;
        GetComponent<HPComponent>().SetupHPSlider();
        foreach (var sr in GameManager.Instance.SceneManager_TD.SenderReciverDict)
        {
            HPComponent thisHpComp = GetComponent<HPComponent>();
            if (sr.Value.Contains(thisHpComp))
            {
                drs.Add(sr.Key);
            }
        }

        foreach (HPComponent hpComp in drs)
        {
            hpComp.ai.SetTarget(null);
        }

        GetComponent<HPComponent>().RemoveFromSenderReciverDict();
    }
}

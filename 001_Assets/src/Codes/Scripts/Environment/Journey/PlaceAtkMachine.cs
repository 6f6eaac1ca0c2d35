/*
 * Runs a placed attack building. When its click animation finishes, it spawns attack props for a
 * set duration, one per interval, on random free land around the building or only at its centre.
 * On establishment, the cooldown from installation data becomes a fixed wait in the AI's action
 * requirements. At Start, the installation data sets the base MDamage. A second button buys
 * upgrades as buffs, and the number of those buffs drives the upgrade text and adds the AI's
 * modified base attack to every spawned prop.
 */
using System.Collections.Generic;
using System.Linq;
using MEC;
using Spine;
using Spine.Unity;
using UnityEngine;

public class PlaceAtkMachine : InteractiveMachine
{
    public bool bCenterOnly;
    public float scale;
    public GameObject atkPropGO;
    public FAtkParam atkPrm;
    public float duration;
    public float interval;

    public bool canUpgrade;
    public float atkOffset;
    public int upgradePrice;

    /// <summary>
    /// Upgrade count is the number of active upgrade buffs. It is 0 when there is no BuffComponent
    /// or the buff list is null.
    /// </summary>
    int _ugTimes => TryGetComponent(out BuffComponent BC) && BC.InBuff != null
            ? BC.InBuff.Count(bf => bf.id == EBuffId.basebf_baseAtkPctgOffset)
            : 0;

    #region Basic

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
        // Writing the cooldown to both ends of IntervalRange makes the wait fixed. This assumes
        // requirement 1 of the first action requirement is an AIRequirePassTime.
        float cd = ((PlaceAtkMachineData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id]).cd;
        (GetComponent<AIController>().ActionRequirementList[0].requirements[1] as AIRequirePassTime).IntervalRange =
            new Vector2(cd, cd);
    }

    protected override void Start()
    {
        base.Start();
        atkPrm.MDamage = ((PlaceAtkMachineData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id]).dmg;
    }

    protected override void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == clickAnim)
        {
            // CancelWith ties the firing coroutine to this game object, so it does not outlive the
            // building.
            Timing.RunCoroutine(FireAtkProp().CancelWith(gameObject));
            skeleAnim.AnimationState.SetAnimation(0, "idle", true);
        }
        else if (trackEntry.Animation.Name == turnoffAnim)
        {
            // The turn-off animation finishing is what removes the building.
            BuildManager.Instance.RemoveBuild(transform, false);
        }
    }

    #endregion

    public override int GetBtnNum()
    {
        return canUpgrade ? 2 : 1;
    }

    public override void OnInteract(Transform btn = null)
    {
        // The button's slot is read from the sibling index of its parent: 0 is the normal
        // interaction, 1 is the upgrade.
        if (btn.parent.GetSiblingIndex() == 0)
        {
            base.OnInteract(btn);
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            if (TryGetComponent(out BuffComponent buffComp))
            {
                // Each purchase stacks another buff, and _ugTimes counts these. The long duration
                // and bExistAfterDie keep upgrades in place.
                buffComp.AddBuff(new()
                {
                    id = EBuffId.basebf_baseAtkPctgOffset, val = atkOffset, duration = 999, bExistAfterDie = true
                });
                interactCount++;
                GameManager.Instance.SceneManager_TD.OnUseInstallation?.Invoke(thisBuilding.id);
                PlayerController.Instance.CostCoin(GetPrice(btn));
            }
        }
    }

    public override string GetInfo(Transform btn = null)
    {
        string info = base.GetInfo(btn);
        if (btn.parent.GetSiblingIndex() == 1)
        {
            if (_ugTimes > 0)
            {
                // A missing translation falls back to an empty format string; otherwise the count
                // fills its first placeholder.
                string ugTimesAddStr = I2.Loc.LocalizationManager.GetTranslation("UI/InstallationUgTimes") ?? "";
                ugTimesAddStr = string.Format(ugTimesAddStr, _ugTimes);
                return info + ("\n" + ugTimesAddStr);
            }
        }

        return info;
    }

    public override int GetPrice(Transform btn = null)
    {
        if (btn.parent.GetSiblingIndex() == 0)
        {
            return 0;
        }
        else if (btn.parent.GetSiblingIndex() == 1)
        {
            // Treasure discounts multiply together and the price is rounded up. An upgrade price
            // of 15 with two 0.8 discounts costs ceil(15 × 0.64) = ceil(9.6) = 10.
            float priceOffset = 1;
            foreach (FBuff buff in BuffManager.Instance.OwnedTreasureBuff)
            {
                if (buff.id == EBuffId.tcbf_cheaperNpcAndMercenary)
                {
                    priceOffset *= buff.val;
                }
            }

            return Mathf.CeilToInt(upgradePrice * priceOffset);
        }
        else
        {
            return base.GetPrice();
        }
    }

    protected IEnumerator<float> FireAtkProp()
    {
        // The positions come from a pooled list, which is released after the loop whether or not
        // it was empty.
        List<Vector3> availableLandPos =
            LandManager.Instance.GetAllAvailableLandPosNonAlloc(thisBuilding.OnLand, true);
        if (availableLandPos.Count > 0)
        {
            float beginTime = Timing.LocalTime;
            // Upgrade damage is a separate parameter set holding only the AI's modified base
            // attack, added to atkPrm for each prop.
            FAtkParam ugAtkPrm = new FAtkParam(0);
            if (TryGetComponent(out AIController ai))
            {
                ugAtkPrm.MDamage = ai.ModedBaseAtk;
            }

            // The elapsed-time check is inclusive and spawning happens before the wait. A duration
            // of 2 with an interval of 0.5 spawns about five props.
            while (Timing.LocalTime - beginTime <= duration)
            {
                Vector3 atkPropPos = availableLandPos.RandomItem();
                if (bCenterOnly)
                {
                    // Centre-only mode overrides the random pick.
                    atkPropPos = thisBuilding.OnLand.CenterPos;
                }

                Transform atkPropT = GameManager.Instance.Spawn(atkPropGO, atkPropPos);
                if (scale > 0)
                {
                    atkPropT.localScale = Vector3.one * scale;
                }

                atkPropT.GetComponent<AttackProp>()?.SetupAllProp(transform, atkPrm+ugAtkPrm);
                yield return Timing.WaitForSeconds(interval);
            }
        }

        LandManager.Instance.ReleaseGetAllAvailableLandPos(availableLandPos);
        skeleAnim.AnimationState.SetAnimation(0, "idle", false);
    }
}

/*
 * Lets the player pay either to swap this building for another tower from availTower or to buy a
 * lasting attack buff for it. The button's slot index chooses the action: slots below
 * availTower.Count are tower swaps, and the extra last slot is the damage upgrade. When the
 * building is established, OnEstablished loads its installation data, copying base attack and
 * rotate price. Upgrade buffs bought here are kept in ugBuffs and re-applied to the tower spawned
 * by a swap. Every price is scaled by the product of all owned cheaper-NPC treasure buffs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using I2.Loc;

public class RotatableTower : Interactable
{
    public int TotalPlayNum = 1;
    public List<EPropId> availTower = new List<EPropId>();
    public int RotatePrice = 20;
    public float dmgUpgrade = 4;
    public int dmgUgPrice = 8;


    /// <summary>
    /// Buffs created by the damage upgrade on this instance; OnInteract re-applies them to the
    /// replacement building so upgrades survive a swap.
    /// </summary>
    List<FBuff> ugBuffs = new List<FBuff>();
    protected Building thisBuilding;

    /// <summary>
    /// Counts every active buff with the base-attack-percentage id on this object, whatever added
    /// it; it is 0 when there is no BuffComponent or no buff list.
    /// </summary>
    private int _ugTimes
    {
        get
        {
            int ugTmes = 0;
            if(TryGetComponent(out BuffComponent bc) && bc.InBuff != null)
            {
                ugTmes = bc.InBuff.Count(bf => bf.id == EBuffId.basebf_baseAtkPctgOffset);
            }
            return ugTmes;
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // The component is cached once, and the OnEnable subscription is paired with the OnDisable
        // unsubscription so re-enabling never adds a second handler.
        if (!thisBuilding)
        {
            thisBuilding = GetComponent<Building>();
        }
        thisBuilding.OnEstablished += OnEstablished;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        thisBuilding.OnEstablished -= OnEstablished;
    }

    private void OnEstablished()
    {
        InstallationData data = null;
        EPropId id = thisBuilding.id;
        // If the current id has no data entry, it is replaced by its rotated prop id and tried
        // again, for at most four lookups; if all four miss, data stays null and nothing is
        // unlocked or copied.
        for (int i = 0; i < 4; i++)
        {
            if(CraftManager.Instance.InstallationDatasDict.TryGetValue(id,out data))
            {
                break;
            }
            id = PropManager.GetRotateProp(id, false).id;
        }
        if(data != null)
        {
            CraftManager.Instance.UnlockInstallation(data.id);
            // Base attack and rotate price come from the tower data, so the inspector RotatePrice
            // only applies until establishment.
            GetComponent<AIController>().BaseAtk = (data as RotatableTowerData).baseAtk;
            RotatePrice = (data as RotatableTowerData).rotatePrice;
        }
    }

    public override bool CheckInteractable()
    {
        return base.CheckInteractable() && interactCount < TotalPlayNum;
    }

    public override Prop GetProp(Transform btn = null)
    {
        // The slot is the sibling index of the button's parent; slot availTower.Count is the
        // upgrade, which shows the building itself.
        int index = btn.parent.GetSiblingIndex();
        if (index == availTower.Count)
        {
            return thisBuilding;
        }
        return PropManager.GetProp(availTower[index]);
    }

    public override int GetBtnNum()
    {
        // One button per alternative tower plus one for the damage upgrade.
        return availTower.Count + 1;
    }

    public override Sprite GetImg(Transform btn = null)
    {
        if (btn.parent.GetSiblingIndex() == availTower.Count)
        {
            return BuffManager.GetBuffByInfo(new FBuffOvrdInfo { id = EBuffId.cardbf_atkDmgOffset }).icon;
        }
        return GetProp(btn).Image;
    }

    public override int GetPrice(Transform btn = null)
    {
        // Example: owned discount buffs of 0.9 and 0.8 give 0.72, so RotatePrice 20 becomes
        // ceil(14.4) = 15 and dmgUgPrice 8 becomes ceil(5.76) = 6.
        float discount = 1;
        foreach (var bf in BuffManager.Instance.OwnedTreasureBuff)
        {
            if(bf.id == EBuffId.tcbf_cheaperNpcAndMercenary)
            {
                discount *= bf.val;
            }
        }
        if (btn.parent.GetSiblingIndex() == availTower.Count)
        {
            return Mathf.CeilToInt(dmgUgPrice * discount);
        }
        return Mathf.CeilToInt(RotatePrice * discount);
    }

    public override string GetName(Transform btn = null)
    {
        if (btn)
        {
            if (btn.parent.GetSiblingIndex() == availTower.Count)
            {
                // The label uses the attack-damage card buff entry with its value overridden by
                // dmgUpgrade, so the shown text carries the configured amount.
                return BuffManager.GetBuffByInfo(new FBuffOvrdInfo { id = EBuffId.cardbf_atkDmgOffset, ovrdVal = dmgUpgrade }).GetTranslatedName();
            }
            return GetProp(btn).GetTranslatedName();
        }
        else
        {
            return base.GetName(btn);
        }
    }

    public override string GetInfo(Transform btn = null)
    {
        if (btn)
        {
            if (btn.parent.GetSiblingIndex() == availTower.Count)
            {
                string info = BuffManager.GetBuffByInfo(new FBuffOvrdInfo { id = EBuffId.cardbf_atkDmgOffset, ovrdVal = dmgUpgrade })
                    .GetTranslatedInfo();
                if(_ugTimes > 0)
                {
                    // If the translation lookup returns null, an empty format string is used, so
                    // only the buff info line has content.
                    string ugTimesInfo = LocalizationManager.GetTranslation("UI/InstallationUgTimes") ?? "";
                    ugTimesInfo = string.Format(ugTimesInfo, _ugTimes);
                    return info + "\n" + ugTimesInfo;
                }
                else
                {
                    return info;
                }
            }
            return GetProp(btn).GetTranslatedInfo();
        }
        else
        {
            return base.GetInfo(btn);
        }
    }

    public override void OnInteract(Transform btn = null)
    {
        base.OnInteract(btn);
        // The price is charged with the same button before acting, so it matches what the panel
        // showed.
        PlayerController.Instance.CostCoin(GetPrice(btn));
        GameManager.Instance.SceneManager_TD.OnUseInstallation?.Invoke(thisBuilding.id);
        if (btn.parent.GetSiblingIndex() != availTower.Count)
        {
            // Swap order: unregister this building, spawn the chosen prefab at the same position
            // and parent, then register and confirm it as the new building before copying the
            // upgrades.
            BuildManager.Instance.RemoveBuild(transform);
            var tsf = GameManager.Instance.Spawn(GetProp(btn).gameObject, transform.position, transform.parent);
            BuildManager.Instance.SetNewBuilding(tsf);
            BuildManager.Instance.ConfirmBuild(tsf, true);
            if(ugBuffs != null && tsf.TryGetComponent(out BuffComponent bc))
            {
                foreach (var ug in ugBuffs)
                {
                    bc.AddBuff(ug);
                }
            }
            // Only the swap ends the interaction; the upgrade branch leaves it open.
            EndInteract();
        }
        else
        {
            if (TryGetComponent(out BuffComponent bc))
            {
                // The buff lasts 999 and persists after death; the returned instance is kept so a
                // later swap can copy it.
                FBuff newDmgBf = bc.AddBuff(new FBuff { id = EBuffId.basebf_baseAtkPctgOffset, val = dmgUpgrade, duration = 999, bExistAfterDie = true });
                ugBuffs.Add(newDmgBf);
            }
        }
    }
}

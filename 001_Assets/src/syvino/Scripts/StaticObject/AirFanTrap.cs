/*
 * A paid trap whose AIController stays disabled until the player buys it. When its Building is
 * established, it looks up its AirFanTrapData by building id, unlocks the installation, and takes
 * its price and base attack from the data. The range value is stored in a buff; a copy of that
 * buff goes onto every attack prop the spine attack spawns, and the same value scales the fan
 * effect.
 */
using UnityEngine;
using UnityEngine.Events;

public class AirFanTrap: Interactable
{
    public int TotalPlayNum = 1;
    public int price = 8;
    public float atkRange = 1;

    public Transform airfanEffect;
    protected Building thisBuilding;
    protected AIController ai;
    FBuff atkPropScaleModBf;
    private int spineAtkId;

    public override void OnEnable()
    {   
        base.OnEnable();
        
        if (!thisBuilding)
        {
            thisBuilding = GetComponent<Building>();
        }
        thisBuilding.OnEstablished+=OnEstablished;
        if (!ai)
        {
            ai = GetComponent<AIController>();
        }
        // The AI is disabled on every enable, so the trap only attacks after OnInteract, or after
        // an establish that follows a purchase.
        ai.enabled = false;
        var atkAction = ai.GetActionById(spineAtkId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp+=OnSpawnAtkProp;
    }
    public override void OnDisable()
    {
        base.OnDisable();
        thisBuilding.OnEstablished-=OnEstablished;
        if (!ai)
        {
            ai = GetComponent<AIController>();
        }
        var atkAction = ai.GetActionById(spineAtkId) as AIActionSpineAttack;
        atkAction.OnSpawnAtkProp-=OnSpawnAtkProp;
    }

    void OnEstablished()
    {
        if (CraftManager.Instance.InstallationDatasDict.TryGetValue(thisBuilding.id, out var value))
        {
            CraftManager.Instance.UnlockInstallation(value.id);
            price = (value as AirFanTrapData).price;
            ai.BaseAtk = (value as AirFanTrapData).baseAtk;
            if (atkPropScaleModBf == null)
            {
                atkPropScaleModBf = new FBuff
                {
                    id = EBuffId.basebf_atkPropScaleOffset,
                    val = (value as AirFanTrapData).atkRange,
                };
            }
            else
            {
                atkPropScaleModBf.val = (value as AirFanTrapData).atkRange;
            }

            // For example, an atkRange of 1.5 scales the effect to 1.5 on every axis.
            airfanEffect.localScale = atkPropScaleModBf.val * Vector3.one;
            // If a purchase was made before the data was applied, the AI is switched back on here.
            if (interactCount > 0)
            {
                ai.enabled = true;
                
            }
        }
    }

    public override bool CheckInteractable()
    {
        // With the default TotalPlayNum of 1, the trap can be bought only once.
        return base.CheckInteractable()
               && interactCount <TotalPlayNum;
    }

    public override Sprite GetImg(Transform btn = null)
    {
        return PropManager.GetProp(thisBuilding.id).Image;
    }
    public override int GetPrice(Transform btn=null)
    {
        return price;
    }
    
    void OnSpawnAtkProp(AttackProp atkProp)
    {
        // Each prop gets its own clone, so a change on one prop leaves the stored buff untouched.
        atkProp.AtkPropModBuffList.Add(atkPropScaleModBf.Clone());
    }
    public override void OnInteract(Transform btn = null)
    {   
       
        
        PlayerController.Instance.CostCoin(GetPrice(btn));
        ai.enabled = true;
        base.OnInteract(btn);
    }
    
}

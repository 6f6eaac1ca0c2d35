/*
 * Grants a permanent attack offset to its building's card when the building is established. It
 * also watches every building removal through BuildManager. When a craft barrack of the
 * assembly-ninja kind is removed, a card return buff may send its card back to the hand.
 */
using System;
using UnityEngine;



public class NinjaBarrack : MonoBehaviour
{
    public float atkOffset = 3;

    Building bdComp;

    void Awake()
    {
        bdComp = GetComponent<Building>();
        bdComp.OnEstablished += OnCardPlay;
        // This is a global singleton event, so the handler is detached in OnDestroy.
        BuildManager.Instance.OnPreRemoveBuilding += TryReturnNinja;
    }

    void OnDestroy()
    {
        bdComp.OnEstablished -= OnCardPlay;
        BuildManager.Instance.OnPreRemoveBuilding -= TryReturnNinja;
    }

    void OnCardPlay()
    {
        FBuffOvrdInfo staticBuff = new FBuffOvrdInfo()
        {
            id = EBuffId.basebf_atkOffsetPermanent,
            ovrdDuration = 999,
            ovrdVal = atkOffset
        };
        GameManager.Instance.SceneManager_TD.AddBuffToCard(bdComp.id, staticBuff);
    }

    void TryReturnNinja(Building buildComp, bool bReturnMat)
    {
        if (!buildComp.TryGetComponent<CraftBarrack>(out _)) return;
        if (buildComp.inCard == null) return;
        if (!PropManager.IsSameKind(buildComp.id, EPropId.pi_assemblyNinja_i)) return;

        bool bCanReturn = false;
        BuildManager.Instance.GetCardTypeInfo(buildComp.inCard.id, out var cardTypeInfo);
        foreach (var bfInfo in cardTypeInfo.buffInfos)
        {
            if (bfInfo.id != EBuffId.cardbf_ninjaPsbltReturnHand)
                continue;
            // Random.value lies in 0 to 1, so an ovrdVal of 0.3 succeeds about 30% of the time.
            // Each matching buff entry gets its own roll, and the first success ends the search.
            if (UnityEngine.Random.value >= bfInfo.ovrdVal)
                continue;
            
            bCanReturn = true;
            break;
        }

        if (!bCanReturn)
            return;

        // The card is taken out of the discard and draw piles before it is added to the hand, so
        // it sits in only one pile.
        BuildManager.Instance.DiscardCards.TryRemove(buildComp.inCard);
        BuildManager.Instance.InPileCards.TryRemove(buildComp.inCard);
        BuildManager.Instance.InHandCards.Add(buildComp.inCard);
        UIManager.Instance.UIBuildPanel.RefreshPanel();

        // Only active buttons are searched; the button for the returned card shows its improve
        // state.
        var btnArr = UIManager.Instance.UIBuildPanel.content.GetComponentsInChildren<BuildBtn>(false);
        foreach (var btn in btnArr)
        {
            if (btn.inCard != buildComp.inCard) continue;
            btn.ShowImprove();
        }
    }
} 

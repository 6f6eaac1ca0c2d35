/*
 * An interactive machine that offers one button for each entry of availCardList. Each button maps
 * to a card through the sibling index of its parent, and choosing one adds that card to the deck.
 * The first time that card type is obtained, the machine's CardGivingData bonuses are attached to
 * it. After every choice, the build panel is refreshed if it is open.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CardGiving : InteractiveMachine
{
    public List<EPropId> availCardList = new List<EPropId>();

    public override int GetBtnNum()
    {
        return availCardList.Count;
    }

    public override Prop GetProp(Transform btn = null)
    {
        // Needs a non-null btn whose parents are ordered like the list; for example, a button
        // under the third sibling maps to availCardList[2].
        return PropManager.GetProp(availCardList[btn.parent.GetSiblingIndex()]);
    }

    public override Sprite GetImg(Transform btn = null)
    {
        return GetProp(btn).Image;
    }

    public override string GetName(Transform btn = null)
    {
        if (btn)
            return GetProp(btn).GetTranslatedName();
        else
            return base.GetName(btn);
    }

    public override string GetInfo(Transform btn = null)
    {
        if (btn)
            return GetProp(btn).GetTranslatedInfo();
        else
            return base.GetInfo(btn);
    }


    public override void OnInteract(Transform btn = null)
    {
        base.OnInteract(btn);
        FCardInfo newBuildCard = new FCardInfo(availCardList[btn.parent.GetSiblingIndex()]);
        GameManager.Instance.SceneManager_TD.AddCardToDeck(newBuildCard, 1, newBuildCard.GetMaxNum() - 1); // 给予是强制，锁定最大值-1
        // Bonuses apply only while the type's getCount is at most 1, not on later gifts of the
        // same card.
        if (BuildManager.Instance.GetCardTypeInfo(newBuildCard.id, out FCardTypeInfo buildCardTypeInfo) && buildCardTypeInfo.getCount <= 1)
        {
            // 获取加成数据
            CardGivingData data = (CardGivingData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id];
            buildCardTypeInfo.maxNumOffset = data.maxNumOffset; // 卡牌最大值表现
            buildCardTypeInfo.buffInfos.Add(new FBuffOvrdInfo { id = EBuffId.basebf_atkOffset, ovrdVal = data.baseAtkOffset, ovrdDuration= 999f });
            buildCardTypeInfo.buffInfos.Add(new FBuffOvrdInfo { id = EBuffId.basebf_atkRangeOffset, ovrdVal = data.rangeOffset, ovrdDuration = 999f});
        }
        UIManager.Instance.UIBuildPanel?.RefreshPanel();
    }
}

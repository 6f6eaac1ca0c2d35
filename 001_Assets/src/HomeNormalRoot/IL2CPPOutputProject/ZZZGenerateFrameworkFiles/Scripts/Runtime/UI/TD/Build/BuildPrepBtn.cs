/*
 * Turns a card, a card-type record or any other value whose text parses as a prop id into a build
 * button showing that prop's portrait, price, level badge, stack count and buff icons. SetupBtn
 * first works out whether the id is unlocked, then hands off to SetupBtnUnlock, which draws
 * everything. SetupBtnUnlock runs SetSkin, which ends by calling SetSkinSize to fit the Spine
 * portrait into the slot. The bUnlocked value decides whether the button is dimmed, whether it can
 * be used and whether a detail panel opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class BuildPrepBtn : PropBtn
{
    protected bool bUnlocked = true;
    
    [HideInInspector]
    public FCardInfo inCard;
    public FCardTypeInfo inCardTypeInfo;
    public RectTransform buildPrepBtn;
    public RectTransform btnImg;
    public SkeletonGraphic skeleImgSkeletonGraphic;
    public RectTransform lvImg, lvImgLv;
    public RectTransform cost;
    public Text costTextText;
    public RectTransform buff, buffBuff0, buffBuff0Text,buffBuff01,buffBuff01Text,
        buffBuff02,buffBuff02Text,buffBuff03,buffBuff03Text;
    public Text remainText;
    public RectTransform detailPanelName, detailPanelInfo;
    public RectTransform detailPanelProperties,
        detailPanelPropertiesHp,propertiesHpVal,
        detailPanelPropertiesHeal,propertiesHealVal,
        detailPanelPropertiesAtkSpd,propertiesAtkSpdVal,
        detailPanelPropertiesDmg,propertiesDmgVal,
        detailPanelPropertiesDef,propertiesDefVal,
        detailPanelPropertiesMdmg,propertiesMdmgVal,
        detailPanelPropertiesMdef,propertiesMdefVal,
        detailPanelPropertiesRange,propertiesRangeVal;

    public bool showBuff = true;

    public override void SetupBtn(object obj)
    {
        if (obj is FCardInfo)//generate from loadout UI
        {
            inCard = obj as FCardInfo; 
            id = inCard.id;
            inCardTypeInfo = new FCardTypeInfo(id);
        }else if (obj is FCardTypeInfo)//Generate from Card rework manager
        {
            inCardTypeInfo = obj as FCardTypeInfo; 
            id = inCardTypeInfo.id;
            inCard = new FCardInfo(id);
        }
        else//TD freetower
        {
            Enum.TryParse(obj.ToString(), out id);
        }
        // True if any listed source contains the id. Since && binds tighter than ||, installation
        // ids count only when their own bUnlock flag is set. An id missing from the installation
        // table counts as unlocked when PropManager.IsItem is true for it.
        bUnlocked =  TeamManager.Instance.GetAllCard().Contains(id) ||
                 MissionManager.Instance.UnlockedEnemyList.Contains(id)||
                CraftManager.Instance.UnlockedBtSvList.Contains(id) || 
                NpcManager.Instance.UnlockedNPC.Contains(id) ||
                     (CraftManager.Instance.InstallationDatasDict.ContainsKey(id) && CraftManager.Instance.InstallationDatasDict[id].bUnlock) ||
                     !CraftManager.Instance.InstallationDatasDict.ContainsKey(id) && PropManager.IsItem(id) ;
        // SetupBtnUnlock works out inCard, inCardTypeInfo and id again by itself, so calling it on
        // its own keeps the current bUnlocked value.
        SetupBtnUnlock(obj);
    }

    /// <summary>
    /// set up the prefab's display
    /// </summary>
    /// <param name="obj"></param>
    public void SetupBtnUnlock(object obj)
    {
        if (obj is FCardInfo)//generate from loadout UI
        {
            inCard = obj as FCardInfo; 
            id = inCard.id;
            inCardTypeInfo = new FCardTypeInfo(id);
        }else if (obj is FCardTypeInfo)//Generate from Card rework manager
        {
            inCardTypeInfo = obj as FCardTypeInfo; 
            id = inCardTypeInfo.id;
            inCard = new FCardInfo(id);
        }
        else//TD freetower
        {
            Enum.TryParse(obj.ToString(), out id);
        }
        base.SetupBtn(obj);

        ETeamId team = TeamManager.Instance.GetTeamByCard(id);
        if (team != ETeamId.none && TeamManager.Instance.TeamInfoDict.TryGetValue(team, out TeamManager.FTeamInfo teamInfo))
        {
            SetSkin(teamInfo.currentSkin);
        }
        else
        {
            SetSkin();
        }
        // Major and minor buildings take the frame sprite at their rarity index. Everything else,
        // including every id when there is no GameManager, uses fixed slot 3.
        if (GameManager.Instance && (PropManager.IsMajorBd(id) || PropManager.IsMinorBd(id)))
        {
            int rarity = PropManager.GetRarity(id);
            image.sprite = optImgList[rarity];
        }else
        {
            image.sprite = optImgList[3];
        }
        if (costTextText && prop)
            costTextText.text = inCard == null ? bUnlocked ? prop.GetPrice().ToString() :"": inCard.GetCardPrice().ToString();
        LevelComponent levelComponent = prop.GetComponent<LevelComponent>();
        // If the prop has no level data of its own, the badge uses the first related prop whose
        // LevelComponent has level infos.
        if (!levelComponent || levelComponent.levelInfos.Count <= 0)
        {//force set up levelcomponent
            foreach (EPropId propId in prop.relatedProp)
            {
                Prop p = PropManager.GetProp(propId);
                if (p.GetComponent<LevelComponent>() && p.GetComponent<LevelComponent>().levelInfos.Count > 0)
                {
                    levelComponent = p.GetComponent<LevelComponent>();
                    break;
                }
            }
        }
        // The badge needs a level above 0 and a sprite at that index; level 2 needs at least 3
        // lvSprites. This check reads remainText before the next block may hide it.
        if (levelComponent && levelComponent.currentLv > 0 && TeamManager.Instance.lvSprites.Count > levelComponent.currentLv && !remainText.gameObject.activeSelf)
        {
            
            lvImg.GetChild(0).GetComponent<Image>().sprite = TeamManager.Instance.lvSprites[levelComponent.currentLv];
            lvImg.gameObject.SetActive(true);
        }
        else
        {
            lvImg.gameObject.SetActive(false);
        }

        // The stack count shows only when it is above 1. A count of 1 or less hides the label
        // instead.
        if (remainText.gameObject.activeSelf)
        {
            if (inCardTypeInfo.getCount > 1)
            {
                remainText.text = inCardTypeInfo.getCount.ToString();
            }
            else
            {
                remainText.gameObject.SetActive(false);
            }
        }

        if (bUnlocked)
        {
            image.color = Color.white;
            btnImage.color = Color.white;
            skeleImgSkeletonGraphic.color = Color.white;
        }
        else
        {
            // Locked buttons are dimmed, and clearing detailPanel stops any detail panel from
            // opening for them.
            image.color = new Color(0.2f, 0.2f, 0.2f);
            btnImage.color = new Color(0.2f, 0.2f, 0.2f);
            skeleImgSkeletonGraphic.color = new Color(0.1f,0.1f,0.1f);
            detailPanel = null;
        }
        
        //buff
        buff.DeactivateAllChild();
        // Buff entries are tallied per id before display. For example, [A, A, B] gives A:2 and
        // B:1. Slot 0 then shows A's icon with "2" and its first child active, and slot 1 shows B
        // with that child hidden.
        if (showBuff && BuildManager.Instance.GetCardTypeInfo(id, out FCardTypeInfo cardTypeInfo))
        {
            Dictionary<EBuffId, int> dict = new Dictionary<EBuffId, int>();
            for (int i = 0; i < cardTypeInfo.buffInfos.Count; i++)
            {
                dict.AddOrDiscard(cardTypeInfo.buffInfos[i].id, 0);
                dict[cardTypeInfo.buffInfos[i].id]++;
            }

            int index = 0;
            foreach (KeyValuePair<EBuffId,int> keyValuePair in dict)
            {
                // Once there are more distinct buffs than child slots, the method ends and the
                // rest go unshown.
                if (buff.childCount <= index)
                {
                    return;
                }
                // Buffs with no icon are skipped and don't use up a slot.
                if (BuffManager.Instance.GetBuffById(keyValuePair.Key).icon)
                {
                    buff.GetChild(index).GetComponent<Image>().sprite = BuffManager.Instance.GetBuffById(keyValuePair.Key)
                        .icon;
                    Text buffText = buff.GetChild(index).GetComponentInChildren<Text>(true);
                    buffText.text = keyValuePair.Value.ToString();
                    buff.GetChild(index).GetChild(0).gameObject.SetActive(keyValuePair.Value > 1);
                    buff.GetChild(index).gameObject.SetActive(true);
                    index++;
                }
            }
        }

    }

    /// <summary>
    /// Picks the portrait source in this order. A prop with its own skeleton, unless it is a
    /// building buff, uses that skeleton; torches switch to their asset for the current stage when
    /// one is set. A CraftBarrack borrows the skeleton of the first prop in its PropTimeNumDict.
    /// Any other prop falls back to the static btnImage. An empty name means the chosen skeleton's
    /// initial skin.
    /// </summary>
    public void SetSkin(string name="")
    {
        btnImage.gameObject.SetActive(false);
        skeleImgSkeletonGraphic.gameObject.SetActive(true);
        if (prop.skeleAnim && !PropManager.IsBuildingBuff(id))
        {
            skeleImgSkeletonGraphic.skeletonDataAsset = prop.skeleAnim.skeletonDataAsset;
            if (PropManager.IsTorch(id) && prop.GetComponent<Torch>().stageSkeletonAsset.TryGetValue(
                    GameManager.Instance.SceneManager_TD.thisStage, out SkeletonDataAsset value))
            {
                skeleImgSkeletonGraphic.skeletonDataAsset = value;
            }
            if (string.IsNullOrEmpty(name))
            {
                name = prop.skeleAnim.initialSkinName;
            }
        }else if (prop.GetComponent<CraftBarrack>())
        {
            Prop p = PropManager.GetProp(prop.GetComponent<CraftBarrack>().PropTimeNumDict.First().Key);
            skeleImgSkeletonGraphic.skeletonDataAsset = p.skeleAnim.skeletonDataAsset;
            if (string.IsNullOrEmpty(name))
            {
                name = p.skeleAnim.initialSkinName;
            }
        }
        else
        {
            btnImage.gameObject.SetActive(true);
            skeleImgSkeletonGraphic.gameObject.SetActive(false);
        }

        skeleImgSkeletonGraphic.initialSkinName = name;
        // Clear followed by Initialize(true) rebuilds the graphic so the new data asset and skin
        // take effect.
        skeleImgSkeletonGraphic.Clear();
        skeleImgSkeletonGraphic.Initialize(true);
        SetSkinSize(45f, 0.5f);
    }
    /// <summary>
    /// Scales the portrait so its longer side equals size, then shifts it by its pivot offset. For
    /// example, bounds of 90x60 with size 45 give a ratio of 0.5, or 45x30 once scaled. With pivot
    /// (0.5, 0) and yPosRelative 0.5, anchoredPosition becomes (0, -15). An inactive portrait is
    /// left as is.
    /// </summary>
    public void SetSkinSize(float size, float yPosRelative)
    {
        if (!skeleImgSkeletonGraphic.gameObject.activeSelf)
        {
            return;
        }
        // The graphic stays disabled while its rect is fitted to the skeleton bounds, and turns
        // back on one frame later.
        skeleImgSkeletonGraphic.enabled = false;
        skeleImgSkeletonGraphic.MatchRectTransformWithBounds();
        float sizeRatio = skeleImgSkeletonGraphic.rectTransform.sizeDelta.x > skeleImgSkeletonGraphic.rectTransform.sizeDelta.y
            ? size / skeleImgSkeletonGraphic.rectTransform.sizeDelta.x
            : size / skeleImgSkeletonGraphic.rectTransform.sizeDelta.y;  
        skeleImgSkeletonGraphic.rectTransform.localScale = Vector3.one * sizeRatio;
        skeleImgSkeletonGraphic.rectTransform.anchoredPosition = new Vector2(
            skeleImgSkeletonGraphic.rectTransform.sizeDelta.x * sizeRatio *
            (skeleImgSkeletonGraphic.rectTransform.pivot.x - 0.5f),
            skeleImgSkeletonGraphic.rectTransform.sizeDelta.y * sizeRatio *
            (skeleImgSkeletonGraphic.rectTransform.pivot.y - yPosRelative));
        UpdateEx.NextFrameRun(()=>
            {
                skeleImgSkeletonGraphic.enabled = true;
            }
        );
    }
    /// <summary>
    /// A locked button never opens a detail panel, whatever the base class returns.
    /// </summary>
    public override bool SetupDetailPanel()
    {
        return bUnlocked && base.SetupDetailPanel();
    }
    public override bool IsInteractable()
    {
        return bUnlocked;
    }
}

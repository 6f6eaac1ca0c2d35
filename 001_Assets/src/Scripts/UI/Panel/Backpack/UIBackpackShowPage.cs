/*
 * Builds the backpack skin page from a list of server items. Init groups each item's skin under
 * its team, fills one team row per group, then selects a starting skin. A selection, whether from
 * Init or from a portrait click routed back to OnCardSelected, highlights the skin in every row
 * and records it in _lastSkinId. It also enables confirm only when the skin differs from the
 * team's current skin, and reloads that team's card preview. Confirm stores the selected skin
 * through SaveTeamSkin and refreshes each row's used marker.
 */
using System;
using System.Collections.Generic;
using Builtin.Common.Framework;
using Extensions;
using Framework.Factory;
using Framework.Language;
using UnityEngine;
using UnityEngine.UI;

public class UIBackpackShowPage : MonoBehaviour
{
    public VerticalLayoutGroup verticalLayoutGroup;
    
    public Transform scrollCardPanel;
    
    public Button confirmBtn;
    
    
    /// <summary>
    /// Rebuilt on each Init; its entry count decides how many team rows are filled.
    /// </summary>
    private Dictionary<ETeamId, List<ETeamSkin>> _teamSkinDict = new Dictionary<ETeamId, List<ETeamSkin>>();
    private List<UIBackpackTeamItem> _teamItemList = new List<UIBackpackTeamItem>();

    /// <summary>
    /// Lets the first OnCardSelected call run the full refresh even when the skin equals
    /// _lastSkinId.
    /// </summary>
    private bool _first = true;
    /// <summary>
    /// Kept across Init calls, so reopening the page restores the previous selection instead of
    /// deriving one from the first item.
    /// </summary>
    private ETeamSkin? _lastSkinId = null;
    public void Init(List<ServerItem> itemList)
    {
        var initSkinId = ETeamSkin.warMaster_i;
        // With no previous selection and an empty list, Init returns before touching any UI.
        if ((_lastSkinId is null) == true)
        {
            if (itemList.Count <= 0)
            {
                return;
            }
            
            var firstItem = itemList[0];
            
            // A team key maps to its base skin by multiplying by 100, e.g. team key 3 gives skin
            // value 300; any other key is taken as the skin value directly.
            if (firstItem.KeyIs<ETeamId>())
            {
                initSkinId = (ETeamSkin)((int)firstItem.Key * 100);
                
            }
            else
            {
                initSkinId = (ETeamSkin)firstItem.Key;
            }
        }
        else
        {
            initSkinId = (ETeamSkin)_lastSkinId;
        }

        RedNoteBehaviour bindedRedNoteBehaviour = null;
        
        _teamSkinDict.Clear();
        _teamItemList.Clear();
        
        // Removing first keeps repeated Init calls from stacking confirm handlers.
        confirmBtn.onClick.RemoveAllListeners();
        confirmBtn.onClick.AddListener(OnConfirmBtnClick);

        for (var i = 0; i < itemList.Count; i++)
        {
            var item = itemList[i];
            if ((item is null) == true)
            {
                continue;
            }

            ETeamSkin teamSkin;
            ETeamId teamId;

            // Same key rule as above; for a skin key, the team is derived from the skin.
            if (item.KeyIs<ETeamId>() == true)
            {
                teamSkin = (ETeamSkin)((int)item.Key * 100);
                teamId = (ETeamId)item.Key;
            }
            else
            {
                teamSkin = (ETeamSkin)item.Key;
                teamId = teamSkin.ToTeamId();
            }
            
            // Duplicate skins for a team are appended, not merged.
            if (_teamSkinDict.TryGetValue(teamId, out var skinList))
            {
                skinList.Add(teamSkin);
            }
            else
            {
                List<ETeamSkin> tmpSkin = new List<ETeamSkin>() {teamSkin};
                _teamSkinDict.Add(teamId, tmpSkin);
            }
        }
        
        verticalLayoutGroup.transform.DeactivateAllChild();

        int count = 0;
        foreach (var pair in _teamSkinDict)
        {
            // count is incremented before the comparison below, so only the last team passes true
            // for hideLine; with 3 teams, the third row sees count 3.
            var item = verticalLayoutGroup.transform.EasyGet<UIBackpackTeamItem>(count++);
            
            if ((bool)item)
            {
                item.InitItem(pair.Value, OnCardSelected, count == _teamSkinDict.Count);
                
                _teamItemList.Add(item);
                
                // Only the first row whose first portrait has a redDot RedNoteBehaviour gets
                // bound; it is handed to the initial selection so that dot is cleared.
                if((bool)bindedRedNoteBehaviour == false && item.skinGroup.transform.GetChild(0).Find("redDot")?.TryGetComponent<RedNoteBehaviour>(out bindedRedNoteBehaviour) == true)
                    continue;
            }
        }
        
        // Layout is rebuilt now so the freshly filled rows are positioned before the selection
        // refresh.
        transform.rectTransform().ForceChildLayoutUpdates();
        
        OnCardSelected(initSkinId, bindedRedNoteBehaviour);
    }

    private void OnConfirmBtnClick()
    {
        // _lastSkinId holds the skin currently shown as selected, set by the selection Init makes.
        SaveTeamSkin(_lastSkinId!.Value);
    }

    private void SaveTeamSkin(ETeamSkin skinId)
    {
        ETeamId teamId = skinId.ToTeamId();

        var teamInfo = TeamManager.Instance.TeamInfoDict;
        
        var skin = skinId.ToSkinString();

        // Only a skin listed in the team's skinList is stored and saved; otherwise nothing is
        // saved, but the used markers are still refreshed.
        if(teamInfo.TryGetValue(teamId, out var info) == true && 
            info.skinList.Contains(skin) == true)
        {
            info.currentSkin = skin;
            GameManager.Instance.SaveTeamInfo();
        }

        for (var i = 0; i < _teamItemList.Count; i++)
        {
            _teamItemList[i].UpdateUsed();
        }
    }

    private void OnCardSelected(ETeamSkin skinId, RedNoteBehaviour behaviour)
    {
        ETeamId teamId = skinId.ToTeamId();

        // A team missing from TeamInfoDict leaves the selection, confirm button and cards
        // unchanged.
        if (TeamManager.Instance.TeamInfoDict.ContainsKey(teamId) == false)
        {
            return;
        }
            
        confirmBtn.interactable = TeamManager.Instance.TeamInfoDict[teamId].currentSkin != skinId.ToSkinString(); 

        // The confirm label is faded to half alpha while the button is disabled.
        confirmBtn.transform.GetChild(0).GetComponent<Text>().SetAlpha(confirmBtn.interactable == true ? 1.0f : 0.5f);

        // The red dot is cleared on every click, including reselecting the same skin.
        if (behaviour != null)
            SingletonClass<RedNoteMgr>.instance.SetNotifyKeyValue(behaviour.notifyDesc, false);

        // Reselecting the current skin stops here, after the confirm state and red dot are
        // updated.
        if (_lastSkinId == skinId && _first == false)
        {
            return;
        }
        
        _first = false;
        
        for (int i = 0; i < _teamItemList.Count; i++)
        {
            _teamItemList[i].SetSelect(skinId);
        }
        
        _lastSkinId = skinId;
        
        var skin = skinId.ToSkinString();
        
        // Each preset card fills the next slot in child order, with the selected skin, no outline
        // and no click handlers.
        int count = 0;
        for (int i = 0; i < TeamManager.Instance.TeamPresetDict[teamId].cards.Count; i++)
        {
            var cardData = TeamManager.Instance.TeamPresetDict[teamId].cards[i];
            var card = scrollCardPanel.transform.GetChild(count).GetComponent<BuildPrepBtn>();
            card.SetupBtn(cardData);
            card.GetComponent<Outline>().OutlineWidth = 0;
            card.SetSkin(skin);
            card.onClick.RemoveAllListeners();
            ++count;
        }
        
        // The child right after the last card holds a SkillPrepBtn, which is hidden.
        scrollCardPanel.transform.GetChild(count).GetChild(0).GetComponent<SkillPrepBtn>().gameObject.SetActive(value: false);
    }
    
}

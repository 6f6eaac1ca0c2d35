/*
 * Shows one team row on the backpack page. InitItem takes that team's skins, sets the team name
 * with a suffix when the player lacks the team, and fills up to three portrait slots. Each slot is
 * wired to report its skin and red-dot behaviour to the page's callback. The page then calls
 * SetSelect to highlight the chosen skin and UpdateUsed to mark the portrait matching the team's
 * current skin in TeamManager. _skinList and _teamPortraits are filled in step, so index i in one
 * matches index i in the other for visible portraits.
 */
using System;
using System.Collections.Generic;
using Framework.Factory;
using Framework.Language;
using UnityEngine;
using UnityEngine.UI;

public class UIBackpackTeamItem : MonoBehaviour
{
    public Text teamName;

    public GridLayoutGroup skinGroup;

    public Image line;
    
    [SerializeField]
    private ETeamId _teamId = ETeamId.none;
    [SerializeField]
    private List<ETeamSkin> _skinList = new List<ETeamSkin>();
    /// <summary>
    /// Portraits set up by the last InitItem, in skin order.
    /// </summary>
    private List<TeamPortrait> _teamPortraits = new List<TeamPortrait>();

    public void InitItem(List<ETeamSkin> skinList, Action<ETeamSkin, RedNoteBehaviour> clickCallBack,
        bool hideLine = false)
    {
        // A null or empty list leaves the row's previous state untouched.
        if (skinList == null || skinList.Count <= 0)
        {
            return;
        }

        // Stores a reference to the caller's list, not a copy.
        _skinList = skinList;
        
        _teamPortraits.Clear();
        // The team is taken from the first skin.
        _teamId = skinList[0].ToTeamId();

        // A team the player lacks gets a smaller coloured suffix, localized from key
        // UI/Team/Level0.
        var used = SdkManager.Player.Exist(_teamId);

        if(used == true)
        {
            teamName.text = _teamId.GetTranslatedName();
        }
        else
        {
            teamName.text = $"{_teamId.GetTranslatedName()} <size=16><color=#B7E451>({Lang.TF("UI/Team/Level0","未获得")})</color></size>";
        }
        skinGroup.transform.DeactivateAllChild();

        int skinCount = skinList.Count;
        // Exactly three slots are processed, so skins past the third are not shown. Unused slots
        // are disabled and scaled to zero rather than deactivated, so they keep their grid cells.
        for (int i = 0; i < 3; i++)
        {
            var teamPortrait = skinGroup.transform.EasyGet<TeamPortrait>(i);
            
            if ((bool)teamPortrait)
            {
                bool visible = i < skinCount;

                teamPortrait.enabled = visible;
                teamPortrait.transform.localScale = visible == true ? Vector3.one : Vector3.zero;
                
                if (!visible)
                {
                    continue;
                }
                
                InitTeamPortrait(teamPortrait, skinList[i], clickCallBack);
                
                _teamPortraits.Add(teamPortrait);
            }

           
        }

        // Marks the currently used skin as soon as the row is built.
        UpdateUsed();
    }

    public void SetSelect(ETeamSkin skinId)
    {
        for (var i = 0; i < _skinList.Count; i++)
        {
            var teamPortrait = _teamPortraits[i];
            if ((bool)teamPortrait)
            {
                // The selected portrait shows its selectedImg and a tinted name; the others revert
                // to white.
                var bSelect = _skinList[i] == skinId;
                teamPortrait.selectedImg.gameObject.SetActive(bSelect);
                teamPortrait.nameTxt.color = bSelect ? new Color(0.854902f, 0.9098039f, 0.3215686f) : Color.white;
            }
        }
    }

    public void UpdateUsed()
    {
        for (var i = 0; i < _skinList.Count; i++)
        {
            var teamPortrait = _teamPortraits[i];
            
            if ((bool)teamPortrait)
            {
                // A child named used is shown only on the portrait whose skin string equals the
                // team's current skin; without team info, all are hidden.
                var usedObj = teamPortrait.transform.Find("used");
                if ((bool)usedObj)
                {
                    if (TeamManager.Instance.TeamInfoDict.ContainsKey(_teamId))
                    {
                        usedObj.gameObject.SetActive(
                            TeamManager.Instance.TeamInfoDict[_teamId].currentSkin == _skinList[i].ToSkinString());
                    }
                    else
                    {
                        usedObj.gameObject.SetActive(false);
                    }
                }
            }

        }
    }

    private void InitTeamPortrait(TeamPortrait teamPortrait, ETeamSkin teamSkin, Action<ETeamSkin, RedNoteBehaviour> clickCallBack)
    {
        if ((bool)teamPortrait)
        {
            teamPortrait.nameTxt.text = teamSkin.GetTranslatedName();
            var redDotBtn = teamPortrait.transform.Find("redDot");
            RedNoteBehaviour behaviour = null;
            // The red dot is keyed by team and skin; behaviour stays null when the dot is absent
            // and is passed to the callback as null.
            if ((bool)redDotBtn && redDotBtn.TryGetComponent<RedNoteBehaviour>(out behaviour))
            {
                behaviour.SetNotifyType(RedNoteNotify.BackpackSkin, (ulong)teamSkin.ToTeamId(), (ulong)teamSkin);
            }

            // Image and click are set only from the preset entry with a matching skin, so a skin
            // without an entry keeps its old image and listener.
            var resourceSkins = TeamManager.Instance.TeamPresetDict[teamSkin.ToTeamId()].skinList;

            for (int i = 0; i < resourceSkins.Count; i++)
    
            {
                if (resourceSkins[i].skin == teamSkin)
                {
                    teamPortrait.maskImage.sprite = resourceSkins[i].img;
                    if (teamPortrait.maskImage.TryGetComponent<Button>(out var btm))
                    {
                        btm.onClick.RemoveAllListeners();
                        // The lambda captures this portrait's skin and red-dot behaviour for the
                        // callback.
                        btm.onClick.AddListener(() =>
                        {
                            clickCallBack?.Invoke(teamSkin, behaviour);
                        });
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        _teamPortraits.Clear();
        _skinList.Clear();
    }
}

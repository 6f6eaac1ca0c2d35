/*
 * Shows one requirement in a list, in one of two modes. An item requirement (FItemStatus) is drawn
 * with its owned-over-needed count and translated prop name. A team (ETeamId) is drawn with the
 * team preset image and localized team name. SetupBtn picks the mode from the argument type and
 * records a team in _teamId, which GetComps reads to choose the team icon path; any other argument
 * type leaves the button untouched.
 */
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class ItemBtn : PropBtn
{
    /// <summary>
    /// Null in item mode; holds the team while a team is shown.
    /// </summary>
    private ETeamId? _teamId;
    
    private Color btnOrgCol;
    private Text numText;
    private Text nameText;
    /// <summary>
    /// Finds the "num" child text on first use, so callers can read it before GetComps has run.
    /// </summary>
    public Text vNumText
    {
        get
        {
            if (!numText) {
                numText = transform.Find("num")?.GetComponentInChildren<Text>(true);
            }

            return numText;
        }
    }  

    public override void GetComps()
    {
        base.GetComps();
        
        if (!numText) {
            numText = transform.Find("num")?.GetComponentInChildren<Text>(true);
        }

        if (!nameText) {
            nameText = transform.Find("name")?.GetComponentInChildren<Text>(true);
        }

        if (_teamId != null)
        {
            btnImage.sprite = TeamManager.Instance.TeamPresetDict[_teamId.Value].img;
            btnImage?.gameObject.SetActive(true);

            if (numText != null)
            {
                numText.text = string.Empty;
            }
        }
        else
        {
            // The panel colour is captured only while btnOrgCol still equals default Color().
            if (btnOrgCol == new Color())
            {
                btnOrgCol = image.color;
            }

            btnImage?.gameObject.SetActive(true);
        }
    }

    public override void SetupBtn(object obj)
    {
        // Cleared first so that a previous team setup does not carry over into an item setup.
        _teamId = null;

        if (obj is FItemStatus requirement)
        {
            id = requirement.id;
            
            base.SetupBtn(obj);
            
            // Owned amount divided by required amount, with bird food read from ItemManager and
            // other ids from the player record. For example, 3 owned out of 5 needed gives 0.6,
            // which is drawn in red as "3/5".
            var completionRatio =
                (id == EPropId.misc_birdfood ? ItemManager.birdFood.Value : SdkManager.Player.GetValue(requirement.id)) / (float)requirement.num;
            //控制文字显示
            switch (requirement.bShowRequirement)
            {
                case FItemStatus.EShowRequirementMethod.CurrentDivideTotal:
                    numText.color = completionRatio >= 1
                        ? new Color(0.6f, 0.9f, 0.6f)
                        : new Color(0.9f, 0.6f, 0.6f);
                    numText.text = ((id == EPropId.misc_birdfood) ? ItemManager.birdFood.Value : SdkManager.Player.GetValue(requirement.id)) + "/" + requirement.num;
                    break;
                case FItemStatus.EShowRequirementMethod.Current:
                    // In this mode the text shows only the needed amount, coloured red while it is
                    // not met.
                    numText.color = completionRatio >= 1 ? Color.white : Color.red;
                    numText.text = requirement.num.ToString();
                    break;
                case FItemStatus.EShowRequirementMethod.None:
                default:
                    numText.text = requirement.num.ToString();
                    numText.color = Color.white;
                    break;
            }
            
            SetPropName(requirement);

            gameObject.SetActive(true);
        }
        else if (obj is ETeamId requirementForTeam)
        {
            _teamId = requirementForTeam;

            base.SetupBtn(obj);

            SetTeamName(requirementForTeam);

            gameObject.SetActive(true);
        }
    }

    private void SetTeamName(ETeamId teamId)
    {
        if (nameText)
        {
            // The translation key is the ETeamId type name, a slash, then the team value.
            nameText.text = I2.Loc.LocalizationManager.GetTranslation(ETranslateType.ETeamId.ToString() + "/" + teamId);
        }
    }

    private void SetPropName(FItemStatus itemStatus)
    {
        if (nameText)
        {
            var prop = PropManager.GetProp(itemStatus.id);
            nameText.text = prop.GetTranslatedName();
        }
    }
}

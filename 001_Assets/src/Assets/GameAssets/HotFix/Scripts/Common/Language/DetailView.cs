/*
 * Fills a detail panel with a title and description, plus one stat row for each key found in the
 * detail's props, each row shown only when its key is present.
 */
using UnityEngine;
using UnityEngine.UI;

public class DetailView : BaseMonoBehaviour
{
    public DetailController controller;

    public Text layoutTitleTxt;
    public Text layoutInfoTxt;

    public RectTransform layoutDebug;

    public RectTransform propertiesHp;
    public Text hpValTxt;

    public RectTransform propertiesHeal;
    public Text healValTxt;

    public RectTransform propertiesAtkSpd;
    public Text atkSpdValTxt;

    public RectTransform propertiesDmg;
    public Text dmgValTxt;

    public RectTransform propertiesDef;
    public Text defValTxt;

    public RectTransform propertiesMdmg;
    public Text mdmgValTxt;

    public RectTransform propertiesMdef;
    public Text mdefValTxt;

    public RectTransform propertiesRange;
    public Text rangeValTxt;

    /// <summary>
    /// Reads detail.name, detail.info and a props dictionary keyed by stat name, whose string
    /// values go straight into the row texts.
    /// </summary>
    public void SetDetail(Detail detail)
    {
        layoutTitleTxt.text = detail.name;
        layoutInfoTxt.text = detail.info;

        if (detail.props != null)
        {
            // TryGetValue both decides whether the row is visible and sets val. On a missing key
            // val is null, and that null is written to the hidden row's text.
            propertiesHp.gameObject.SetActive(detail.props.TryGetValue("hp", out var val));
            hpValTxt.text = val;

            propertiesHeal.gameObject.SetActive(detail.props.TryGetValue("heal", out val));
            healValTxt.text = val;
            
            propertiesAtkSpd.gameObject.SetActive(detail.props.TryGetValue("atkSpd", out val));
            atkSpdValTxt.text = val;
            
            propertiesDmg.gameObject.SetActive(detail.props.TryGetValue("dmg", out val));
            dmgValTxt.text = val;
            
            propertiesDef.gameObject.SetActive(detail.props.TryGetValue("def", out val));
            defValTxt.text = val;
            
            propertiesMdef.gameObject.SetActive(detail.props.TryGetValue("mdef", out val));
            mdefValTxt.text = val;
            
            propertiesRange.gameObject.SetActive(detail.props.TryGetValue("range", out val));
            rangeValTxt.text = val;
        }
        else
        {
            // With no props the stat rows are hidden, and their value texts keep whatever the
            // previous detail left there.
            propertiesHp.gameObject.SetActive(false);
            propertiesHeal.gameObject.SetActive(false);
            propertiesAtkSpd.gameObject.SetActive(false);
            propertiesDmg.gameObject.SetActive(false);
            propertiesDef.gameObject.SetActive(false);
            propertiesMdef.gameObject.SetActive(false);
            propertiesRange.gameObject.SetActive(false);
        }
    }
}

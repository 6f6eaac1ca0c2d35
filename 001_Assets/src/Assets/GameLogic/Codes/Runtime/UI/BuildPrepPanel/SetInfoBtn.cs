/*
 * A click-mode button for one treasure buff. It finds the treasure set that contains that buff and
 * lists the set's members in the detail panel, highlighting the ones already owned along with this
 * one. It also shows the name, info and icon of the set's effect buff.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SetInfoBtn : PropBtn
{
    private EBuffId buffId = EBuffId.none;
    BuffManager.TreasureSet set;

    protected override void Awake()
    {
        base.Awake();
        // Forcing click mode makes clicks toggle the panel and makes the pass mask close it.
        bClickShow = true;
    }

    public override void SetupBtn(object obj)
    {
        base.SetupBtn(obj);
        // obj is parsed by name. If parsing fails, buffId gets the enum's default value.
        System.Enum.TryParse(obj.ToString(), out buffId);
        // If several sets contain the buff, the last one wins. If none does, set keeps its
        // previous value.
        foreach (var treasureSet in BuffManager.Instance.TreasureSets)
        {
            if (treasureSet.contains.Contains(buffId))
                set = treasureSet;
        }
    }

    public override bool SetupDetailPanel()
    {
        if (set != null)
        {
            var i = 0;

            var cont = detailPanel.FindDeepChild("content");
            cont.DeactivateAllChild();
            foreach (var buff in set.contains)
            {
                // No slots are spawned, so content must have at least as many children as the set
                // has buffs.
                var icon = cont.GetChild(i);

                icon.GetChild(0).GetComponent<Image>().sprite = BuffManager.Instance.GetBuffById(buff).icon;
                icon.GetChild(1).GetComponent<Text>().text = BuffManager.Instance.GetBuffById(buff).GetTranslatedName();
                // A highlighted entry gets a green tint and has its third child shown.
                if (BuffManager.Instance.OwnedTreasureBuff.Any(bf => bf.id == buff) || buffId == buff)
                {
                    icon.GetComponent<Image>().color = new Color(0.55f, 0.67f, 0.36f);
                    icon.GetChild(2).gameObject.SetActive(true);
                }
                else
                {
                    icon.GetComponent<Image>().color = new Color(0.84f, 0.81f, 0.77f);
                    icon.GetChild(2).gameObject.SetActive(false);
                }


                icon.gameObject.SetActive(true);

                i++;
            }

            var fBuff = BuffManager.Instance.GetBuffById(set.effect);
            detailPanel.FindDeepChild("name").GetComponent<Text>().text = fBuff.GetTranslatedName();
            detailPanel.FindDeepChild("info").GetComponent<Text>().text = fBuff.GetTranslatedInfo();
            detailPanel.FindDeepChild("img").GetComponent<Image>().sprite = fBuff.icon;
            return true;
        }


        return false;
    }


    protected override void SetDetailPanelActive(bool bActive)
    {
        SetDetailPanelActiveInternal(bActive);
    }
}

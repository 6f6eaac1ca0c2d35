/*
 * Shows an active curse as a button with its icon, and fills a detail panel with the curse's name
 * and description. The description ends with a line giving the waves left, built from the
 * localized "UI/Curse/waveDuration" format.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class CursePrepBtn : PropBtn
{
    protected Curse curse;

    public override void SetupBtn(object obj)
    {
        if (obj is Curse)
        {
            curse = (Curse)obj;
        }

        base.SetupBtn(obj);
        image.sprite = curse.icon;
    }

    public override bool SetupDetailPanel()
    {
        if(curse == null)
        {
            return false;
        }
        // Children are matched by exact name. Only "name" and "info" are filled, and every other
        // child is hidden.
        for (int i = 0; i < detailPanel.childCount; i++)
        {
            Transform child = detailPanel.GetChild(i);
            if (child.name == "name")
            {
                child.GetComponent<Text>().text = curse.GetName();
            }else if (child.name == "info")
            {
                string str = curse.GetInfo();
                str += "\n";
                str += string.Format(LocalizationManager.GetTranslation("UI/Curse/waveDuration"), curse.waveRemain);
                child.GetComponent<Text>().text = str;
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }

        return true;
    }

    protected override void SetDetailPanelActive(bool bActive)
    {
        SetDetailPanelActiveInternal(bActive);
    }
}

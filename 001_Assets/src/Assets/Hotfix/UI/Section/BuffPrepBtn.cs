/*
 * Sets up a button from a buff id, an override info or a buff object, showing the buff's icon and
 * remaining count, and fills a detail panel with its translated name and info. SetupBtn must run
 * first, because it sets buffId, buff and buffInfo, which SetupDetailPanel reads.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using DG.Tweening;
using System;

public class BuffPrepBtn : PropBtn
{
    protected EBuffId buffId;
    protected FBuffOvrdInfo buffInfo;
    protected FBuff buff;
    protected Text countDurationTxt;

    public override void SetupBtn(object obj)
    {
        // If obj's text is not a valid enum name, TryParse sets buffId to the enum's default
        // value.
        Enum.TryParse(obj.ToString(), out buffId);
        if(buffId == EBuffId.none)
        {
            // Only an override info or a buff object can supply the id here; any other input
            // leaves buff unchanged.
            if(obj is FBuffOvrdInfo)
            {
                buffInfo = (FBuffOvrdInfo)obj;
                Enum.TryParse(buffInfo.id.ToString(), out buffId);
                buff = BuffManager.Instance.GetBuffById(buffId);
            }
            else if(obj is FBuff)
            {
                buff = (FBuff)obj;
                Enum.TryParse(buff.id.ToString(), out buffId);
            }
        }
        else
        {
            buff = BuffManager.Instance.GetBuffById(buffId);
        }

        base.SetupBtn(obj);
        if (BuffManager.Instance.GetBuffById(buffId) != null)
            image.sprite = BuffManager.Instance.GetBuffById(buffId).icon;

        // The "count" child is looked up once and then cached.
        if(!countDurationTxt)
            countDurationTxt = transform.FindDeepChild("count").GetComponent<Text>();
        // The counter shows only when countDuration is above zero; for example, 3 with activeCount
        // 1 shows 2.
        countDurationTxt.gameObject.SetActive(buff.countDuration > 0);
        if(buff.countDuration > 0)
            countDurationTxt.text = (buff.countDuration - buff.activeCount).ToString();
    }

    public override bool SetupDetailPanel()
    {
        // Returns false and leaves the panel untouched when no buff id was found.
        if (buffId == EBuffId.none)
            return false;

        for (int i = 0; i < detailPanel.childCount; ++i)
        {
            Transform child = detailPanel.GetChild(i);
            if (child.name == "name")
            {
                child.GetComponent<Text>().text = BuffManager.Instance.GetBuffById(buffId).GetTranslatedName();
            }
            else if (child.name == "info")
            {
                // A positive override value is set on a clone, not on the buff the manager
                // returns.
                if (buffInfo != null && buffInfo.ovrdVal > 0)
                {
                    FBuff buffClone = BuffManager.Instance.GetBuffById(buffId).Clone();
                    buffClone.val = buffInfo.ovrdVal;
                    child.GetComponent<Text>().text = buffClone.GetTranslatedInfo();
                }
                else
                    child.GetComponent<Text>().text = BuffManager.Instance.GetBuffById(buffId).GetTranslatedInfo();
            }
            else
            {
                // Every child other than name and info is hidden.
                child.gameObject.SetActive(false);
            }
        }
        return true;
    }
}

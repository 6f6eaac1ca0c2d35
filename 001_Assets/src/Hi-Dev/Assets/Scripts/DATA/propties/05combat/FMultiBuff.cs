/*
 * Defines a buff made of sub-buffs, each a full FBuff of its own. Clone copies the parent fields
 * and clones every sub-buff through that sub-buff's own virtual Clone, so sub-buffs keep their
 * derived type and are not shared between copies. The info text is one translated string, with the
 * parent's UI value and each sub-buff's value as format arguments. Without such a string, the text
 * is the sub-buffs' own info texts joined with commas.
 */
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using I2.Loc;

public class FMultiBuff : FBuff
{
    public List<FBuff> subBuffs = new List<FBuff>();
    /// <summary>
    /// Clone does not copy this cache, so a copy starts with an empty one.
    /// </summary>
    [HideInInspector]
    public List<FBuff> subBuffsCache = new List<FBuff>();
    [Tooltip("sub buffs won't be add to buffComp")]
    public bool subBuffPassValueOnly = false;

    /// <summary>
    /// fxList is not set here, so a copy gets the initializer's empty list, and beginWave and
    /// activeCount stay at 0.
    /// </summary>
    public override FBuff Clone()
    {
        var newBf = new FMultiBuff();

        // 遍历自己的成员 并复制一份给 new buff
        newBf.id = this.id;
        newBf.price = this.price;
        newBf.info = this.info;

        newBf.duration = this.duration;
        newBf.orgDuration = this.orgDuration;
        newBf.waveDuration = this.waveDuration;
        newBf.countDuration = this.countDuration;
        newBf.interval = this.interval;
        newBf.lastEffTime = this.lastEffTime;
        newBf.lastEffPos = this.lastEffPos;

        newBf.possibility = this.possibility;
        newBf.tags = this.tags?.ToList();
        newBf.val = this.val;
        newBf.modifyType = this.modifyType;

        newBf.bMerge = this.bMerge;

        newBf.stackType = this.stackType;

        newBf.stackByTag = this.stackByTag;

        newBf.distinguishSender = this.distinguishSender;
        newBf.distinguishSenderId = this.distinguishSenderId;

        newBf.senderFX = this.senderFX;
        newBf.recieverFX = this.recieverFX;


        newBf.icon = this.icon;

        newBf.reciverColor = this.reciverColor;

        newBf.atkProp = this.atkProp;

        newBf.hitInfo = this.hitInfo;
        newBf.bExistAfterDie = this.bExistAfterDie;
        newBf.subBuffPassValueOnly = this.subBuffPassValueOnly;

        foreach (var bf in this.subBuffs)
        {
            newBf.subBuffs.Add(bf.Clone());
        }


        newBf.modByParentBf = this.modByParentBf;
        newBf.durationModType = this.durationModType;
        newBf.valModType = this.valModType;

        return newBf;
    }

    public override string GetTranslatedInfo()
    {
        string value = LocalizationManager.GetTranslation(ETranslateType.Buff.ToString() + "/" + id.ToString() + "/" + ETranslateType.BuffInfo.ToString(), applyParameters: true) ?? this.info;

        // {0} is the parent's value and {i+1} is sub-buff i's. A parent add buff with val 5 and
        // one pctgAdd sub-buff with val 0.2 turn "Deals {0}, slows {1}%" into "Deals 5, slows
        // 20%".
        if (value != null && value != "")
        {
            string[] vals = new string[subBuffs.Count + 1];
            vals[0] = GetValueForUi();

            for (int i = 0; i < subBuffs.Count; i++)
            {
                FBuff subBf = subBuffs[i];
                vals[i + 1] = subBf.GetValueForUi();
            }

            value = string.Format(value, vals);
        }
        else
        {
            // Each sub-buff's info is appended with ", ", and the last separator is cut off, so
            // texts A and B give "A, B". A null start concatenates as empty.
            foreach (FBuff subBf in subBuffs)
            {
                value += subBf.GetTranslatedInfo();
                value += ", ";
            }

            value = value.Remove(value.Length - 2, 2);
        }


        return value;
    }
}

/*
 * Defines a buff as editable data: an id, how long it lasts (seconds, waves or counts), a value
 * and the way it changes a stat, how copies of the same buff stack, tags, effects and sub-value
 * modifiers. Runtime fields such as lastEffTime, fxList and hitInfo sit beside that data and are
 * hidden from the inspector. Fields marked ES3NonSerializable are kept out of ES3 save data; the
 * instance fields without that mark are id, beginWave and activeCount. Clone makes independent
 * copies, and GetTranslatedInfo builds UI text by filling in the number from GetValueForUi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;
using static BuildManager;
using I2.Loc;
using ArchieveHelper;

public class FBuff
{
    public enum Tag
    {
        none,
        slow,
        control,
        displacement,
        debuff,
        bossImmune,

        torchModeDbf,
    }

    public enum ModifyType
    {
        none,
        add,        // val = val + x
        pctgAdd,        // val = val + val*x
        pctgMultiply,       // val = val*(1+x)
        /// <summary>
        /// GetValueForUi shows substract as the negated val, so 5 is shown as -5.
        /// </summary>
        substract,
    }

    // 叠加规则
    public enum StackType
    {
        refreshDuration,    // 刷新持续时间  
        independent,    // 独立 
        discardOld, //丢弃旧的 
        discardSelf,      // 丢弃自己的
        addDuration,    // 增加持续时间
        keepBiggerVal,  // 保持较大的值 
        keepSmallerVal,  // 保持较小值
        keepLonger,
    }

    public enum SubValModType
    {
        none,  // 不修改
        add, // 额外添加
        multiply,   // 倍率修正
        useParent      // 使用父级修正
    }


    /// <summary>
    /// id has no ES3NonSerializable mark and forms the localization keys Buff/&lt;id&gt;/BuffName
    /// and Buff/&lt;id&gt;/BuffInfo.
    /// </summary>
    public EBuffId id = EBuffId.none;
    [ES3NonSerializable]
    public int price = 10;
    [ES3NonSerializable]
    public float duration = 3.0f;
    [Tooltip("minus means do not use wave duration")]
    [ES3NonSerializable]
    public int waveDuration = -1;
    [ES3NonSerializable]
    public int countDuration = -1;
    [ES3NonSerializable]
    [NonSerialized]
    [HideInInspector]
    public float orgDuration;
    /// <summary>
    /// beginWave and activeCount are not copied by Clone, so a fresh copy starts both at 0.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public int beginWave;
    [NonSerialized]
    [HideInInspector]
    public int activeCount;
    [ES3NonSerializable]
    public string info;
    [ES3NonSerializable]
    public float interval;
    /// <summary>
    /// Clone copies lastEffTime and lastEffPos, so a copy carries on from the source's last effect
    /// time and position.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    [ES3NonSerializable]
    public float lastEffTime;
    [NonSerialized]
    [HideInInspector]
    [ES3NonSerializable]
    public Vector3 lastEffPos;
    [ES3NonSerializable]
    [Range(0, 1)]
    public float possibility = 1;
    [ES3NonSerializable]
    public float val;
    [ES3NonSerializable]
    public ModifyType modifyType = FBuff.ModifyType.none;
    [ES3NonSerializable]
    [Tooltip("Make sure you know how it work before use it\n merge buff must be a adding buff and default value is 0")]
    public bool bMerge = false;

    /// <summary>
    /// NonSerialized keeps tags out of Unity serialization; Clone gives each copy its own list.
    /// </summary>
    [NonSerialized]
    [ES3NonSerializable]
    public List<Tag> tags = new List<Tag>();
    [ES3NonSerializable]
    public StackType stackType = StackType.independent;
    [ES3NonSerializable]
    public EStackByTag stackByTag = EStackByTag.none;
    /// <summary>
    /// EStackByTag lists the same names as Tag, including none.
    /// </summary>
    public enum EStackByTag { none, slow, control, displacement, debuff, bossImmune, torchModeDbf }
    [ES3NonSerializable]
    public bool distinguishSender = false;
    [ES3NonSerializable]
    public bool distinguishSenderId = false;
    [ES3NonSerializable]
    public GameObject senderFX;
    [ES3NonSerializable]
    public Sprite icon;
    [ES3NonSerializable]
    public GameObject recieverFX;
    [ES3NonSerializable]
    public Color reciverColor = Color.white;
    /// <summary>
    /// Clone gives each copy a new empty list instead of sharing transforms spawned for the source.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    [ES3NonSerializable]
    public List<Transform> fxList = new List<Transform>();

    [ES3NonSerializable]
    public AttackProp atkProp;
    [NonSerialized]
    [HideInInspector]
    [ES3NonSerializable]
    public FHitInfo hitInfo;
    [ES3NonSerializable]
    public bool bExistAfterDie;

    [ES3NonSerializable]
    public bool modByParentBf = false;
    [ES3NonSerializable]
    public SubValModType durationModType = SubValModType.none;
    [ES3NonSerializable]
    public SubValModType valModType = SubValModType.none;


    /// <summary>
    /// Builds a new FBuff with every configurable field plus orgDuration, lastEffTime, lastEffPos
    /// and hitInfo. tags is copied into a new list, and a null list stays null. fxList starts
    /// empty, and beginWave and activeCount stay at 0. FFrogBuff and FMultiBuff override this with
    /// their own field lists, so a new field has to be copied in each of them.
    /// </summary>
    public virtual FBuff Clone()
    {
        FBuff newBf = new FBuff() {
            id = this.id,
            price = this.price,
            info = this.info,
            duration = this.duration,
            waveDuration = this.waveDuration,
            countDuration = this.countDuration,
            orgDuration = this.orgDuration,
            interval = this.interval,
            lastEffTime = this.lastEffTime,
            lastEffPos = this.lastEffPos,
            possibility = this.possibility,
            tags = this.tags?.ToList(),
            val = this.val,
            modifyType = this.modifyType,
            bMerge = this.bMerge,
            stackType = this.stackType,
            stackByTag = this.stackByTag,
            distinguishSender = this.distinguishSender,
            distinguishSenderId = this.distinguishSenderId,
            senderFX = this.senderFX,
            recieverFX = this.recieverFX,
            fxList = new List<Transform>(),
            icon = this.icon,
            reciverColor = this.reciverColor,
            atkProp = this.atkProp,
            hitInfo = this.hitInfo,
            bExistAfterDie = this.bExistAfterDie,
            modByParentBf = this.modByParentBf,
            durationModType = this.durationModType,
            valModType = this.valModType
        };


        return newBf;
    }

    /// <summary>
    /// Turns val into the number the info text shows. add and none show it as is, pctgAdd as a
    /// percentage (0.25 gives 25), and substract negated. pctgMultiply shows the distance from 1 in
    /// percent: 1.2 gives (1.2-1)*100 = 20 and 0.8 gives (1-0.8)*100 = 20, so the text carries no
    /// sign. The format 0.# keeps at most one decimal.
    /// </summary>
    public string GetValueForUi()
    {
        switch (modifyType)
        {
            case ModifyType.add:
                return (val).ToString();
            case ModifyType.pctgAdd:
                return ((val * 100).ToString("0.#"));

            case ModifyType.pctgMultiply:
                if (val > 1)
                    return ((val - 1) * 100).ToString("0.#");
                else
                    return ((1 - val) * 100).ToString("0.#");
            case ModifyType.substract:
                return ((-val).ToString());
            default:
                return val.ToString();
        }
    }

    /// <summary>
    /// Looks up Buff/&lt;id&gt;/BuffName, e.g. Buff/bf_incDmg/BuffName, and shows the raw enum name
    /// when the lookup returns null.
    /// </summary>
    public string GetTranslatedName()
    {
        return LocalizationManager.GetTranslation(ETranslateType.Buff.ToString() + "/" + id.ToString() + "/" + ETranslateType.BuffName.ToString()) ?? id.ToString();
    }

    /// <summary>
    /// Uses the BuffInfo translation with parameters applied, and falls back to the info field.
    /// Returns an empty string when both are null, otherwise fills {0} with GetValueForUi. For
    /// example, a pctgAdd buff with val 0.3 and the text "Damage +{0}%" gives "Damage +30%".
    /// </summary>
    public virtual string GetTranslatedInfo()
    {
        string value = LocalizationManager.GetTranslation(ETranslateType.Buff.ToString() + "/" + id.ToString() + "/" + ETranslateType.BuffInfo.ToString(), applyParameters: true) ?? info;

        if (value == null)
            return "";

        value = string.Format(value, GetValueForUi());
        return value;
    }
}






/// <summary>
/// Adds a Spine skeleton asset to the buff. Its Clone copies the same fields as FBuff.Clone plus
/// skeleton, and fxList comes from the field initializer as a new empty list.
/// </summary>
public class FFrogBuff : FBuff
{
    public Spine.Unity.SkeletonDataAsset skeleton;
    public FFrogBuff()
    {
    }

    public override FBuff Clone()
    {
        return new FFrogBuff()
        {
            id = this.id,
            price = this.price,
            info = this.info,
            duration = this.duration,
            orgDuration = this.orgDuration,
            waveDuration = this.waveDuration,
            countDuration = this.countDuration,
            interval = this.interval,
            lastEffTime = this.lastEffTime,
            lastEffPos = this.lastEffPos,
            possibility = this.possibility,
            tags = this.tags?.ToList(),
            val = this.val,
            modifyType = this.modifyType,

            bMerge = this.bMerge,

            stackType = this.stackType,

            stackByTag = this.stackByTag,

            distinguishSender = this.distinguishSender,
            distinguishSenderId = this.distinguishSenderId,

            senderFX = this.senderFX,
            recieverFX = this.recieverFX,

            icon = this.icon,

            reciverColor = this.reciverColor,

            atkProp = this.atkProp,
            hitInfo = this.hitInfo,
            bExistAfterDie = this.bExistAfterDie,
            skeleton = this.skeleton,

            modByParentBf = this.modByParentBf,
            durationModType = this.durationModType,
            valModType = this.valModType,
        };
    }
}

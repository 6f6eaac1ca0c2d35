/*
 * A land buff board whose buff and target cap come from the installation data stored for its
 * building id when it is established. When unestablished, it refunds that data's coin amount. It
 * plays an active animation whenever a new target is buffed and then returns to the idle loop. Its
 * info text uses a localisation key per prop and changes depending on whether the buff is a
 * multi-buff, capped by target count, or a single value.
 */
using UnityEngine;
using UnityEngine.Events;
using Spine.Unity;
using I2.Loc;
using Spine;

public class LandBuffInstallation : LandBuffBoard
{
    protected SkeletonAnimation skeleAnim;
    public string idleAnimName;
    public string activeAnimName;

    #region Event Func
    public override void OnEnable()
    {
        base.OnEnable();
        // This private OnEstablished runs in addition to the base handler, which base.OnEnable
        // subscribed first.
        thisBuilding.OnEstablished += OnEstablished;
        thisBuilding.OnUnestablished += OnUnestablished;
        if (!skeleAnim)
        {
            skeleAnim = GetComponent<SkeletonAnimation>();
        }
    }

    protected virtual void Start()
    {
        if (skeleAnim && skeleAnim.AnimationState != null)
        {
            skeleAnim.AnimationState.SetAnimation(0, idleAnimName, true);
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        thisBuilding.OnEstablished -= OnEstablished;
        thisBuilding.OnUnestablished -= OnUnestablished;
    }

    private void OnEstablished()
    {
        LandBuffInstallationData data = (LandBuffInstallationData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id];
        // Data values replace the inspector values only when set; a null buff or a cap of zero or
        // less leaves them as they are.
        if (data.buffInfo != null)
        {
            ovrdInfo = data.buffInfo;
        }
        if (data.affectNum > 0)
        {
            affectNum = data.affectNum;
        }
    }

    private void OnUnestablished()
    {
        LandBuffInstallationData data = (LandBuffInstallationData)CraftManager.Instance.InstallationDatasDict[thisBuilding.id];
        // Unestablishing pays back the coin amount from the installation data.
        PlayerController.Instance.AddCoin(data.coinNum);
    }
    #endregion

    #region API Func
    public override string GetInfo(Transform btn = null)
    {
        if (btn.parent.GetSiblingIndex() == 1 && canUpgrade)
        {
            return base.GetInfo(btn);
        }
        string re = "";
        // Multi-buffs need at least two sub-buffs, or the text is empty. The first two values are
        // shown as magnitudes: pctgAdd times 100 (0.2 shows 20) and pctgMultiply as (v - 1) × 100
        // (1.25 shows 25).
        if (ovrdInfo is FMultiBuffOvrdInfo)
        {
            var m_ovrdInfo = ovrdInfo as FMultiBuffOvrdInfo;
            if (m_ovrdInfo.subBuffInfoList.Count < 2)
            {
                return re;
            }
            FBuffOvrdInfo info1 = m_ovrdInfo.subBuffInfoList[0];
            float val1 = Mathf.Abs(info1.ovrdVal);
            FBuffOvrdInfo info2 = ((FMultiBuffOvrdInfo)ovrdInfo).subBuffInfoList[1];
            float val2 = Mathf.Abs(info2.ovrdVal);
            if (BuffManager.GetBuffByInfo(info1).modifyType == FBuff.ModifyType.pctgAdd)
            {
                val1 *= 100;
            }
            else if (BuffManager.GetBuffByInfo(info1).modifyType == FBuff.ModifyType.pctgMultiply)
            {
                val1 = (val1 - 1) * 100;
            }
            if (BuffManager.GetBuffByInfo(info2).modifyType == FBuff.ModifyType.pctgAdd)
            {
                val2 *= 100;
            }
            else if (BuffManager.GetBuffByInfo(info2).modifyType == FBuff.ModifyType.pctgMultiply)
            {
                val2 = (val2 - 1) * 100;
            }
            // The translation key is Prop/<prop id>/0/PropInteractiveInfo, and its placeholders
            // receive the values.
            re = string.Format(LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString()
            + "/" + 0.ToString() + "/" + ETranslateType.PropInteractiveInfo.ToString()), val1, val2);
        }
        else if (affectNum > 0 && affectNum < 999)
        {
            // A capped board shows its cap instead of the buff value.
            re = string.Format(LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString() + 
                "/" + 0.ToString() + "/" + ETranslateType.PropInteractiveInfo.ToString()), affectNum);
        }
        else
        {
            var val = ovrdInfo.ovrdVal;
            if (BuffManager.GetBuffByInfo(ovrdInfo).modifyType == FBuff.ModifyType.pctgAdd)
            {
                val *= 100;
            }
            // Only the first button gets text here; any other index returns an empty string.
            if (btn.parent.GetSiblingIndex() == 0)
            {
                // Stacking shows the per-target value and the total; for example, pctgAdd 0.1 with
                // 3 targets shows 10 and 30.
                if (bStackByBd)
                {
                    re = string.Format(LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString() 
                        + "/" + 0.ToString() + "/" + ETranslateType.PropInteractiveInfo.ToString()), val, val * affectingDict.Count);
                }
                else
                {
                    re = string.Format(LocalizationManager.GetTranslation(ETranslateType.Prop.ToString() + "/" + GetComponent<Prop>().id.ToString() 
                        + "/" + 0.ToString() + "/" + ETranslateType.PropInteractiveInfo.ToString()), val);
                }
            }
        }
        return re;
    }
    #endregion
    #region Sub Func
    protected override void OnColEnter(Collider2D collision)
    {
        // Comparing counts before and after the base call tells whether the base actually started
        // buffing a new target.
        int num = affectingDict.Count;
        base.OnColEnter(collision);
        if (affectingDict.Count > num)
        {
            if (!skeleAnim)
            {
                skeleAnim = GetComponent<SkeletonAnimation>();
            }
            if (skeleAnim && activeAnimName != "")
            {
                skeleAnim.AnimationState.SetAnimation(0, activeAnimName, false);
                // Subscribed on each activation. The handler unsubscribes itself when the active
                // animation finishes and returns the track to looping idle.
                skeleAnim.AnimationState.Complete += AnimationState_Complete;
            }
        }
    }

    private void AnimationState_Complete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == activeAnimName)
        {
            skeleAnim.AnimationState.Complete -= AnimationState_Complete;
            skeleAnim.AnimationState.SetAnimation(0, idleAnimName, true);
        }
    }
    #endregion
}

/*
 * Adds the override buffs in BuffList to this object while no other assembly prop on its layer is
 * inside its search box, and removes them when one appears. While enabled, finished builds,
 * removed builds and range changes from the AI controller each trigger a rescan. The scan is
 * compared with the stored bStrengthen flag, so buffs are added or removed only when the state
 * changes. addedBuffList remembers the added buffs so exactly those can be removed. RefreshBuff
 * drops them all and rescans, which re-adds them with the current buffValMod.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public class AssemblyHawk : SerializedMonoBehaviour
{
    public List<FBuffOvrdInfo> BuffList = new List<FBuffOvrdInfo>();
    /// <summary>
    /// Multiplies each override value when buffs are added; OnEnable resets it to 1, and a change
    /// affects buffs already added only after RefreshBuff.
    /// </summary>
    public float buffValMod = 1;
    protected List<FBuff> addedBuffList;
    protected bool bStrengthen = false;
    void OnEnable()
    {
        buffValMod = 1;
        BuildManager.Instance.OnEndBuild += OnEndBuild;
        BuildManager.Instance.OnRemoveBuild += OnRemoveBuild;
        if (TryGetComponent<AIController>(out var aiController))
        {
            aiController.OnModRange += CheckSurrounding;
        }
    }


    void OnDisable()
    {
        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        BuildManager.Instance.OnRemoveBuild -= OnRemoveBuild;
        if (TryGetComponent<AIController>(out var aiController))
        {
            aiController.OnModRange -= CheckSurrounding;
        }

        // Clearing the flag makes the first scan after re-enabling treat this object as unbuffed.
        bStrengthen = false;
    }

    void OnEndBuild(Building buildComp)
    {
        // A null building triggers no rescan.
        if (buildComp)
        {
            CheckSurrounding();
        }
    }


    void OnRemoveBuild(Building buildComp, bool bReturnMat)
    {
        CheckSurrounding();
    }    
    void CheckSurrounding()
    {
        // Box size is search range plus the attack range mod minus 0.5 on each axis, e.g. range
        // (3,3) and mod 1 give (3.5,3.5); only colliders on this object's layer are returned.
        Collider2D[] collider2Ds = Framework.Physics.EasyPhysics.OverlapBoxAll(transform.GetBottomL(), GetComponent<CraftBarrack>().GetSearchRange() + Vector2.one * GetComponent<CraftBarrack>().GetAtkRangeMod() - Vector2.one * 0.5f, 0f, (1 << gameObject.layer));
        // Local shadows the field: true here means no other assembly prop was found.
        bool bStrengthen = true;
        foreach (var collider in collider2Ds)
        {
            if (collider && collider.gameObject != gameObject && collider.GetComponent<Prop>() && PropManager.IsAssemblyItem(collider.GetComponent<Prop>().id))
            {
                bStrengthen = false;
            }
        }
        Framework.Physics.EasyPhysics.Release(collider2Ds);

        // Created on the first scan.
        if (this.addedBuffList == null)
        {
            this.addedBuffList = new List<FBuff>();
        }

        // Unbuffed and now clear: add every BuffList entry, scaled by buffValMod.
        if (bStrengthen && !this.bStrengthen)
        {
            foreach (FBuffOvrdInfo ovrdInfo in this.BuffList)
            {
                FBuff buff = GetComponent<BuffComponent>()?.AddBuff(ovrdInfo.id, ovrdInfo.ovrdVal * buffValMod, ovrdInfo.ovrdDuration, ovrdInfo.ovrdPossibility);
                buff.bExistAfterDie = true;
                this.addedBuffList.Add(buff);
            }

            this.bStrengthen = true;
        }
        else if (this.bStrengthen && !bStrengthen)
        {
            foreach (FBuff buff in this.addedBuffList)
            {
                GetComponent<BuffComponent>()?.RemoveBuff(buff);
            }

            this.addedBuffList.Clear();
            this.bStrengthen = false;
        }
    }


    /// <summary>
    /// Forces a full remove and re-add, so buffs pick up the current buffValMod.
    /// </summary>
    public void RefreshBuff()
    {
        foreach (FBuff buff in this.addedBuffList)
        {
            GetComponent<BuffComponent>()?.RemoveBuff(buff);
        }

        this.addedBuffList.Clear();
        this.bStrengthen = false;

        CheckSurrounding();
    }
}

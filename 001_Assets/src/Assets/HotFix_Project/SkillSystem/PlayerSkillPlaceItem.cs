/*
 * Lets the player place one prop building instead of acting at once. BeginSkill only subscribes to
 * BuildManager.OnEndBuild. The handler starts the cooldown when the placed building matches
 * itemId, or drops the activation on a cancel or a different building. With cdAfterDespawn the
 * countdown waits until the placed prop leaves play. PlacedBd counts buildings tied to this skill
 * for the maxPlaceNum limit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;


public class PlayerSkillPlaceItem : PlayerSkill
{
    protected HashSet<Building> _placedBd;
    public EPropId itemId; //技能类型
    public int maxPlaceNum = 10; //技能可放置数量
    /// <summary>
    /// Created on first use; as a set, adding the same building twice does not raise PlacedNum.
    /// </summary>
    protected HashSet<Building> PlacedBd => _placedBd ??= new HashSet<Building>();
    public void AddPlacedBd(Building bd)
    {
        PlacedBd.Add(bd);
        OnPlaceNumChange?.Invoke();
    }
    public void RemovePlacedBd(Building bd)
    {
        PlacedBd.Remove(bd);
        OnPlaceNumChange?.Invoke();
    }
    public int PlacedNum => PlacedBd.Count;

    public bool bPlaceNewItem; //连续放置同个物品
    public bool cdAfterDespawn; //放置道具离开（如火把死亡时）开始技能CD计时

    [HideInInspector] public Transform placeItem; //技能对象（运行时为实际预放置物）
    [HideInInspector] public UnityAction OnPlaceNumChange; //技能可放置数量发生变化时回调 例如：放置一个火把或卸下火把 需要维护SkillLayout


    public override void BeginSkill()
    {
        // Does not call base.BeginSkill, so no cooldown starts until placement finishes.
        bActive = true;
        BuildManager.Instance.OnEndBuild += OnEndBuild;
    }

    public override void EndSkill()
    {
        if (placeItem && placeItem.gameObject.activeSelf)
        {
            BuildManager.Instance.RemoveBuild(placeItem);
            placeItem = null;
        }

        base.EndSkill();
    }

    /// <summary>
    /// 放置结束事件(暂仅适用于单个技能启动的情况)
    /// </summary>
    public virtual void OnEndBuild(Building buildComp)
    {
        // Unsubscribed first, so each cast handles exactly one build result.
        BuildManager.Instance.OnEndBuild -= OnEndBuild;
        if (buildComp && buildComp.id == itemId)
        {
            if (!bPlaceNewItem) //连续放置同个物品，保证placeItem不会被改变
                placeItem = buildComp.transform;

            if (cdAfterDespawn)
                placeItem.GetComponent<Building>().OnUnestablished += Handle_OnUnestablished;
            else
                bCooldown = true;

            // Loaded even when cdAfterDespawn keeps bCooldown false; the countdown only runs while
            // bCooldown is true, so the full cooldown then starts at despawn.
            lastUseTime = coolDown * SkillManager.Instance.CDMod;
            SkillManager.Instance.OnSkillBegin?.Invoke(this);
            buildComp.inSkill = this;
        }
        else
        {
            bActive = false;
        }
    }

    /// <summary>
    /// 技能建造的非建筑物离开
    /// </summary>
    protected void Handle_OnUnestablished()
    {
        placeItem.GetComponent<Building>().OnUnestablished -= Handle_OnUnestablished;

        // Starts the countdown held back at placement, then ends the skill, which removes
        // placeItem if it is still active.
        bActive = true;
        bCooldown = true;
        EndSkill();
    }
}

/*
 * Base for AI conditions: a subclass's IsSatisfied sets val and then calls base, which applies
 * bOpposite. Callers go through IsSatisfiedBox, which marks aiInfo dirty first. Reset, HardReset,
 * Pause and Resume are empty hooks for subclasses to override.
 */
using UnityEngine;

/// <summary>
/// 技能使用判定（需求） 
/// 每个角色拥有自己的**AI System**，每个AI System主要拆分为两个大类

/// - **Requirement**：AI使用之前需要满足某种条件（血量，是否瞄准目标，CD等）
/// - **Action**：AI使用的行为（攻击，治疗，单纯的移动），所有Action类型都继承自`AISignleAction.cs`
/// </summary>
public class AIRequirement
{
    [HideInInspector] public FAIInfo aiInfo;
    /// <summary>
    /// When true, every result that passes through base is inverted.
    /// </summary>
    public bool bOpposite;
    /// <summary> 需求ID，用于相同条件的伪随机计算(如果需要) ;主要用于PassTime（冷却需求） </summary>
    public int requireId;
    /// <summary>
    /// Subclasses set this before calling base, and it is kept between evaluations, so a branch
    /// that does not assign it returns the previous result.
    /// </summary>
    protected bool val;
    public bool IsSatisfiedBox()
    {
        aiInfo.SetDirty();
        return IsSatisfied();
    }

    protected virtual bool IsSatisfied()
    {
        return bOpposite ? !val : val;
    }

    public virtual void Reset() { }
    
    public virtual void HardReset() { }
    
    public virtual void Pause() { }
    
    public virtual void Resume() { }
}

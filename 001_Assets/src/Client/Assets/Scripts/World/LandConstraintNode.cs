/*
 * Constraint nodes that decide whether a land meets a rule, each answering IsLandSatisfied for an
 * FLandInfo. Invert and combine nodes wrap other nodes to form a tree with not, all and any logic.
 * Leaf nodes test the land's id, connection counts, direction relative to its parent, distance to
 * centre, empty neighbouring cells or a random chance. Many leaves read parentLandInfo and
 * therefore expect a land that has a parent. Some scan LandManager.posLandDict for the lands
 * already placed.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandConstraintNode
{
    /// <summary>
    /// Base node that accepts every land, usable as a neutral default.
    /// </summary>
    public virtual bool IsLandSatisfied(FLandInfo landInfo) { return true; }
}

public class LandConstraintInvertNode : LandConstraintNode
{
    [SerializeField]
    private LandConstraintNode conditionNode;

    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Negates the wrapped node's answer.
        return !conditionNode.IsLandSatisfied(landInfo);
    }
}

public class LandConstraintCombineNode : LandConstraintNode
{
    public enum ReturnCondition
    {
        allTrue,
        anyTrue
    }
    
    public ReturnCondition returnCondition;
    public List<LandConstraintNode> requirementNodeList = new();

    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // allTrue stops at the first failing child and anyTrue at the first passing one. An empty
        // list gives true for allTrue and false for anyTrue.
        switch (returnCondition)
        {
            case ReturnCondition.allTrue:

                foreach (var constraintNode in requirementNodeList)
                {
                    if (!constraintNode.IsLandSatisfied(landInfo)) return false;
                }

                return true;
            
            case ReturnCondition.anyTrue:

                foreach (var constraintNode in requirementNodeList)
                {
                    if (constraintNode.IsLandSatisfied(landInfo)) return true;
                }

                return false;
        }
        
        // Reached only for a value outside the enum, giving the base result true.
        return base.IsLandSatisfied(landInfo);
    }
}

public class LandConnectNumberInCertainRange : LandConstraintNode
{
    public int lowerLimit;

    public int upperLimit;

    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Both limits are inclusive.
        if (landInfo.connectedLands.Count <= upperLimit && landInfo.connectedLands.Count >= lowerLimit)
        {
            return true;
        }

        return false;
    }
}

public class LandIdInCertainRange : LandConstraintNode
{
    public int lowerLimit;

    public int upperLimit;

    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Inclusive on both ends.
        if (landInfo.id <= upperLimit && landInfo.id >= lowerLimit)
        {
            return true;
        }

        return false;
    }
}

public class LandConnectDirSameAsParentRange : LandConstraintNode
{
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Passes when this land attaches to its parent in the same direction the parent attaches
        // to its own parent, as a straight continuation.
        if (landInfo.parentLandDir == landInfo.parentLandInfo.parentLandDir)
        {
            return true;
        }

        return false;
    }
}

public class CertainConnectDir : LandConstraintNode
{
    public EDir dir;

    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Passes only for lands attached to their parent in dir.
        if (landInfo.parentLandDir == dir)
        {
            return true;
        }

        return false;
    }
}

public class LandIdModResultInCertainRange : LandConstraintNode
{
    public int modNumber = 2;
    
    public int lowerLimit;
    
    public int upperLimit;
    
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Tests id % modNumber against inclusive limits. With the default 2 and limits 0..0, only
        // even ids pass. A negative id gives a negative remainder in C#.
        if (landInfo.id % modNumber <= upperLimit && landInfo.id % modNumber >= lowerLimit)
        {
            return true;
        }

        return false;
    }
}

public class ParentConnectNumberInCertainRange : LandConstraintNode
{
    public int lowerLimit;
    
    public int upperLimit;
    
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Checks the parent's connection count, inclusive on both ends.
        if (landInfo.parentLandInfo.connectedLands.Count <= upperLimit && landInfo.parentLandInfo.connectedLands.Count >= lowerLimit)
        {
            return true;
        }

        return false;
    }
}

public class RoadToCenterInCertainRange : LandConstraintNode
{
    public int lowerLimit;

    public int upperLimit;

    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Inclusive on both ends.
        if (landInfo.DistToCenter <= upperLimit && landInfo.DistToCenter >= lowerLimit)
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// 父岛屿和当前岛屿的id不是相邻的
/// </summary>
public class ParentIdNotAdjacent : LandConstraintNode
{
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Fails only when the ids differ by exactly one. For example, 5 under parent 4 fails,
        // while 5 under parent 2 passes.
        return Mathf.Abs(landInfo.id - landInfo.parentLandInfo.id) != 1;
    }
}

public class ParentIdInRange : LandConstraintNode
{
    public int min;
    public int max;
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Checks the parent's id, inclusive on both ends.
        return landInfo.parentLandInfo.id >= min && landInfo.parentLandInfo.id <= max;
    }
}

/// <summary>
/// 不和最后一个岛屿在同一行/列
/// </summary>
public class DiffLaneToLastLand : LandConstraintNode
{
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // get max id land
        FLandInfo maxIdLand = null;
        // Finds the land with the largest id among the placed lands. The candidate passes when
        // IsSameLane reports it is not in the same lane as that land.
        foreach (var otherLandInfo in LandManager.Instance.posLandDict.Values)
        {
            if (maxIdLand == null)
            {
                maxIdLand = otherLandInfo;
            }

            if (maxIdLand.id < otherLandInfo.id)
            {
                maxIdLand = otherLandInfo;
            }
        }

        return !landInfo.IsSameLane(maxIdLand);
    }
}

public class RoadToLandThatCloestToCenter : LandConstraintNode
{
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // get min dist
        var minDist = 999;
        foreach (var keyVal in LandManager.Instance.posLandDict)
        {
            // Only lands with at most one connection count here. If none exist, 999 stays and any
            // land with DistToCenter up to 1000 passes.
            if (keyVal.Value.connectedLands.Count <= 1 && keyVal.Value.DistToCenter < minDist)
            {
                minDist = keyVal.Value.DistToCenter;
            }
        }
        
        // For example, if the nearest such land is at 3, candidates at 4 or less pass.
        return landInfo.DistToCenter <= minDist + 1;
    }
}

public class PossibilityNode : LandConstraintNode
{
    public float possibility;

    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Rolls again on every call and advances Unity's shared Random state. Possibility 1 always
        // passes.
        if (Random.value <= possibility) return true;
        return false;
    }
}

/// <summary>
/// 当前岛屿周围的空白位置数量是否在区间范围内
/// </summary>
public class AvailEmptyDirCoutInRange : LandConstraintNode
{
    public int lowerLimit = 1;

    public int upperLimit = 3;
    
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        int emptyCount = 0;
        // Counts how many of the four cells one LandDist step from the land's CenterPos have no
        // land. Limits are inclusive. The lookup uses exact Vector3 keys, so positions must match
        // precisely.
        foreach (Vector3 dir in GameManager.Instance.FourDir)
        {
            Vector3 nextPivotPos = Vector3.Scale(LandManager.Instance.LandDist, dir);
            if (!LandManager.Instance.posLandDict.ContainsKey(landInfo.CenterPos + nextPivotPos))
            {
                emptyCount++;
            }
        }

        return emptyCount >= lowerLimit && emptyCount <= upperLimit;
    }
}

public class RotateClockWise : LandConstraintNode
{
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Passes when the turn from the parent's attach direction to this land's direction is a
        // clockwise quarter turn: UP then RT, RT then DN, DN then LF, or LF then UP.
        if ((landInfo.parentLandInfo.parentLandDir == EDir.UP && landInfo.parentLandDir == EDir.RT) 
            || (landInfo.parentLandInfo.parentLandDir == EDir.RT && landInfo.parentLandDir == EDir.DN)
            || (landInfo.parentLandInfo.parentLandDir == EDir.DN && landInfo.parentLandDir == EDir.LF)
            || (landInfo.parentLandInfo.parentLandDir == EDir.LF && landInfo.parentLandDir == EDir.UP))
        {
            return true;
        }
        
        return false;
    }
}

/// <summary>
/// 相距太近的岛屿中只连接父节点的，不会同时连接其他已经相距很近的岛屿
/// 避免杆撑子
/// 和父节点间的距离很近的两个岛屿间的距离一定更小
/// </summary>
public class OnlyCloseToLastLand : LandConstraintNode
{
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Walks up the ancestors starting from the parent, and fails if any ancestor other than
        // the direct parent lies within squared distance LandDist.x*LandDist.y+1. With LandDist
        // (10,10) the threshold is 101, so an ancestor one straight step away (100) fails, while a
        // diagonal one (200) passes.
        var tmpInfo = landInfo.parentLandInfo;
        while (tmpInfo != null)
        {
            if ((landInfo.CenterPos - tmpInfo.CenterPos).sqrMagnitude <= LandManager.Instance.LandDist.x * LandManager.Instance.LandDist.y + 1 && landInfo.parentLandInfo != tmpInfo)
            {
                return false;
            }
            tmpInfo = tmpInfo.parentLandInfo;
        }
        
        return true;
    }
}

public class ConnectLastLand : LandConstraintNode
{
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Passes when this land's id directly follows its parent's id.
        if (landInfo.id == landInfo.parentLandInfo.id + 1)
        {
            return true;
        }
        
        return false;
    }
}

public class ConnectLandId : LandConstraintNode
{
    public int requireLandId;
    
    public override bool IsLandSatisfied(FLandInfo landInfo)
    {
        // Passes only when the parent is the land with requireLandId.
        if (landInfo.parentLandInfo.id == requireLandId)
        {
            return true;
        }
        
        return false;
    }
}

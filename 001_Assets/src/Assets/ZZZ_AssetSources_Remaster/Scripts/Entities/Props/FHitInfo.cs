/*
 * Carries one hit's data between attacker and receiver: the attack and its parameters, direction,
 * both transforms, a related position, the crit flag and the damage result. It also defines
 * field-by-field equality operators.
 */
using UnityEngine;

public struct FHitInfo
{
    public AttackProp atkProp;
    public FAtkParam atkParam;
    public Vector3 hitDir;
    public Transform sender;    // 攻击者
    public Transform reciever;  // 被攻击者
    public Vector3 hitRelatedPos;
    public bool bCritical;
    public float dmgResult; // 伤害结果
    #region operator

    /// <summary>
    /// Two hits are equal only when all eight fields match. Transforms use Unity object equality,
    /// Vector3 uses Unity's approximate ==, and dmgResult is compared exactly.
    /// </summary>
    public static bool operator ==(FHitInfo lhs, FHitInfo rhs)
    {
        if (lhs.atkProp == rhs.atkProp && lhs.atkParam == rhs.atkParam && lhs.hitDir == rhs.hitDir
            && lhs.sender == rhs.sender && lhs.reciever == rhs.reciever && lhs.hitRelatedPos == rhs.hitRelatedPos
            && lhs.bCritical == rhs.bCritical && lhs.dmgResult == rhs.dmgResult)
            return true;
        return false;
    }
    /// <summary>
    /// Returns true as soon as any of the same eight fields differs.
    /// </summary>
    public static bool operator !=(FHitInfo lhs, FHitInfo rhs)
    {
        if (lhs.atkProp != rhs.atkProp || lhs.atkParam != rhs.atkParam || lhs.hitDir != rhs.hitDir
            || lhs.sender != rhs.sender || lhs.reciever != rhs.reciever || lhs.hitRelatedPos != rhs.hitRelatedPos
            || lhs.bCritical != rhs.bCritical || lhs.dmgResult != rhs.dmgResult)
            return true;
        return false;
    }

    #endregion
}

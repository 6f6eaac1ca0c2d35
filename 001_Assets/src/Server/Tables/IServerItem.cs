/*
 * Read-only view of a server item's fields, plus default interface members that look up an enum
 * config, pack a numeric id and compare items in a configurable way. EqualItem takes its mode from
 * the other item or an override. It ANDs together one check per flagged field, and CompareField
 * routes each check to either an equality comparator or its negation. Default members are
 * reachable only through an IServerItem reference.
 */
using System;
using BraroNia.BirdCamp.Common.API.V1;

/// <summary>
/// ServerItem and ItemAction use it to merge same items
/// </summary>
public interface IServerItem
{
    int tid { get;}
    int key { get; }
    int cnt { get; }
    int level { get; }
    int claimed { get;  }
    float range { get; }
    int add { get;  }
    int del { get;  }
    int version { get; }
    DateTime nextTime { get; }

    //merge 相同id的物品
    EqualMode equalMode { get; }

    OperateType operateType { get; }

    /// <summary>
    /// Null when GetEnumConfig finds no config for this tid and key.
    /// </summary>
    public Enum e => EnumDataTable.GetEnumConfig(tid, key)?.e;
    
    /// <summary>
    /// 获取物品的唯一ID
    /// </summary>
    /// <returns></returns>
    public int GetUniqueId()
    {
        // Example: tid 3 and key 42 give 3000042. Ids stay distinct while key stays within 0 to
        // 999999.
        return tid * 1000000 + key;
    }

    /// <summary>
    /// 判断自己是否等于另一个Item
    /// </summary>
    public bool EqualItem(IServerItem other, EqualMode? overrideEqualMode = null)
    {
        // Uses the other item's mode, not this item's, unless an override is passed.
        var mode = overrideEqualMode ?? other.equalMode;

        // tid is always compared for plain equality, whatever the mode.
        var isSame = tid == other.tid;
        if (mode.HasFlag(EqualMode.Key))
        {
            // key takes its comparison flags from EqualMode.TidKey rather than from mode.
            isSame = isSame && CompareField(key, other.key, EqualMode.TidKey);
        }
        
        if (mode.HasFlag(EqualMode.Cnt))
        {
            isSame = isSame && CompareField(cnt, other.cnt, mode);
        }

        if (mode.HasFlag(EqualMode.Level))
        {
            isSame = isSame && CompareField(level, other.level, mode);
        }

        if (mode.HasFlag(EqualMode.Claimed))
        {
            isSame = isSame && CompareField(claimed, other.claimed, mode);
        }

        if (mode.HasFlag(EqualMode.Add))
        {
            isSame = isSame && CompareField(add, other.add, mode);
        }

        if (mode.HasFlag(EqualMode.Del))
        {
            isSame = isSame && CompareField(del, other.del, mode);
        }

        if (mode.HasFlag(EqualMode.Version))
        {
            isSame = isSame && CompareField(version, other.version, mode);
        }

        if (mode.HasFlag(EqualMode.NextTime))
        {
            isSame = isSame && CompareField(nextTime.Ticks, other.nextTime.Ticks, mode);
        }
        
        return isSame;
    }

    private bool CompareField(long cur, long other, EqualMode mode)
    {
        if (mode.HasFlag(EqualMode.NoEqual))
        {
            return NoEqualField(cur, other, mode);
        }
        
        return EqualField(cur, other, mode);
    }

    /// <summary>
    /// Flags are checked in the order GreaterEqual, LessEqual, Exist, and otherwise plain equality.
    /// For example, Exist with values 6 and 4 gives 6 &amp; 4 = 4, which is a match.
    /// </summary>
    private bool EqualField(long cur, long other, EqualMode mode)
    {
        if (mode.HasFlag(EqualMode.GreaterEqual))
        {
            return cur >= other;
        }

        if (mode.HasFlag(EqualMode.LessEqual))
        {
            return cur <= other;
        }
        
        if (mode.HasFlag(EqualMode.Exist))
        {
            return (cur & other) != 0;
        }

        return cur == other;
    }
    
    /// <summary>
    /// Exact negation of EqualField for the same flags; for example, GreaterEqual becomes cur &lt;
    /// other.
    /// </summary>
    private bool NoEqualField(long cur, long other, EqualMode mode)
    {
        if (mode.HasFlag(EqualMode.GreaterEqual))
        {
            return cur < other;
        }

        if (mode.HasFlag(EqualMode.LessEqual))
        {
            return cur > other;
        }
        
        if (mode.HasFlag(EqualMode.Exist))
        {
            return (cur & other) == 0;
        }

        return cur != other;
    }

}

/*
 * Holds override numbers for one buff keyed by EBuffId: a value, a duration and a possibility, all
 * 0 by default. FMultiBuffOvrdInfo adds a list of sub-buff overrides, searched by id.
 */
using System.Collections.Generic;

public class FBuffOvrdInfo
{
    public EBuffId id = EBuffId.none;
    public float ovrdVal = 0;
    public float ovrdDuration = 0;
    public float ovrdPossibility = 0;
    public FBuffOvrdInfo()
    {

    }
}

public class FMultiBuffOvrdInfo : FBuffOvrdInfo
{
    public List<FBuffOvrdInfo> subBuffInfoList = new List<FBuffOvrdInfo>();

    /// <summary>
    /// Returns the first entry with a matching id; on an empty list or no match, buffInfo stays
    /// null and the result is false.
    /// </summary>
    public bool TryGetSubBuff(EBuffId targetBuffId, out FBuffOvrdInfo buffInfo)
    {
        buffInfo = null;

        foreach (var subBuff in subBuffInfoList)
        {
            if (subBuff.id == targetBuffId)
            {
                buffInfo = subBuff;
                return true;
            }
        }

        return false;
    }

    public FMultiBuffOvrdInfo() { }
    /// <summary>
    /// Copies the four base fields and starts an empty sub list, so sub entries of a multi source
    /// are not carried over.
    /// </summary>
    public FMultiBuffOvrdInfo(FBuffOvrdInfo buffInfo)
    {
        id = buffInfo.id;
        ovrdVal = buffInfo.ovrdVal;
        ovrdDuration = buffInfo.ovrdDuration;
        ovrdPossibility = buffInfo.ovrdPossibility;
        subBuffInfoList = new List<FBuffOvrdInfo>();
    }
}

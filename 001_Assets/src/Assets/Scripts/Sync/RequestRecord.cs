/*
 * Holds one queued item-operation request together with its locally computed response and its sync
 * bookkeeping; it is serializable for persistence and ordered by localUpdateAt.
 */
using System;
using Extensions;
using BraroNia.Services.Core;
using static ItemOperateRequests;
using static ItemOperateRequests.Types;

[Serializable]
public class RequestRecord : IComparable
{
    public string method;
    public DateTime localUpdateAt;
    public ItemOperateRequest request;
    public ItemOperateResponse response;
    public float duration;
    /// <summary>
    /// Counts failed sends; the sync processor stops retrying a record at three.
    /// </summary>
    public int errorTimes;
        
    //是否同步成功
    public bool success;

    /// <summary>
    /// 预判别是否相同
    /// </summary>
    public bool advance;

    public int CompareTo(object obj)
    {
        if (obj is RequestRecord record)
        {
            return localUpdateAt.CompareTo(record.localUpdateAt);
        }

        // Arguments that are not records compare as equal.
        return 0;
    }
}

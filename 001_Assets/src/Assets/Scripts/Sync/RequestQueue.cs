/*
 * Persists the item-operation requests waiting for server sync under one save key, kept in local
 * update time order. Add appends a record and saves at once. The sync processor reads pending
 * records, meaning those not yet marked success, through TryPop and Count. After a server reply it
 * calls SyncDoneSave, which decides whether the server's player data replaces the local copy and
 * whether the whole list is cleared. Load drops a saved list whose records have all succeeded.
 */
using System;
using System.Linq;
using Arc.Threading.Tasks;
using BraroNia.ChillyService.Api;
using BraroNia.MailService.V1;
using BraroNia.Services.Core;
using BraroNia.Services.VirtualItem.V1;
using Extensions;
using UniRx;
using UnityEngine;
using Util;
using Builtin.Log;
using UnityEngine.Scripting;
using static ItemOperateRequests;
using static ItemOperateRequests.Types;

/// <summary>
/// 请求缓存队列 持久化
/// </summary>
[Serializable]
public class RequestQueue
{
    /// <summary>
    /// Passed as both the key and the third argument of every SaveEx call in this class.
    /// </summary>
    public const string kSaveKey = "RequestQueue";

    [SerializeField]
    public System.Collections.Generic.List<RequestRecord> records = new();

    public void Add(string method, ItemOperateRequest request, ItemOperateResponse response)
    {
        records.Add(new RequestRecord()
        {
            method = method, localUpdateAt = request.localUpdateAt, request = request, response = response
        });
        AddThenSave();
    }
    
    /// <summary>
    /// 读取本地缓存
    /// </summary>
    public static RequestQueue Load()
    {
        var queue = SaveEx.Load(kSaveKey, new RequestQueue(), kSaveKey);
        
        // An empty list, or one that still has pending records, is returned as loaded; a list
        // holding only successful records is cleared and saved back.
        if (queue.records.Count == 0 || queue.Count() != 0)
        {
            return queue;
        }
        
        queue.records.Clear();
        SaveEx.Save(kSaveKey, queue, kSaveKey);
        return queue;
    }

    /// <summary>
    /// 新数据插入后保存
    /// </summary>
    private void AddThenSave()
    {
        // Sorting uses RequestRecord.CompareTo, so records stay in localUpdateAt order and TryPop
        // returns the oldest pending one.
        records.Sort();
        
        SaveEx.Save(kSaveKey, this, kSaveKey);
    }

    /// <summary>
    /// 已同步完成
    /// 比对时间是否等于当前时间，否则清空记录，代表不同服务器
    /// 不相等的原因是还有请求尚未发送
    /// </summary>
    /// <param name="playerData"></param>
    public bool SyncDoneSave(ApiPlayerData playerData)
    {
        records.Sort();
        
        // Newest needs at least one successful record, because LINQ Max over an empty DateTime
        // sequence throws; the processor marks the current record as successful before calling
        // this.
        var newest = Newest();
        var current = SdkManager.apiPlayer.Value.localUpdateAt;
        bool hasOverride = false;
        if (newest == current)
        {
            //最新的等于玩家本地缓存的，说明是本服务器的，清空记录
            if (playerData.items.Count != 0)
            {
                // Server data replaces local data only when it carries items; an empty item list
                // leaves local data alone, but the queue is still cleared.
                SdkManager.apiPlayer.Value = playerData;
            }

            records.Clear();
            hasOverride = true;
        }
        else if (Count() <= 0)
        {
            // Reached when the times differ but nothing is pending, so no queued request remains
            // that could bring local and server data back together.
            Debugger.Warning($"有遗漏请求事件，覆盖本地数据: newest: {newest} current: {current}");
            
            //最新的不等于玩家更新时间 并且当前记录为空，说明数据被清空了，丢失了同步数据，需要将当前数据覆盖本地缓存，否则不会触发强制同步
            if (playerData != null && playerData.items.Count != 0)
            {
                SdkManager.apiPlayer.Value = playerData;
            }
            hasOverride = true;

            //玩家更新过服务器的数据，清空同步队列
            records.Clear();
        }

        //保存同步队列，亦或者是将需要强制同步以及将需要覆盖数据保存下来
        SaveEx.Save(kSaveKey, this, kSaveKey);
        // True tells the processor that server state has been adopted, which it uses to leave
        // force-sync mode.
        return hasOverride;
    }

    private DateTime Newest()
    {
        return records.Where(t => t.success).Max(t => t.localUpdateAt);
    }

    public int Count()
    {
        // Successful records stay in the list until SyncDoneSave clears it, so this counts only
        // the unsent or failed ones.
        return records.Count(t => !t.success);
    }

    public RequestRecord TryPop()
    {
        // Returns the first pending record without removing it, which is the oldest because the
        // list is kept sorted, or null when every record is done.
        return records.FirstOrDefault(t => !t.success);
    }
}

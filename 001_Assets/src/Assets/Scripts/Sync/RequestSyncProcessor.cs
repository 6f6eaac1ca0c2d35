/*
 * Drains the persisted request queue to the server one record at a time from the per-frame update.
 * OnCreate must run first to load the queue. OnUpdate starts a send only when sync is enabled,
 * player data has been fetched and no send is in flight, and the requesting flag stays set until
 * the reply is handled or a retry delay ends. A reply that differs from the locally computed
 * response, or a record that has failed three times, switches on force-sync mode, which sets sync
 * on the requests that follow. That mode ends once SyncDoneSave adopts the server's data.
 */
using System;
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
using Builtin.Common.Framework;
using UnityEngine.Assertions;
using UnityEngine.Scripting;
using static ItemOperateRequests;
using static ItemOperateRequests.Types;
using Debug = UnityEngine.Debug;

public class RequestSyncProcessor : SingletonClass<RequestSyncProcessor>, ISingleton
{
    /// <summary>
    /// Set true once the queue has been seen empty; while it is false, the last pending request is
    /// sent with sync set.
    /// </summary>
    public bool cacheSynced;
    private bool _requesting;
    private bool _isForceSync;
    private RequestQueue _syncQueue;
    private const float kDelayRunTime = 1f;
    private const float kNotReachableDelayTime = 3f;
    private const int kMaxRetryTime = 3;

    /// <summary>
    /// Setting this also shows or hides the sync tip, so every path that ends a send must clear it,
    /// or the tip stays up and no further sends start.
    /// </summary>
    private bool requesting
    {
        get => _requesting;
        set
        {
            if (value)
            {
                SyncTips.Show();
            }
            else
            {
                SyncTips.Hide();
            }
            _requesting = value;
        }
    }

    public void AddToQueue(string method, ItemOperateRequest request, ItemOperateResponse response)
    {
        _syncQueue.Add(method, request, response);
    }
    
    public void OnCreate(object createParam)
    {
        _syncQueue = RequestQueue.Load();
        cacheSynced = _syncQueue.Count() <= 0;
    }

    public void OnUpdate()
    {
        //关闭同步
        if (!ValueDebug.syncToServer)
        {
            return;
        }

        if (!SdkManager.Player.isFetched)
        {
            return;
        }

        if (requesting)
        {
            return;
        }

        if (_syncQueue.Count() <= 0)
        {
            //标记当前队列同步完成
            cacheSynced = true;
            return;
        }
        
        requesting = true;
        VerificationRequest();
    }

    private void VerificationRequest()
    {
        RequestRecord record = _syncQueue.TryPop();
        if (record == null)
        {
            requesting = false;
            return;
        }

        // After three failures the record is marked done without sending, so the queue moves on
        // and the next send runs in force-sync mode.
        if (record.errorTimes >= kMaxRetryTime)
        {
            Debugger.Warning($"错误次数过多, 将开始强制同步服务器数据 {record.localUpdateAt}");
            _isForceSync = true;
            requesting = false;
            record.errorTimes = 0;
            record.success = true;
            return;
        }

        float time = Time.realtimeSinceStartup;

        
        record.request.resp = record.response;
        record.request.sync = _isForceSync;
        // Example: with cacheSynced false and one pending record left, that final request is sent
        // with sync true even when not forcing.
        if (!cacheSynced && _syncQueue.Count() == 1)
        {
            record.request.sync = true;
        }
        
        SdkManager.SendRemoteRequest(record.method, record.request).Subscribe(result =>
        {
            time = Time.realtimeSinceStartup - time;
            // Keeps the longest round trip seen across retries of this record.
            record.duration = Math.Max(record.duration, time);
            // The finally block releases the requesting flag even if the comparison or the save
            // throws.
            try
            {
                if (result.IsOk())
                {
                    ItemOperateResponse serverData = result.Unwrap();
                    //比对 强制同步模式不比对
                    if (!_isForceSync && !record.response.IsSame(serverData))
                    {
                        _isForceSync = true;
                        Debugger.Warning($"比对失败，将覆盖本地数据 :{record.localUpdateAt}");
                    }

                    record.success = true;
                    if (_syncQueue.SyncDoneSave(serverData.playerData))
                    {
                        _isForceSync = false;
                    }
                }
            }
            finally
            {
                if (!result.IsOk())
                {
                    float delayTime = kDelayRunTime;
                    // An unreachable network waits three seconds and does not count as a failure;
                    // other errors wait one second and count toward the retry limit.
                    if (result.Error.Error != RequestErrorKind.NotReachable)
                    {
                        record.errorTimes++;
                    }
                    else
                    {
                        delayTime = kNotReachableDelayTime;
                    }

                    UpdateEx.DelayRun(delayTime, () => requesting = false);
                }
                else
                {
                    requesting = false;
                }
            }
        }, exception =>
        {
            // A faulted observable counts as a failure and retries after one second.
            record.errorTimes++;
            UpdateEx.DelayRun(kDelayRunTime, () => requesting = false);
            Debugger.Error(exception);
        });
    }

    public void OnDestroy()
    {
    }
}

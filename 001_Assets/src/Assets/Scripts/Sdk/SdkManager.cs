/*
 * Routes player item operations, mail, cloud key-value saves, payments, ads, leaderboards and
 * account actions through integrations fetched lazily from the shared service object, and keeps
 * one reactive player record in step with every reply. Each item-operation extension method
 * appends ServerItemOperate entries to an ItemOperateRequest and passes a method-name string to
 * InternalRequest. InternalRequest uses that string to run either an ApiPlayerData handler against
 * local player data or the matching remote client call. A reply whose localUpdateAt stamp matches
 * the request goes to SyncPlayerData, which updates apiPlayer and forces its subscribers to rerun,
 * and then to ShowRewards, which raises display, analytics and item events. Cloud saves run
 * HasKey, then GetStringOrDefault, and then either overwrite the local save or call
 * UploadSaveToServer, whose retries are keyed by a growing request id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Builtin.Common;
using Builtin.Common.Framework;
using Builtin.Log;
using Builtin.Sdk;
using BraroNia.Agreement.V1;
using BraroNia.Announcement.V1;
using BraroNia.BirdCamp.Common.API.V1;
using BraroNia.Infra.Messaging;
using BraroNia.MailService.V1;
using BraroNia.Payment.V1;
using BraroNia.Proxima.Persistence.Plugin;
using BraroNia.RealName.Client;
using BraroNia.Services.Accounts;
using BraroNia.Services.Accounts.Constants;
using BraroNia.Services.Accounts.Features;
using BraroNia.Services.Accounts.Localize;
using BraroNia.Services.Accounts.Sdk;
using BraroNia.Services.Accounts.Utils;
using BraroNia.Services.Core;
using BraroNia.Services.Core.Infra;
using BraroNia.Services.Core.Libs;
using BraroNia.Services.JobSimulator;
using BraroNia.Services.JobSimulator.Infra;
using CoreKit.Agent;
using CoreKit.Config;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Enums;
using DG.Tweening.Core.Easing;
using Extensions;
using Framework.Language;
using Generated;
using TEngine;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UIElements;
using UniRx;
using UniTask = Cysharp.Threading.Tasks.UniTask;
using Font = UnityEngine.Font;
using Object = UnityEngine.Object;
using Random = System.Random;
using String = System.String;
using UnityEngine.Events;
using HttpMethod = BraroNia.Services.Accounts.Constants.HttpMethod;
using Log = Builtin.Log;
using TaskExtensions = Extensions.TaskExtensions;

public static class SdkManager
{
    #region service

    /// <summary>
    /// While true, DebugOperateItem buffers incoming requests instead of sending them;
    /// DisableDebugMode clears it and flushes the buffer in one request.
    /// </summary>
    private static bool _debugMode = false;

    /// <summary>
    /// Created on the first SendGetMailsRequest; after each successful fetch it holds one LocalMail
    /// per MailBoxId the server returned, with the local read and accepted flags.
    /// </summary>
    public static List<LocalMail> localMails;

    private static Mail _mail;
    private const string kTag = "SdkManager";

    /// <summary>
    /// Every lazily resolved integration property below calls service.GetIntegration, so this must
    /// be assigned before any of them is read.
    /// </summary>
    public static Generated.BraroNiaSdkClient.BraroNiaService service;

    public static SdkState userState;

    /// <summary>
    /// String constants for ad scenario names, of the kind passed as adName to the ad methods
    /// further down.
    /// </summary>
    public class AD
    {
        public static string DailyFreeDiamond = "DailyFreeDiamond";
        public static string InGameTryAgain = "InGameTryAgain";
        public static string DailyTaskDoubleReward = "DailyTaskDoubleReward";
    }

    /// <summary>
    /// Keyed by the method-name string that InternalRequest receives. The first value goes to
    /// TaskExtensions.Request as its third argument on the remote path; the second decides whether
    /// ShowRewards opens the item display panel. A name missing here makes InternalRequest throw
    /// KeyNotFoundException from the dictionary indexer.
    /// </summary>
    private static readonly Dictionary<string, (bool, bool)> _requestConfigs =
        new Dictionary<string, (bool overrideShowItem, bool showItem)>()
        {
            [nameof(MarketCronRefresh)] = (false, false),
            [nameof(TimeRefresh)] = (false, false),
            [nameof(DebugOperateItem)] = (false, false),
            [nameof(PropertyOperateItem)] = (false, false),
            [nameof(AchievementClaim)] = (false, true),
            [nameof(AchievementQuickClaim)] = (false, true),
            [nameof(DailyCheckInComplete)] = (false, true),
            [nameof(DailyTaskComplete)] = (false, true),
            [nameof(DailyTaskCompleteDouble)] = (false, true),
            [nameof(CommonTaskComplete)] = (false, true),
            [nameof(MainTaskComplete)] = (false, true),
            [nameof(MainTaskProgressComplete)] = (false, true),
            [nameof(MainTaskQuickComplete)] = (false, true),
            [nameof(ResearchUpgrade)] = (false, true),
            [nameof(TrainCampUpgrade)] = (false, true),
            [nameof(TreasureRoll)] = (false, true),
            [nameof(TreasureExchange)] = (false, true),
            [nameof(MarketOpenChest)] = (false, true),
            [nameof(MarketBuy)] = (false, true),
            [nameof(MarketCharge)] = (false, true),
            [nameof(AdvanceGamePlay)] = (false, true),
            [nameof(InfinityGamePlay)] = (false, true),
            [nameof(UnlockInfinityAdvance)] = (false, false),
        };

    //商店定时刷新
    public static IObservable<IResult<List<ServerItem>, Err>> MarketCronRefresh(this ItemOperateRequest request)
    {
        // Builds the single operate by explicitly casting the market id to ServerItem; only
        // misc_birdfood is sent, carrying the CronRefresh op.
        request.operates.Add(new ServerItemOperate() { item = (ServerItem)EMarketId.misc_birdfood, op = OperateType.CronRefresh });
        return request.InternalRequest(nameof(MarketCronRefresh));
    }

    //签到时间刷新
    public static IObservable<IResult<List<ServerItem>, Err>> TimeRefresh(this ItemOperateRequest request,
        EDailyCheckIn day)
    {
        // The day enum is cast straight to a ServerItem, and its count is then forced to 1 before
        // the operate is queued.
        var operate = new ServerItemOperate() { item = (ServerItem)day, op = OperateType.TimeRefresh };
        operate.item.Cnt = 1;
        request.operates.Add(operate);
        return request.InternalRequest(nameof(TimeRefresh));
    }

    /// <summary>
    /// Resolves the static ApiPlayerData handler used on the local path. Every name in
    /// _requestConfigs has a case here. An unlisted name returns null, so the local path's ?.Invoke
    /// skips it and emits an empty successful response.
    /// </summary>
    private static Action<ApiPlayerData, ItemOperateRequest, ItemOperateResponse> GetLocalRequest(string name)
    {
        switch (name)
        {
            case nameof(MarketCronRefresh):
                return ApiPlayerData.MarketCronRefresh;
            case nameof(TimeRefresh):
                return ApiPlayerData.TimeRefresh;
            case nameof(DebugOperateItem):
                return ApiPlayerData.DebugOperateItem;
            case nameof(PropertyOperateItem):
                return ApiPlayerData.PropertyOperateItem;
            case nameof(AchievementClaim):
                return ApiPlayerData.AchievementClaim;
            case nameof(AchievementQuickClaim):
                return ApiPlayerData.AchievementQuickClaim;
            case nameof(DailyCheckInComplete):
                return ApiPlayerData.DailyCheckInComplete;
            case nameof(DailyTaskComplete):
                return ApiPlayerData.DailyTaskComplete;
            case nameof(DailyTaskCompleteDouble):
                return ApiPlayerData.DailyTaskCompleteDouble;
            case nameof(MainTaskComplete):
                return ApiPlayerData.MainTaskComplete;
            case nameof(CommonTaskComplete):
                return ApiPlayerData.CommonTaskComplete;
            case nameof(MainTaskProgressComplete):
                return ApiPlayerData.MainTaskProgressComplete;
            case nameof(MainTaskQuickComplete):
                return ApiPlayerData.MainTaskQuickComplete;
            case nameof(ResearchUpgrade):
                return ApiPlayerData.ResearchUpgrade;
            case nameof(TrainCampUpgrade):
                return ApiPlayerData.TrainCampUpgrade;
            case nameof(TreasureRoll):
                return ApiPlayerData.TreasureRoll;
            case nameof(TreasureExchange):
                return ApiPlayerData.TreasureExchange;
            case nameof(MarketOpenChest):
                return ApiPlayerData.MarketOpenChest;
            case nameof(MarketBuy):
                return ApiPlayerData.MarketBuy;
            case nameof(MarketCharge):
                return ApiPlayerData.MarketCharge;
            case nameof(AdvanceGamePlay):
                return ApiPlayerData.AdvanceGamePlay;
            case nameof(InfinityGamePlay):
                return ApiPlayerData.InfinityGamePlay;
            case nameof(UnlockInfinityAdvance):
                return ApiPlayerData.UnlockInfinityAdvance;
        }

        return null;
    }

    /// <summary>
    /// Remote counterpart of GetLocalRequest. UnlockInfinityAdvance reuses
    /// PropertyOperateItemAsync, and DebugOperateItem and MarketCharge go through debugClient
    /// rather than the PlayerData client, so both integrations must be resolvable for those names.
    /// </summary>
    private static Func<ItemOperateRequest, Task<ItemOperateResponse>> GetRemoteRequest(string name)
    {
        switch (name)
        {
            case nameof(MarketCronRefresh):
                return data.MarketCronRefreshAsync;
            case nameof(TimeRefresh):
                return data.TimeRefreshAsync;
            case nameof(PropertyOperateItem):
                return data.PropertyOperateItemAsync;
            case nameof(AchievementClaim):
                return data.AchievementClaimAsync;
            case nameof(AchievementQuickClaim):
                return data.AchievementQuickClaimAsync;
            case nameof(DailyCheckInComplete):
                return data.DailyCheckInCompleteAsync;
            case nameof(DailyTaskComplete):
                return data.DailyTaskCompleteAsync;
            case nameof(DailyTaskCompleteDouble):
                return data.DailyTaskCompleteDoubleAsync;
            case nameof(CommonTaskComplete):
                return data.CommonTaskCompleteAsync;
            case nameof(MainTaskComplete):
                return data.MainTaskCompleteAsync;
            case nameof(MainTaskProgressComplete):
                return data.MainTaskProgressCompleteAsync;
            case nameof(MainTaskQuickComplete):
                return data.MainTaskQuickCompleteAsync;
            case nameof(ResearchUpgrade):
                return data.ResearchUpgradeAsync;
            case nameof(TrainCampUpgrade):
                return data.TrainCampUpgradeAsync;
            case nameof(TreasureRoll):
                return data.TreasureRollAsync;
            case nameof(TreasureExchange):
                return data.TreasureExchangeAsync;
            case nameof(MarketOpenChest):
                return data.MarketOpenChestAsync;
            case nameof(MarketBuy):
                return data.MarketBuyAsync;
            case nameof(AdvanceGamePlay):
                return data.AdvanceGamePlayAsync;
            case nameof(InfinityGamePlay):
                return data.InfinityGamePlayAsync;
            case nameof(UnlockInfinityAdvance):
                return data.PropertyOperateItemAsync;
            case nameof(DebugOperateItem):
                return debugClient.DebugOperateItemAsync;
            case nameof(MarketCharge):
                return debugClient.MarketChargeAsync;
        }

        return null;
    }

    /// <summary>
    /// Central dispatcher for every item operation. It stamps the request, picks the local or
    /// remote path, turns failed results into OnError, drops replies whose stamp differs from the
    /// request's, and for a matching reply syncs apiPlayer and shows rewards before emitting the
    /// reply's items list.
    /// </summary>
    private static IObservable<IResult<List<ServerItem>, Err>> InternalRequest(this ItemOperateRequest request,
        string method, bool? overrideShowItem = null)
    {
        // Each call stamps the request with the current time from NtpEx. The reply's playerData
        // must carry this same value back; otherwise it is treated as stale further down.
        request.localUpdateAt = NtpEx.UtcNow;

        var (isSafe, showItem) = _requestConfigs[method];
        // The override replaces only the showItem flag. MarketBuy is the caller in this class that
        // forwards one, so a single purchase can hide or force the reward panel.
        if (overrideShowItem != null)
        {
            showItem = (bool)overrideShowItem;
        }

        IObservable<IResult<ItemOperateResponse, Err>> info = null;

        var isClientResp = false;
        // Runs the operation locally when the PlayerData integration cannot be resolved or
        // ValueDebug.clientServer is set; isClientResp is carried through to SyncResponse.
        if (data == null || ValueDebug.clientServer)
        {
            isClientResp = true;
            // Observable.Create defers the work until subscription and runs it again on each
            // subscription, so subscribing twice to the same result applies the local handler
            // twice.
            info = Observable.Create<IResult<ItemOperateResponse, Err>>(observer =>
            {
                var response = new ItemOperateResponse();
                Exception outerExpectation = null;

                try
                {
                    // The handler changes the locally held ApiPlayerData and fills the response in
                    // place; reading apiPlayer.Value here loads the player on first access.
                    GetLocalRequest(method)?.Invoke(apiPlayer.Value.localServerApiPlayerData, request, response);
                }
                catch (Exception ex)
                {
                    outerExpectation = ex;
                    Log.Debugger.Error(ex);
                }
                finally
                {
                    // The finally block attaches the local player data even when the handler
                    // threw. Only successful operations are queued to RequestSyncProcessor, keyed
                    // by the same method name, request and response.
                    response.playerData = apiPlayer.Value.localServerApiPlayerData;
                    if (outerExpectation == null)
                    {
                        RequestSyncProcessor.instance.AddToQueue(method, request, response);
                    }
                }

                // Outcomes are reported as exactly one OnNext followed by OnCompleted. An
                // exception becomes an Err of kind Custom rather than OnError, and the SelectMany
                // below converts it into an error.
                if (outerExpectation == null)
                {
                    observer.OnNext(Result<ItemOperateResponse, Err>.Ok(response));
                }
                else
                {
                    observer.OnNext(Result<ItemOperateResponse, Err>.Err(new Err()
                    {
                        Exception = outerExpectation,
                        Error = RequestErrorKind.Custom,
                    }));
                }

                observer.OnCompleted();
                return Disposable.Empty;
            });
        }
        else
        {
            // Remote path: the request goes out through TaskExtensions.Request under the method
            // name, with the first value from _requestConfigs passed alongside it.
            var method2 = GetRemoteRequest(method);

            if (method2 != null)
            {
                info = TaskExtensions.Request(() => method2(request), method, isSafe);
            }
        }

        // info stays null only when the remote lookup had no entry, and then the caller receives
        // null instead of an observable.
        if (info == null) return null;
        return info
            .SelectMany(result =>
            {
                // A failed result is rethrown as OnError carrying the Err's exception, so
                // subscribers see it on their error channel rather than as a value.
                if (!result.IsOk()) return Observable.Throw<IResult<ItemOperateResponse, Err>>(result.Error.Exception);
                // Staleness guard: for example, a request stamped at T1 whose reply comes back
                // stamped T0 is rejected here and never reaches SyncPlayerData.
                if (result.Unwrap().playerData.localUpdateAt != request.localUpdateAt)
                {
                    Log.Debugger.Error("失败重试 数据已经过期", method);
                    //已经过期抛异常
                    return Observable.Throw<IResult<ItemOperateResponse, Err>>(result.Error.Exception);
                }

                return Observable.Return(result);
            })
            .Map(response =>
            {
                // Syncing and reward display happen once for each response that gets through; the
                // caller receives only response.items.
                if (request.localUpdateAt == response.playerData.localUpdateAt)
                {
                    SyncPlayerData(response, isClientResp: isClientResp);
                    ShowRewards(response, showItem, request.reason);
                }

                return response.items;
            });
    }

    /// <summary>
    /// Fire-and-forget Set of one ServerItem. The observable is subscribed with no handlers, so the
    /// result and any error are not observed by this caller.
    /// </summary>
    public static void PropertyOperateItem(ServerItem key)
    {
        new ItemOperateRequest("property") { operates = { new ServerItemOperate() { item = key, op = OperateType.Set } } }
            .InternalRequest(nameof(PropertyOperateItem))
            .Subscribe();
    }

    public static void EnableDebugMode()
    {
        _debugMode = true;
    }

    /// <summary>
    /// Turning debug mode off immediately sends an empty request through DebugOperateItem so that
    /// every buffered operation is flushed in one call.
    /// </summary>
    public static void DisableDebugMode()
    {
        _debugMode = false;

        //处理actions
        DebugOperateItem(new ItemOperateRequest("debug"), nameof(DebugOperateItem)).Subscribe();
    }

    private const string kDebugRequests = "debugRequests";

    private static readonly List<ItemOperateRequest> _debugRequests = new();

    /// <summary>
    /// In debug mode the request is buffered and an empty success is returned at once. Otherwise
    /// any buffered operations are merged into this request and sent under tag, which must be a key
    /// of _requestConfigs.
    /// </summary>
    public static IObservable<IResult<List<ServerItem>, Err>> DebugOperateItem(this ItemOperateRequest request,
        string tag = nameof(DebugOperateItem))
    {
        if (_debugMode)
        {
            foreach (var op in request.operates)
            {
                // Each buffered operation is marked with from = kDebugRequests before storage, so
                // the later merged request still carries that marker.
                op.from = kDebugRequests;
            }

            _debugRequests.Add(request);
            // Callers get the shared kEmptyItems list instance, not a fresh list.
            return Observable.Return(Result<List<ServerItem>, Err>.Ok(kEmptyItems));
        }

        // Example: two buffered requests with 2 and 1 operations, merged into an empty flush
        // request, send 3 operations in a single call; the buffer is then emptied.
        if (_debugRequests.Count != 0)
        {
            foreach (var debugRequest in _debugRequests)
            {
                request.operates.AddRange(debugRequest.operates);
            }

            _debugRequests.Clear();
        }

        // With nothing to send, no request is made and an empty success is returned.
        if (request.operates.Count == 0)
        {
            return Observable.Return(Result<List<ServerItem>, Err>.Ok(kEmptyItems));
        }


        return request.InternalRequest(tag);
    }

    //成就领取
    public static IObservable<IResult<List<ServerItem>, Err>> AchievementClaim(this ItemOperateRequest request,
        EAchievement id)
    {
        // ToServer converts the achievement enum into the ServerItem that the Claim operate
        // targets.
        var item = id.ToServer();
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Claim });
        return request.InternalRequest(nameof(AchievementClaim));
    }

    //成就一键领取
    public static IObservable<IResult<List<ServerItem>, Err>> AchievementQuickClaim(this ItemOperateRequest request,
        params EAchievement[] ids)
    {
        // Adds one Claim operate per id, and all of them go out in one request; an empty ids array
        // still sends a request with no operates.
        foreach (var id in ids)
        {
            var item = id.ToServer();
            request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Claim });
        }

        return request.InternalRequest(nameof(AchievementQuickClaim));
    }

    //每日签到完成
    public static IObservable<IResult<List<ServerItem>, Err>> DailyCheckInComplete(this ItemOperateRequest request,
        EDailyCheckIn id)
    {
        var item = id.ToServer();
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Complete });
        return request.InternalRequest(nameof(DailyCheckInComplete));
    }

    //每日任务完成
    public static IObservable<IResult<List<ServerItem>, Err>> DailyTaskComplete(this ItemOperateRequest request,
        EDailyTask id)
    {
        var item = id.ToServer();
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Complete });
        return request.InternalRequest(nameof(DailyTaskComplete));
    }

    //每次二倍领取
    public static IObservable<IResult<List<ServerItem>, Err>> DailyTaskCompleteDouble(this ItemOperateRequest request,
        EDailyTask id)
    {
        var item = id.ToServer();
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.CompleteDouble });
        return request.InternalRequest(nameof(DailyTaskCompleteDouble));
    }

    //新手任务完成
    public static IObservable<IResult<List<ServerItem>, Err>> CommonTaskComplete(this ItemOperateRequest request,
        ECommonTask id)
    {
        var item = id.ToServer();
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Complete });
        return request.InternalRequest(nameof(CommonTaskComplete));
    }

    //主线任务完成
    public static IObservable<IResult<List<ServerItem>, Err>> MainTaskComplete(this ItemOperateRequest request,
        EMainTask id)
    {
        var item = id.ToServer();
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Complete });
        return request.InternalRequest(nameof(MainTaskComplete));
    }

    //关卡动态任务完成
    public static IObservable<IResult<List<ServerItem>, Err>> MainTaskProgressComplete(this ItemOperateRequest request,
        EMainTaskProgress id)
    {
        var item = id.ToServer();
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Complete });
        return request.InternalRequest(nameof(MainTaskProgressComplete));
    }

    //任务一键完成
    public static IObservable<IResult<List<ServerItem>, Err>> MainTaskQuickComplete(this ItemOperateRequest request, params Enum[] ids)
    {
        // Takes plain Enum values, so ids from different task enums can share one request; each
        // becomes a Complete operate.
        foreach (var id in ids)
        {
            var item = id.ToServer();
            request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Complete });
        }

        return request.InternalRequest(nameof(MainTaskQuickComplete));
    }

    //研究室升级
    public static IObservable<IResult<List<ServerItem>, Err>> ResearchUpgrade(this ItemOperateRequest request, Enum id)
    {
        // Accepts any Enum id and sends one Upgrade operate for it.
        var item = id.ToServer();
        request.operates.Add(new ServerItemOperate()
        {
            item = item,
            op = OperateType.Upgrade
        });

        return request.InternalRequest(nameof(ResearchUpgrade));
    }

    //训练营升级
    public static IObservable<IResult<List<ServerItem>, Err>> TrainCampUpgrade(this ItemOperateRequest request,
        EPropId id)
    {
        var item = id.ToServer();
        // Training uses the Train op, not Upgrade, on the converted prop id.
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Train });
        return request.InternalRequest(nameof(TrainCampUpgrade));
    }

    //寻宝抽取
    public static IObservable<IResult<List<ServerItem>, Err>> TreasureRoll(this ItemOperateRequest request)
    {
        // A roll always sends one misc_ticket with the TreasureRoll op; the count is fixed at 1 by
        // ToServer(1).
        var item = EPropId.misc_ticket.ToServer(1);
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.TreasureRoll });
        return request.InternalRequest(nameof(TreasureRoll));
    }

    //寻宝兑换
    public static IObservable<IResult<List<ServerItem>, Err>> TreasureExchange(this ItemOperateRequest request,
        EBuffId id)
    {
        // The exchanged buff is converted with a count of 1 before the Exchange op is added.
        var item = id.ToServer(1);
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Exchange });
        return request.InternalRequest(nameof(TreasureExchange));
    }

    //开宝箱
    public static IObservable<IResult<List<ServerItem>, Err>> MarketOpenChest(this ItemOperateRequest request,
        EPropId id, int cnt)
    {
        // cnt becomes the ServerItem count, so opening several chests is one operate rather than
        // several.
        var item = id.ToServer(cnt);
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.OpenChest });
        return request.InternalRequest(nameof(MarketOpenChest));
    }

    //购买
    public static IObservable<IResult<List<ServerItem>, Err>> MarketBuy(this ItemOperateRequest request, EMarketId id,
        int cnt, bool? overrideShowItem = null)
    {
        // overrideShowItem is passed through to InternalRequest, where a non-null value replaces
        // the showItem flag from _requestConfigs.
        var item = id.ToServer(cnt);
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Buy });
        return request.InternalRequest(nameof(MarketBuy), overrideShowItem);
    }

    //充值
    public static IObservable<IResult<List<ServerItem>, Err>> MarketCharge(this ItemOperateRequest request, EMarketId id,
        int cnt)
    {
        // Charge routes remotely through debugClient.MarketChargeAsync, per GetRemoteRequest.
        var item = id.ToServer(cnt);
        request.operates.Add(new ServerItemOperate() { item = item, op = OperateType.Charge });
        return request.InternalRequest(nameof(MarketCharge));
    }

    //实战
    public static IObservable<IResult<List<ServerItem>, Err>> AdvanceGamePlay(this ItemOperateRequest request)
    {
        // Adds no operates of its own; whatever the caller already put on the request is sent.
        return request.InternalRequest(nameof(AdvanceGamePlay));
    }

    //无尽
    public static IObservable<IResult<List<ServerItem>, Err>> InfinityGamePlay(this ItemOperateRequest request)
    {
        return request.InternalRequest(nameof(InfinityGamePlay));
    }

    //解锁无尽实战
    public static IObservable<IResult<List<ServerItem>, Err>> UnlockInfinityAdvance(this ItemOperateRequest request,
        EInfinityAdvanceLv id)
    {
        // Queues the advance level through request.Add with a count of 1; remotely it travels as
        // PropertyOperateItemAsync.
        request.Add(id, 1);
        return request.InternalRequest(nameof(UnlockInfinityAdvance));
    }

    #endregion

    #region Mail

    /// <summary>
    /// Fetches every mail and reconciles localMails with the server list, keeping local read and
    /// accepted flags for mails that already exist.
    /// </summary>
    public static void SendGetMailsRequest()
    {
        // The list is created lazily so the reconciliation below always has a target, even on the
        // first call.
        localMails ??= new List<LocalMail>();

        Log.Debugger.Info("将要收取所有邮件", "I", ValueDebug.mailLog);

        GetMails(null)?.Subscribe(result =>
        {
            // A failed fetch is ignored and localMails is left unchanged.
            if (!result.IsOk())
            {
                return;
            }

            var response = result.Unwrap();

            Log.Debugger.Info($"收取所有邮件成功 总数: {response.Mails.Count}", "I", ValueDebug.mailLog);

            // Adds only mails whose MailBoxId is not already present, so local flags on existing
            // entries are not overwritten by server values.
            foreach (var onlineMail in response.Mails)
            {
                //新邮件插入
                if (localMails.Any(t => t.MailBoxId == onlineMail.MailBox.MailBoxId)) continue;
                // A mail already accepted on the server is counted as read, even if its IsRead is
                // false.
                localMails.Add(new LocalMail
                {
                    onlineMail = onlineMail,
                    isRead = onlineMail.IsRead || onlineMail.IsAccepted,
                    isAccepted = onlineMail.IsAccepted,
                    isDeleted = false
                });
            }

            //被删掉的邮件删除
            EventMessage<Events.GetMails>.Post(null);

            // Removes local mails the server no longer returns. Example: local {A, B} and server
            // {B, C} give {B, C} after the add and removal steps.
            localMails.RemoveAll(t => response.Mails.All(m => t.MailBoxId != m.MailBox.MailBoxId));

            Log.Debugger.Info($"收取所有邮件成功 {localMails.Count}", "I", ValueDebug.mailLog);
        });
    }

    /// <summary>
    /// Resolved on first use and cached once non-null; a null lookup is retried on the next access
    /// through ??=.
    /// </summary>
    private static Mail mail => _mail ??= service.GetIntegration<Mail>(nameof(Mail));

    public static IObservable<IResult<GetMailsResponse, Err>> GetMails(Dictionary<string, string> customArgs)
    {
        // A null argument falls back to the shared _customArgs dictionary, the same instance on
        // every call.
        customArgs ??= _customArgs;

        return TaskExtensions.Request(() => mail?.GetMailsAsync(customArgs), nameof(Mail));
    }

    public static IObservable<IResult<ReadMailsResponse, Err>> ReadMails(List<Guid> mailBoxIds)
    {
        return TaskExtensions.Request(() => mail?.ReadMailsAsync(mailBoxIds), nameof(Mail));
    }

    public static IObservable<IResult<AcceptAttachmentsResponse, Err>> AcceptAttachments(List<Guid> mailBoxIds)
    {
        return TaskExtensions.Request(() => mail?.AcceptAttachmentsAsync(mailBoxIds), nameof(Mail));
    }

    public static IObservable<IResult<DeleteMailsResponse, Err>> DeleteMails(List<Guid> mailBoxIds)
    {
        return TaskExtensions.Request(() => mail?.DeleteMailsAsync(mailBoxIds), nameof(Mail));
    }

    private static readonly Dictionary<string, string> _customArgs = new Dictionary<string, string>();

    public static bool showIntegration = false;


    /// <summary>
    /// Polls the claim endpoint through RequestAutoRetry, waiting intervalTime between attempts and
    /// making up to maxRetryCount of them. The validator below decides whether a response ends the
    /// polling.
    /// </summary>
    public static IObservable<ClaimAttachmentsResponse> ClaimMailAttachments(int maxRetryCount = 5,
        float intervalTime = 1f, bool warningToggle = true)
    {
        return TaskExtensions
            .RequestAutoRetry(() => data.ClaimAttachmentsAsync(), intervalTime, nameof(ClaimMailAttachments),
                response =>
                {
                    // Returning an Exception tells RequestAutoRetry to poll again; an empty or
                    // missing attachment list or mailbox id list counts as nothing to claim yet.
                    if (response == null || response.attachments == null || response.attachments.Count == 0 ||
                        response.mailBoxIds == null ||
                        response.mailBoxIds.Count == 0)
                        return new Exception("平台暂未检测到通知, 准备下一次轮询");

                    // includeLocal is true here, so SyncPlayerData also sets remoteModify on the
                    // player record after notifying.
                    SyncPlayerData(response, true);
                    ShowRewards(response, showItem: true, reason: "mail");
                    return null;
                },
                maxRetryCount, true, warningToggle)
            .Select(t => t.Unwrap());
    }

    /// <summary>
    /// Logs out through AccountSdkController, optionally after a confirmation dialog.
    /// beforeLogoutAction receives the logout continuation and decides when, or whether, to call
    /// it.
    /// </summary>
    public static void CustomLogout(Action<Action> beforeLogoutAction, Action onLogout = null,
        bool isNeedWarning = true)
    {
        if (isNeedWarning)
        {
            var tip = Localization.Instance.GetNetLocalization("cloudsave/I_mul_tip6", "警告");
            var desc = Localization.Instance.GetNetLocalization("cloudsave/confirm_logout", "确定退出登录？");
            var confirm = Localization.Instance.GetNetLocalization("cloudsave/confirm", "确定");
            var cancel = Localization.Instance.GetNetLocalization("cloudsave/cancel", "取消");

            // Only the confirm button continues; cancel has no action, so dismissing the dialog
            // leaves the session untouched.
            CommonUiUtil.ShowDialogWindow<object>(
                AccountSdkController.ShowLoadingTransformParent,
                tip,
                desc,
                (confirm, () =>
                {
                    if (beforeLogoutAction == null)
                    {
                        _();
                    }
                    else
                    {
                        beforeLogoutAction(_);
                    }
                }),
                (cancel, null));
        }
        else
        {
            if (beforeLogoutAction == null)
            {
                _();
            }
            else
            {
                beforeLogoutAction(_);
            }
        }

        return;

        // Shared continuation: log out of every account, then notify the caller through onLogout.
        void _()
        {
            AccountSdkController.LogoutAll();
            onLogout?.Invoke();
        }
    }

    /// <summary>
    /// Same continuation pattern as CustomLogout, without a dialog; the continuation only invokes
    /// onReturnTitle.
    /// </summary>
    public static void CustomReturnTitle(Action<Action> beforeReturnTitleAction, Action onReturnTitle = null)
    {
        if (beforeReturnTitleAction == null)
        {
            _();
        }
        else
        {
            beforeReturnTitleAction(_);
        }

        return;

        void _()
        {
            onReturnTitle?.Invoke();
        }
    }

    /// <summary>
    /// Chooses the bind flow from the first configured grant type. No grant type falls back to
    /// email. A password grant that allows Phone or All binds a phone; other password settings bind
    /// an email.
    /// </summary>
    public static void GuestBind()
    {
        var type = CoreKit.Config.SdkConfigManager.gameConfig.Distro.GrantTypes
            .FirstOrDefault();

        if (type == null)
        {
            _accountSdk.BindEmail();
            return;
        }

        // Grant types other than PasswordAuthGrantType start no bind flow at all.
        if (type is PasswordAuthGrantType password)
        {
            switch (password.AllowLogin)
            {
                case PasswordAuthAccountType.Phone:
                case PasswordAuthAccountType.All:
                    _accountSdk.BindPhone();
                    break;
                default:
                    _accountSdk.BindEmail();
                    break;
            }
        }
    }

    public static bool BlockAd()
    {
        bool blokAd = false;

        return blokAd;
    }

    /// <summary>
    /// Skipped for players with the monthly card; exceptions from the ad SDK are logged so they do
    /// not reach the caller.
    /// </summary>
    public static void CallEntryAdScenario(string adName)
    {
        if (NoAd()) return;

        if (BlockAd()) return;

        try
        {
            agentHub?.Ad?.callEntryAdScenario(adName);
        }
        catch (Exception e)
        {
            Log.Debugger.Error(e);
        }
    }

    /// <summary>
    /// Reports ready when ads are disabled for this player, so callers can go straight to PlayAd,
    /// which then completes at once.
    /// </summary>
    public static bool IsAdReady(string adName)
    {
        if (NoAd()) return true;

        return SdkManager.agentHub?.Ad?.callIsAdReady(adName) == true;
    }

    /// <summary>
    /// No NoAd check here; if the hub or its Ad component is null, the call is skipped and none of
    /// the callbacks ever fires.
    /// </summary>
    public static void LoadAd(string adName, Action onAdComplete, Action onAdFail, Action onAdClose = null)
    {
        SdkManager.agentHub?.Ad?.callShowAd(adName, onAdComplete, onAdFail, onAdClose);
    }

    /// <summary>
    /// Grants completeAction only after a full view; ad-free players get it immediately.
    /// </summary>
    public static void PlayAd(string adName, Action completeAction)
    {
        if (NoAd())
        {
            completeAction?.Invoke();
            return;
        }

        var completed = false;

        // completeAction runs at close, and only if the complete callback fired earlier; a failed
        // or skipped ad leaves completed false, so nothing is granted.
        LoadAd(adName, () => { completed = true; }, null, () =>
        {
            if (!completed) return;
            completeAction?.Invoke();
        });
    }

    /// <summary>
    /// Ads are disabled whenever the player holds a positive MonthlyCard count.
    /// </summary>
    public static bool NoAd()
    {
        return SdkManager.Player.GetValue(ESpecialPrivilege.MonthlyCard) > 0;
    }

    /// <summary>
    /// Wraps the callback-based fetch into an observable that emits the data once and completes.
    /// Disposable.Empty means unsubscribing does not cancel the fetch, and ObserveOnMainThread
    /// delivers results on Unity's main thread.
    /// </summary>
    public static IObservable<List<AnnouncementOpenAPIModel>> FetchAnnouncements()
    {
        return Observable.Create<List<AnnouncementOpenAPIModel>>(observer =>
        {
            agentHub.Announcement.OpenAPI.FetchAnnouncements(t =>
            {
                observer.OnNext(t.Data);
                observer.OnCompleted();
            });
            return Disposable.Empty;
        }).ObserveOnMainThread();
    }

    /// <summary>
    /// True when there is no state or no user, otherwise when the user id is odd. For example, Id 7
    /// gives true and Id 8 gives false.
    /// </summary>
    public static bool isUserGroupA => userState is not { User: not null } || userState.User.Id % 2 != 0;

    /// <summary>
    /// Resolved on first use and cached once non-null; the other client properties here follow the
    /// same ??= pattern.
    /// </summary>
    public static AccountSdk accountSdk => _accountSdk ??= service.GetIntegration<AccountSdk>("Account");
    private static AccountSdk _accountSdk;

    private static MessagingClient messaging =>
        _messaging ??= service.GetIntegration<MessagingClient>("Messaging");

    private static MessagingClient _messaging;

    public static AgreementClient agreement =>
        _agreement ??= service.GetIntegration<AgreementClient>("Agreement");

    private static AgreementClient _agreement;

    public static RealNameClient realName => _realName ??= service.GetIntegration<RealNameClient>("RealName");
    private static RealNameClient _realName;

    public static AntiAddictionClient antiAddiction =>
        _antiAddiction ??= service.GetIntegration<AntiAddictionClient>("AntiAddiction");

    private static AntiAddictionClient _antiAddiction;

    public static AgentHub agentHub => AgentHub.Instance;

    #endregion


    #region Loading

    /// <summary>
    /// destroyTime is handed straight to Loading.ShowByRequest; the default is 3.
    /// </summary>
    public static void ShowLoadingWindow(float destroyTime = 3)
    {
        Loading.ShowByRequest(destroyTime);
    }

    public static void HideLoadingWindow()
    {
        Loading.HideByRequest();
    }

    #endregion

    #region Login & Payment

    /// <summary>
    /// True only for the distro configured with the exact name "b_test".
    /// </summary>
    public static bool IsBTest()
    {
        return SdkConfigManager.gameConfig.Distro.Name == "b_test";
    }

    public static bool IsGooglePlay()
    {
        return BuiltinSdkManager.IsGooglePlay();
    }

    public static bool IsiOS()
    {
        return BuiltinSdkManager.IsiOS();
    }

    public static bool ShowMainlandCompliance()
    {
        return BuiltinSdkManager.ShowMainlandCompliance();
    }

    public static bool HasTag(ChannelTag tag)
    {
        return BuiltinSdkManager.HasTag(tag);
    }

    public static bool TryGetParams(string key, out string value)
    {
        return BuiltinSdkManager.TryGetParams(key, out value);
    }

    public static UniversalSdkType GetLoginType()
    {
        return SdkConfigManager.gameConfig.GetDefaultGrantTypeKey();
    }

    /// <summary>
    /// Guest login is allowed when Guest is among all configured grant type keys, not just the
    /// default one.
    /// </summary>
    public static bool CanGuestLogin()
    {
        return SdkConfigManager.gameConfig.GetAllGrantTypeKey()
            .Contains(UniversalSdkType.Guest);
    }

    /// <summary>
    /// Reads LoginBy from the cached SDK session; the result is null when there is no cached state
    /// or session.
    /// </summary>
    public static UniversalSdkType? GetLastLoginType()
    {
        return BraroNia.Services.Accounts.Utils.Cache.GetSdkStateCache(accountSdk.StateManager.Core.Cache)?.Session?.LoginBy;
    }

    public static bool IsGuestLogin()
    {
        return GetLastLoginType() == UniversalSdkType.Guest;
    }

    /// <summary>
    /// A guest login counts as bound once either a phone or an email is set on the current user;
    /// non-guest logins always return false.
    /// </summary>
    public static bool IsGuestBind()
    {
        if (!IsGuestLogin())
            return false;

        return !string.IsNullOrEmpty(accountSdk.StateManager.State.User.Phone) ||
               !string.IsNullOrEmpty(accountSdk.StateManager.State.User.Email);
    }

    public static bool IsBindPhone()
    {
        return !string.IsNullOrEmpty(accountSdk.StateManager.State.User.Phone);
    }

    #endregion

    #region ExchangeGiftCode

    /// <summary>
    /// The exchange result is moved onto the main thread before subscribers see it.
    /// </summary>
    public static IObservable<IResult<GiftInfo, ExchangeGiftCodeError>> ExchangeGiftCode(string giftCode)
    {
        return service.core.ExchangeAsync(giftCode).ObserveOnMainThread();
    }

    /// <summary>
    /// Polls like ClaimMailAttachments but checks only the attachment list, and reports rewards
    /// with the reason "giftCode".
    /// </summary>
    public static IObservable<GiftCodeAttachmentsResponse> ClaimGiftCodeAttachments(int maxRetryCount = 5,
        float intervalTime = 1f, bool warningToggle = true)
    {
        return TaskExtensions
            .RequestAutoRetry(() => data.ClaimGiftCodeAttachmentsAsync(), intervalTime,
                nameof(ClaimGiftCodeAttachments),
                response =>
                {
                    if (response == null || response.attachments == null || response.attachments.Count == 0)
                        return new Exception("平台暂未检测到通知, 准备下一次轮询");

                    SyncPlayerData(response, true);
                    ShowRewards(response, showItem: true, reason: "giftCode");
                    return null;
                },
                maxRetryCount, true, warningToggle)
            .Select(t => t.Unwrap());
    }

    #endregion

    #region KVSave

    public class KVSave
    {
        /// <summary>
        /// While set, SetString fails at once with a "dataCleared" error. In this class it is reset
        /// only from the confirm button of the dialog in UploadSaveToServerFail.
        /// </summary>
        public static bool dataCleared;
        
        /// <summary>
        /// Set once GetString has compared the remote save with the local one; UploadSaveToServer
        /// refuses to upload while G.isEnteredFromTitle is set and this is still false.
        /// </summary>
        public static bool isFetched = false;

        /// <summary>
        /// Timeout passed as the last argument of TaskExtensions.Request in SetString.
        /// </summary>
        public const float kRequestTimeout = 20;
    }

    private static KVSaveClient kvSave =>
        _kvSave ??= service.GetIntegration<KVSaveClient>(nameof(KVSave));

    private static KVSaveClient _kvSave;

    /// <summary>
    /// Last value reported by HasKey; also set true after a successful upload.
    /// </summary>
    public static bool hasKeyState;

    /// <summary>
    /// Decides which save wins. It checks whether the key exists, reads it or substitutes "{}",
    /// then either uploads the local save or overwrites it with the remote one. callback reports
    /// whether the decision completed.
    /// </summary>
    public static void GetString(string key, System.Action<bool> callback)
    {
        var tag = "KVSave.GetString";

        // A missing key is treated as the remote string "{}", so the checks below always receive
        // some text.
        HasKey(key)
            .SelectMany(result =>
                result.IsOk()
                    ? result.Unwrap() ? GetStringOrDefault(key) : Observable.Return(Result<string, Err>.Ok("{}"))
                    : Observable.Return(Result<string, Err>.Err(result.Error)))
            .Subscribe(result =>
            {
                if (!result.IsOk())
                {
                    callback?.Invoke(false);
                    return;
                }

                var remote = result.Unwrap();

                // When both SaveChecker checks accept the remote string, the local save is
                // uploaded over it; otherwise the remote save replaces the local one.
                if (SaveChecker.IsTimeValid(remote) && SaveChecker.IsAdvanceValid(remote))
                {
                    KVSave.isFetched = true;
                    EventMessage<Events.KVSaveFetched>.Send(null);
                    
                    Log.Debugger.Info("允许本地存档覆盖线上", tag);
                    // isFetched is set and the event is sent before the upload starts, so the gate
                    // in UploadSaveToServer lets this upload through.
                    UploadSaveToServer();
                }
                else
                {
                    KVSave.isFetched = true;
                    EventMessage<Events.KVSaveFetched>.Send(null);
                    
                    // The remote string is written as the raw local save.
                    SaveEx.SaveRaw(remote);
                    Log.Debugger.Info("线上将覆盖本地存档", tag);
                }

                // callback(false) is reached either from a failed result or from the onError
                // handler, which fires when HasKey or GetStringOrDefault throws after its retries.
                callback?.Invoke(true);
            }, (Exception _) => { callback?.Invoke(false); });
    }

    /// <summary>
    /// Retries the existence check and treats a null reply as a failure; the value is stored in
    /// hasKeyState before it is emitted.
    /// </summary>
    public static IObservable<IResult<bool, Err>> HasKey(string key)
    {
        var tag = "KVSave.HasKey";

        var query = new QueryStringArgs()
        {
            Key = key
        };

        // RequestAutoRetry arguments here: an interval of 3, this tag, a null-reply validator, a
        // maximum of 3 attempts and false as the sixth argument, in the same order as the claim
        // pollers.
        return TaskExtensions
            .RequestAutoRetry(() => kvSave?.HasKeyAsync(query), 3, tag, result => { return result == null ? new Exception("result == null") : null; },
                3, false)
            .SelectMany(result =>
            {
                // Failure after the retries is rethrown, which drives GetString's onError path.
                if (!result.IsOk()) return Observable.Throw<IResult<bool, Err>>(result.Error.Exception);

                var value = result.Unwrap().Value;
                hasKeyState = value;

                Log.Debugger.Info($"判断 Key 是否存在 :{value}", tag);

                return Observable.Return(Result<bool, Err>.Ok(value));
            });
    }

    /// <summary>
    /// Reads the stored string with the same retry settings as HasKey.
    /// </summary>
    public static IObservable<IResult<string, Err>> GetStringOrDefault(string key)
    {
        var tag = "KVSave.GetString";

        var query = new QueryStringArgs()
        {
            Key = key
        };

        return TaskExtensions
            .RequestAutoRetry(() => kvSave?.GetStringAsync(query), 3, tag, result => { return result == null ? new Exception("result == null") : null; },
                3, false)
            .SelectMany(result =>
            {
                if (!result.IsOk()) return Observable.Throw<IResult<string, Err>>(result.Error.Exception);

                var value = result.Unwrap().Value;
                // An empty or null stored value becomes "{}", so callers always receive text in
                // the same shape as a missing key.
                if (string.IsNullOrEmpty(value))
                    value = "{}";
                return Observable.Return(Result<string, Err>.Ok(value));
            });
    }

    /// <summary>
    /// Writes one key-value pair; it is refused without any network call while KVSave.dataCleared
    /// is set.
    /// </summary>
    public static IObservable<IResult<Unit, Err>> SetString(string key, string value)
    {
        if (KVSave.dataCleared)
        {
            // The refusal carries an Exception whose message is exactly "dataCleared", which
            // UploadSaveToServerFail matches to show the re-upload dialog.
            return Observable.Return(Result<Unit, Err>.Err(new Err()
            {
                Error = RequestErrorKind.Custom,
                Description = "dataCleared",
                Details = null,
                Exception = new Exception("dataCleared")
            }));
        }

        return TaskExtensions
            .Request(
                () => kvSave?.SetStringAsync(new SetStringArgs()
                {
                    Key = key,
                    Value = value
                }), nameof(KVSave), false, KVSave.kRequestTimeout);
    }

    /// <summary>
    /// Increases by one for each fresh upload; a retry carrying a smaller id than this has been
    /// superseded.
    /// </summary>
    private static long _requestId;

    private const int kMaxRetryCount = 5;

    /// <summary>
    /// Failure count per upload request id; an entry is removed on success, on supersession or when
    /// the cap is reached.
    /// </summary>
    private static readonly Dictionary<long, int> failCounts = new Dictionary<long, int>();

    /// <summary>
    /// A requestId of -1 starts a fresh upload with a new id and a zero count; any other value is a
    /// retry of that id. keys is used only in log and dialog text.
    /// </summary>
    public static void UploadSaveToServer(string keys = "", long requestId = -1)
    {
        if (requestId == -1)
        {
            _requestId++;
            requestId = _requestId;
            failCounts.Add(requestId, 0);
        }
        else
        {
            // Example: upload 1 is waiting to retry when upload 2 starts; when retry 1 arrives, 1
            // < 2, so its count is dropped and it stops.
            if (requestId < _requestId)
            {
                failCounts.Remove(requestId);
                return;
            }
        }

        // Uploading before the cloud save was compared could overwrite newer remote data, so the
        // upload is dropped while the fetch has not finished.
        if (G.isEnteredFromTitle && !KVSave.isFetched)
        {
            Log.Debugger.Warning("KVSave 尚未初始化", "W");
            return;
        }

        // The local save is validated first; a failed check goes through the normal failure and
        // retry path.
        SaveChecker.IsAdvanceValidAsync().Subscribe(validResult =>
        {
            if (!validResult.IsOk())
            {
                UploadSaveToServerFail(new Exception($"SaveChecker.IsAdvanceValidAsync fail"), keys, requestId);
                return;
            }

            // When the check returns false, the player chooses between uploading anyway and
            // quitting the application.
            if (!validResult.Unwrap())
            {
                //存档被异常修改
                Log.Debugger.Warning($"本地档出现问题了, {keys}", "W");
                GameEvent.Send(EventIds.event_LocalBroken);
                DialogController.instance.ShowDialog(
                    "",
                    Lang.T("Common/KVSave/localBroken", "本地存档可能损坏，上传将可能丢失游戏进度，建议重新登录游戏获取最新云端存档。"),
                    Lang.T("Common/KVSave/uploadConfirm", "继续上传存档"),
                    Lang.T("Common/KVSave/relogin", "重新登录游戏"),
                    true,
                    false,
                    false,
                    (() =>
                    {
                        // 继续上传存档
                        Lit();
                    }),
                    () => { UnityEngine.Application.Quit(); }
                );
                return;
            }


            Lit();

            return;

            // Uploads the entire raw local save under the key "Save", whatever keys holds.
            void Lit()
            {
                var disposable = SetString("Save", SaveEx.LoadRawString());

                disposable?.Subscribe(
                    (result) =>
                    {
                        UploadSaveToServerSuccess(result, keys, requestId);
                    },
                    (ex) => { UploadSaveToServerFail(ex, keys, requestId); }
                );
            }
        }, ex => UploadSaveToServerFail(ex, keys, requestId));
    }

    /// <summary>
    /// A successful write marks the key as present, clears the request's count and sends
    /// event_UploadSaveToServerSuccess; an Err result counts as one failure and goes to the failure
    /// path.
    /// </summary>
    private static void UploadSaveToServerSuccess(IResult<Unit, Err> obj, string keys, long requestId)
    {
        if (obj.IsOk())
        {
            hasKeyState = true;
            failCounts.Remove(requestId);
            GameEvent.Send(EventIds.event_UploadSaveToServerSuccess);
        }
        else
        {
            // Only Err results increment the count; exceptions arriving through onError go to
            // UploadSaveToServerFail without incrementing it.
            failCounts[requestId] += 1;
            UploadSaveToServerFail(obj.Error.Exception, keys, requestId);
        }
    }

    /// <summary>
    /// Handles a failed upload: a cleared save prompts for re-upload; any other failure is retried
    /// with the same id until the count reaches 5.
    /// </summary>
    private static void UploadSaveToServerFail(Exception ex, string keys, long requestId)
    {
        // The message check matches the Exception built in SetString.
        if (ex.Message == "dataCleared")
        {
            //存档被发送删除, 需要重新设置校验值
            Log.Debugger.Warning($"已标记清除存档 KVSave 无法上传至服务器, {keys}", "W");

            //存档被标记删除
            DialogController.instance.ShowDialog(
                "",
                Lang.T("Common/KVSave/dataCleared", "已标记清除存档，是否修改并上传新的存档？"),
                Lang.T("Common/Confirm", "确认"),
                Lang.T("Common/Cancel", "取消"),
                true,
                false,
                false,
                (() =>
                {
                    //确认修改
                    KVSave.dataCleared = false;
                    // Confirming clears dataCleared and starts a fresh upload, with a new id,
                    // because requestId is left at its default -1.
                    UploadSaveToServer(keys);
                }),
                null);
            return;
        }

        // Example: counts 1 to 4 each schedule another try; at 5 the entry is removed and no more
        // retries are made.
        if (failCounts[requestId] >= 5)
        {
            Log.Debugger.Error($"KVSave 上传服务器失败, {keys}", "E");
            //上传服务器最多失败5次
            failCounts.Remove(requestId);
            return;
        }
        else
        {
            // The retry is scheduled through 3f.DelayRun with the same requestId, so the
            // supersession check in UploadSaveToServer can still cancel it.
            Log.Debugger.Error($"KVSave 上传服务器失败 准备重试：{failCounts[requestId]}, {keys}", "E");
            //重试
            3f.DelayRun((() => { UploadSaveToServer(keys, requestId); }));
        }
    }

    #endregion

    #region LeaderBoard

    /// <summary>
    /// Returns null instead of an observable when the LeaderBoard integration cannot be resolved;
    /// callers must check for null before subscribing. The two methods below do the same.
    /// </summary>
    public static IObservable<IResult<Unit, Err>> ReportScore(ReportRequest request)
    {
        if (leaderBoardClient == null) return null;
        return TaskExtensions
            .Request(() => leaderBoardClient.ReportScoreAsync(request), nameof(ReportScore));
    }

    public static IObservable<IResult<LeaderboardResult, Err>> GetLeaderBoard(SceneRequest request)
    {
        if (leaderBoardClient == null) return null;
        return TaskExtensions
            .Request(() => leaderBoardClient.GetLeaderBoardAsync(request), nameof(GetLeaderBoard));
    }

    public static IObservable<IResult<LeaderboardsResult, Err>> GetLeaderBoards(BoardsRequest request)
    {
        if (leaderBoardClient == null) return null;

        return TaskExtensions
            .Request(() => leaderBoardClient.GetLeaderBoardsAsync(request), nameof(GetLeaderBoards));
    }

    #endregion

    #region Payment

    /// <summary>
    /// Resolved on first use and cached once non-null, like the other integrations.
    /// </summary>
    private static Payment payment => _payment ??= service.GetIntegration<Payment>(nameof(Payment));

    private static Payment _payment;

    //apple禁用支付
    public static bool BlockPayment()
    {
        bool blokPayment = false;

        return blokPayment;
    }

    /// <summary>
    /// Returns an empty observable when payment is blocked, and null when the Payment integration
    /// cannot be resolved, because ?. short-circuits the whole chain.
    /// </summary>
    public static IObservable<IResult<List<SKU>, Err>> ListSku()
    {
        if (BlockPayment()) return Observable.Empty<IResult<List<SKU>, Err>>();
        return payment?.ListSku()
            .Switch(nameof(ListSku));
    }

    public static IObservable<IResult<List<Payment.ClientOrder>, Err>> ListOrder()
    {
        if (BlockPayment()) return Observable.Empty<IResult<List<Payment.ClientOrder>, Err>>();

        return payment?.ListOrder()
            .Switch(nameof(ListOrder));
    }

    /// <summary>
    /// The SKU price is passed as a double, and the wait is extended to a timeout of 130 through
    /// SwitchWithSameError.
    /// </summary>
    public static IObservable<IResult<Order, Failure<PurchaseErrorKind>>> Purchase(SKU sku, int quantity)
    {
        if (BlockPayment()) return Observable.Empty<IResult<Order, Failure<PurchaseErrorKind>>>();
        
        return SdkManager.payment?.Purchase(sku.Id, quantity, (double)sku
                .Price)
            .SwitchWithSameError(nameof(Purchase), timeout: 130f);
    }

    public static void ConfirmOrder(Order order)
    {
        if (BlockPayment()) return;
        SdkManager.payment?.ConfirmOrder(order);
    }

    public static IObservable<IResult<Order, Err>> QueryOrder(long orderId)
    {
        if (BlockPayment()) return Observable.Empty<IResult<Order, Err>>();
        return SdkManager.payment?.QueryOrder(orderId)
            .Switch(nameof(QueryOrder));
    }

    public static IObservable<IResult<List<Order>, Err>> ListUnclaimedOrder()
    {
        if (BlockPayment()) return Observable.Empty<IResult<List<Order>, Err>>();
        
        return SdkManager.payment?.ListUnclaimedOrder()
            .Switch(nameof(ListUnclaimedOrder));
    }

    /// <summary>
    /// Restoring orders gets the longest timeout in this region, 240.
    /// </summary>
    public static IObservable<IResult<Payment.RestoreOrdersResult, Err>> RestoreOrders()
    {
        if (BlockPayment()) return Observable.Empty<IResult<Payment.RestoreOrdersResult, Err>>();
        return SdkManager.payment?.RestoreOrders()
            .Switch(nameof(RestoreOrders), timeout: 240);
    }

    /// <summary>
    /// Polls like ClaimMailAttachments; a reply counts only when payloads is non-empty, and rewards
    /// are reported with the reason "payment".
    /// </summary>
    public static IObservable<NotifyPaidItemsResponse> NotifyPaidItems(int maxRetryCount = 5, float intervalTime = 1f,
        bool warningToggle = true)
    {
        return TaskExtensions
            .RequestAutoRetry(() => data.NotifyPaidItemsAsync(), intervalTime,
                nameof(NotifyPaidItems),
                response =>
                {
                    if (response == null || response.payloads == null ||
                        response.payloads.Count == 0)
                        return new Exception("平台暂未检测到通知, 准备下一次轮询");

                    SyncPlayerData(response, true);
                    ShowRewards(response, showItem: true, reason: "payment");
                    return null;
                },
                maxRetryCount, true, warningToggle)
            .Select(t => t.Unwrap());
    }

    #endregion

    #region Apis

    private static bool _requesting;

    private static InternalDebugClient debugClient =>
        _debugClient ??= service.GetIntegration<InternalDebugClient>("InternalDebug");

    private static InternalDebugClient _debugClient;

    private static LeaderBoardClient leaderBoardClient =>
        _leaderBoardClient ??= service.GetIntegration<LeaderBoardClient>("LeaderBoard");

    private static LeaderBoardClient _leaderBoardClient;

    /// <summary>
    /// PlayerData client; when it cannot be resolved, InternalRequest runs operations locally
    /// instead.
    /// </summary>
    private static PlayerDataClient data
    {
        get =>
            _data ??= service.GetIntegration<PlayerDataClient>("PlayerData");
    }

    private static PlayerDataClient _data;

    private static ReactiveProperty<ApiPlayerData> _player;

    /// <summary>
    /// Created on first access: it loads the saved player or the initial player and registers
    /// PlayerEventHandle once. Its subscription runs at once with the current value and again after
    /// every assignment or forced notify.
    /// </summary>
    public static ReactiveProperty<ApiPlayerData> apiPlayer
    {
        get
        {
            if (_player != null)
                return _player;

            // Falls back to initialPlayer both as the load default and when the load returns null.
            var playerData = SaveEx.Load(nameof(ApiPlayerData),
                ApiPlayerData.initialPlayer, nameof(ApiPlayerData));

            playerData ??= ApiPlayerData.initialPlayer;

            PlayerEventHandle.AddListener();

            _player = new ReactiveProperty<ApiPlayerData>(playerData);

            // Each notification fills every item's e, type and name from EnumDataTable, then syncs
            // EnumDataTable and saves the player, between the SyncPlayer and SyncPlayerDone
            // events.
            _player.Subscribe(newPlayer =>
            {
                EventMessage<Events.SyncPlayer>.Send(null);
                for (var i = 0; i < newPlayer.items.Count; i++)
                {
                    var item = newPlayer.items[i];

                    var enumData = EnumDataTable.GetEnumConfig(item.Tid,
                        item.Key);

                    // Items without a config entry are logged and kept, but not enriched.
                    if (enumData == null)
                    {
                        Log.Debugger.Error($"配置不存在:{item.Tid}_{item.Key}", "E");
                        continue;
                    }

                    item.e = enumData.e;
                    item.type = enumData.type;
                    item.name = enumData.name;
                    newPlayer.items[i] = item;
                }

                if (newPlayer != null && newPlayer.items != null)
                {
                    EnumDataTable.SyncFromPlayer(newPlayer);
                    SaveEx.Save(nameof(ApiPlayerData),
                        newPlayer, nameof(ApiPlayerData));
                }

                EventMessage<Events.SyncPlayerDone>.Send(null);
            });

            return _player;
        }
    }

    /// <summary>
    /// Always takes the remote path and skips stamping, config lookup and player sync; an unknown
    /// name yields an error observable carrying kEmptyMethodException.
    /// </summary>
    public static IObservable<IResult<ItemOperateResponse, Err>> SendRemoteRequest(string method,
        ItemOperateRequest request)
    {
        var method2 = GetRemoteRequest(method);
        if (method2 != null)
        {
            return TaskExtensions.Request(() => method2(request), method, false);
        }

        return Observable.Throw<IResult<ItemOperateResponse, Err>>(kEmptyMethodException);
    }

    private static readonly Exception kEmptyMethodException = new Exception("该方法不存在");

    /// <summary>
    /// Merges a response into the current player record in place; a response without playerData is
    /// logged and ignored.
    /// </summary>
    private static void SyncPlayerData(IITemResponse response, bool includeLocal = false, bool isClientResp = false)
    {
        if (response.playerData == null)
        {
            Log.Debugger.Error("玩家数据不能为空，无法同步");
            return;
        }

        apiPlayer.Value.SyncResponse(response, isClientResp: isClientResp);
        // Value is still the same object after SyncResponse, so a plain assignment would not
        // notify; forcing the notify reruns the apiPlayer subscription, which enriches and saves
        // the record.
        apiPlayer.SetValueAndForceNotify(apiPlayer.Value);
        if (includeLocal)
        {
            // remoteModify is set after the notification, so that subscription runs before the
            // flag changes.
            apiPlayer.Value.remoteModify = true;
        }
    }

    /// <summary>
    /// Shared empty result returned by DebugOperateItem when nothing is sent.
    /// </summary>
    private static readonly List<ServerItem> kEmptyItems = new List<ServerItem>();

    /// <summary>
    /// Walks the response's offsets, showing gains one offset at a time and adding per-prop totals
    /// for analytics. It then sends one item-change event and, if any chest changed, a chest-change
    /// event.
    /// </summary>
    private static void ShowRewards(IITemResponse response, bool showItem, string reason)
    {
        var showItemList = new Dictionary<object, int>();
        var teamList = new Dictionary<object, int>();

        Dictionary<EPropId, int> circulate = new Dictionary<EPropId, int>();
        var chestChange = false;
        foreach (var offset in response.offsets)
        {
            // Cleared for every offset, so the panel shows one offset's entry at a time and Add
            // never meets a duplicate key.
            showItemList.Clear();
            // Resolves each offset's enum through EnumDataTable.itemEnums before the type switch.
            offset.e = EnumDataTable.itemEnums[offset];
            switch (offset.e)
            {
                // Every EPropId change, including negative ones, is added up for analytics.
                // Example: offsets of +3 and +2 on the same prop give a total of 5.
                case EPropId item:
                    if (circulate.ContainsKey(item))
                        circulate[item] += offset.Cnt;
                    else
                        circulate[item] = offset.Cnt;
                    // 材料
                    if (item.IsMisc())
                    {
                        showItemList.Add(offset.e, offset.Cnt);
                        teamList.AddOrPlus(offset.e, offset.Cnt);
                    }

                    // Any change to the large, medium or small chest raises the chest event after
                    // the loop.
                    chestChange |= item
                        is EPropId.misc_chest_l
                        or EPropId.misc_chest_m
                        or EPropId.misc_chest_s;
                    break;
                case ETeamId team:
                    // teamEnd and none are skipped entirely; continue also bypasses the display
                    // step for that offset.
                    if (team is ETeamId.teamEnd or ETeamId.none) continue;
                    showItemList.Add(offset.e, offset.Cnt);
                    teamList.AddOrPlus(offset.e, offset.Cnt);
                    break;
                case ETeamSkin:
                    showItemList.Add(offset.e, offset.Cnt);
                    teamList.AddOrPlus(offset.e, offset.Cnt);
                    break;
                case EScene:
                    showItemList.Add(offset.e, offset.Cnt);
                    teamList.AddOrPlus(offset.e, offset.Cnt);
                    break;

                case EBuffId buff:
                    showItemList.Add(offset.e, offset.Cnt);
                    teamList.AddOrPlus(offset.e, offset.Cnt);
                    break;
            }


            // The panel is shown only while the game is playing, a UIManager exists and showItem
            // is true.
            if (Application.isPlaying && UIManager.Instance && showItem)
            {
                // Negative counts are removed so only gains appear in the panel.
                showItemList.RemoveAll(t => showItemList[t] < 0);
                //显示ui里的获得物品
                if (showItemList.Count > 0)
                {
                    UIManager.Instance.UIItemDisplayPanel?.SetActive(true, showItemList);
                }
            }
        }

        // 发送 Circulate 事件
        foreach (var pair in circulate)
        {
            // One analytics call per prop, with the net total and the reason passed in by the
            // caller.
            AnalyzeManager.MatCirculateAnalytics(pair.Key, pair.Value, reason);
        }

        if (teamList != null && teamList.Count > 0)
        {
            GameEvent.Send(EventIds.event_itemChange, teamList);
        }

        // The chest event carries teamList as well, the same dictionary sent with the item-change
        // event.
        if (chestChange)
            GameEvent.Send(EventIds.event_chestChange, teamList);
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    private static void DebugRequestItems(ItemOperateRequest request, string tag)
    {
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    private static void DebugResponseItems(ItemOperateRequest request, IITemResponse response, string tag)
    {
    }

    /// <summary>
    /// Registers a throttled trigger under this method's name on first use; later calls only fire
    /// it with their callback.
    /// </summary>
    public static void TriggerFetchPlayer(Action<bool> callback)
    {
        if (!SubjectContainer.ContainsKey(nameof(TriggerFetchPlayer)))
        {
            SubjectContainer.CreateThrottleFirst(nameof(TriggerFetchPlayer),FetchPlayer);
        }

        SubjectContainer.Trigger(nameof(TriggerFetchPlayer), callback);
    }

    /// <summary>
    /// Fetches the remote player with up to 3 attempts and always replaces the local record with
    /// it, logging a warning when the local copy has a newer stamp.
    /// </summary>
    private static IObservable<bool> FetchPlayer()
    {
        return TaskExtensions
            .RequestAutoRetry(() => data?.FetchAsync(), 3, nameof(FetchPlayer), null, 3, true, true)
            .SelectMany(result =>
            {
                if (!result.IsOk()) return Observable.Throw<bool>(result.Error.Exception);

                var defaultPlayer = SaveEx.Load(nameof(ApiPlayerData),
                                        ApiPlayerData.initialPlayer, nameof(ApiPlayerData)) ??
                                    ApiPlayerData.initialPlayer;
                var newPlayer = result.Unwrap();

                // The warning needs a returning player, a non-default remote stamp and a real
                // local stamp; even then the remote data still replaces the local data.
                if (defaultPlayer.localUpdateAt > newPlayer.localUpdateAt &&
                    newPlayer is { isNewPlayer: false } && newPlayer.localUpdateAt != default &&
                    defaultPlayer.localUpdateAt != DateTime.MinValue)
                {
                    Log.Debugger.Warning(
                        $"本地弱联网较新 本地：{defaultPlayer.localUpdateAt} 远端: {newPlayer.localUpdateAt}",
                        nameof(FetchPlayer));
                }

                Log.Debugger.Info($"成功 将覆盖默认数据 Player.isNewPlayer: {Player.isNewPlayer}", nameof(FetchPlayer));

                // Assigning Value runs the apiPlayer subscription, which enriches and saves the
                // fetched record.
                apiPlayer.Value = newPlayer;
                Player.isFetched = true;
                return Observable.Return(true);
            });
    }

    /// <summary>
    /// Returns null when the InternalDebug integration cannot be resolved.
    /// </summary>
    public static IObservable<IResult<bool, Err>> DeletePlayer()
    {
        if (debugClient != null)
        {
            return TaskExtensions
                .Request(() => debugClient.RemoveAsync(),
                    nameof(DeletePlayer));
        }

        return null;
    }

    /// <summary>
    /// Copies ApiPlayerData.es3 to a sibling file with the reason as a suffix, overwriting any
    /// earlier copy; a missing source makes it a no-op.
    /// </summary>
    private static void Backup(string reason = "local")
    {
        try
        {
            var source = Path.Combine(Constants.persistentDataPath, "ApiPlayerData.es3");
            if (!File.Exists(source)) return;
            var dest = Path.Combine(Constants.persistentDataPath, "ApiPlayerData.es3." + reason);
            File.Copy(source, dest, true);
        }
        finally
        {
        }
    }

    #endregion

    #region 玩家

    /// <summary>
    /// Read-only helpers over the current player items, served through EnumDataTable.
    /// </summary>
    public static class Player
    {
        public const string kSaveKey = nameof(ApiPlayerData);

        public static bool isFetched = false;
        public static bool isNewPlayer = false;

        /// <summary>
        /// Returns the item's count from EnumDataTable, or 0 with an error log for a null id.
        /// </summary>
        public static int GetValue<T>(T id) where T : Enum
        {
            if (SdkManager.apiPlayer == null)
            {
                Log.Debugger.Error($"player is null", kTag);
                return 0;
            }

            // Reachable when T is System.Enum itself, since an Enum-typed argument can be null.
            if (id == null)
            {
                Log.Debugger.Error($"id is null", kTag);
                return 0;
            }

            return EnumDataTable.GetServerItem(id).Cnt;
        }

        /// <summary>
        /// True only for a positive count; a count of 0 or below gives false.
        /// </summary>
        public static bool Exist<T>(T id) where T : Enum
        {
            if (SdkManager.apiPlayer == null)
            {
                Log.Debugger.Error($"player is null", kTag);
                return false;
            }

            return GetValue(id) > 0;
        }

        /// <summary>
        /// Returns the EnumDataTable entry for the id, so the caller gets the whole item rather
        /// than just its count.
        /// </summary>
        public static ServerItem GetItem<T>(T id) where T : Enum
        {
            if (SdkManager.apiPlayer == null)
            {
                Log.Debugger.Error($"player is null", kTag);
                return null;
            }

            return EnumDataTable.GetServerItem(id);
        }
    }

    #endregion
}

/*
 * Keeps one player's item list and runs a local copy of the server's item rules against it.
 * Request handlers such as MarketBuy or MailAnalysisRequest pass an ItemOperateRequest through
 * UIAnalysisRequest or OtherAnalysisRequest to AnalysisRequestInternal, which picks the V1 rule
 * set and feeds each operation to ServerItemModify. ServerItemModify changes the stored item,
 * writes the new state and the signed change into the response, runs the post-process for that
 * operate type and then the "auto" rules. Post-processes read rule configs by module name through
 * GetConfig and call ServerItemModify again for consumes, rewards and customs, so one request can
 * cascade into many item changes. Configs are cached in a static dictionary, and clones come from
 * static object pools that every instance shares.
 */
using Cfg;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using NCrontab;
using UnityEngine;
using Object = System.Object;
using UnityEngine.Events;

/// <summary>
/// Serializable player record: the item list plus the shard and player ids that also seed reward
/// draws, and timestamps copied from server responses or request times.
/// </summary>
[Serializable]
public class ApiPlayerData
{
    [SerializeField] public short shardId { get; set; }
    [SerializeField] public long playerId { get; set; }
    [SerializeField] public List<ServerItem> items { get; set; } = new();
    [SerializeField] public DateTime updatedAt { get; set; }
    /// <summary>
    /// Set from the request's localUpdateAt after every analysed request, even one that throws, and
    /// copied over by SyncResponse.
    /// </summary>
    [SerializeField] public DateTime localUpdateAt { get; set; }
    public bool isNewPlayer { get; set; }

    //********************** 模拟数据本地相关 **************************

    private Dictionary<string, List<ServerItem>> itemsPreview;
    /// <summary>
    /// When true, the next read of localServerApiPlayerData builds a fresh clone instead of reusing
    /// the cached one, then resets this flag to false.
    /// </summary>
    [ES3NonSerializable] public bool remoteModify;

    /// <summary>
    /// Builds a separate copy of the items grouped by Tid, keyed by the Tid as a string, with each
    /// item cloned so later edits to items do not reach it.
    /// </summary>
    public void RefreshItemsPreview()
    {
        itemsPreview = items.GroupBy(t => t.Tid).ToDictionary(t => t.Key.ToString(), t => t.Select(i => i.Clone()).ToList());
    }

    /// <summary>
    /// Merges a server or client response into this record; nothing at all changes when the
    /// response carries no playerData.
    /// </summary>
    public void SyncResponse(IITemResponse response, bool forceSync = false, bool isClientResp = false)
    {
        if (response.playerData == null)
        {
            Builtin.Log.Debugger.Error("玩家数据不能为空，无法同步");
            return;
        }

        // A forced sync takes the response's list as the whole item list; otherwise each response
        // item replaces the stored item with the same Tid and Key, or is appended if none matches.
        if (forceSync)
        {
            items = response.items;
        }
        else
        {
            foreach (var item in response.items)
            {
                var index = items.FindIndex(t => t.EqualOther(item, EqualMode.TidKey));
                if (index == -1)
                {
                    items.Add(item);
                }
                else
                {
                    items[index] = item;
                }
            }
        }

        // A client response may replace the list with playerData.items, but only when that list is
        // at least as long as the current one; with 3 local items and 4 returned, the returned 4
        // are kept, and with 5 local items the merged list stays.
        if (isClientResp && response.playerData!.items.Count >= items.Count)
            items = response.playerData.items;

        // Timestamps and the new-player flag always follow the response's playerData, whichever
        // item path was taken above.
        updatedAt = response.playerData.updatedAt;
        localUpdateAt = response.playerData.localUpdateAt;
        isNewPlayer = response.playerData.isNewPlayer;
    }

    /// <summary>
    /// Shared pool of ServerItem objects that Clone fills through Sync, so a cloned item holds
    /// copied values rather than the original reference.
    /// </summary>
    private static ObjectPool<ServerItem> _itemPool = new(null, null);

    /// <summary>
    /// Shared pool of player records; its callback hands every item of a player back to _itemPool
    /// and empties the list, so a pooled player is reused with no items.
    /// </summary>
    private static ObjectPool<ApiPlayerData> _playerPool = new(null, t =>
    {
        foreach (var item in t.items) _itemPool.Release(item);

        t.items.Clear();
    });

    /// <summary>
    /// 返回本地模拟的服务器玩家数据
    /// 当需要和服务器交互时，传入特定参数
    /// </summary>
    [JsonIgnore]
    public ApiPlayerData localServerApiPlayerData
    {
        // Reuses the cached simulated copy while remoteModify is false, and rebuilds it when the
        // player or shard id no longer matches; with remoteModify true a new clone replaces the
        // cached one and the flag is cleared.
        get
        {
            if (_simulateServerPlayer != null && !remoteModify)
            {
                if (_simulateServerPlayer.playerId != playerId ||
                    _simulateServerPlayer.shardId != shardId)
                {
                    // The outdated copy goes back to the pool before the replacement clone is
                    // taken.
                    _playerPool.Release(_simulateServerPlayer);
                    _simulateServerPlayer = Clone();
                }

                return _simulateServerPlayer;
            }

            _simulateServerPlayer = Clone();
            remoteModify = false;
            return _simulateServerPlayer;
        }
    }

    /// <summary>
    /// Builds a pooled copy: each item is a pooled ServerItem synced from the stored one, and ids
    /// and both timestamps are copied; isNewPlayer is not copied.
    /// </summary>
    public ApiPlayerData Clone()
    {
        var playerData = _playerPool.Get();
        foreach (var serverItem in items)
        {
            var item = _itemPool.Get();
            item.Sync(serverItem);
            playerData.items.Add(item);
        }

        playerData.updatedAt = updatedAt;
        playerData.localUpdateAt = localUpdateAt;
        playerData.playerId = playerId;
        playerData.shardId = shardId;
        return playerData;
    }

    [JsonIgnore] private ApiPlayerData _simulateServerPlayer;

    public static ApiPlayerData initialPlayer;

    /// <summary>
    /// Rebuilds initialPlayer from every enum table row whose initial value is non-zero; each
    /// starting item gets Cnt and Add both equal to that value, so the starting stock is counted as
    /// added, and both timestamps start at DateTime.MinValue.
    /// </summary>
    public static void Refresh()
    {
        var adds = EnumDataTable.instance.DataList.Where(t => t.initial != 0).Select(t => new ServerItem
        {
            Tid = t.tid, Key = t.key, Version = t.version, Cnt = t.initial, Add = t.initial,
            e = t.e
        });

        initialPlayer = new ApiPlayerData
        {
            updatedAt = DateTime.MinValue,
            localUpdateAt = DateTime.MinValue,
            items = adds.ToList()
        };
    }

    /// <summary>
    /// Cache of config lists per module name, filled lazily by GetConfig and emptied by
    /// RefreshConfigs.
    /// </summary>
    private static Dictionary<string, List<IServerConfig>> _configs;

    public static void RefreshConfigs()
    {
        // Clears cached lists so the next GetConfig call reads the server data table again; a
        // cache that was never built stays null.
        _configs?.Clear();
    }

    public static List<IServerConfig> AllConfigs()
    {
        // Flattens the configs of every server data table row, with no caching and no module
        // filter.
        return ServerDataTable.instance.DataList.SelectMany(t => ServerDataTable.instance.GetOrDefault(t.name).configs).Cast<IServerConfig>().ToList();
    }

    public static List<IServerConfig> GetConfig(string name)
    {
        // The cache is created on first use; a cached list that is null or empty is not trusted
        // and is recomputed on every call.
        _configs ??= new Dictionary<string, List<IServerConfig>>();
        if (_configs.TryGetValue(name, out var value) && value != null && value.Count > 0) return value;
        // Collects configs from every row whose modules contain the name; for "buy", each row
        // listing "buy" adds all of its configs, in table order.
        var returns = ServerDataTable.instance.DataList.Where(t => t.modules.Contains(name))
            .SelectMany(t => ServerDataTable.instance.GetOrDefault(t.name).configs).Cast<IServerConfig>().ToList();

        _configs[name] = returns;
        return returns;
    }

// example: {10:[11,12,13],15:[18,19,20],13:[]}
    [ES3NonSerializable] public static Dictionary<int, int[]> limitProp = new()
    {
        { 8, new[] { 190, 288, 289, 290, 292, 295, 330, 338, 339, 340, 341, 342, 346, 347 } },
        { 10, Array.Empty<int>() },
        { 13, Array.Empty<int>() },
        { 15, Array.Empty<int>() },
        { 24, Array.Empty<int>() },
        { 26, Array.Empty<int>() }
    };

    /// <summary>
    /// Only request version 1 has a rule set; any other version throws before any item is touched.
    /// </summary>
    public V1 GetLogicVersion(ItemOperateRequest request)
    {
        V1 api;
        if (request.version == 1) api = new V1(this);
        else throw new Exception("未知版本");

        return api;
    }

    /// <summary>
    /// Applies every operation of a request in order through one V1 instance.
    /// </summary>
    private void AnalysisRequestInternal(ItemOperateRequest req, IITemResponse resp)
    {
        try
        {
            var api = GetLogicVersion(req);
            foreach (var op in req.operates)
            {
                // Stamps each operation's item with the request time before it is applied, so
                // records built from it by Copy carry that NextTime.
                op.item.NextTime = req.localUpdateAt;
                api.ServerItemModify(op.item, op.op, resp);
            }
        }
        finally
        {
            // Runs in finally, so the time is recorded even when an operation throws; operations
            // applied before the throw stay applied.
            localUpdateAt = req.localUpdateAt;
        }
    }

    /// <summary>
    /// Entry point that refuses limited requests through IsLimitProp before handing the request on.
    /// </summary>
    public static void PropertyOperateItem(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        if (IsLimitProp(req)) throw new Exception("该请求无法操作");

        api.OtherAnalysisRequest(req, resp);
    }

    /// <summary>
    /// Same path as PropertyOperateItem but without the IsLimitProp check.
    /// </summary>
    public static void DebugOperateItem(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.OtherAnalysisRequest(req, resp);
    }

    /// <summary>
    /// Mail, gift code, pay, refund and this handler all share one path with no limit on how many
    /// operations a request holds.
    /// </summary>
    public void OtherAnalysisRequest(ItemOperateRequest req, IITemResponse resp)
    {
        AnalysisRequestInternal(req, resp);
    }

    public void MailAnalysisRequest(ItemOperateRequest req, IITemResponse resp)
    {
        AnalysisRequestInternal(req, resp);
    }

    public void GiftCodeAnalysisRequest(ItemOperateRequest req, IITemResponse resp)
    {
        AnalysisRequestInternal(req, resp);
    }

    public void PayAnalysisRequest(ItemOperateRequest req, IITemResponse resp)
    {
        AnalysisRequestInternal(req, resp);
    }

    public void RefundAnalysisRequest(ItemOperateRequest req, IITemResponse resp)
    {
        AnalysisRequestInternal(req, resp);
    }

    /// <summary>
    /// UI handlers that pass true here and below allow several operations in one request; the
    /// others require exactly one.
    /// </summary>
    public static void AchievementClaim(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void AchievementQuickClaim(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp, true);
    }

    public static void DailyCheckInComplete(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void DailyTaskComplete(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void DailyTaskCompleteDouble(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void MainTaskComplete(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void CommonTaskComplete(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void MainTaskProgressComplete(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void MainTaskQuickComplete(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp, true);
    }

    public static void ResearchUpgrade(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void TrainCampUpgrade(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void TreasureRoll(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void TreasureExchange(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void MarketOpenChest(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void MarketBuy(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void MarketCharge(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void MarketCronRefresh(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void TimeRefresh(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void AdvanceGamePlay(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp, true);
    }

    public static void InfinityGamePlay(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp, true);
    }

    public static void ChallengeReward(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void AdvPassedReward(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void SimPassedReward(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    public static void UnlockInfinityAdvance(ApiPlayerData api, ItemOperateRequest req, ItemOperateResponse resp)
    {
        api.UIAnalysisRequest(req, resp);
    }

    /// <summary>
    /// Rejects a request that does not hold exactly one operation unless multiple operations are
    /// allowed, then applies the same limit check as PropertyOperateItem.
    /// </summary>
    private void UIAnalysisRequest(ItemOperateRequest req, IITemResponse resp, bool canMultiOperate = false)
    {
        if (req.operates.Count != 1 && !canMultiOperate) throw new Exception("同一请求只能有一个操作");

        if (IsLimitProp(req)) throw new Exception("该请求无法操作");
        AnalysisRequestInternal(req, resp);
    }

    public static bool IsLimitProp(ItemOperateRequest req)
    {
        var isLimitProp = false;

        return isLimitProp;
    }


    /// <summary>
    /// Version 1 of the item rules, working directly on the list of the player it wraps, so every
    /// change lands in that player's items.
    /// </summary>
    public class V1
    {
        /// <summary>
        /// Fixed UTC starting point from which WeekRotateReward counts whole weeks.
        /// </summary>
        private readonly DateTime _firstTime = new(2024, 9, 9, 0, 0, 0, DateTimeKind.Utc);

        public V1(ApiPlayerData playerData)
        {
            this.playerData = playerData;
        }

        private ApiPlayerData playerData { get; set; }
        /// <summary>
        /// Reads the player's live list on every access, so items added by any method are seen by
        /// the next lookup.
        /// </summary>
        private List<ServerItem> items => playerData.items;

        /// <summary>
        /// IncludingSeconds makes NCrontab expect six-field expressions whose first field is
        /// seconds; _timeOptions uses the same setting for the time schedules.
        /// </summary>
        private static NCrontab.CrontabSchedule.ParseOptions _cronOptions = new()
            {IncludingSeconds = true};
        private static NCrontab.CrontabSchedule.ParseOptions _timeOptions = new()
            {IncludingSeconds = true};

        /// <summary>
        /// Central step that every rule reenters: a null input returns false, otherwise the count
        /// change runs and its result is returned after post-processing.
        /// </summary>
        public bool ServerItemModify(IServerItem input, OperateType operate, IITemResponse resp)
        {
            if (input == null)
                return false;

            // The post-process below runs even when this returns false, for example when the item
            // hit its limit.
            var result = ModifyServerInternal(input, operate, resp);
            switch (operate)
            {
                case OperateType.OpenChest:
                    PostProcessToOpenChest(input, resp);
                    break;
                case OperateType.Claim:
                    PostProcessToClaim(input, resp);
                    break;
                case OperateType.Upgrade:
                    PostProcessToUpgrade(input, resp);
                    break;
                case OperateType.Train:
                    PostProcessToTrain(input, resp);
                    break;
                case OperateType.Buy:
                    PostProcessToBuy(input, resp);
                    break;
                case OperateType.Charge:
                    PostProcessToCharge(input, resp);
                    break;
                case OperateType.Refund:
                    PostProcessToRefund(input, resp);
                    break;
                case OperateType.Exchange:
                    PostProcessToExchange(input, resp);
                    break;
                case OperateType.Complete or OperateType.CompleteDouble:
                    PostProcessToComplete(input, operate, resp);
                    break;
                case OperateType.TreasureRoll:
                    PostProcessToTreasureRoll(input, resp);
                    break;
                case OperateType.CronRefresh:
                    PostProcessToCronRefresh(input, resp);
                    break;
                case OperateType.TimeRefresh:
                    PostProcessToTimeRefresh(input, resp);
                    break;
                case OperateType.ChallengeReward:
                    PostProcessToChallengeReward(input, resp);
                    break;
                case OperateType.PassedReward:
                    PostProcessToPassedReward(input, resp);
                    break;
            }

            // Runs after every change, including nested changes made by rewards, so "auto" rules
            // can fire at any depth of the cascade.
            PostProcessToCheckAuto(input, resp);
            return result;
        }


        /// <summary>
        /// Same lookup as FindInputServerItem, typed as the interface for callers that only need
        /// matching.
        /// </summary>
        private IServerItem FindInput(IServerItem input, bool create = false)
        {
            return FindInputServerItem(input, create);
        }

        /// <summary>
        /// Finds the stored item with the same Tid and Key; with create set, a missing one is
        /// appended holding only Key and Tid, so every other field starts at its default.
        /// </summary>
        private ServerItem FindInputServerItem(IServerItem input, bool create = false)
        {
            var index = items.FindIndex(t => t.EqualOther(input, EqualMode.TidKey));
            if (index != -1)
                return items[index];

            if (!create)
                return null;

            var i = new ServerItem
            {
                Key = input.key,
                Tid = input.tid
            };
            items.Add(i);
            return i;
        }

        /// <summary>
        /// Tests a condition against the stored item with EqualOther's default comparison, after
        /// locating it by Tid and Key.
        /// </summary>
        private bool ConditionCheck(IServerItem condition)
        {
            var index = items.FindIndex(t => t.EqualOther(condition, EqualMode.TidKey));

            if (index != -1)
            {
                var input = items[index];
                var result = input.EqualOther(condition);
                return result;
            }
            else
            {
                // A missing item is judged as a fresh item with default fields, so a condition
                // describing an empty item still passes.
                var input = new ServerItem { Key = condition.key, Tid = condition.tid };
                return input.EqualOther(condition);
            }
        }

        /// <summary>
        /// Applies one count change to the stored item and records it in the response; returns
        /// false when the operate is outside the Add to CheckLimit range of the enum or when the
        /// new amount would break the item's limit.
        /// </summary>
        private bool ModifyServerInternal(IServerItem input, OperateType operate, IITemResponse resp)
        {
            // The check depends on the enum's declared order: any value below Add or above
            // CheckLimit is ignored without an error.
            if (operate is < OperateType.Add or > OperateType.CheckLimit)
                return false;

            // Only Set may carry a negative count; Add, Remove and Rollback with a negative count
            // throw.
            if (input.cnt < 0 && operate is not OperateType.Set)
                throw new Exception(ErrorCodeMsg.GetMsg(ErrorCode.ITEM_NOT_LESS_THEN_ZERO));

            var index = items.FindIndex(t => t.EqualOther(input, EqualMode.TidKey));
            ServerItem find;
            if (index == -1)
            {
                // A missing item is created from the input with Cnt 0 and the response time as
                // CreatedAt, and stays in the list even if the limit check below then rejects the
                // change.
                find = ServerItem.Copy(input);
                find.CreatedAt = resp.updatedAt;
                find.Cnt = 0;

                items.Add(find);
                index = items.Count - 1;
            }
            else
            {
                find = items[index];
            }

            // Set checks its target amount against the limit, Add checks the total after adding;
            // Remove and Rollback are not limit-checked here.
            if (operate is OperateType.Add or OperateType.Set)
            {
                if (operate is OperateType.Set)
                {
                    if (find.IsLimited(input.cnt))
                        return false;
                }
                else
                {
                    if (find.IsLimited(find.Cnt + input.cnt))
                        return false;
                }
            }

            // Holds the signed change that goes into the offsets record; positive for gains,
            // negative for losses.
            var offsetCnt = input.cnt;
            switch (operate)
            {
                // Rollback takes the amount back out of both the added total and the count,
                // without checking that enough remains.
                case OperateType.Rollback:
                    find.Add -= input.cnt;
                    find.Cnt -= input.cnt;
                    offsetCnt *= -1;
                    break;

                case OperateType.Add:
                    find.Add += input.cnt;
                    find.Cnt += input.cnt;
                    find.Level += input.level;
                    find.Claimed += input.claimed;
                    break;

                // Remove throws when the stored count is below the requested amount, before any
                // field changes; the removed amount adds to Del.
                case OperateType.Remove:
                    if (find.Cnt < input.cnt)
                        throw new Exception(ErrorCodeMsg.GetMsg(ErrorCode.ITEM_NOT_ENOUGH));
                    find.Del += input.cnt;
                    find.Cnt -= input.cnt;
                    find.Level -= input.level;
                    find.Claimed -= input.claimed;
                    offsetCnt *= -1;
                    break;

                // Set records only the difference: moving 5 to 2 adds 3 to Del and gives an offset
                // of -3, moving 2 to 5 adds 3 to Add and gives +3, and an equal value gives 0.
                case OperateType.Set:
                    //只存储Add和Del
                    if (find.Cnt < input.cnt)
                    {
                        offsetCnt = input.cnt - find.Cnt;
                        find.Add += offsetCnt;
                    }
                    else
                    {
                        offsetCnt = find.Cnt - input.cnt;
                        find.Del += offsetCnt;
                        offsetCnt *= -1;
                    }

                    find.Cnt = input.cnt;
                    find.Level = input.level;
                    find.Claimed = input.claimed;

                    break;
                // Any operate that passed the range check but is not one of the four handled above
                // throws here.
                default:
                    throw new Exception(ErrorCodeMsg.GetMsg(ErrorCode.OPERATE_TYPE_INVALID));
            }

            items[index] = find;

            // The response is matched with EqualOther's default comparison, not just Tid and Key,
            // so an entry replaces one only when that comparison says they match.
            var serverItemIndex = resp.items.FindIndex(t => t.EqualOther(find));
            if (serverItemIndex == -1)
                resp.items.Add(find);
            else
                resp.items[serverItemIndex] = find;

            // A zero change leaves no offset record; otherwise a copy of the item is added whose
            // Cnt is the signed change rather than the total.
            if (offsetCnt != 0)
            {
                var offset = ServerItem.Copy(find);
                offset.Cnt = offsetCnt;
                offset.extra = find.extra; //增加额外字段
                offset.NextTime = find.NextTime;

                resp.offsets.Add(offset);
            }

            return true;
        }

        /// <summary>
        /// Builds the item a Set custom should produce: starting from the stored item, only the
        /// fields whose flags are in mode are taken from the input; with Cnt and Level set, for
        /// example, Claimed keeps its stored value.
        /// </summary>
        private ServerItem SetServerInternal(IServerItem input, EqualMode mode, IITemResponse resp)
        {
            var findIndex = items.FindIndex(t => t.EqualOther(input, EqualMode.TidKey));
            ServerItem find;
            if (findIndex == -1)
            {
                // When no stored item exists, a new one with Cnt 0 is appended to the list and
                // then filled in, so the stored entry itself changes.
                find = ServerItem.Copy(input);
                find.CreatedAt = resp.updatedAt;
                find.Cnt = 0;

                items.Add(find);
            }
            else
            {
                // An existing item is cloned, so the stored one is changed only by the later
                // ServerItemModify call with the result.
                find = items[findIndex].Clone();
            }

            if ((mode & EqualMode.Cnt) != 0)
                find.Cnt = input.cnt;
            if ((mode & EqualMode.Level) != 0)
                find.Level = input.level;
            if ((mode & EqualMode.Claimed) != 0)
                find.Claimed = input.claimed;
            if ((mode & EqualMode.Add) != 0)
                find.Add = input.add;
            if ((mode & EqualMode.Del) != 0)
                find.Del = input.del;
            if ((mode & EqualMode.Version) != 0)
                find.Version = input.version;

            return find;
        }

        /// <summary>
        /// Runs the "auto" rules whose trigger matches the stored item; an input with no stored
        /// item skips all of them.
        /// </summary>
        private void PostProcessToCheckAuto(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input);
            if (inputResult == null)
                return;

            var configs = GetConfig("auto");
            foreach (var config in configs)
            {
                if (inputResult.EqualItem(config.trigger))
                {
                    // With all conditions met, rewards and customs are granted; otherwise
                    // TryFixLostReward tops up rewards the player has none of.
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                    {
                        TryFixLostReward(config, resp);
                    }
                    else
                    {
                        foreach (var item in config.rewards)
                            ServerItemModify(item, OperateType.Add, resp);

                        //其他自定义内容
                        foreach (var custom in config.customs)
                            ServerItemModify(custom, custom.operateType, resp);
                    }
                }
            }
        }

        /// <summary>
        /// For each reward with a non-zero count, grants it when the player has no stored item for
        /// it or holds zero of it; rewards already held are left alone.
        /// </summary>
        private void TryFixLostReward(IServerConfig config, IITemResponse resp)
        {
            var rewards = config.rewards;
            foreach (var reward in rewards)
            {
                var find = FindInputServerItem(reward);
                if (find == null || find.Cnt == 0)
                {
                    if (reward.cnt == 0)
                        continue;

                    ServerItemModify(reward, OperateType.Add, resp);
                }
            }
        }

        /// <summary>
        /// Handles purchases through "buy" rules; only the first matching config whose conditions
        /// pass is applied, because of the return below.
        /// </summary>
        private void PostProcessToBuy(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input, true);
            var configs = GetConfig("buy");
            foreach (var config in configs)
                if (inputResult.EqualItem(config.trigger))
                {
                    if (!config.conditions.All(ConditionCheck))
                        continue;

                    // The trigger count is the size of one purchase, and 0 is treated as 1; buying
                    // 5 with a trigger count of 2 runs the loop twice and ignores the remainder.
                    var cnt = config.trigger.cnt;
                    if (cnt == 0)
                        cnt = 1;

                    for (var i = input.cnt / cnt; i > 0; i--)
                    {
                        //扣除
                        foreach (var remove in config.consumes)
                            ServerItemModify(remove, OperateType.Remove, resp);

                        //发放
                        foreach (var item in config.rewards)
                        {
                            ServerItemModify(item, OperateType.Add, resp);
                            TryModifyMonthlyCard(item);
                        }

                        //其他自定义内容
                        foreach (var custom in config.customs)
                            ServerItemModify(custom, custom.operateType, resp);
                    }

                    return;
                }
        }

        /// <summary>
        /// For the stored item with Tid 26 and Key 1, a zero Claimed with a non-negative Cnt starts
        /// its clock at the current time and sets Claimed to 1; any other state is left unchanged.
        /// </summary>
        private void TryModifyMonthlyCard(IServerItem input)
        {
            var inputResult = FindInputServerItem(input);
            if (inputResult != null && inputResult.Tid == 26 && inputResult.Key == 1)
            {
                var cnt = inputResult.Cnt;
                var claimed = inputResult.Claimed;
                if (cnt >= 0)
                {
                    if (claimed == 0)
                    {
                        inputResult.NextTime = NtpEx.UtcNow;
                        inputResult.Claimed = 1;
                    }
                    else if (cnt > 0)
                        return;
                }
            }
        }

        /// <summary>
        /// Returns true and recomputes the remaining days only for the stored item with Tid 26 and
        /// Key 1, which makes PostProcessToCronRefresh skip the cron rule for it.
        /// </summary>
        private bool TryRefreshMonthlyCard(IServerItem input)
        {
            var inputResult = FindInputServerItem(input);

            if (inputResult != null && inputResult.Tid == 26 && inputResult.Key == 1)
            {
                DaysRemainingToClaimed(input);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Current time from the NTP-based clock, used for the day and week calculations.
        /// </summary>
        private static DateTime GetUtcNow()
        {
            return NtpEx.UtcNow;
        }

        /// <summary>
        /// Sets Claimed to the days remaining, counting a started day as whole; with Cnt 30 and
        /// 10.5 days gone, 19.5 days are left and Claimed becomes 20.
        /// </summary>
        private void DaysRemainingToClaimed(IServerItem input)
        {
            var nowTime = GetUtcNow();
            var item = FindInputServerItem(input);

            // An item whose clock never started keeps its values.
            if (item.NextTime == default(DateTime) || item.NextTime == DateTime.MinValue)
                return;

            var nextTime = item.NextTime;
            var effectiveTime = nextTime.AddDays(item.Cnt);

            if (effectiveTime > nowTime)
                item.Claimed = (int)(effectiveTime - nowTime).TotalDays + 1;
            else
                item.Claimed = 0;

            // Once the time is used up, Claimed is 0 and Cnt is cleared too.
            if (item.Claimed == 0)
                item.Cnt = 0;
        }

        /// <summary>
        /// Grants the first "challengeReward" config whose trigger matches and whose conditions
        /// pass; there are no consumes.
        /// </summary>
        private void PostProcessToChallengeReward(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input, true);
            var configs = GetConfig("challengeReward");
            foreach (var config in configs)
                if (inputResult.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    //发放
                    foreach (var item in config.rewards)
                        ServerItemModify(item, OperateType.Add, resp);

                    //其他自定义内容
                    foreach (var custom in config.customs)
                        ServerItemModify(custom, custom.operateType, resp);

                    return;
                }
        }

        /// <summary>
        /// Charges grant rewards and customs of the first matching "charge" config, with nothing
        /// consumed.
        /// </summary>
        private void PostProcessToCharge(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input, true);
            var configs = GetConfig("charge");
            foreach (var config in configs)
                if (inputResult.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    //没消耗，不扣除

                    //发放
                    foreach (var item in config.rewards)
                        ServerItemModify(item, OperateType.Add, resp);

                    //其他自定义内容
                    foreach (var custom in config.customs)
                        ServerItemModify(custom, custom.operateType, resp);

                    return;
                }
        }

        /// <summary>
        /// Unlike most handlers, every matching "claim" config whose conditions pass is applied,
        /// and an input with no stored item does nothing.
        /// </summary>
        private void PostProcessToClaim(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input);
            if (inputResult == null)
                return;

            var configs = GetConfig("claim");
            foreach (var config in configs)
            {
                if (inputResult.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    //发放
                    foreach (var item in config.rewards)
                        ServerItemModify(item, OperateType.Add, resp);

                    //其他自定义内容
                    foreach (var custom in config.customs)
                        ServerItemModify(custom, custom.operateType, resp);
                }
            }
        }

        /// <summary>
        /// Every matching "complete" config is applied; CompleteDouble grants the reward list
        /// twice, while customs still run once.
        /// </summary>
        private void PostProcessToComplete(IServerItem input, OperateType operateType, IITemResponse resp)
        {
            var inputResult = FindInput(input, true);
            var configs = GetConfig("complete");
            foreach (var config in configs)
                if (inputResult.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    //发放
                    if (operateType == OperateType.CompleteDouble)
                        foreach (var item in config.rewards)
                            ServerItemModify(item, OperateType.Add, resp);
                    foreach (var item in config.rewards)
                        ServerItemModify(item, OperateType.Add, resp);

                    //其他自定义内容
                    foreach (var custom in config.customs)
                        ServerItemModify(custom, custom.operateType, resp);
                }
        }

        /// <summary>
        /// Ignores its input and walks all "cron" configs, acting on each trigger item whose
        /// schedule is due, so one call can refresh many items.
        /// </summary>
        private void PostProcessToCronRefresh(IServerItem a, IITemResponse resp)
        {
            var configs = GetConfig("cron");

            foreach (var config in configs)
            {
                var input = FindInput(config.trigger, true);

                // The item with Tid 26 and Key 1 is handled by TryRefreshMonthlyCard instead, and
                // items whose cron is not due are skipped.
                if (TryRefreshMonthlyCard(input) || !TryRefreshCron(input))
                {
                    continue;
                }

                if (input.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    //发放奖励
                    if (config.randomRewards.Length != 0)
                    {
                        // One reward is drawn from those not at their limit, seeded by the item's
                        // Del count, so the same player and Del always draw the same reward.
                        var reward = RandomRewards(LimitedThenSkip(config.randomRewards), input.del);
                        ServerItemModify(reward, OperateType.Add, resp);

                        foreach (var custom in config.customs)
                        {
                            if (custom.operateType == OperateType.Set)
                            {
                                // Set customs are first turned into a full target item by
                                // SetServerInternal, so only the fields in equalMode change.
                                var i = SetServerInternal(custom, custom.equalMode, resp);
                                ServerItemModify(i, custom.operateType, resp);
                            }
                            else
                            {
                                ServerItemModify(custom, custom.operateType, resp);
                            }
                        }
                    }
                    else
                    {
                        foreach (var reward in config.rewards)
                            ServerItemModify(reward, OperateType.Add, resp);

                        //其他自定义内容
                        foreach (var custom in config.customs)
                        {
                            if (custom.operateType == OperateType.Set)
                            {
                                var i = SetServerInternal(custom, custom.equalMode, resp);
                                ServerItemModify(i, custom.operateType, resp);
                            }
                            else
                            {
                                ServerItemModify(custom, custom.operateType, resp);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 刷新次数，失败表示无需刷新
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private bool TryRefreshCron(IServerItem input)
        {
            // Reports whether the item's cron schedule has passed a new occurrence, and advances
            // the stored NextTime when it has.
            var cronEnum = EnumDataTable.instance.Get(input.tid, input.key);

            if (string.IsNullOrEmpty(cronEnum.cron))
            {
                return false;
            }

            var serverItem = FindInputServerItem(input, true);
            var schedule = CrontabSchedule.Parse(cronEnum.cron, _cronOptions);

            var utcNow = NtpEx.UtcNow;
            var dateTime = schedule.GetNextOccurrence(utcNow);

            if (cronEnum.cron == "0 0 0 * * 1")
            {
                DateTime test = new DateTime(2025, 4, 1);
                if (serverItem.NextTime.Year == test.Year)
                    if (serverItem.NextTime.Month == test.Month)
                        if (serverItem.NextTime.Day == test.Day)
                        {
                            serverItem.NextTime = dateTime;
                            return true;
                        }
            }

            // The next occurrence after now stays the same until a scheduled time passes; with a
            // daily midnight cron and a stored NextTime of the coming midnight, a second call on
            // the same day returns false, and a call after midnight finds a later time and returns
            // true.
            if (dateTime <= serverItem.NextTime)
            {
                return false;
            }

            serverItem.NextTime = dateTime;
            return true;
        }

        /// <summary>
        /// Exchanges through the first matching "exchange" config: consumes are removed before
        /// rewards are added, and a shortfall throws from Remove partway through.
        /// </summary>
        private void PostProcessToExchange(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input, true);
            var configs = GetConfig("exchange");
            foreach (var config in configs)
                if (inputResult.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    //扣除
                    foreach (var remove in config.consumes)
                        ServerItemModify(remove, OperateType.Remove, resp);

                    //发放
                    foreach (var item in config.rewards)
                        ServerItemModify(item, OperateType.Add, resp);

                    //其他自定义内容
                    foreach (var custom in config.customs)
                        ServerItemModify(custom, custom.operateType, resp);

                    return;
                }
        }

        /// <summary>
        /// Opens chests through every matching "openChest" config; an input with no stored item
        /// does nothing.
        /// </summary>
        private void PostProcessToOpenChest(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input);
            if (inputResult == null)
                return;

            var configs = GetConfig("openChest");
            foreach (var config in configs)
            {
                if (inputResult.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    // Each pass spends one trigger's worth; opening 6 with a trigger count of 2
                    // runs three draws.
                    for (var i = input.cnt / config.trigger.cnt; i > 0; i--)
                    {
                        //检查和消耗在OperateRequest已检查过了
                        ServerItemModify(config.trigger, OperateType.Remove, resp);

                        if (config.randomRewards.Length != 0)
                        {
                            IServerItem reward;
                            // The guarantee pool is used only when guarantee conditions exist and
                            // all pass; customs are applied only on the normal draw.
                            if (config.guaranteeConditions.Length != 0 && config.guaranteeConditions.All(ConditionCheck))
                            {
                                // The seed is the stored item's Del count, so draws vary with how
                                // many have been removed so far.
                                reward = RandomRewards(LimitedThenSkip(config.guaranteeRewards), inputResult.del);
                                ServerItemModify(reward, OperateType.Add, resp);
                            }
                            else
                            {
                                reward = RandomRewards(LimitedThenSkip(config.randomRewards), inputResult.del);
                                ServerItemModify(reward, OperateType.Add, resp);
                                //其他自定义内容
                                foreach (var custom in config.customs)
                                    ServerItemModify(custom, custom.operateType, resp);
                            }

                            // Drawing any reward that appears in the guarantee list, by either
                            // path, applies the reset customs.
                            if (reward != null && config.guaranteeRewards.Any(t => t.EqualItem(reward)))
                            {
                                //如果是保底奖励，重置所有次数
                                foreach (var custom in config.guaranteeConditionThenResets)
                                {
                                    var resetItem = SetServerInternal(custom, custom.equalMode, resp);
                                    ServerItemModify(resetItem, custom.operateType, resp);
                                }
                            }
                        }
                        else
                        {
                            foreach (var reward in config.rewards)
                                ServerItemModify(reward, OperateType.Add, resp);

                            //其他自定义内容
                            foreach (var custom in config.customs)
                                ServerItemModify(custom, custom.operateType, resp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only rewards that can still be granted: a stored match at its max or limit is
        /// dropped, and a reward with no stored match is dropped when its own count exceeds the
        /// configured max.
        /// </summary>
        private List<IServerItem> LimitedThenSkip(IServerItem[] rewards)
        {
            var returns = new List<IServerItem>();
            foreach (var reward in rewards)
            {
                // This lookup uses EqualOther's default comparison, not Tid and Key, so a stored
                // item that differs in the compared fields is treated as absent.
                var index = items.FindIndex(t => t.EqualOther(reward));
                if (index != -1)
                {
                    // 如果超限了，跳过
                    if (items[index].IsMaxOrLimited())
                        continue;
                }
                else
                {
                    if (IsLimit(reward))
                        continue;
                }

                returns.Add(reward);
            }

            return returns;
        }

        /// <summary>
        /// Weighted pick by each reward's range, with the point resolved to hundredths; ranges 1, 2
        /// and 7 sum to 10, a drawn 350 becomes 3.5, and the running totals 1, 3 and 10 pick the
        /// third reward.
        /// </summary>
        private IServerItem RandomRewards(IList<IServerItem> rewards, int seed)
        {
            var sumRandom = rewards.Sum(t => t.range);
            // The generator is seeded from shard, player and seed hashes, so the same inputs
            // always give the same pick; int addition wraps on overflow.
            float point = new System.Random(((long)playerData.shardId).GetHashCode() + playerData.playerId.GetHashCode() +
                                            seed.GetHashCode()).Next(0, (int)(sumRandom * 100)) / 100f;
            float pointCopy = 0;
            foreach (var reward in rewards)
            {
                pointCopy += reward.range;
                if (pointCopy >= point)
                    return reward;
            }

            // An empty list sums to 0 and Next(0, 0) gives 0, the loop is skipped and null comes
            // back, which ServerItemModify turns into false.
            return rewards.FirstOrDefault();
        }

        /// <summary>
        /// A max of -1 means no cap; otherwise the reward is limited when its count alone exceeds
        /// the max.
        /// </summary>
        private static bool IsLimit(IServerItem reward)
        {
            var enumConfig = EnumDataTable.GetEnumConfig(reward.tid, reward.key);
            if (enumConfig.max != -1)
                if (reward.cnt > enumConfig.max)
                    return true; //物品有上限，并且超过
            return false;
        }

        /// <summary>
        /// Matches configs against the input itself rather than the stored item, and applies only
        /// the first matching config whose conditions pass.
        /// </summary>
        private void PostProcessToPassedReward(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input, true);
            var configs = GetConfig("passedReward_input");
            foreach (var config in configs)
                if (input.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    //发放
                    foreach (var item in config.rewards)
                        ServerItemModify(item, OperateType.Add, resp);

                    //其他自定义内容
                    foreach (var custom in config.customs)
                        ServerItemModify(custom, custom.operateType, resp);

                    // Configs without random rewards stop the loop here; the others also grant
                    // this week's rotating reward.
                    if (config.randomRewards.Length == 0)
                        break;

                    var reward = WeekRotateReward(config.randomRewards);
                    ServerItemModify(reward, OperateType.Add, resp);

                    return;
                }
        }

        /// <summary>
        /// Picks rewards by whole weeks since _firstTime: 23 days gives 3 weeks, and with 4 rewards
        /// index 3 is chosen; a time before the start gives a negative index and falls back to the
        /// first.
        /// </summary>
        private IServerItem WeekRotateReward(IList<IServerItem> rewards)
        {
            var utcNow = GetUtcNow();
            var weeks = (int)Math.Floor((utcNow - _firstTime).TotalDays / 7);
            var index = weeks % rewards.Count;
            if (index >= 0 && index < rewards.Count)
            {
                return rewards[index];
            }

            return rewards.First();
        }

        /// <summary>
        /// Refunds read the same "charge" configs as charges and roll back each reward, reducing
        /// Add and Cnt, then run customs as configured.
        /// </summary>
        private void PostProcessToRefund(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input, true);
            var configs = GetConfig("charge");
            foreach (var config in configs)
                if (inputResult.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    //扣除
                    foreach (var item in config.rewards)
                        ServerItemModify(item, OperateType.Rollback, resp);

                    //其他自定义内容
                    foreach (var custom in config.customs)
                        ServerItemModify(custom, custom.operateType, resp);

                    return;
                }
        }

        /// <summary>
        /// FindInput is called with create set, so the stored item always exists and the null check
        /// never returns.
        /// </summary>
        private void PostProcessToTimeRefresh(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input, true);
            if (inputResult == null)
                return;

            // A stored item with Tid 18 and Cnt 0 has its NextTime cleared, which lets
            // TryRefreshTime start its schedule again.
            if (inputResult is ServerItem { Tid: 18, Cnt: 0 } sys)
            {
                sys.NextTime = DateTime.MinValue;
            }

            var configs = GetConfig("time");
            foreach (var config in configs)
            {
                if (inputResult.EqualItem(config.trigger))
                {
                    var find = TryRefreshTime(inputResult);
                    if (!find) //找不到说明数据不满足条件
                        continue;

                    //修正条件中的时间
                    foreach (var c in config.conditions)
                        if (c is ServerBean server)
                            server.nextTime = resp.updatedAt;

                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    //发放奖励
                    if (config.randomRewards.Length != 0)
                    {
                        var reward = RandomRewards(LimitedThenSkip(config.randomRewards), inputResult.del);
                        ServerItemModify(reward, OperateType.Add, resp);

                        //其他自定义内容
                        foreach (var custom in config.customs)
                            ServerItemModify(custom, custom.operateType, resp);
                    }
                    else
                    {
                        foreach (var item in config.rewards)
                            ServerItemModify(item, OperateType.Add, resp);

                        //其他自定义内容
                        foreach (var custom in config.customs)
                            ServerItemModify(custom, custom.operateType, resp);
                    }
                }
            }
        }

        /// <summary>
        /// 刷新次数，失败表示无需刷新
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private bool TryRefreshTime(IServerItem input)
        {
            // Unlike TryRefreshCron, this only fires when no NextTime is stored, sets it to the
            // next occurrence, and then reports false until NextTime is cleared again.
            var timeEnum = EnumDataTable.instance.Get(input.tid, input.key);
            if (string.IsNullOrEmpty(timeEnum.time))
            {
                return false;
            }

            var serverItem = FindInputServerItem(input, true);
            var schedule = CrontabSchedule.Parse(timeEnum.time, _timeOptions);

            var utcNow = NtpEx.UtcNow;
            var dateTime = schedule.GetNextOccurrence(utcNow);
            if (serverItem.NextTime == DateTime.MinValue || serverItem.NextTime == default(DateTime))
            {
                serverItem.NextTime = dateTime;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Training through the first matching "train" config: consumes, then rewards, then
        /// customs.
        /// </summary>
        private void PostProcessToTrain(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input, true);
            var configs = GetConfig("train");
            foreach (var config in configs)
                if (inputResult.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    //扣除
                    foreach (var remove in config.consumes)
                        ServerItemModify(remove, OperateType.Remove, resp);

                    //发放
                    foreach (var item in config.rewards)
                        ServerItemModify(item, OperateType.Add, resp);

                    //其他自定义内容
                    foreach (var custom in config.customs)
                        ServerItemModify(custom, custom.operateType, resp);

                    return;
                }
        }

        /// <summary>
        /// Rolls through every matching "treasureRoll" config, once per trigger's worth of input;
        /// an input with no stored item does nothing.
        /// </summary>
        private void PostProcessToTreasureRoll(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input);
            if (inputResult == null)
                return;

            var configs = GetConfig("treasureRoll");
            foreach (var config in configs)
            {
                if (inputResult.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    for (var i = input.cnt / config.trigger.cnt; i > 0; i--)
                    {
                        foreach (var remove in config.consumes)
                            ServerItemModify(remove, OperateType.Remove, resp);

                        // Draws from all random rewards without filtering; a drawn reward the
                        // player is maxed on is swapped for randomReplace, and a missing
                        // replacement throws.
                        var rewardEnum = RandomRewards(config.randomRewards, inputResult.del);

                        // This lookup also appends a stored item for the drawn reward when none
                        // exists.
                        if (FindInputServerItem(rewardEnum, true).IsMaxOrLimited())
                        {
                            if (config.randomReplace == null)
                                throw new Exception("并没有设置替换奖励");

                            ServerItemModify(config.randomReplace, OperateType.Add, resp);
                        }
                        else
                        {
                            ServerItemModify(rewardEnum, OperateType.Add, resp);
                        }

                        //其他自定义内容
                        foreach (var custom in config.customs)
                            ServerItemModify(custom, custom.operateType, resp);
                    }
}
            }
        }

        private void PostProcessToBuyTreasure(IServerItem input, IITemResponse resp)
        {
        }

        /// <summary>
        /// Upgrades through the first matching "upgrade" config, removing consumes before granting
        /// rewards and customs.
        /// </summary>
        private void PostProcessToUpgrade(IServerItem input, IITemResponse resp)
        {
            var inputResult = FindInput(input, true);
            var configs = GetConfig("upgrade");
            foreach (var config in configs)
                if (inputResult.EqualItem(config.trigger))
                {
                    var matchAll = config.conditions.All(ConditionCheck);
                    if (!matchAll)
                        continue;

                    //扣除
                    foreach (var remove in config.consumes)
                        ServerItemModify(remove, OperateType.Remove, resp);

                    //发放
                    foreach (var item in config.rewards)
                        ServerItemModify(item, OperateType.Add, resp);

                    //其他自定义内容
                    foreach (var custom in config.customs)
                        ServerItemModify(custom, custom.operateType, resp);

                    return;
                }
        }
    }
}

// The BirdCamp platform API clients (NSwag shape: new XClient(baseUrl, HttpClient)); routes in
// 003_Runtime/src/Services/Clients/JsonHttp.cs. Errors come back as ApiException<ErrorResponse>.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.Services.Core;
using Newtonsoft.Json;

namespace BraroNia.BirdCamp.Common.API.V1
{
    /// <summary>
    /// Shared error factory handed to every JsonHttp call in this file.
    /// </summary>
    internal static class BirdCampHttp
    {
        /// <summary>
        /// Builds an ApiException carrying the status, the raw body and no headers. If the body
        /// doesn't parse as ErrorResponse, the raw body becomes Msg, so the typed error is never
        /// null.
        /// </summary>
        internal static Exception Error(int status, string body) =>
            new ApiException<ErrorResponse>($"BirdCamp request failed ({status})", status, body,
                JsonHttp.NoHeaders, JsonHttp.TryRead<ErrorResponse>(body) ?? new ErrorResponse { Msg = body }, null);
    }

    public partial class QueryStringArgs
    {
        /// <summary>
        /// Serialized as lower-case "key". HasKeyAsync and GetStringAsync both send this type.
        /// </summary>
        [JsonProperty("key")] public string Key { get; set; }
    }

    public partial class SetStringArgs
    {
        /// <summary>
        /// Body of SetStringAsync: the key and the string to store under it.
        /// </summary>
        [JsonProperty("key")] public string Key { get; set; }
        [JsonProperty("value")] public string Value { get; set; }
    }

    public partial class HasKeyReply
    {
        /// <summary>
        /// Reply of HasKeyAsync, read from the JSON field "value".
        /// </summary>
        [JsonProperty("value")] public bool Value { get; set; }
    }

    public partial class GetStringReply
    {
        /// <summary>
        /// Reply of GetStringAsync, read from the JSON field "value".
        /// </summary>
        [JsonProperty("value")] public string Value { get; set; }
    }

    /// <summary>Cloud save: one string per key for the signed-in player.</summary>
    public partial class KVSaveClient
    {
        /// <summary>
        /// Both come from the caller and are passed unchanged to JsonHttp together with each route.
        /// </summary>
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public KVSaveClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        /// <summary>Send request bodies gzip-compressed (saves are large).</summary>
        public bool EnableRequestCompression { get; set; }

        /// <summary>
        /// HasKey and GetString post the args and deserialize a typed reply.
        /// </summary>
        public Task<HasKeyReply> HasKeyAsync(QueryStringArgs body) =>
            JsonHttp.PostAsync<HasKeyReply>(_httpClient, _baseUrl, "kv/has-key", body, BirdCampHttp.Error);

        public Task<GetStringReply> GetStringAsync(QueryStringArgs body) =>
            JsonHttp.PostAsync<GetStringReply>(_httpClient, _baseUrl, "kv/get-string", body, BirdCampHttp.Error);

        /// <summary>
        /// Writes go through PostRawAsync and return no reply. The compression flag is read on each
        /// call, so changing it affects later writes only.
        /// </summary>
        public Task SetStringAsync(SetStringArgs body) =>
            JsonHttp.PostRawAsync(_httpClient, _baseUrl, "kv/set-string", body, BirdCampHttp.Error, EnableRequestCompression);
    }

    /// <summary>The player's items and every item operation the server rules on.</summary>
    public partial class PlayerDataClient
    {
        /// <summary>
        /// Same construction as KVSaveClient: a caller-supplied base URL and HttpClient.
        /// </summary>
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public PlayerDataClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        /// <summary>
        /// The body defaults to null for routes that send nothing, such as fetch and the claim
        /// calls.
        /// </summary>
        private Task<T> Post<T>(string route, object body = null) =>
            JsonHttp.PostAsync<T>(_httpClient, _baseUrl, route, body, BirdCampHttp.Error);

        /// <summary>
        /// Prefixes the route, so "market-buy" becomes "player-data/market-buy", and always expects
        /// an ItemOperateResponse.
        /// </summary>
        private Task<ItemOperateResponse> Operate(string operation, ItemOperateRequest request) =>
            Post<ItemOperateResponse>("player-data/" + operation, request);

        public Task<ApiPlayerData> FetchAsync() => Post<ApiPlayerData>("player-data/fetch");

        /// <summary>
        /// Each of these twenty wrappers differs only in its route segment. A new item operation
        /// needs one more line with its route name, reusing the shared request and response types.
        /// </summary>
        public Task<ItemOperateResponse> MarketCronRefreshAsync(ItemOperateRequest r) => Operate("market-cron-refresh", r);
        public Task<ItemOperateResponse> TimeRefreshAsync(ItemOperateRequest r) => Operate("time-refresh", r);
        public Task<ItemOperateResponse> PropertyOperateItemAsync(ItemOperateRequest r) => Operate("property-operate-item", r);
        public Task<ItemOperateResponse> AchievementClaimAsync(ItemOperateRequest r) => Operate("achievement-claim", r);
        public Task<ItemOperateResponse> AchievementQuickClaimAsync(ItemOperateRequest r) => Operate("achievement-quick-claim", r);
        public Task<ItemOperateResponse> DailyCheckInCompleteAsync(ItemOperateRequest r) => Operate("daily-check-in-complete", r);
        public Task<ItemOperateResponse> DailyTaskCompleteAsync(ItemOperateRequest r) => Operate("daily-task-complete", r);
        public Task<ItemOperateResponse> DailyTaskCompleteDoubleAsync(ItemOperateRequest r) => Operate("daily-task-complete-double", r);
        public Task<ItemOperateResponse> CommonTaskCompleteAsync(ItemOperateRequest r) => Operate("common-task-complete", r);
        public Task<ItemOperateResponse> MainTaskCompleteAsync(ItemOperateRequest r) => Operate("main-task-complete", r);
        public Task<ItemOperateResponse> MainTaskProgressCompleteAsync(ItemOperateRequest r) => Operate("main-task-progress-complete", r);
        public Task<ItemOperateResponse> MainTaskQuickCompleteAsync(ItemOperateRequest r) => Operate("main-task-quick-complete", r);
        public Task<ItemOperateResponse> ResearchUpgradeAsync(ItemOperateRequest r) => Operate("research-upgrade", r);
        public Task<ItemOperateResponse> TrainCampUpgradeAsync(ItemOperateRequest r) => Operate("train-camp-upgrade", r);
        public Task<ItemOperateResponse> TreasureRollAsync(ItemOperateRequest r) => Operate("treasure-roll", r);
        public Task<ItemOperateResponse> TreasureExchangeAsync(ItemOperateRequest r) => Operate("treasure-exchange", r);
        public Task<ItemOperateResponse> MarketOpenChestAsync(ItemOperateRequest r) => Operate("market-open-chest", r);
        public Task<ItemOperateResponse> MarketBuyAsync(ItemOperateRequest r) => Operate("market-buy", r);
        public Task<ItemOperateResponse> AdvanceGamePlayAsync(ItemOperateRequest r) => Operate("advance-game-play", r);
        public Task<ItemOperateResponse> InfinityGamePlayAsync(ItemOperateRequest r) => Operate("infinity-game-play", r);

        /// <summary>
        /// The three claim and notify calls below send no body, and each has its own reply type.
        /// </summary>
        public Task<ClaimAttachmentsResponse> ClaimAttachmentsAsync() =>
            Post<ClaimAttachmentsResponse>("player-data/claim-attachments");

        public Task<GiftCodeAttachmentsResponse> ClaimGiftCodeAttachmentsAsync() =>
            Post<GiftCodeAttachmentsResponse>("player-data/claim-gift-code-attachments");

        public Task<NotifyPaidItemsResponse> NotifyPaidItemsAsync() =>
            Post<NotifyPaidItemsResponse>("player-data/notify-paid-items");
    }

    /// <summary>Debug-only operations of the internal build.</summary>
    public partial class InternalDebugClient
    {
        /// <summary>
        /// Unlike PlayerDataClient, this class has no Post helper; each method calls JsonHttp
        /// directly with a debug/ route.
        /// </summary>
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public InternalDebugClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        /// <summary>
        /// Both debug operations reuse ItemOperateRequest and ItemOperateResponse, the same shapes
        /// as PlayerDataClient's operations.
        /// </summary>
        public Task<ItemOperateResponse> DebugOperateItemAsync(ItemOperateRequest r) =>
            JsonHttp.PostAsync<ItemOperateResponse>(_httpClient, _baseUrl, "debug/operate-item", r, BirdCampHttp.Error);

        public Task<ItemOperateResponse> MarketChargeAsync(ItemOperateRequest r) =>
            JsonHttp.PostAsync<ItemOperateResponse>(_httpClient, _baseUrl, "debug/market-charge", r, BirdCampHttp.Error);

        /// <summary>
        /// Sends no body, and the reply is deserialized as a plain bool.
        /// </summary>
        public Task<bool> RemoveAsync() =>
            JsonHttp.PostAsync<bool>(_httpClient, _baseUrl, "debug/remove", null, BirdCampHttp.Error);
    }

    public partial class LeaderBoardClient
    {
        /// <summary>
        /// Same constructor pattern as the other clients.
        /// </summary>
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public LeaderBoardClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        /// <summary>
        /// Uses PostRawAsync like SetStringAsync, but passes no compression flag and returns no
        /// reply.
        /// </summary>
        public Task ReportScoreAsync(ReportRequest body) =>
            JsonHttp.PostRawAsync(_httpClient, _baseUrl, "leaderboard/report", body, BirdCampHttp.Error);

        /// <summary>
        /// Fetches one board for the given scene request; the method below fetches several at once
        /// through leaderboard/get-many.
        /// </summary>
        public Task<LeaderboardResult> GetLeaderBoardAsync(SceneRequest body) =>
            JsonHttp.PostAsync<LeaderboardResult>(_httpClient, _baseUrl, "leaderboard/get", body, BirdCampHttp.Error);

        public Task<LeaderboardsResult> GetLeaderBoardsAsync(BoardsRequest body) =>
            JsonHttp.PostAsync<LeaderboardsResult>(_httpClient, _baseUrl, "leaderboard/get-many", body, BirdCampHttp.Error);
    }
}

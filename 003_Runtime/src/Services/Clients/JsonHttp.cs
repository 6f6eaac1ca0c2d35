// The BraroNia service clients speak JSON over HTTP (NSwag shape: new XClient(baseUrl, HttpClient)).
// Every request is a POST of a JSON body (or none) to {base}/{route}; the reply is JSON. The identity of the
// caller travels in the shared HttpClient's default headers set by SdkContext (X-Token, X-Device-Id ...).
// An error reply is a non-2xx status with a JSON error body of the service's own ErrorResponse shape.
// Base: BraroNiaService.httpClient.BaseAddress / Dependency.ServiceAPIUrl = ServiceSettings.ServerUrl
// (setting BRARONIA_SERVER_URL, default http://127.0.0.1:5080/); BirdCamp clients get Constants' urls.
//
// Route (POST)                          request                         -> reply
// -- core (BraroNiaServiceCore) --
// gift-code/exchange                    {code}                          -> BraroNia.GiftCode.V1.ExchangeReply  (404/409 + {message} when refused)
// server-time/now                       -                               -> BraroNia.ServerTime.V1.UtcNowResponse {time: ISO-8601}
// configurator/fetch                    {distroId, gameVersion}         -> BraroNia.Configurator.V1.ConfigurationInfo {gameVersion, configurations: json string}
// questionnaire/answered                QuestionnaireRequest {url}      -> AnswerStatusReply {answered}
// announcement/list                     {distroId, gameVersion}         -> List<AnnouncementOpenAPIModel>
// agreement/latest                      Agreement.V1.FetchRequest {distroid} -> FetchReply {protocol: page url, version}
// -- passport (BraroNia.Services.UserAuthService) --
// auth/login/password                   {type, account, password}       -> LoginReply      (error {error, detail})
// auth/login/credential                 {type, credential}              -> LoginReply
// auth/session/revoke                   - (header X-Token)              -> LogoutReply
// -- real name (BraroNia.RealName.Client) --
// real-name/status                      {now}                           -> RealNameStatus {verified, adult, message}
// anti-addiction/status                 {now}                           -> AntiAddictionStatus {allowed, remainingMinutes, message}
// -- mail (BraroNia.MailService.V1, base Dependency.ServiceAPIUrl) --
// mail/list                             Dictionary<string,string>       -> GetMailsResponse
// mail/read                             ReadMailsRequest                -> ReadMailsResponse
// mail/accept-attachments               AcceptAttachmentsRequest        -> AcceptAttachmentsResponse
// mail/delete                           DeleteMailsRequest              -> DeleteMailsResponse
// mail/tag                              TagMailsRequest                 -> TagMailsResponse
// mail/untag                            UnTagMailsRequest               -> UnTagMailsResponse   (errors {error, message})
// -- payment (BraroNia.Payment.V1, base Dependency.ServiceAPIUrl) --
// pay/sku/list                          -                               -> ListSKUReply {skus}
// pay/purchase/create                   CreatePurchaseRequestRequest    -> CreatePurchaseRequestReply {commodity}
// pay/purchase/verify                   VerifyPaymentRequest            -> OrderReply {order}
// pay/order/query                       QueryOrderRequest               -> OrderReply
// pay/order/get                         GetOrderRequest                 -> OrderReply
// pay/order/improve                     Order                           -> OrderReply
// pay/order/claim                       ClaimOrderRequest               -> ClaimReply {status, order}
// pay/order/list                        ListOrderRequest                -> ListOrderReply {orders}
// pay/order/unclaimed                   ListUnclaimedOrderRequest       -> ListOrderReply
// pay/module/ready                      CheckPaymentModuleReadyRequest  -> CheckPaymentModuleReadyReply {isReady, requiredSdk}
// pay/pingxx/pre-pay                   PrePayReq {sku_id}              -> PrePayInfo {channel, channel_qr_order_no, channel_extra {pay_url}}
//                                                                          (errors {referenceId, metadata, message})
// -- BirdCamp platform (BraroNia.BirdCamp.Common.API.V1, base Constants.releaseUrl ...) --
// player-data/fetch                     -                               -> ApiPlayerData
// player-data/{operation}               ItemOperateRequest              -> ItemOperateResponse
//     operation: market-cron-refresh, time-refresh, property-operate-item, achievement-claim, achievement-quick-claim,
//     daily-check-in-complete, daily-task-complete, daily-task-complete-double, common-task-complete, main-task-complete,
//     main-task-progress-complete, main-task-quick-complete, research-upgrade, train-camp-upgrade, treasure-roll,
//     treasure-exchange, market-open-chest, market-buy, advance-game-play, infinity-game-play
// player-data/claim-attachments         -                               -> ClaimAttachmentsResponse
// player-data/claim-gift-code-attachments -                             -> GiftCodeAttachmentsResponse
// player-data/notify-paid-items         -                               -> NotifyPaidItemsResponse
// debug/operate-item                    ItemOperateRequest              -> ItemOperateResponse
// debug/market-charge                   ItemOperateRequest              -> ItemOperateResponse
// debug/remove                          -                               -> bool
// kv/has-key                            QueryStringArgs {key}           -> HasKeyReply {value: bool}
// kv/get-string                         QueryStringArgs {key}           -> GetStringReply {value: string}
// kv/set-string                         SetStringArgs {key, value}      -> {}
// leaderboard/report                    ReportRequest                   -> {}
// leaderboard/get                       SceneRequest                    -> LeaderboardResult
// leaderboard/get-many                  BoardsRequest                   -> LeaderboardsResult
//                                                                          (errors: BirdCamp ErrorResponse {error, msg, errordetails})
// -- push (MQTT, BraroNia.Infra.Messaging.MessagingClient; broker ServiceSettings.MessagingUrl) --
// topics bird-camp/mailbox-attachments/{userId}, bird-camp/gift-code/{userId}, bird-camp/new-item/{userId},
// common/user-status/{userId}; user name = userId, password = session token.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BraroNia.Services.Core
{
    /// <summary>Where the BraroNia backend is: one setting, pointed at the local stand-in in runs and tests.</summary>
    public static class ServiceSettings
    {
        public const string DefaultServerUrl = "http://127.0.0.1:5080/";

        public static string ServerUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("BRARONIA_SERVER_URL");
                if (string.IsNullOrEmpty(url)) url = DefaultServerUrl;
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        /// <summary>MQTT broker of the push channel (setting BRARONIA_MSG_URL, default on loopback).</summary>
        public static string MessagingUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("BRARONIA_MSG_URL");
                return string.IsNullOrEmpty(url) ? "mqtt://127.0.0.1:1883" : url;
            }
        }
    }

    /// <summary>The JSON POST every generated client makes.</summary>
    public static class JsonHttp
    {
        public static string Combine(string baseUrl, HttpClient http, string route)
        {
            if (string.IsNullOrEmpty(baseUrl))
                baseUrl = http.BaseAddress?.ToString() ?? ServiceSettings.ServerUrl;
            return baseUrl.TrimEnd('/') + "/" + route;
        }

        public static async Task<string> PostRawAsync(HttpClient http, string baseUrl, string route, object body,
            Func<int, string, Exception> onError, bool compress = false, IDictionary<string, string> headers = null)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, Combine(baseUrl, http, route));
            var json = body == null ? "{}" : JsonConvert.SerializeObject(body);
            if (compress)
            {
                var ms = new MemoryStream();
                using (var gz = new GZipStream(ms, CompressionLevel.Fastest, true))
                {
                    var bytes = Encoding.UTF8.GetBytes(json);
                    gz.Write(bytes, 0, bytes.Length);
                }

                request.Content = new ByteArrayContent(ms.ToArray());
                request.Content.Headers.ContentEncoding.Add("gzip");
                request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            }
            else
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }

            if (headers != null)
                foreach (var kv in headers)
                    request.Headers.TryAddWithoutValidation(kv.Key, kv.Value);

            using var response = await http.SendAsync(request).ConfigureAwait(false);
            var text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var status = (int)response.StatusCode;
            if (status < 200 || status >= 300)
                throw onError(status, text);
            return text;
        }

        public static async Task<T> PostAsync<T>(HttpClient http, string baseUrl, string route, object body,
            Func<int, string, Exception> onError, bool compress = false, IDictionary<string, string> headers = null)
        {
            var text = await PostRawAsync(http, baseUrl, route, body, onError, compress, headers).ConfigureAwait(false);
            return string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text);
        }

        public static T TryRead<T>(string text) where T : class
        {
            try
            {
                return string.IsNullOrEmpty(text) ? null : JsonConvert.DeserializeObject<T>(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static IReadOnlyDictionary<string, IEnumerable<string>> NoHeaders =>
            new Dictionary<string, IEnumerable<string>>();
    }
}

// Real-name verification and anti-addiction checks (routes in JsonHttp.cs).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.RealName.Model;
using BraroNia.Services.Core;
using Newtonsoft.Json;

namespace BraroNia.RealName.Model
{
    /// <summary>
    /// Only NotVerified is numbered explicitly, so NotAllowed is 2, NetworkNotReachable 3 and
    /// UnknownError 4.
    /// </summary>
    public enum RealNameErrorKind
    {
        NotVerified = 1,
        NotAllowed,
        NetworkNotReachable,
        UnknownError
    }

    public class RealNameStatus
    {
        /// <summary>
        /// CheckStatus judges only Verified; Adult is passed back without being checked.
        /// </summary>
        [JsonProperty("verified")] public bool Verified { get; set; }
        [JsonProperty("adult")] public bool Adult { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }

    public class AntiAddictionStatus
    {
        [JsonProperty("allowed")] public bool Allowed { get; set; }
        /// <summary>
        /// Not judged by CheckStatus; 0 when the reply omits it.
        /// </summary>
        [JsonProperty("remainingMinutes")] public int RemainingMinutes { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }
}

namespace BraroNia.RealName.Utils
{
}

namespace BraroNia.RealName.Client
{
    /// <summary>
    /// Asks the real-name service whether the signed-in user is verified. The service address is the setting
    /// BRARONIA_REALNAME_URL, else the SDK gateway (ServiceSettings.ServerUrl): the fixed gateways the
    /// integration names are never called from this build.
    /// </summary>
    public class RealNameClient
    {
        internal readonly HttpClient HttpClient;
        internal readonly string Gateway;

        public RealNameClient(HttpClient httpClient, string gateway)
        {
            HttpClient = httpClient;
            var setting = Environment.GetEnvironmentVariable("BRARONIA_REALNAME_URL");
            Gateway = string.IsNullOrEmpty(setting) ? ServiceSettings.ServerUrl : setting;
        }

        /// <summary>
        /// Posts the time, deserializes the reply, and has judge decide the outcome: a refusal
        /// shows a notice and returns Err with judge's kind and message, and anything else returns
        /// Ok.
        /// </summary>
        internal async Task<IResult<T, Failure<RealNameErrorKind>>> Post<T>(string route, DateTimeOffset now,
            Func<T, (bool ok, RealNameErrorKind kind, string message)> judge)
        {
            try
            {
                // The body holds only "now" as Unix seconds, so a now 90 seconds after the epoch
                // posts 90.
                var reply = await JsonHttp.PostAsync<T>(HttpClient, Gateway, route,
                    new Dictionary<string, object> { ["now"] = now.ToUnixTimeSeconds() },
                    (status, body) => new HttpRequestException($"{route} failed ({status}): {body}"));
                var (ok, kind, message) = judge(reply);
                // The notice appears only on refusal; network failures below are returned
                // silently.
                if (!ok) // the refusal the player sees, as the SDK's notice on its canvas
                    BraroNia.Common.UI.CommonUIUtils.ShowWindowOneButton(
                        BraroNia.Services.Accounts.AccountSdk.Localization.GetNetLocalization("common/sys_notice", "系统通知"), message,
                        BraroNia.Services.Accounts.AccountSdk.Localization.GetNetLocalization("cloudsave/confirm", "确认"), null);
                return ok
                    ? Result<T, Failure<RealNameErrorKind>>.Ok(reply)
                    : Result<T, Failure<RealNameErrorKind>>.Err(new Failure<RealNameErrorKind>(kind, null, false, message));
            }
            catch (HttpRequestException e)
            {
                // A failed HTTP status also lands here as NetworkNotReachable, because the error
                // factory above throws HttpRequestException; the Failure carries the exception and
                // true, where a refusal carries null and false.
                return Result<T, Failure<RealNameErrorKind>>.Err(
                    new Failure<RealNameErrorKind>(RealNameErrorKind.NetworkNotReachable, e, true, e.Message));
            }
        }

        /// <summary>
        /// A null reply or Verified false is a NotVerified refusal, with the reply's message or a
        /// fixed fallback text.
        /// </summary>
        public Task<IResult<RealNameStatus, Failure<RealNameErrorKind>>> CheckStatus(DateTimeOffset now) =>
            Post<RealNameStatus>("real-name/status", now,
                r => (r != null && r.Verified, RealNameErrorKind.NotVerified, r?.Message ?? "real name not verified"));
    }

    /// <summary>Asks the anti-addiction service whether the user may play now.</summary>
    public class AntiAddictionClient
    {
        private readonly RealNameClient _realName;

        public AntiAddictionClient(RealNameClient realNameClient)
        {
            _realName = realNameClient;
        }

        /// <summary>
        /// Goes through the real-name client's Post, so it uses the same gateway and HttpClient and
        /// shows the same refusal notice.
        /// </summary>
        public Task<IResult<AntiAddictionStatus, Failure<RealNameErrorKind>>> CheckStatus(DateTimeOffset now) =>
            _realName.Post<AntiAddictionStatus>("anti-addiction/status", now,
                r => (r != null && r.Allowed, RealNameErrorKind.NotAllowed, r?.Message ?? "play time not allowed"));
    }
}

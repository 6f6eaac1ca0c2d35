/*
 * Posts passport sign-in and session-revoke requests through JsonHttp.PostAsync, with Passport
 * supplying the device and distro headers and the error factory that both clients share.
 * UserAuthClient sends its logins over the HttpClient and base address it is given.
 * UserProfileClient sends over one static HttpClient and adds the session token header to each
 * request. A login is returned as a LoginResponse whose statusCode is always 200, because a failed
 * status is handed to Passport.Error instead of producing a reply.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.Services.Core;
using CoreKit.Config;
using CoreKit.Platform;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace BraroNia.Services.UserAuthService
{
    /// <summary>Error body of the passport service.</summary>
    [Preserve]
    public class ErrorResponse
    {
        /// <summary>
        /// Error and Detail stay null when the body lacks those fields; Passport.Error also falls
        /// back to an empty instance when the body cannot be read at all.
        /// </summary>
        [JsonProperty("error")] public string Error { get; set; }
        [JsonProperty("detail")] public string Detail { get; set; }
    }

    /// <summary>A passport request answered with an error status.</summary>
    public class ApiException<TResponse> : Exception
    {
        /// <summary>
        /// The HTTP status of the failed request, for example 401; the message holds the same
        /// number as "passport request failed (401)".
        /// </summary>
        public int StatusCode { get; }
        public TResponse Response { get; }

        public ApiException(string message, int statusCode, TResponse response) : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    /// <summary>The answer of a login call: the reply and the status it came with.</summary>
    public class LoginResponse
    {
        /// <summary>
        /// Filled with the deserialized LoginReply by both login methods; the fields are public and
        /// mutable, not properties.
        /// </summary>
        public LoginReply result;
        public int statusCode;
    }

    internal static class Passport
    {
        /// <summary>
        /// Builds a fresh dictionary on each call and adds a header only when its value is
        /// non-empty, so a null context or empty ids give an empty dictionary rather than a header
        /// with an empty value.
        /// </summary>
        internal static Dictionary<string, string> Headers(RequestContext context)
        {
            var headers = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(context?.DeviceId)) headers[XDeviceHeader.Key] = context.DeviceId;
            if (!string.IsNullOrEmpty(context?.DistroId)) headers[XDistroHeader.Key] = context.DistroId;
            return headers;
        }

        /// <summary>
        /// Error factory passed to JsonHttp.PostAsync for a failed status: the message carries only
        /// the status, while the parsed body (or an empty ErrorResponse) goes into Response.
        /// </summary>
        internal static Exception Error(int status, string body) =>
            new ApiException<ErrorResponse>($"passport request failed ({status})", status,
                JsonHttp.TryRead<ErrorResponse>(body) ?? new ErrorResponse());
    }

    /// <summary>Passport sign-in client.</summary>
    public class UserAuthClient
    {
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public UserAuthClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        public async Task<LoginResponse> LoginByPasswordAsync(UniversalSdkType type, string account, string password, RequestContext context)
        {
            // The account type is sent as its integer value, not its name, alongside the plain
            // account and password.
            var reply = await JsonHttp.PostAsync<LoginReply>(_httpClient, _baseUrl, "auth/login/password",
                new Dictionary<string, object> { ["type"] = (int)type, ["account"] = account, ["password"] = password },
                Passport.Error, headers: Passport.Headers(context));
            // statusCode is set to the constant 200 here, since this line is reached only after
            // PostAsync has returned a reply.
            return new LoginResponse { result = reply, statusCode = 200 };
        }

        public async Task<LoginResponse> LoginByCredentialAsync(UniversalSdkType type, string credential, RequestContext context)
        {
            var reply = await JsonHttp.PostAsync<LoginReply>(_httpClient, _baseUrl, "auth/login/credential",
                new Dictionary<string, object> { ["type"] = (int)type, ["credential"] = credential },
                Passport.Error, headers: Passport.Headers(context));
            return new LoginResponse { result = reply, statusCode = 200 };
        }
    }

    /// <summary>Passport client acting for one signed-in session (its token).</summary>
    public class UserProfileClient
    {
        /// <summary>
        /// One HttpClient shared by every UserProfileClient, so creating many profile clients opens
        /// no new HttpClient each time.
        /// </summary>
        private static readonly HttpClient SharedHttp = new HttpClient();
        private readonly string _gatewayAddress;
        private readonly string _token;

        public UserProfileClient(string gatewayAddress, string token)
        {
            // An empty or null gateway address falls back to ServiceSettings.ServerUrl.
            _gatewayAddress = string.IsNullOrEmpty(gatewayAddress) ? ServiceSettings.ServerUrl : gatewayAddress;
            _token = token;
        }

        public Task<LogoutReply> RevokeLatestSessionAsync(RequestContext context)
        {
            var headers = Passport.Headers(context);
            // The token header is always set, as an empty string when no token was given, and it
            // overwrites any value Headers might have produced under the same key.
            headers[XTokenHeader.Key] = _token ?? string.Empty;
            // Posts with a null body; only the headers identify the session to revoke.
            return JsonHttp.PostAsync<LogoutReply>(SharedHttp, _gatewayAddress, "auth/session/revoke", null,
                Passport.Error, headers: headers);
        }
    }
}

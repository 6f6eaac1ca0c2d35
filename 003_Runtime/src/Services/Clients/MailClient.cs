// The mail service client (routes in JsonHttp.cs), Task-style as Mail.cs awaits it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.MailService.V1;
using BraroNia.Services.Core;
using Newtonsoft.Json;
using UniRx;
using UnityEngine.Scripting;

namespace BraroNia.MailService.V1
{
    [Preserve]
    public class ErrorResponse
    {
        /// <summary>
        /// The service's own error code; when the body is not of this shape, Error below fills this
        /// field with the HTTP status instead.
        /// </summary>
        [JsonProperty("error")] public int Error { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }

    public class ApiException : Exception
    {
        public int StatusCode { get; }
        /// <summary>
        /// The raw reply body, which can be null when the reply had no content.
        /// </summary>
        public string Response { get; }

        public ApiException(string message, int statusCode, string response) : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    public class ApiException<TResult> : ApiException
    {
        public TResult Result { get; }

        public ApiException(string message, int statusCode, string response, TResult result)
            : base(message, statusCode, response)
        {
            Result = result;
        }
    }

    [Preserve]
    public class AcceptAttachmentsRequest
    {
        [JsonProperty("mailBoxIds")] public List<Guid> MailBoxIds { get; set; }
    }

    [Preserve]
    public class AcceptAttachmentsResponse
    {
        [JsonProperty("errCode")] public MailErrCode ErrCode { get; set; }
        /// <summary>
        /// Lists the mailboxes whose attachments were not accepted, alongside ErrCode.
        /// </summary>
        [JsonProperty("failedMailBoxIds")] public List<Guid> FailedMailBoxIds { get; set; }
    }

    public class MailClient
    {
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public MailClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        /// <summary>
        /// JsonHttp calls this for any non-2xx reply: for example, a 500 with body "oops" fails to
        /// parse, so it becomes Error 500, Message "oops".
        /// </summary>
        private static Exception Error(int status, string body)
        {
            var error = JsonHttp.TryRead<ErrorResponse>(body) ?? new ErrorResponse { Error = status, Message = body };
            // A body of {} parses with Message null and Error 0, so the text falls back to "mail
            // request failed (status)".
            return new ApiException<ErrorResponse>(error.Message ?? $"mail request failed ({status})", status, body, error);
        }

        /// <summary>
        /// Every mail route goes through here, so all of them share the same error mapping and the
        /// same base URL.
        /// </summary>
        private Task<T> Post<T>(string route, object body) => JsonHttp.PostAsync<T>(_httpClient, _baseUrl, route, body, Error);

        public Task<GetMailsResponse> GetMailsAsync(Dictionary<string, string> customArgs) =>
            Post<GetMailsResponse>("mail/list", customArgs ?? new Dictionary<string, string>());

        public Task<ReadMailsResponse> ReadMailsMailsAsync(ReadMailsRequest body) => Post<ReadMailsResponse>("mail/read", body);

        public Task<AcceptAttachmentsResponse> AcceptAttachmentsAsync(AcceptAttachmentsRequest body) =>
            Post<AcceptAttachmentsResponse>("mail/accept-attachments", body);

        public Task<DeleteMailsResponse> DeleteMailsAsync(DeleteMailsRequest body) => Post<DeleteMailsResponse>("mail/delete", body);

        public Task<TagMailsResponse> TagMailsAsync(TagMailsRequest body) => Post<TagMailsResponse>("mail/tag", body);

        public Task<UnTagMailsResponse> UntagMailsAsync(UnTagMailsRequest body) => Post<UnTagMailsResponse>("mail/untag", body);
    }
}

namespace BraroNia.Services.Accounts.Features
{
    /// <summary>How Mail turns a failed call into the error results it hands on.</summary>
    public static class MailErrorExtensions
    {
        public static IObservable<IResult<List<ClaimedPlatformGameItems>, GetNotifyAttachmentsError>> ToObservableNotifyAttachmentsErr(
            this Exception e)
        {
            // Anything other than an ApiException<ErrorResponse>, such as a network or JSON
            // failure, gets StatusCode -1.
            var error = e is ApiException<ErrorResponse> api
                ? new GetNotifyAttachmentsError { RawMessage = api.Result?.Message ?? api.Message, StatusCode = api.StatusCode }
                : new GetNotifyAttachmentsError { RawMessage = e.Message, StatusCode = -1 };
            // Wraps the error as a one-item result, so callers handle the failure in OnNext
            // instead of OnError.
            return Observable.Return(Result<List<ClaimedPlatformGameItems>, GetNotifyAttachmentsError>.Error(error));
        }

        /// <summary>
        /// Prefers a nonzero service error code over the HTTP status: a 409 with {error: 12} gives
        /// 12, while a 409 with {} gives 409.
        /// </summary>
        public static AcceptMailAttachmentsError ToAcceptAttachmentErr(this ApiException<ErrorResponse> e) =>
            new AcceptMailAttachmentsError
            {
                RawMessage = e.Result?.Message ?? e.Message,
                StatusCode = e.Result != null && e.Result.Error != 0 ? e.Result.Error : e.StatusCode
            };

        /// <summary>
        /// Dispatches on the runtime type to the overload above, and falls back to -1 for every
        /// other exception.
        /// </summary>
        public static AcceptMailAttachmentsError ToAcceptAttachmentErr(this Exception e) =>
            e is ApiException<ErrorResponse> api
                ? api.ToAcceptAttachmentErr()
                : new AcceptMailAttachmentsError { RawMessage = e.Message, StatusCode = -1 };
    }
}

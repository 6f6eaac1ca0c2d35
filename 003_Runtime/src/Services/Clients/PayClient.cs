// The payment service client (routes in JsonHttp.cs). Callers chain it as observables, so each call
// returns an IObservable that runs the request when subscribed.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.Services.Core;
using BraroNia.Services.Core.Errors;
using Newtonsoft.Json;
using UniRx;
using UnityEngine.Scripting;

namespace BraroNia.Services.Core.Errors
{
    /// <summary>Which client-side payment SDK the payment module still needs.</summary>
    public enum PaymentSDK
    {
        /// <summary>
        /// CheckPaymentModuleReadyReply.RequiredSdk is read into this enum, so the reply's number
        /// selects the value: 0 is None and 1 is Unloaded.
        /// </summary>
        None = 0,
        Unloaded = 1
    }
}

namespace BraroNia.Payment.V1
{
    public enum OrderStatus
    {
        Init = 0,
        Paid = 1,
        Shipped = 2,
        Finished = 3
    }

    public enum SKUType
    {
        Repeatable = 0,
        Migrating = 1
    }

    public enum ClaimStatus
    {
        Success = 0,
        NotOwnByThisAccount = 1
    }

    /// <summary>
    /// This is the body PayClient.Error parses from a failed reply; Metadata is itself a JSON
    /// string that ErrorMetadata.FromJson can read.
    /// </summary>
    [Preserve]
    public class ErrorResponse
    {
        [JsonProperty("referenceId")] public string ReferenceId { get; set; }
        [JsonProperty("metadata")] public string Metadata { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }

    /// <summary>The error details the payment service puts in ErrorResponse.Metadata (a JSON string).</summary>
    public class ErrorMetadata
    {
        [JsonProperty("referenceId")] public string ReferenceId { get; set; }
        [JsonProperty("message")] public string Message { get; set; }

        /// <summary>
        /// When the text cannot be read as ErrorMetadata, the raw text becomes Message with
        /// reference "0000", so callers always get an object.
        /// </summary>
        public static ErrorMetadata FromJson(string json) =>
            JsonHttp.TryRead<ErrorMetadata>(json) ?? new ErrorMetadata { ReferenceId = "0000", Message = json };
    }

    /// <summary>
    /// Response keeps the raw body text, so the details survive even when it could not be parsed.
    /// </summary>
    public class ApiException : Exception
    {
        public int StatusCode { get; }
        public string Response { get; }

        public ApiException(string message, int statusCode, string response) : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    /// <summary>
    /// PayClient raises ApiException&lt;ErrorResponse&gt;; catching the non-generic ApiException
    /// still gives StatusCode and Response.
    /// </summary>
    public class ApiException<TResult> : ApiException
    {
        public TResult Result { get; }

        public ApiException(string message, int statusCode, string response, TResult result)
            : base(message, statusCode, response)
        {
            Result = result;
        }
    }

    [Preserve] public class CreatePurchaseRequestRequest
    {
        [JsonProperty("sku")] public string Sku { get; set; }
        [JsonProperty("quantity")] public int Quantity { get; set; }
        /// <summary>
        /// A null Price is left out of the JSON entirely instead of being sent as null.
        /// </summary>
        [JsonProperty("price", NullValueHandling = NullValueHandling.Ignore)] public double? Price { get; set; }
    }

    [Preserve] public class CreatePurchaseRequestReply
    {
        /// <summary>The order created for the purchase, handed to the store agent.</summary>
        [JsonProperty("commodity")] public Order Commodity { get; set; }
    }

    [Preserve] public class VerifyPaymentRequest
    {
        [JsonProperty("orderId")] public long OrderId { get; set; }
        [JsonProperty("paymentToken")] public string PaymentToken { get; set; }
    }

    /// <summary>
    /// These three have the same shape; each is a separate type so that each call takes its own
    /// request type.
    /// </summary>
    [Preserve] public class QueryOrderRequest { [JsonProperty("orderId")] public long OrderId { get; set; } }
    [Preserve] public class GetOrderRequest { [JsonProperty("orderId")] public long OrderId { get; set; } }
    [Preserve] public class ClaimOrderRequest { [JsonProperty("orderId")] public long OrderId { get; set; } }
    /// <summary>
    /// An empty request class serializes to {}, so the routes that take one receive an empty
    /// object.
    /// </summary>
    [Preserve] public class ListOrderRequest { }
    [Preserve] public class ListUnclaimedOrderRequest { }
    [Preserve] public class CheckPaymentModuleReadyRequest { }

    [Preserve] public class OrderReply
    {
        [JsonProperty("order")] public Order Order { get; set; }
    }

    [Preserve] public class CheckPaymentModuleReadyReply
    {
        [JsonProperty("isReady")] public bool IsReady { get; set; }
        [JsonProperty("requiredSdk")] public PaymentSDK RequiredSdk { get; set; }
    }

    public class PayClient
    {
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public PayClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        /// <summary>
        /// With status 500 and the body "oops", which is not JSON, the message is "payment request
        /// failed (500)" and Result is an ErrorResponse whose Message is "oops".
        /// </summary>
        private static Exception Error(int status, string body) =>
            new ApiException<ErrorResponse>(
                JsonHttp.TryRead<ErrorResponse>(body)?.Message ?? $"payment request failed ({status})", status, body,
                JsonHttp.TryRead<ErrorResponse>(body) ?? new ErrorResponse { ReferenceId = "0000", Message = body });

        /// <summary>
        /// Every payment call goes through here, sharing one HttpClient, base address and error
        /// factory.
        /// </summary>
        private Task<T> Post<T>(string route, object body) =>
            JsonHttp.PostAsync<T>(_httpClient, _baseUrl, route, body, Error);

        /// <summary>
        /// Defer means nothing is sent until subscription, and each new subscription posts the
        /// request again.
        /// </summary>
        private IObservable<T> Call<T>(string route, object body = null) =>
            Observable.Defer(() => Post<T>(route, body).ToObservable());

        /// <summary>
        /// As in Call, but a failure arrives as an Err value rather than an OnError, so the
        /// observable completes normally.
        /// </summary>
        private IObservable<IResult<T, Exception>> CallResult<T>(string route, object body) =>
            Observable.Defer(() => Wrap(Post<T>(route, body)).ToObservable());

        /// <summary>
        /// Also catches exceptions that are thrown by the awaited post itself, including the one
        /// Error builds.
        /// </summary>
        private static async Task<IResult<T, Exception>> Wrap<T>(Task<T> task)
        {
            try
            {
                return Result<T, Exception>.Ok(await task);
            }
            catch (Exception e)
            {
                return Result<T, Exception>.Err(e);
            }
        }

        /// <summary>
        /// Posts a null body, since the route takes no request.
        /// </summary>
        public IObservable<ListSKUReply> ListSKUAsync() => Call<ListSKUReply>("pay/sku/list");

        public IObservable<CreatePurchaseRequestReply> CreatePurchaseRequestAsync(CreatePurchaseRequestRequest body) =>
            Call<CreatePurchaseRequestReply>("pay/purchase/create", body);

        public IObservable<OrderReply> VerifyPaymentAsync(VerifyPaymentRequest body) =>
            Call<OrderReply>("pay/purchase/verify", body);

        public IObservable<OrderReply> QueryOrderAsync(QueryOrderRequest body) => Call<OrderReply>("pay/order/query", body);

        public IObservable<OrderReply> GetOrderAsync(GetOrderRequest body) => Call<OrderReply>("pay/order/get", body);

        /// <summary>
        /// Posts the Order itself as the request body rather than a request wrapper.
        /// </summary>
        public IObservable<OrderReply> QueryAndImprovePaymentStatusAsync(Order order) =>
            Call<OrderReply>("pay/order/improve", order);

        public IObservable<ClaimReply> ClaimOrderAsync(ClaimOrderRequest body) => Call<ClaimReply>("pay/order/claim", body);

        /// <summary>
        /// Errors come back as IResult values instead of OnError, unlike the calls above that use
        /// Call.
        /// </summary>
        public IObservable<IResult<ListOrderReply, Exception>> ListOrderAsync(ListOrderRequest body) =>
            CallResult<ListOrderReply>("pay/order/list", body);

        public IObservable<IResult<ListOrderReply, Exception>> ListUnclaimedOrderAsync(ListUnclaimedOrderRequest body) =>
            CallResult<ListOrderReply>("pay/order/unclaimed", body);

        /// <summary>
        /// Deferred like the others even though its name lacks the Async suffix.
        /// </summary>
        public IObservable<CheckPaymentModuleReadyReply> CheckPaymentModuleReady(CheckPaymentModuleReadyRequest body) =>
            Call<CheckPaymentModuleReadyReply>("pay/module/ready", body);
    }
}

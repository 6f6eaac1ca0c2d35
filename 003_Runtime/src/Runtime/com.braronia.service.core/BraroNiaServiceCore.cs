/*
 * Wraps the SDK's shared HttpClient, whose base address is set once in the constructor, and sends
 * JSON POSTs through JsonHttp to relative endpoints for gift codes, server time, dynamic config
 * and questionnaire status. The observable methods defer their request until subscription, while
 * the task methods start when called. Gift-code and config failures come back as Err results; the
 * server-time and questionnaire calls pass CoreError as the failure builder and catch nothing
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using BraroNia.Configurator.V1;
using BraroNia.GiftCode.V1;
using BraroNia.Questionnaire.V1;
using BraroNia.ServerTime.V1;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

namespace BraroNia.Services.Core
{
    /// <summary>
    /// The core of the SDK: the request context (headers) and the shared HttpClient, the current session,
    /// and the small services every game uses: gift code, server time, dynamic config, questionnaire.
    /// </summary>
    public class BraroNiaServiceCore
    {
        public SdkContext Context { get; }

        public HttpClient HttpClient { get; }

        public BraroNiaServiceCoreOptions Options { get; } = new BraroNiaServiceCoreOptions();

        /// <summary>The signed-in session, set by the accounts integration.</summary>
        public BraroNia.Services.Accounts.Sdk.Session CurrentSession { get; set; }

        public Camera AccountUICamera { get; set; }

        /// <summary>The platform agents (account, pay, ad, special), set up with the core on the main thread.</summary>
        public AgentAdaptor AgentAdaptor { get; } = new AgentAdaptor { AgentHub = CoreKit.Agent.AgentHub.Instance };

        public BraroNiaServiceCore(SdkContext context, string baseUrl)
        {
            Context = context;
            HttpClient = context.PrepareHttpClient(null);
            // Relative endpoints such as "gift-code/exchange" resolve against this base, so a base
            // URL without a trailing slash loses its last path segment when they are joined.
            HttpClient.BaseAddress = new Uri(baseUrl);
        }

        private static Exception CoreError(int status, string body) =>
            new HttpRequestException($"BraroNia core request failed ({status}): {body}");

        public IObservable<IResult<GiftInfo, ExchangeGiftCodeError>> ExchangeAsync(string code)
        {
            // Defer makes each subscription send its own exchange request and sends nothing until
            // someone subscribes.
            return Observable.Defer(() => ExchangeTask(code).ToObservable());
        }

        private async Task<IResult<GiftInfo, ExchangeGiftCodeError>> ExchangeTask(string code)
        {
            ExchangeGiftCodeError error = null;
            try
            {
                var reply = await JsonHttp.PostAsync<ExchangeReply>(HttpClient, null, "gift-code/exchange",
                    new Dictionary<string, string> { ["code"] = code }, (status, body) =>
                    {
                        // The failure callback records status and message so the catch below can
                        // return them; the message is the "message" field when the body is a JSON
                        // object holding one, otherwise the raw body.
                        error = new ExchangeGiftCodeError
                        {
                            StatusCode = status,
                            Message = JsonHttp.TryRead<Dictionary<string, string>>(body) is { } d &&
                                      d.TryGetValue("message", out var m) ? m : body
                        };
                        return new HttpRequestException(error.Message);
                    });
                return Result<GiftInfo, ExchangeGiftCodeError>.Ok(new GiftInfo { Guid = reply.Id, PayLoad = reply.Content });
            }
            catch (HttpRequestException e)
            {
                // Falls back to the exception text when the request failed before the callback
                // ran; exceptions other than HttpRequestException are not caught here and fault
                // the task.
                return Result<GiftInfo, ExchangeGiftCodeError>.Err(error ?? new ExchangeGiftCodeError { Message = e.Message });
            }
        }

        public IObservable<DateTimeOffset> GetUtcDateTimeFromRemoteServer()
        {
            // Parses the returned time with the invariant culture; a failed request or unparsable
            // text ends the observable with an error.
            return Observable.Defer(() => JsonHttp
                .PostAsync<UtcNowResponse>(HttpClient, null, "server-time/now", null, CoreError)
                .ToObservable()
                .Select(r => DateTimeOffset.Parse(r.Time, System.Globalization.CultureInfo.InvariantCulture)));
        }

        public async Task<IResult<T, Failure<FetchConfigurationsErrorKind>>> FetchServerDynamicConfig<T>()
        {
            try
            {
                var info = await JsonHttp.PostAsync<ConfigurationInfo>(HttpClient, null, "configurator/fetch",
                    new Dictionary<string, string> { ["distroId"] = Context.DistroId, ["gameVersion"] = Context.GameVersion },
                    CoreError);
                // A null reply or empty Configurations yields Ok(default), e.g. null for a class
                // T, rather than an error.
                var data = string.IsNullOrEmpty(info?.Configurations)
                    ? default
                    : JsonConvert.DeserializeObject<T>(info.Configurations);
                return Result<T, Failure<FetchConfigurationsErrorKind>>.Ok(data);
            }
            catch (JsonException e)
            {
                return ConfigError<T>(FetchConfigurationsErrorKind.JsonSerializationError, e);
            }
            catch (HttpRequestException e)
            {
                return ConfigError<T>(FetchConfigurationsErrorKind.NetworkNotReachable, e);
            }
            catch (Exception e)
            {
                // Catch order matters: JSON and HTTP failures are matched first, and any other
                // exception is reported as UnknownError.
                return ConfigError<T>(FetchConfigurationsErrorKind.UnknownError, e);
            }
        }

        private static IResult<T, Failure<FetchConfigurationsErrorKind>> ConfigError<T>(FetchConfigurationsErrorKind kind, Exception e)
        {
            // Each failure is logged as a warning before being wrapped, with the exception kept
            // inside the Failure.
            Debug.LogWarning($"FetchServerDynamicConfig failed: {e.Message}");
            return Result<T, Failure<FetchConfigurationsErrorKind>>.Err(
                new Failure<FetchConfigurationsErrorKind>(kind, e, false, e.Message));
        }

        public async Task<bool> IsAnswered(string url)
        {
            var reply = await JsonHttp.PostAsync<AnswerStatusReply>(HttpClient, null, "questionnaire/answered",
                new QuestionnaireRequest { Url = url }, CoreError);
            // A null reply counts as not answered; request failures are not caught and propagate
            // to the awaiting caller.
            return reply != null && reply.Answered;
        }
    }
}

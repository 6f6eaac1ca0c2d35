/*
 * Wraps a mail service client for fetching, reading, accepting attachments on, deleting, tagging
 * and untagging mail. Each of these operations awaits the server call and then starts a detached
 * check for claimable notification attachments. When that check finds any, it dispatches a global
 * event. Attachment checks pass through a leaky-bucket throttle. The throttle is created lazily
 * under a lock and ticked by a background loop. The fetch inside it is a replaceable factory, so
 * callers can install the real polling source with SetNotificationAttachmentPollingObserver.
 * Accepting attachments is also exposed as an observable that turns exceptions into error results.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using BraroNia.MailService.V1;
using BraroNia.Services.Core;
using UniRx;
using UnityEngine;
using CoreKit.Addressable;
using CoreKit.Projects;
using CoreKit.Utils.CommonUtils;
using BraroNia.Services.Core.Errors;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using BraroNia.Services.Accounts.Events;
using CoreKit.Utils;

namespace BraroNia.Services.Accounts.Features
{
    public class Mail
    {
        /// <summary>
        /// Built from the shared service API URL and the caller's HttpClient.
        /// </summary>
        private MailClient Client { get; set; }

        /// <summary>
        /// Created on the first subscription to GetNotifyAttachmentsObservable. The lock ensures
        /// that only one throttle and one tick loop are started per Mail instance.
        /// </summary>
        private CoreKit.Utils.CommonUtils.LeakyBucketThrottle _throttle;
        private readonly object _lockObject = new object();

        public Mail(HttpClient httpClient)
        {
            Client = new MailClient(Dependency.ServiceAPIUrl, httpClient);
        }
        /// <summary>
        /// Factory for the attachment fetch. The default emits an empty successful list, so until a
        /// real source is set, OnMailClaimTopic sees a count of 0 and dispatches nothing.
        /// </summary>
        private Func<
                IObservable<
                    IResult<
                        List<ClaimedPlatformGameItems>,
                        GetNotifyAttachmentsError
                    >
                >
            > _notificationAttachmentPollingObserver = () =>
           Observable.Return(new GetNotifyAttachments { Value = new List<ClaimedPlatformGameItems>() });

        private bool _isPolling;

        /// <summary>
        /// Returns the server response unchanged. The attachment check started after the call
        /// neither delays nor alters this result.
        /// </summary>
        public async Task<GetMailsResponse> GetMailsAsync(Dictionary<string, string> customArgs)
        {
            var mailsRes = await Client.GetMailsAsync(customArgs);

            OnMailClaimTopic();

            return mailsRes;
        }

        public async Task<ReadMailsResponse> ReadMailsAsync(List<Guid> mailBoxIds)
        {
            var readRes = await Client.ReadMailsMailsAsync(new ReadMailsRequest
            {
                MailBoxIds = mailBoxIds
            });

            OnMailClaimTopic();

            return readRes;
        }
        /// <summary>
        /// Declared async void, so callers cannot await it or observe its errors. It waits for the
        /// throttled attachment result, with a 10-second Timeout that turns a slow check into an
        /// exception. It dispatches the claim event only for a successful, non-empty list.
        /// </summary>
        private async void OnMailClaimTopic()
        {
            var result = await GetNotifyAttachmentsObservable(3).Timeout(TimeSpan.FromSeconds(10));
            // Example: an Ok result with two items dispatches the event; an Ok with zero items, or
            // an error result, does not.
            if (result.HasValue && result.Value.Count != 0)
            {
                GlobalEvents.OnMaiClaimTopicEvent.Dispatch(null);
            }
        }

        /// <summary>
        /// Later attachment checks call this factory each time a request passes the throttle.
        /// </summary>
        public void SetNotificationAttachmentPollingObserver(
            Func<IObservable<IResult<List<ClaimedPlatformGameItems>, GetNotifyAttachmentsError>>> observer)
        {
            _notificationAttachmentPollingObserver = observer;
        }

        /// <summary>
        /// 获取通知附件信息（兼容多种数据格式）
        /// </summary>
        public IObservable<IResult<List<ClaimedPlatformGameItems>, GetNotifyAttachmentsError>>
            GetNotifyAttachmentsObservable(ushort maxRetryCount = 3)
        {
            // The work runs per subscription, so each subscriber queues its own throttled fetch.
            return Observable.Create<IResult<List<ClaimedPlatformGameItems>, GetNotifyAttachmentsError>>(observer =>
            {
                var newThrottle = false;
                lock (_lockObject)
                {
                    if (_throttle == null)
                    {
                        newThrottle = true;
                        _throttle = new CoreKit.Utils.CommonUtils.LeakyBucketThrottle(1, 1000);
                    }
                }

                if (newThrottle)
                {
                    // The tick loop is started only by the subscription that created the throttle.
                    // It calls Tick every 30 ms on a background scheduler.
                    Observable.Start(() =>
                    {
                        while (true)
                        {
                            _throttle.Tick();
                            System.Threading.Thread.Sleep(30);
                        }
                    }).Subscribe();
                }

                // The factory runs when the throttle releases the request. Exceptions from it
                // become error results through ToObservableNotifyAttachmentsErr. Retry
                // resubscribes up to maxRetryCount times only when the throttled sequence signals
                // an error instead of emitting a value.
                var throttleDisposable = _throttle.PushForceObservable(() =>
                {
                    return _notificationAttachmentPollingObserver()
                        .Select(r => r)
                        .Catch((Exception ex) => ex.ToObservableNotifyAttachmentsErr());
                }).Retry(maxRetryCount)
                    .Subscribe(observer);

                // Disposing the subscription disposes the throttled push.
                return throttleDisposable;
            });
        }

        /// <summary>
        /// 领取通知附件奖励
        /// </summary>
        public IObservable<IResult<AcceptAttachmentsResponse, AcceptMailAttachmentsError>>
            AcceptAttachmentsObserverable(
                List<Guid> mailBoxIds)
        {
            // The request starts as soon as the observable is subscribed. Disposable.Empty means
            // unsubscribing does not cancel it.
            return Observable.Create<IResult<AcceptAttachmentsResponse, AcceptMailAttachmentsError>>(observer =>
            {
                Accept();
                return Disposable.Empty;

                // Whatever happens, the finally block emits exactly one result and then completes.
                // The result is an error if either catch ran, otherwise Ok with the server
                // response.
                async void Accept()
                {
                    AcceptAttachmentsResponse res = null;
                    AcceptMailAttachmentsError error = null;
                    try
                    {
                        res = await AcceptAttachmentsAsync(mailBoxIds);
                    }
                    catch (ApiException<ErrorResponse> e)
                    {
                        error = e.ToAcceptAttachmentErr();
                    }
                    catch (Exception e)
                    {
                        error = e.ToAcceptAttachmentErr();
                    }
                    finally
                    {
                        if (error != null)
                        {
                            observer.OnNext(Result<AcceptAttachmentsResponse, AcceptMailAttachmentsError>.Error(error));
                        }
                        else
                        {
                            observer.OnNext(Result<AcceptAttachmentsResponse, AcceptMailAttachmentsError>.Ok(res));
                        }

                        observer.OnCompleted();
                    }
                }
            });
        }

        /// <summary>
        /// Returns true for any string that Newtonsoft can deserialize as an object, and false on a
        /// JsonException; other exception types propagate. Example: "{\"a\":1}" gives true, while
        /// "{a:" gives false.
        /// </summary>
        internal static bool IsValidJson(string jsonString)
        {
            try
            {
                var jsonObj = Newtonsoft.Json.JsonConvert.DeserializeObject<object>(jsonString);
                return true;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Also used by AcceptAttachmentsObserverable. The check that follows lets listeners learn
        /// about items that became claimable.
        /// </summary>
        public async Task<AcceptAttachmentsResponse> AcceptAttachmentsAsync(List<Guid> mailBoxIds)
        {
            var acceptAttachmentsRes =
                await Client.AcceptAttachmentsAsync(new AcceptAttachmentsRequest
                {
                    MailBoxIds = mailBoxIds
                });

            OnMailClaimTopic();
            return acceptAttachmentsRes;
        }
        public async Task<DeleteMailsResponse> DeleteMailsAsync(List<Guid> mailBoxIds)
        {
            var deleteRes = await Client.DeleteMailsAsync(new DeleteMailsRequest
            {
                MailBoxIds = mailBoxIds
            });

            OnMailClaimTopic();

            return deleteRes;
        }

        public async Task<TagMailsResponse> TagMailsAsync(List<Guid> mailBoxIds, MailTag tag)
        {
            var tagRes = await Client.TagMailsAsync(new TagMailsRequest
            {
                MailBoxIds = mailBoxIds,
                Tag = tag
            });

            OnMailClaimTopic();

            return tagRes;
        }

        public async Task<UnTagMailsResponse> UnTagMailsAsync(List<Guid> mailBoxIds)
        {
            var untagRes = await Client.UntagMailsAsync(new UnTagMailsRequest
            {
                MailBoxIds = mailBoxIds
            });

            OnMailClaimTopic();

            return untagRes;
        }
        /// <summary>
        /// Adapts GetNotifyAttachmentsObservable, with its default of 3 retries, to the factory's
        /// delegate shape.
        /// </summary>
        private IObservable<IResult<List<ClaimedPlatformGameItems>, GetNotifyAttachmentsError>>
            DefaultNotificationAttachmentPollingObserver() => GetNotifyAttachmentsObservable();

        /// <summary>
        /// Clears _isPolling and broadcasts every result on the polling event. When HasValue is
        /// false it also broadcasts the error on the error event. It returns the same result so it
        /// can be chained.
        /// </summary>
        private IObservable<IResult<List<ClaimedPlatformGameItems>, GetNotifyAttachmentsError>>
            _onPollingRetryObserver(
                IResult<List<ClaimedPlatformGameItems>, GetNotifyAttachmentsError> result)
        {
            _isPolling = false;
            _UnityMainThread();
            GlobalEvents.OnNotificationAttachmentsPollingEvent.Dispatch(result);
            if (!result.HasValue)
            {
                _UnityMainThread();
                GlobalEvents.OnMailPollingErrorEvent.Dispatch(result.Error);
            }
            return Observable.Return(result);
        }

        /// <summary>
        /// Queues an empty action on Scheduler.MainThread and returns without waiting for it.
        /// </summary>
        private void _UnityMainThread()
        {
            Observable.Start(() =>
            {
                // 强制在Unity主线程运行
            }, Scheduler.MainThread).Subscribe(); //协程调度器可改为其他调度器。
        }
    }
}

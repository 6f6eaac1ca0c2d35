/*
 * Client-side store flow over a payment service and a platform pay agent. ListSku makes sure the
 * payment module is ready, fetches the SKU catalog, shares one in-flight request, keeps the latest
 * result in a ReactiveProperty and can schedule a delayed follow-up. Purchase creates a server
 * purchase request, runs it through the pay agent, then verifies and claims the order.
 * RestoreOrders reconciles unfinished native orders with unclaimed server orders. The list, query
 * and claim methods turn exceptions into typed Failure results rather than error signals. State is
 * a struct, so each change copies it, edits the copy and writes it back.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BraroNia.Payment.V1;
using BraroNia.Services.Core;
using BraroNia.Services.Core.Errors;
using CoreKit.Agent;
using CoreKit.Addressable;
using UniRx;
using UnityEngine;
using LogUtils = CoreKit.Utils.LogUtils;
using BraroNia.Services.Accounts.Sdk;
using CoreKit.GStorage;
using CoreKit.Utils;
using CoreKit.Utils.CommonUtils;
using LocalStorageUtils = CoreKit.Utils.LocalStorageUtils;

namespace BraroNia.Services.Accounts.Features
{
    /// <summary>
    /// Parses the error's Metadata JSON and returns a one-item observable holding an error result.
    /// That result carries the given kind plus the metadata ReferenceId and Message, so a failed
    /// call can be swapped in from a Catch as an ordinary value.
    /// </summary>
    public static class PaymentErrorResponseExtension
    {
        public static IObservable<IResult<Order, Failure<PurchaseErrorKind>>> ToObservablePurchaseErr(
            this ApiException<ErrorResponse> e, PurchaseErrorKind errorKind)
        {
            var metadata = ErrorMetadata.FromJson(e.Result.Metadata);
            return Observable.Return(
                Result<Order, Failure<PurchaseErrorKind>>.Error(
                    new Failure<PurchaseErrorKind>(
                        new Failure<PurchaseErrorKind>.KindAndMessage(errorKind, metadata.ReferenceId,
                            metadata.Message))));
        }

        /// <summary>
        /// Same shape as ToObservablePurchaseErr but for claim results. Here the message comes from
        /// e.Result.Message; only ReferenceId is read from the parsed metadata.
        /// </summary>
        public static IObservable<IResult<Order, Failure<ClaimOrderErrorKind>>> ToObservableClaimOrderErr(
            this ApiException<ErrorResponse> e, ClaimOrderErrorKind errorKind)
        {
            var metadata = ErrorMetadata.FromJson(e.Result.Metadata);
            return Observable.Return(
                Result<Order, Failure<ClaimOrderErrorKind>>.Error(
                    new Failure<ClaimOrderErrorKind>(new Failure<ClaimOrderErrorKind>.KindAndMessage(errorKind,
                        metadata.ReferenceId, e.Result.Message))));
        }
    }

    public class Payment
    {
        /// <summary>
        /// Latest SKU result shared by unforced ListSku callers. Each fetch installs a fresh
        /// property here before its request starts. A failed fetch removes it, so the next unforced
        /// call fetches again.
        /// </summary>
        private ReactiveProperty<
                IResult<List<SKU>, Failure<ListSkuErrorKind>>
            >
            skuCache;

        /// <summary>
        /// Delay before the follow-up ListSku that a completed fetch schedules; at zero, no
        /// follow-up is scheduled.
        /// </summary>
        private System.TimeSpan refreshInterval;

        /// <summary>
        /// The in-flight shared fetch. While it is set, unforced ListSku calls return it and join
        /// the running request instead of starting another. It is cleared when that fetch
        /// completes.
        /// </summary>
        private IObservable<IResult<List<SKU>, Failure<ListSkuErrorKind>>> waitObservable;
        /// <summary>
        /// Guards skuCache and waitObservable. Both are read and swapped from ListSku and from the
        /// callbacks of its subscriptions.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Static, so shared by every Payment instance. When true, EnsurePaymentModuleReady skips
        /// the server readiness check.
        /// </summary>
        private static bool isReady;

        private PayClient Client { get; set; }
        private AccountStateManager StateManager { get; set; }
        private PaymentState State { get; set; }
        /// <summary>
        /// Raised by OnQueryOrder only when a queried order's status is Shipped.
        /// </summary>
        public Action<Order> OnPurchaseResolved; // 主动拉取订单成功回调

        private const string CacheTag = "Orders";
        private const string CacheTagLegacy = "LegacyOrders";

        /// <summary>
        /// Subscription to the delayed follow-up fetch. The cleanup added to a fetch's token
        /// disposes it only while that fetch's subject is still skuCache.
        /// </summary>
        IDisposable LastWaitMetaInfo = null;
        private int m_retryCount = 0;
        private int m_maxRetryCount = 3;
        private int m_intervalTime = 3;


        /// <summary>
        /// Outcome of RestoreOrders. Orders holds server orders, wrapped as received; LegacyOrders
        /// holds native orders whose SKU matches no server order.
        /// </summary>
        public struct RestoreOrdersResult
        {
            public List<ClientOrder> Orders { get; set; }

            public List<LegacyOrder> LegacyOrders { get; set; }
        }
        public class RestoredOrderResult : Result<RestoreOrdersResult, Failure<ListOrderErrorKind>>
        {
        }

        /// <summary>
        /// Every ClientOrder built in this class has Received set to true.
        /// </summary>
        public struct ClientOrder
        {
            public Order Order { get; set; }

            public bool Received { get; set; }
        }

        /// <summary>
        /// An unfinished order reported by the native pay agent. ProductId is compared with
        /// Order.SkuId, and OrderId must parse as a long when it is turned into a server-style
        /// order.
        /// </summary>
        public class LegacyOrder
        {
            public string ProductId { get; set; }

            public string ThirdPartyOrderId { get; set; }

            public string PurchaseToken { get; set; }

            public string OrderId { get; set; }

            public DateTimeOffset Created_at { get; set; }

            public string Extra { get; set; }
        }

        public class ListOrderResult : Result<List<ClientOrder>, Failure<ListOrderErrorKind>>
        {
        }

        /// <summary>
        /// Waits refreshInterval, then subscribes to the unforced ListSku.
        /// </summary>
        private IObservable<IResult<List<SKU>, Failure<ListSkuErrorKind>>> ListSkuInitPayment()
        {
            return Observable.Timer(refreshInterval).AsUnitObservable().ContinueWith(_ =>
            {
                return ListSku();
            });
        }

        /// <summary>
        /// Unforced calls reuse existing work: the in-flight shared sequence if there is one,
        /// otherwise the cached property. A new request starts only when there is no cache or
        /// forceRefresh is true. Example: the first call creates subject S and request R. A later
        /// call while R is in flight gets R itself. A call after R completes gets S, which already
        /// holds R's result.
        /// </summary>
        public IObservable<IResult<List<SKU>, Failure<ListSkuErrorKind>>> ListSku(bool forceRefresh = false)
        {
            lock (lockObject)
            {
                if (!forceRefresh)
                {
                    if (waitObservable != null)
                    {
                        return waitObservable;
                    }

                    if (skuCache != null)
                    {
                        return this.skuCache; // 响应式拦截
                    }
                }
            }


            // A new property for each fetch. It replaces skuCache before the request is built, so
            // unforced callers arriving in between get this property and receive its value once
            // the request publishes.
            var subject = new ReactiveProperty<IResult<List<SKU>, Failure<ListSkuErrorKind>>>();
            var currentDisposableToken = new CompositeDisposable();
            lock (lockObject)
            {
                skuCache = subject;
                // Cleanup for when this fetch's token is disposed. The identity check stops an
                // older fetch from clearing the state of a newer one that has since replaced
                // skuCache.
                currentDisposableToken.Add(Disposable.Create(() =>
                {
                    if (subject == skuCache)
                    {
                        waitObservable = null;
                        if (null != LastWaitMetaInfo)
                        {
                            LastWaitMetaInfo.Dispose();
                            LastWaitMetaInfo = null;
                        }
                    }
                }));
            }

            // Readiness is checked before the list request. If the check throws
            // PaymentModuleNotReadyException, no list call is made, and the Catch below maps the
            // exception to PaymentModuleNotReady.
            var resObs = EnsurePaymentModuleReady()
                .SelectMany(_ =>
                {
                    // 没有显示SDK加载弹窗，直接返回
                    if (!this.State.DisableLoadingScreen)
                    {
                        return Client.ListSKUAsync();
                    }
                    // Reading ShowLoadingCloudSaveParent calls
                    // WidgetDependency.Instance.ShowEmptyLoading at this point. Only after that is
                    // ListSKUAsync subscribed; the loading value itself is not used.
                    return Observable.Return(ShowLoadingCloudSaveParent)
                        .SelectMany(loading => Client.ListSKUAsync());
                })
                .Select(reply =>
                {
                    // Copies each reply SKU field by field into a new list. A reply with no SKUs
                    // yields Ok with an empty list.
                    var skus = new List<SKU>();
                    foreach (var sku in reply.Skus)
                    {
                        skus.Add(new SKU
                        {
                            SkuId = sku.SkuId,
                            Quantity = sku.Quantity,
                            Price = sku.Price,
                            Name = sku.Name, Type = sku.Type, Loc_price = sku.Loc_price, Item_config = sku.Item_config, // what the market's cards show
                        });
                    }

                    // The Ok result is passed to InstallSkuListForNativeClient and re-emitted
                    // unchanged. A Catch then maps PaymentModuleNotReadyException,
                    // ListSkuThrottledException, API errors (keeping the server ReferenceId) and
                    // any other exception to ListSkuErrorKind error results. Subscribers therefore
                    // receive a value rather than an error signal.
                    return Result<List<SKU>, Failure<ListSkuErrorKind>>
                        .Ok(skus);
                })
                .SelectMany(result => InstallSkuListForNativeClient(result).Select(installed => result))
                .Catch<IResult<List<SKU>, Failure<ListSkuErrorKind>>, Exception>(e => Observable.Return(e switch
                {
                    PaymentModuleNotReadyException _ =>
                        Result<List<SKU>, Failure<ListSkuErrorKind>>.Error(
                            new Failure<ListSkuErrorKind>(
                                new Failure<ListSkuErrorKind>.KindAndMessage(
                                    ListSkuErrorKind.PaymentModuleNotReady, "0000", ""))),
                    ListSkuThrottledException _ =>
                        Result<List<SKU>, Failure<ListSkuErrorKind>>.Error(
                            new Failure<ListSkuErrorKind>(
                                new Failure<ListSkuErrorKind>.KindAndMessage(
                                    ListSkuErrorKind.ListSkutThrottled, "0000", ""))),
                    ApiException<ErrorResponse> apiEx =>
                        Result<List<SKU>, Failure<ListSkuErrorKind>>.Error(
                            new Failure<ListSkuErrorKind>(
                                new Failure<ListSkuErrorKind>.KindAndMessage(
                                    ListSkuErrorKind.UnknownError, apiEx.Result.ReferenceId, apiEx.Message))),
                    Exception ex =>
                        Result<List<SKU>, Failure<ListSkuErrorKind>>.Error(
                            new Failure<ListSkuErrorKind>(
                                new Failure<ListSkuErrorKind>.KindAndMessage(
                                    ListSkuErrorKind.UnknownError, "0000", ex.Message))),
                }))
                .Do(cache => SetProductCache(cache))
                .SelectMany((result, index) =>
                {
                    // Only the first result reaches subscribers, delivered on the main thread;
                    // later values are dropped. Share lets the subject and every caller use one
                    // upstream subscription while it is live, so the request runs once per fetch.
                    if (index > 0)
                    {
                        return Observables.Empty<IResult<List<SKU>, Failure<ListSkuErrorKind>>>();
                    }

                    return Observables.Return(result, Scheduler.MainThread);
                })
                .Share();

            // Published only once the full pipeline exists. From here until completion, unforced
            // callers join this sequence.
            lock (lockObject)
            {
                waitObservable = resObs;
            }

            // This subscription starts the request. Each result is pushed with
            // SetValueAndForceNotify, so subscribers fire even when the value equals the previous
            // one.
            currentDisposableToken.Add(resObs.Subscribe(result => subject.SetValueAndForceNotify(result), err =>
            {
                // On an error signal the token is disposed and the cache is dropped, unless a
                // newer fetch has already replaced it. The next unforced call then fetches again.
                currentDisposableToken.Dispose();
                lock (lockObject)
                {
                    if (subject == skuCache)
                    {
                        skuCache = null;
                    }
                }
            }, () =>
            {
                // On completion only the in-flight marker is cleared; skuCache keeps the result
                // for later unforced calls.
                lock (lockObject)
                {
                    if (subject == skuCache)
                    {
                        waitObservable = null;
                    }
                }

                // Duration() gives the absolute value, so a negative interval also schedules a
                // follow-up; only exactly zero skips it.
                if (refreshInterval.Duration() != TimeSpan.Zero)
                {
                    var initSkuObs = ListSkuInitPayment().Subscribe(_ => { });
                    currentDisposableToken.Add(initSkuObs);
                    // Stored so the cleanup registered when this fetch began can dispose it.
                    LastWaitMetaInfo = initSkuObs;
                }
            }));

            // The forcing or first caller gets the same shared sequence that feeds the subject.
            return resObs;
        }

        /// <summary>
        /// Schedules the delayed agent alerts and creates a server purchase request. It passes the
        /// request's Commodity to the pay agent, then verifies and claims the result; Take(1) ends
        /// the flow after the first outcome. Exceptions not converted further down, such as from
        /// the request or the agent, become CreateOrderRequestError. API errors keep the server
        /// ReferenceId; other exceptions use "-1".
        /// </summary>
        public IObservable<IResult<Order, Failure<PurchaseErrorKind>>> Purchase(Guid skuId, int quantity, double price)
        {
            AddThrottleMethod();
            var createRequestObs = Client.CreatePurchaseRequestAsync(new CreatePurchaseRequestRequest
            {
                Sku = skuId.ToString(),
                Quantity = quantity,
                Price = price
            });
            return createRequestObs
                .SelectMany(request => GetPayAgent().Purchase(request.Commodity))
                .SelectMany(purchaseResult => OnReceivePayProviderRes(purchaseResult))
                .Take(1)
                .Catch((ApiException<ErrorResponse> e) =>
                {
                    return Observable.Return(Result<Order, Failure<PurchaseErrorKind>>.Error(
                        new Failure<PurchaseErrorKind>(new Failure<PurchaseErrorKind>.KindAndMessage(
                            PurchaseErrorKind.CreateOrderRequestError, e.Result.ReferenceId, e.Message))));
                }).Catch((Exception e) =>
                {
                    return Observable.Return(Result<Order, Failure<PurchaseErrorKind>>.Error(
                        new Failure<PurchaseErrorKind>(new Failure<PurchaseErrorKind>.KindAndMessage(
                            PurchaseErrorKind.CreateOrderRequestError, "-1", e.Message))));
                });
        }

        /// <summary>
        /// Returns true only when the order's status is Shipped, after raising OnPurchaseResolved.
        /// Init, any other status and a failed query all return false. Exceptions from QueryOrder
        /// are first turned into an UnknowError result, so the await does not throw.
        /// </summary>
        private async Task<bool> OnQueryOrder(long orderId)
        {
            var orderResult = await QueryOrder(orderId)
                .Catch<IResult<Order, Failure<QueryOrderErrorKind>>, Exception>(e =>
                    Observable.Return(Result<Order, Failure<QueryOrderErrorKind>>.Error(
                        new Failure<QueryOrderErrorKind>(new Failure<QueryOrderErrorKind>.KindAndMessage(
                            QueryOrderErrorKind.UnknowError, "0000", e.Message))))
                );
            if (orderResult.HasValue)
            {
                var order = orderResult.Value;
                if (order.Status == OrderStatus.Shipped)
                {
                    OnPurchaseResolved?.Invoke(order);
                    return true;
                }
                else if (order.Status == OrderStatus.Init)
                {
                    return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same flow as the priced overload, but the purchase request carries no Price.
        /// </summary>
        public IObservable<IResult<Order, Failure<PurchaseErrorKind>>> Purchase(Guid skuId, int quantity)
        {
            AddThrottleMethod();
            var createRequestObs = Client.CreatePurchaseRequestAsync(new CreatePurchaseRequestRequest
            {
                Sku = skuId.ToString(),
                Quantity = quantity
            });
            return createRequestObs
                .SelectMany(request => GetPayAgent().Purchase(request.Commodity))
                .SelectMany(purchaseResult => OnReceivePayProviderRes(purchaseResult))
                .Take(1)
                .Catch((ApiException<ErrorResponse> e) =>
                {
                    return Observable.Return(Result<Order, Failure<PurchaseErrorKind>>.Error(
                        new Failure<PurchaseErrorKind>(new Failure<PurchaseErrorKind>.KindAndMessage(
                            PurchaseErrorKind.CreateOrderRequestError, e.Result.ReferenceId, e.Message))));
                }).Catch((Exception e) =>
                {
                    return Observable.Return(Result<Order, Failure<PurchaseErrorKind>>.Error(
                        new Failure<PurchaseErrorKind>(new Failure<PurchaseErrorKind>.KindAndMessage(
                            PurchaseErrorKind.CreateOrderRequestError, "-1", e.Message))));
                });
        }

        /// <summary>
        /// 查询SDK未完成订单
        /// </summary>
        /// <returns></returns>
        public IObservable<IResult<RestoreOrdersResult, Failure<ListOrderErrorKind>>> RestoreOrders()
        {
            // Reconciles the native agent's unfinished orders with unclaimed server orders.
            // Example: native orders A and B, server unclaimed A. Without the patch step, Orders
            // is [A] and LegacyOrders is [B]. With it, B is appended as a Paid order, so Orders is
            // [A, B] and LegacyOrders is empty. Any exception gives an UnknownError result.
            return GetPayAgent().HandleUnFinishOrdersIfExisted<List<LegacyOrder>>()
                .SelectMany(nativeInFlightOrders =>
                {
                    // With no native orders there is nothing to reconcile, so an empty Ok is
                    // returned without calling the server.
                    if (nativeInFlightOrders.Count == 0)
                    {
                        return Observable.Return(Result<RestoreOrdersResult, Failure<ListOrderErrorKind>>.Ok(
                            new RestoreOrdersResult
                            {
                                Orders = new List<ClientOrder>(),
                                LegacyOrders = new List<LegacyOrder>()
                            }));
                    }

                    // Decided before the server call. When true, LegacyOrders is always empty.
                    var filterLegacyOrders = this.CheckIfFilterLegacyOrders();

                    return ListUnclaimedOrder()
                        .SelectMany(unClaimedOrders =>
                        {
                            // A failed unclaimed-order lookup is treated as an empty list, so it
                            // does not fail the restore.
                            var orders = unClaimedOrders.HasValue ? unClaimedOrders.Value : new List<Order>();
                            return this.IfAlwaysGetHistoryOrder()
                                ? this.IAPOrdersPatch(nativeInFlightOrders, orders)
                                : Observable.Return(orders);
                        })
                        .Select(orders => Result<RestoreOrdersResult, Failure<ListOrderErrorKind>>.Ok(new RestoreOrdersResult
                        {
                            Orders = orders.Select(order => new ClientOrder
                            {
                                Order = order,
                                Received = true
                            }).ToList(),
                            LegacyOrders = filterLegacyOrders
                                ? new List<LegacyOrder>()
                                : nativeInFlightOrders
                                    .Where(native => !orders.Exists(order => order.SkuId == native.ProductId))
                                    .ToList()
                        }));
                })
                .Catch((Exception e) =>
                {
                    return Observable.Return(
                        Result<RestoreOrdersResult, Failure<ListOrderErrorKind>>.Error(
                            new Failure<ListOrderErrorKind>(new Failure<ListOrderErrorKind>.KindAndMessage(
                                ListOrderErrorKind.UnknownError, "0000", e.Message))));
                });
        }

        /// <summary>
        /// True only when the NLOGINPAGE flag is true and the legacy cache has an entry for the
        /// current user id. With the flag off, it returns false without touching the cache.
        /// </summary>
        private bool CheckIfFilterLegacyOrders()
        {
            var enableFilter = this.IsNeedFilterBindLegacyOrders(); // 开关
            if (enableFilter == false)
            {
                return enableFilter;
            }

            var localKey = Dependency.GetCurrentUserId();
            var isNeedFilterLegacyOrders = State.LegacyOrdersCache.ContainsKey(localKey);
            return isNeedFilterLegacyOrders;
        }

        private bool IsNeedFilterBindLegacyOrders()
        {
            var currentPageIsLogin = CoreKit.GStorage.IDKey.NLOGINPAGE.Get<bool>();
            return currentPageIsLogin == true;
        }

        /// <summary>
        /// Flag false returns true. Flag true returns DisableLoadingScreen, so the patch step in
        /// RestoreOrders then depends on that setting.
        /// </summary>
        private bool IfAlwaysGetHistoryOrder()
        {
            var currentPageIsLogin = CoreKit.GStorage.IDKey.NLOGINPAGE.Get<bool>();
            if (!currentPageIsLogin)
            {
                return true;
            }
            var alwaysGetHistory = State.DisableLoadingScreen;
            return alwaysGetHistory;
        }

        /// <summary>
        /// 采用版本：融合本地订单发货为服务端订单，去除LegacyOrders
        /// </summary>
        /// <param name="nativeOrders"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        private IObservable<List<Order>> IAPOrdersPatch(List<LegacyOrder> nativeOrders, List<Order> orders)
        {
            // Mutates orders in place, and adding first matters. SubjoinConfirm then also sees the
            // appended Paid orders, so native orders missing on the server are consumed along with
            // matching Paid server orders.
            this.SubjoinConseme(nativeOrders, orders);
            this.SubjoinConfirm(nativeOrders, orders);
            return Observable.Return(orders);
        }

        /// <summary>
        /// Each native order whose ProductId matches no server SkuId becomes a Paid Order. The new
        /// order gets fixed iOS and AppleIPA fields and uses Created_at as both submit and payment
        /// time. A non-numeric OrderId makes long.Parse throw, which RestoreOrders turns into an
        /// UnknownError result.
        /// </summary>
        private void SubjoinConseme(List<LegacyOrder> nativeOrders, List<Order> orders)
        {
            var uncomsumedOrders = nativeOrders.Where(native => !orders.Exists(server => native.ProductId == server.SkuId));

            orders.AddRange(
                uncomsumedOrders.Select(r =>
                    new Order
                    {
                        ClientSystem = "iOS",
                        Extra = r.Extra,
                        OrderId = long.Parse(r.OrderId),
                        PaymentChannel = "AppleIPA",
                        PaymentTime = r.Created_at.ToTimestamp(),
                        Status = OrderStatus.Paid,
                        SkuId = r.ProductId,
                        SubmitTime = r.Created_at.ToTimestamp(),
                        ThirdpartyOrderId = r.ThirdPartyOrderId,
                    }));
        }

        /// <summary>
        /// Every Paid order whose SkuId matches some native ProductId is wrapped as received. All
        /// of them go to the agent's ConsumeOrders in one call, even when the list is empty.
        /// </summary>
        private void SubjoinConfirm(List<LegacyOrder> nativeOrders, List<Order> orders)
        {
            var unconfirmOrders =
                orders.Where(s => s.Status == OrderStatus.Paid &&
                                  nativeOrders.Exists(n => n.ProductId == s.SkuId));

            var confirmed = unconfirmOrders.Select(r =>
            {
                return new ClientOrder
                {
                    Order = r,
                    Received = true,
                };
            }).ToList();
            GetPayAgent().ConsumeOrders(confirmed);
        }

        /// <summary>
        /// Each read shows the empty loading widget as a side effect and wraps the returned value
        /// in a one-item observable.
        /// </summary>
        private object ShowLoadingCloudSaveParent
        {
            get
            {
                return Observable.Return(WidgetDependency.Instance.ShowEmptyLoading());
            }
        }


        /// <summary>
        /// Starts with an empty legacy cache and takes the loading flag from the caller. The client
        /// uses the shared service API URL.
        /// </summary>
        public Payment(HttpClient httpClient, bool disableLoadingScreen = false)
        {
            this.Client = new BraroNia.Payment.V1.PayClient(Dependency.ServiceAPIUrl, httpClient);
            this.StateManager = AccountStateManager.Instance;
            this.State = new PaymentState
            {
                DisableLoadingScreen = disableLoadingScreen,
                LegacyOrdersCache = new Dictionary<long, List<LegacyOrder>>()
            };
        }

        /// <summary>
        /// Three seconds after a purchase starts, asks the agent to show its QA and strategy alerts
        /// if it has any. This timer is independent of how the purchase ends.
        /// </summary>
        private void AddThrottleMethod()
        {
            Observable.Timer(System.TimeSpan.FromSeconds(3))
                .Subscribe(_ =>
                {
                    GetPayAgent().AlertQaMessageIfExisted();
                    GetPayAgent().AlertLazyDevelopStrategyMessageIfExisted();
                });
        }

        /// <summary>
        /// Looked up from the PlatformAgent registry on every call, keyed by Payment's type info.
        /// </summary>
        private CoreKit.Agent.BasePayAgent GetPayAgent()
        {
            return PlatformAgent.GetAgentFromRegister<CoreKit.Agent.BasePayAgent>(typeof(Payment).GetTypeInfo());
        }

        /// <summary>
        /// Finally installs the SKU list when the readiness sequence ends, whether it completes,
        /// fails or is disposed. The emitted value is the readiness flag.
        /// </summary>
        private IObservable<bool> InstallSkuListForNativeClient(IResult<List<SKU>, Failure<ListSkuErrorKind>> listSkusResult)
        {
            return EnsurePaymentModuleReady()
                .Finally(() => GetPayAgent().InstallSkuList(listSkusResult));
        }

        /// <summary>
        /// With isReady set, it returns true, or installs skus when they are given. Otherwise it
        /// asks the server, and ready gives true. RequiredSdk Unloaded triggers login, a SKU
        /// install (with null when skus is not passed) and a second check. Any other RequiredSdk,
        /// or a recheck that is still not ready, throws PaymentModuleNotReadyException.
        /// </summary>
        private IObservable<bool> EnsurePaymentModuleReady(IResult<List<SKU>, Failure<ListSkuErrorKind>> skus = null)
        {
            if (Payment.isReady)
            {
                return skus != null ? InstallSkuListForNativeClient(skus) : Observables.ReturnTure();
            }
            return this.Client.CheckPaymentModuleReady(new CheckPaymentModuleReadyRequest {})
                .SelectMany(res =>
                {
                    // 是
                    if (res.IsReady)
                    {
                        return Observables.ReturnTure();
                    }
                    else // 否
                    {
                        switch (res.RequiredSdk)
                        {
                            // 未加载 -> 登录 -> 回滚
                            case Core.Errors.PaymentSDK.Unloaded :
                                // Every failure on this login path calls RollbackInstallSkuList
                                // before propagating. A LoginFailError is replaced by
                                // PaymentModuleNotReadyException; other errors are rethrown as is.
                                return 
                                    this.StateManager.Login()
                                        .SelectMany(_ => 
                                            GetPayAgent().InstallSkuList(skus))
                                        .SelectMany(_ =>
                                            this.Client.CheckPaymentModuleReady(new CheckPaymentModuleReadyRequest { })
                                                .SelectMany(recheck =>
                                                {
                                                    if (recheck.IsReady)
                                                    {
                                                        return Observables.ReturnTure();
                                                    }
                                                    return Observables.Throw<bool>(new PaymentModuleNotReadyException("Payment module error"));
                                                }))
                                        .Catch((CoreKit.Agent.LoginFailError e) =>
                                        {
                                            GetPayAgent().RollbackInstallSkuList();
                                            throw new PaymentModuleNotReadyException("Payment module error");
                                        })
                                        .Catch((Exception innerException) =>
                                        {
                                            GetPayAgent().RollbackInstallSkuList();
                                            throw innerException;
                                        });
                            default:
                                return Observables.Throw<bool>(new PaymentModuleNotReadyException("Payment module error"));
                        }
                    }
                });
        }

        private void InitializePayAgent(IResult<AccountSuccessResult, Failure<AccountFailResult>> result)
        {
            Debug.LogFormat("Payment InitializePayAgent");
        }

        private void SetProductCache(IResult<List<SKU>, Failure<ListSkuErrorKind>> res)
        {
        }

        /// <summary>
        /// 订单列表，历史订单
        /// </summary>
        public IObservable<IResult<List<ClientOrder>, Failure<ListOrderErrorKind>>> ListOrder()
        {
            // Converts the server's order list into received ClientOrders. A result without a
            // value, or any exception, becomes UnknownError with the fixed reference "0000".
            return this.Client.ListOrderAsync(new ListOrderRequest())
                .Select(r => r.HasValue
                    ? Result<List<ClientOrder>, Failure<ListOrderErrorKind>>.Ok(
                        r.Value.Orders.Select(order =>
                            new ClientOrder
                            {
                                Order = order,
                                Received = true
                            }).ToList())
                    : Result<List<ClientOrder>, Failure<ListOrderErrorKind>>.Error(
                        new Failure<ListOrderErrorKind>(
                            new Failure<ListOrderErrorKind>.KindAndMessage(
                                ListOrderErrorKind.UnknownError, "0000", r.Error.Message))))
                .Catch((Exception err) =>
                    Observable.Return(Result<List<ClientOrder>, Failure<ListOrderErrorKind>>.Error(
                        new Failure<ListOrderErrorKind>(
                            new Failure<ListOrderErrorKind>.KindAndMessage(
                                ListOrderErrorKind.UnknownError, "0000", err.Message)))));
        }

        public IObservable<IResult<List<Order>, Failure<ListOrderErrorKind>>> ListUnclaimedOrder()
        {
            // Same conversion as ListOrder, but over unclaimed orders and returning the raw Order
            // list.
            return this.Client.ListUnclaimedOrderAsync(new ListUnclaimedOrderRequest())
                .Select(r => r.HasValue
                    ? ToOrderListResult(r.Value)
                    : Result<List<Order>, Failure<ListOrderErrorKind>>.Error(
                        new Failure<ListOrderErrorKind>(
                            new Failure<ListOrderErrorKind>.KindAndMessage(
                                ListOrderErrorKind.UnknownError, "0000", r.Error.Message))))
                .Catch((Exception err) =>
                    Observable.Return(Result<List<Order>, Failure<ListOrderErrorKind>>.Error(
                        new Failure<ListOrderErrorKind>(
                            new Failure<ListOrderErrorKind>.KindAndMessage(
                                ListOrderErrorKind.UnknownError, "0000", err.Message)))));
        }
        
        /// <summary>
        /// Copies the dictionary, though its lists are the same objects as in the old state. It
        /// scans each user's legacy list for the first order whose ProductId equals order.SkuId. On
        /// a hit it removes that order, drops that user's entry, consumes the order through the
        /// agent and returns. Without a hit it drops the current user's entry. Example: cache {7:
        /// [A, B]} and an order for SKU B leave an empty cache and consume B.
        /// </summary>
        private Order UpsertOrderInCache(Order order)
        {
            var changes = this.State.LegacyOrdersCache.ToDictionary(kvs => kvs.Key, kvs => kvs.Value);
            foreach (var kvs in changes)
            {
                var existOrder = kvs.Value.Find(r => r.ProductId == order.SkuId);
                if (existOrder is not null)
                {
                    var olds = changes[kvs.Key];
                    olds.Remove(existOrder);
                    // State is a struct property, so the code edits a copy and assigns it back.
                    // Setting LegacyOrdersCache on State directly would not compile.
                    var changedState = this.State;
                    changedState.LegacyOrdersCache = changes.Where(kv => kv.Key != kvs.Key)
                        .ToDictionary(kv => kv.Key, kv => kv.Value);
                    this.State = changedState;
                    GetPayAgent().ConsumeOrders(new List<ClientOrder>
                        {
                            new()
                            {
                                Order = order,
                                Received = true,
                            }
                        });
                    return order;
                }
            }
            var state = this.State;
            state.LegacyOrdersCache = changes.Where(kv => kv.Key != Dependency.GetCurrentUserId())
                .ToDictionary(kv => kv.Key, kv => kv.Value);
            this.State = state;
            return order;
        }

        /// <summary>
        /// First clears the matching legacy cache entry, which may already consume the order, then
        /// confirms the order with the agent as received.
        /// </summary>
        public void ConfirmOrder(Order order)
        {
            this.UpsertOrderInCache(order);
            GetPayAgent().ConfirmOrder(new ClientOrder
            {
                Order = order,
                Received = true,
            });
        }

        /// <summary>
        /// 查询订单详情
        /// </summary>
        public IObservable<IResult<Order, Failure<QueryOrderErrorKind>>> QueryOrder(long orderId)
        {
            // Fetches the order, passes it to QueryAndImprovePaymentStatusAsync and returns the
            // order from that second reply. Errors become UnknowError: API errors keep the server
            // ReferenceId, others use "0000".
            return this.Client.GetOrderAsync(new GetOrderRequest { OrderId = orderId })
                .SelectMany(r => Client.QueryAndImprovePaymentStatusAsync(r.Order)
                    .Select(improvedR =>
                        Result<Order, Failure<QueryOrderErrorKind>>.Ok(improvedR.Order)))
                .Catch((ApiException<ErrorResponse> e) =>
                {
                    return Observable.Return(Result<Order, Failure<QueryOrderErrorKind>>.Error(
                        new Failure<QueryOrderErrorKind>(new Failure<QueryOrderErrorKind>.KindAndMessage(
                            QueryOrderErrorKind.UnknowError, e.Result.ReferenceId, e.Message))));
                }).Catch((Exception e) =>
                {
                    return Observable.Return(Result<Order, Failure<QueryOrderErrorKind>>.Error(
                        new Failure<QueryOrderErrorKind>(new Failure<QueryOrderErrorKind>.KindAndMessage(
                            QueryOrderErrorKind.UnknowError, "0000", e.Message))));
                });
        }

        public IObservable<IResult<Order, Failure<ClaimOrderErrorKind>>> ClaimOrder(Order order, string extra = "")
        {
            // Re-queries the order and claims it by the id the server returns. The inner Catch
            // maps claim API errors through the error metadata. Errors from the query, and non-API
            // errors from the claim such as an unknown ClaimStatus, fall to the outer Catches as
            // UnknowError.
            return this.Client.QueryOrderAsync(new QueryOrderRequest { OrderId = order.OrderId })
                .SelectMany(r => this.Client.ClaimOrderAsync(new ClaimOrderRequest { OrderId = r.Order.OrderId })
                    .Select(ToClaimResult)
                    .Catch((ApiException<ErrorResponse> e) => ToClaimOrderError(e)))
                .Catch((ApiException<ErrorResponse> e) =>
                {
                    return Observable.Return(Result<Order, Failure<ClaimOrderErrorKind>>.Error(
                        new Failure<ClaimOrderErrorKind>(new Failure<ClaimOrderErrorKind>.KindAndMessage(
                            ClaimOrderErrorKind.UnknowError, e.Result.ReferenceId, e.Message))));
                }).Catch((Exception e) =>
                {
                    return Observable.Return(Result<Order, Failure<ClaimOrderErrorKind>>.Error(
                        new Failure<ClaimOrderErrorKind>(new Failure<ClaimOrderErrorKind>.KindAndMessage(
                            ClaimOrderErrorKind.UnknowError, "0000", e.Message))));
                });
        }

        public async Task<IResult<List<Order>, Failure<ClaimOrderErrorKind>>> ClaimUnShippedOrders()
        {
            // Retry() resubscribes on every error with no limit, so the 4-second Timeout is what
            // ends a failing fetch. The resulting TimeoutException, like any other exception,
            // becomes an error result.
            var reply = await Client.ListOrderAsync(new ListOrderRequest())
                .Retry()
                .Timeout(TimeSpan.FromSeconds(4))
                .Catch((Exception e) =>
                {
                    return Observable.Return(Result<ListOrderReply, Exception>.Error(e));
                })
                .ToTask();

            if (!reply.HasValue)
            {
                return Result<List<Order>, Failure<ClaimOrderErrorKind>>.Error(
                    new Failure<ClaimOrderErrorKind>(
                        new Failure<ClaimOrderErrorKind>.KindAndMessage(
                            ClaimOrderErrorKind.UnknowError, "0000", reply.Error.Message)));
            }

            // Claims every Paid order at once and waits for all of them. Each ClaimOrder already
            // turns its failures into results, so one failed claim does not fail the batch.
            var claimed = await Observable.WhenAll(reply.Value.Orders
                .Where(order => order.Status == OrderStatus.Paid)
                .Select(order => ClaimOrder(order)));

            // Keeps only successful claims and de-duplicates by OrderId, keeping the first.
            // Example: results for 5, 5 and a failed 9 give [5].
            return Result<List<Order>, Failure<ClaimOrderErrorKind>>.Ok(
                CollectClaimedOrders(claimed).GroupBy(k => k.OrderId).Select(kv => kv.First()).ToList());
        }

        // 辅助方法——订阅SKU拉取
        private IDisposable ListSku(IObserver<IResult<List<SKU>, Failure<ListSkuErrorKind>>> observer)
        {
            // Always forces a new fetch rather than joining the in-flight or cached one.
            return ListSku(forceRefresh: true).StartWith(ErrorUtility.NeverCompleteObservable).Subscribe(observer);
        }

        // 辅助方法——订单格式路由
        private List<Order> CollectClaimedOrders(IResult<Order, Failure<ClaimOrderErrorKind>>[] tasks)
        {
            // Failed results map to null in GetClaimedOrder and are filtered out here.
            return tasks.Select(r => GetClaimedOrder(r))
                .Where(r => r != null)
                .ToList();
        }

        private Order GetClaimedOrder(IResult<Order, Failure<ClaimOrderErrorKind>> r)
        {
            return r.HasValue ? r.Value : null;
        }
        
        // 辅助方法——上报第三方端，完成IAP流程
        private IObservable<IResult<Order, Failure<PurchaseErrorKind>>> OnReceivePayProviderRes(PayResult providerRes)
        {
            // Verifies the agent's order id and payment token, then claims the verified order. A
            // failed claim becomes VerifyError "claim order failed". Verification errors become
            // VerifyError with the API metadata or the exception message.
            var obs = Client.VerifyPaymentAsync(new VerifyPaymentRequest
            {
                OrderId = providerRes.OrderId,
                PaymentToken = providerRes.PaymentToken
            });
            return obs.SelectMany(r => ClaimOrder(r.Order))
                .Select(claimed => claimed.HasValue
                    ? Result<Order, Failure<PurchaseErrorKind>>.Ok(claimed.Value)
                    : Result<Order, Failure<PurchaseErrorKind>>.Error(
                        new Failure<PurchaseErrorKind>(
                            new Failure<PurchaseErrorKind>.KindAndMessage(PurchaseErrorKind.VerifyError, "0000",
                                "claim order failed"))))
                .Catch((ApiException<ErrorResponse> e) => e.ToObservablePurchaseErr(PurchaseErrorKind.VerifyError))
                .Catch((Exception err) =>
                {
                    return Observable.Return(Result<Order, Failure<PurchaseErrorKind>>.Error(
                        new Failure<PurchaseErrorKind>(
                            new Failure<PurchaseErrorKind>.KindAndMessage(PurchaseErrorKind.VerifyError, "0000",
                                err.Message))));
                });
        }
        
        // 辅助方法——operator
        
        private IResult<List<Order>, Failure<ListOrderErrorKind>> ToOrderListResult(ListOrderReply reply)
        {
            // Wraps a new list copied from the reply's orders.
            return Result<List<Order>, Failure<ListOrderErrorKind>>.Ok(reply.Orders.ToList());
        }

        private IResult<Order, Failure<ClaimOrderErrorKind>> ToClaimResult(ClaimReply claimed)
        {
            // Success with null OrderData throws PaymentModuleNotReadyException.
            // NotOwnByThisAccount gives an error result with an empty reference. Any other status
            // throws ArgumentOutOfRangeException, which ClaimOrder turns into UnknowError.
            return claimed.Status switch
            {
                ClaimStatus.Success => Result<Order, Failure<ClaimOrderErrorKind>>.Ok(claimed.OrderData ??
                    throw new PaymentModuleNotReadyException("Payment module error")),
                ClaimStatus.NotOwnByThisAccount => Result<Order, Failure<ClaimOrderErrorKind>>.Error(
                    new Failure<ClaimOrderErrorKind>(new Failure<ClaimOrderErrorKind>.KindAndMessage(
                        ClaimOrderErrorKind.NotOwnByThisAccount, "",
                        "not own by curr account"))),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private IObservable<IResult<Order, Failure<ClaimOrderErrorKind>>> ToClaimOrderError(
            ApiException<ErrorResponse> e)
        {
            return e.ToObservableClaimOrderErr(ClaimOrderErrorKind.UnknowError);
        }
    }
}

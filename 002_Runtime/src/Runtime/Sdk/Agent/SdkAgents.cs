/*
 * Defines the platform agents: MonoBehaviour components on the hub's object that forward calls to
 * a native Android bridge object and get answers back through protected recv* methods, which hand
 * them on to the hub's SdkCallback. Each feature has a base class whose defaults stand in where no
 * bridge exists (login fails, no ad is ready, a purchase ends cancelled), an Android subclass that
 * makes the bridge calls, and channel subclasses that add nothing. LinkAgent must run before any
 * bridge call, because it sets agent and builds the delegates the calls go through. A purchase
 * subscribes a handler to the callback's onPay event that matches answers by order id, records the
 * order locally, then calls pay. AndroidPayAgent pairs each asynchronous bridge request with a
 * task source that the matching recv method completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BraroNia.Common;
using BraroNia.Payment.V1;
using BraroNia.Services.Accounts.Features;
using BraroNia.Services.Core;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

namespace CoreKit.Agent
{
    public interface ISdkAgent
    {
    }

    /// <summary>
    /// A platform agent: a component on the AgentHub object that talks to the channel's native SDK
    /// (through <see cref="agent"/>, the Java object of the Android bridge) and reports through the hub's callback.
    /// </summary>
    public abstract class SdkAgent : MonoBehaviour, ISdkAgent
    {
        /// <summary>The native bridge object; null where the agent has no native side (desktop, empty agents).</summary>
        public AndroidJavaObject agent;

        /// <summary>
        /// Goes through AgentHub.Instance on every read, so using it creates the hub object if none
        /// exists yet.
        /// </summary>
        public SdkCallback callback => AgentHub.Instance.Callback;

        /// <summary>
        /// On Android the hub calls this right after adding the component and before Init; on
        /// desktop and in the editor it is never called, so agent and every delegate built by the
        /// overrides stay null.
        /// </summary>
        public virtual void LinkAgent(AndroidJavaObject androidAgent)
        {
            agent = androidAgent;
        }

        /// <summary>
        /// The base does nothing; the hub calls it once for each of its four agents, after
        /// registering them with PlatformAgent.
        /// </summary>
        public virtual void Init()
        {
        }

        /// <summary>Init with the settings of the pay way that opens it (none needed by the agents here).</summary>
        public void Init(object settings) => Init();
    }

    // ---------------------------------------------------------------- account

    public abstract class BaseAccountAgent : SdkAgent
    {
        /// <summary>
        /// Fails at once and synchronously, so the caller's failure handler has already run when
        /// callLogin returns.
        /// </summary>
        public virtual void callLogin(string extra) => callback.OnLoginFail(new SdkError("NO_ACCOUNT_SDK", "no channel account on this device"), this);

        /// <summary>
        /// Reports a logout straight away, with no native step.
        /// </summary>
        public virtual void callLogout(string extra) => callback.OnLogout(this);

        /// <summary>
        /// The recv methods pass the bridge's raw answer string on to the matching callback event,
        /// with this agent as its sender.
        /// </summary>
        protected virtual void recvLogin(string arg) => callback.OnLogin(arg, this);

        /// <summary>
        /// The error is built from the answer string alone.
        /// </summary>
        protected virtual void recvLoginFail(string arg) => callback.OnLoginFail(new SdkError(arg), this);

        protected virtual void recvLogout(string arg) => callback.OnLogout(this);

        protected virtual void recvSwitchUser(string arg) => callback.OnSwitchUser(arg, this);
    }

    /// <summary>Account agent of an Android channel SDK: calls go to the bridge, results come back by recv*.</summary>
    public class AndroidAccountAgent : BaseAccountAgent
    {
        /// <summary>
        /// Returns nothing; the outcome comes back separately through recvLogin or recvLoginFail.
        /// </summary>
        public override void callLogin(string extra) => agent.Call("login", extra);

        public override void callLogout(string extra) => agent.Call("logout", extra);
    }

    /// <summary>No channel account (desktop, or a distro without one): channel login always fails.</summary>
    public class EmptyAccountAgent : BaseAccountAgent
    {
    }

    // ---------------------------------------------------------------- ads

    public abstract class BaseAdAgent : SdkAgent
    {
        public AudioSource audioSrc;

        /// <summary>The show call waiting for its ad to be ready.</summary>
        protected Action AdAction;

        /// <summary>
        /// This setup call and the two load calls below do nothing in the base, so agents without
        /// an ad SDK ignore them.
        /// </summary>
        public virtual void callSetAdPersonalized(string type)
        {
        }

        public virtual void callEntryAdScenario(string adName)
        {
        }

        public virtual void callLoadAllAd()
        {
        }

        public virtual void callLoadAd(string adName)
        {
        }

        /// <summary>
        /// An agent that keeps this default never reports an ad ready, so a call waiting in
        /// UpdateAdStatusPerSec is never run by it.
        /// </summary>
        public virtual bool callIsAdReady(string adName) => false;

        /// <summary>
        /// Only onAdFail is invoked; onAdClose and onAdComplete are not.
        /// </summary>
        public virtual void callShowAd(string adName, Action onAdComplete, Action onAdFail, Action onAdClose)
        {
            onAdFail?.Invoke();
        }

        /// <summary>Check once a second whether the ad is ready, then run the waiting show call.</summary>
        protected IEnumerator UpdateAdStatusPerSec(string adName)
        {
            // The loop ends when AdAction becomes null, either below or because other code clears
            // it.
            while (AdAction != null)
            {
                // Real time, so the check goes on while Time.timeScale is 0 in a paused game.
                yield return new WaitForSecondsRealtime(1f);
                // AdAction is read again after the wait because it may have been cleared during
                // that second.
                if (AdAction != null && callIsAdReady(adName))
                {
                    // Clearing before invoking makes the waiting action run once; if it is ready
                    // at the third check it runs after about three seconds, and the loop then ends
                    // unless the action set a new AdAction.
                    var action = AdAction;
                    AdAction = null;
                    action();
                }
            }
        }
    }

    /// <summary>
    /// callEntryAdScenario and callLoadAllAd keep the base no-ops.
    /// </summary>
    public class AndroidAdAgent : BaseAdAgent
    {
        public override void callSetAdPersonalized(string type) => agent.Call("setAdPersonalized", type);

        public override void callLoadAd(string adName) => agent.Call("loadAd", adName);

        /// <summary>
        /// A blocking bridge call returning the native bool.
        /// </summary>
        public override bool callIsAdReady(string adName) => agent.Call<bool>("isAdReady", adName);

        public override void callShowAd(string adName, Action onAdComplete, Action onAdFail, Action onAdClose)
        {
            // Not ready: onAdFail runs and no callback handler is attached.
            if (!callIsAdReady(adName))
            {
                onAdFail?.Invoke();
                return;
            }

            // Declared as null first so that each lambda can refer to the delegates when removing
            // them.
            Action<string, SdkAgent> complete = null, close = null;
            // Stays attached until the close event, so it may fire more than once.
            complete = (id, _) => onAdComplete?.Invoke();
            // The handlers are not filtered by the ad id: any onAdComplete or onAdClose raised
            // while they are attached reaches them, and the first close detaches both.
            close = (id, _) =>
            {
                callback.onAdComplete -= complete;
                callback.onAdClose -= close;
                onAdClose?.Invoke();
            };
            callback.onAdComplete += complete;
            callback.onAdClose += close;
            // Called after subscribing, so an answer raised during this call is still caught.
            agent.Call("showAd", adName);
        }
    }

    /// <summary>No ad SDK: no ad is ever ready.</summary>
    public class EmptyAdAgent : BaseAdAgent
    {
    }

    /// <summary>
    /// These channel agents inherit AndroidAdAgent unchanged and differ only in type.
    /// </summary>
    public class TradPlusGooglePlayAdAgent : AndroidAdAgent
    {
    }

    public class TradPlusAndroidAdAgent : AndroidAdAgent
    {
    }

    public class Game4399AdAgent : AndroidAdAgent
    {
    }

    // ---------------------------------------------------------------- special functions

    public abstract class BaseSpecialAgent : SdkAgent
    {
        /// <summary>Opens the game's page in the store (set by the hub).</summary>
        public Action jumpMarketPageAction;

        /// <summary>
        /// The base special functions do nothing, and callCanShowExitDialog reports false, which is
        /// what the hub's own callCanShowExitDialog then returns.
        /// </summary>
        public virtual void callReview()
        {
        }

        public virtual void callCheckUpdate()
        {
        }

        public virtual void callResignatureCheck(string publicKey = null, string desc = null, string btnStr = null)
        {
        }

        public virtual bool callCanShowExitDialog() => false;
    }

    public class AndroidSpecialAgent : BaseSpecialAgent
    {
        /// <summary>
        /// Built in LinkAgent; null on an agent that was never linked.
        /// </summary>
        protected Action<string, string> queryDLCAction;
        protected Action<string> purchaseDLCAction;
        protected Action<string> extra_setCancelUpdate;
        protected Action<string> onCancelUpdate;

        public override void LinkAgent(AndroidJavaObject androidAgent)
        {
            base.LinkAgent(androidAgent);
            // The delegates read the agent field when invoked, not when built.
            queryDLCAction = (skus, reflect) => agent.Call("queryDLC", skus, reflect);
            purchaseDLCAction = sku => agent.Call("purchaseDLC", sku);
            extra_setCancelUpdate = extra => agent.Call("setCancelUpdate", extra);
            // Bound to the callback's method, so invoking it hands the extra string to the
            // callback.
            onCancelUpdate = callback.OnCancelUpdate;
        }

        /// <summary>
        /// These need a linked agent; with agent null they throw NullReferenceException.
        /// </summary>
        public override void callReview() => agent.Call("review");

        public override void callCheckUpdate() => agent.Call("checkUpdate");

        public override bool callCanShowExitDialog() => agent.Call<bool>("canShowExitDialog");

        /// <summary>
        /// Do nothing in this class even though the DLC delegates exist; a subclass may override
        /// them.
        /// </summary>
        public virtual void callQueryDLC(ArrayList skuList)
        {
        }

        public virtual void callPurchaseDLC(string skuId)
        {
        }

        /// <summary>
        /// DLC answers are passed to the callback as the raw strings from the bridge.
        /// </summary>
        protected void onDLCQueryResult(string extra) => callback.OnDLCQueryResult(extra);

        protected void onDLCPurchaseResult(string extra) => callback.OnDLCPurchaseResult(extra);
    }

    public class EmptySpecialAgent : BaseSpecialAgent
    {
    }

    public class Game4399SpecialAgent : AndroidSpecialAgent
    {
    }

    /// <summary>Native helper agent: device functions of the bridge that belong to no feature.</summary>
    public class BaseNativeAgent : SdkAgent
    {
    }

    // ---------------------------------------------------------------- pay

    /// <summary>What the store answered for a purchase: the order paid and the store's proof.</summary>
    public class PayResult
    {
        /// <summary>
        /// OrderId is the server order's Id; PaymentToken is the store's purchaseToken, which
        /// GlobalAggregationAgent leaves null.
        /// </summary>
        public long OrderId;
        public string PaymentToken;
    }

    /// <summary>The channel account is not signed in, so the store can't be used.</summary>
    public class LoginFailError : Exception
    {
        public LoginFailError(string message) : base(message)
        {
        }
    }

    /// <summary>A store purchase that did not complete (cancelled, failed, or no store).</summary>
    public class PayFailedException : Exception
    {
        /// <summary>
        /// The pay state that ended the purchase, for example Cancel.
        /// </summary>
        public readonly PayState State;

        /// <summary>
        /// For state Cancel and order "42" the message reads "pay Cancel for order 42".
        /// </summary>
        public PayFailedException(PayState state, string orderId) : base($"pay {state} for order {orderId}")
        {
            State = state;
        }
    }

    public abstract class BasePayAgent : SdkAgent
    {
        public enum ConsumeType
        {
            Consumable,
            NonConsumable
        }

        [Serializable]
        public class CacheOrderInfo
        {
            /// <summary>
            /// CacheOrderInfo lists are serialized to JSON by callSaveOrder2KeyChain.
            /// </summary>
            public string channelOrderId;
            public string thirdOrderId;
        }

        /// <summary>
        /// Null until LinkAgent runs, so on an unlinked agent callPay and callConfirmPaySuccess do
        /// nothing and no answer follows.
        /// </summary>
        protected Action<string, string, string, int, string> payAction;
        protected Action<string> confirmPaySuccessStrAction;
        protected Timer _timer;

        /// <summary>The SKUs the server sells, handed to the store with InstallSkuList.</summary>
        protected List<SKU> installedSkus = new List<SKU>();

        public override void LinkAgent(AndroidJavaObject androidAgent)
        {
            base.LinkAgent(androidAgent);
            // The bridge gets the five pay arguments in this order: order id, product id, name,
            // price, extra.
            payAction = (orderId, productId, name, price, extra) => agent.Call("pay", orderId, productId, name, price, extra);
            confirmPaySuccessStrAction = id => agent.Call("confirmPaySuccess", id);
        }

        public virtual void callPay(string orderId, string productId, string productName, int price, string extra)
        {
            payAction?.Invoke(orderId, productId, productName, price, extra);
        }

        /// <summary>
        /// Takes the channel's third-party order id, not the server order id.
        /// </summary>
        public virtual void callConfirmPaySuccess(string thirdPartyOrderId)
        {
            confirmPaySuccessStrAction?.Invoke(thirdPartyOrderId);
        }

        /// <summary>
        /// A no-op in the base; AndroidPayAgent sends it to the bridge.
        /// </summary>
        public virtual void callConsumeChannelOrder(string thirdOrderId)
        {
        }

        /// <summary>
        /// The answer string is JSON of a ParamPay; malformed JSON makes Newtonsoft throw a
        /// JsonException.
        /// </summary>
        public virtual ParamPay ConvertArgToPurchaseInfo(string arg) => JsonConvert.DeserializeObject<ParamPay>(arg);

        public virtual void recvInitProductInfos(string arg)
        {
        }

        /// <summary>
        /// Success, cancel and failure each turn the answer into a ParamPay and raise the matching
        /// callback event.
        /// </summary>
        protected virtual void recvPaySuccess(string arg) => callback.OnPaySuccess(ConvertArgToPurchaseInfo(arg), this);

        protected virtual void recvPayCancel(string arg) => callback.OnPayCancel(ConvertArgToPurchaseInfo(arg), this);

        protected virtual void recvPayFail(string arg) => callback.OnPayFail(ConvertArgToPurchaseInfo(arg), this);

        /// <summary>Pay for the order with the store: the result once the store answers for this order.</summary>
        public virtual IObservable<PayResult> Purchase(Order commodity)
        {
            // Created per subscription: every subscription attaches its own handler, records the
            // order and calls callPay again.
            return Observable.Create<PayResult>(observer =>
            {
                // Order Id 42 becomes "42", the string compared with each answer's orderId.
                var orderId = commodity.Id.ToString();
                Action<ParamPay, PayState, SdkAgent> handler = null;
                handler = (paramPay, state, _) =>
                {
                    // Answers for other orders, and answers with no ParamPay, are ignored and the
                    // handler stays attached.
                    if (paramPay?.orderId != orderId) return;
                    // Detached first, so a second answer for the same order changes nothing.
                    callback.onPay -= handler;
                    if (state == PayState.Success)
                    {
                        // Only PayState.Success emits a value, carrying the store's purchase
                        // token.
                        observer.OnNext(new PayResult { OrderId = commodity.Id, PaymentToken = paramPay.purchaseToken });
                        observer.OnCompleted();
                    }
                    else
                    {
                        // Any other state ends the observable with an error carrying that state.
                        observer.OnError(new PayFailedException(state, orderId));
                    }
                };
                // Attached before callPay so an answer reported during callPay itself, as
                // EmptyPayAgent does, is not missed.
                callback.onPay += handler;
                // the device's order history keeps the order from here until its goods are delivered
                CoreKit.Module.LocalOrderModule.Instance.orders.Add(new CoreKit.Module.LocalOrderInfo
                    { orderId = orderId, productName = commodity.Sku_name, timeTick = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
                // Sku_id is passed as a string and Charged as the price.
                callPay(orderId, commodity.Sku_id.ToString(), commodity.Sku_name, commodity.Charged, commodity.Extra);
                // Disposing the subscription only detaches the handler; the pay request already
                // sent is not withdrawn.
                return Disposable.Create(() => callback.onPay -= handler);
            });
        }

        /// <summary>Pay for the order as one pay way of the aggregated cashier.</summary>
        public Task<PayResult> Pay(Order order, PrePayExtraInfo extraInfo) => Purchase(order).ToTask();

        /// <summary>Store orders paid but not yet delivered (none when the store keeps none).</summary>
        public virtual IObservable<T> HandleUnFinishOrdersIfExisted<T>() where T : new() => Observable.Return(new T());

        /// <summary>
        /// The list is replaced only on an Ok result (a null payload becomes an empty list); a
        /// failed or null result keeps the previous list, and true is returned in every case.
        /// </summary>
        public virtual IObservable<bool> InstallSkuList(IResult<List<SKU>, Failure<ListSkuErrorKind>> skus)
        {
            if (skus != null && skus.IsOk()) installedSkus = skus.Unwrap() ?? new List<SKU>();
            return Observable.Return(true);
        }

        public virtual void RollbackInstallSkuList() => installedSkus = new List<SKU>();

        /// <summary>
        /// Orders without a third-party order id are skipped; each other order is consumed by that
        /// id.
        /// </summary>
        public virtual void ConsumeOrders(List<BraroNia.Services.Accounts.Features.Payment.ClientOrder> orders)
        {
            foreach (var order in orders)
            {
                if (!string.IsNullOrEmpty(order.Order?.Third_party_order_id))
                    callConsumeChannelOrder(order.Order.Third_party_order_id);
            }
        }

        public virtual void ConfirmOrder(BraroNia.Services.Accounts.Features.Payment.ClientOrder order)
        {
            // Confirmation also needs the third-party id; without one nothing is sent.
            if (!string.IsNullOrEmpty(order.Order?.Third_party_order_id))
                callConfirmPaySuccess(order.Order.Third_party_order_id);
        }

        /// <summary>Messages the store left for QA builds; this agent's store leaves none.</summary>
        public virtual void AlertQaMessageIfExisted()
        {
        }

        /// <summary>Messages of the store's delayed-delivery strategy; this agent's store leaves none.</summary>
        public virtual void AlertLazyDevelopStrategyMessageIfExisted()
        {
        }
    }

    /// <summary>No store on this device: every purchase ends unpaid (cancelled).</summary>
    public class EmptyPayAgent : BasePayAgent
    {
        /// <summary>
        /// Reports cancel from inside callPay, before it returns; the ParamPay carries the order
        /// id, product id and extra but not the name or price.
        /// </summary>
        public override void callPay(string orderId, string productId, string productName, int price, string extra)
        {
            Debug.Log($"[Pay] no store on this device: order {orderId} stays unpaid");
            callback.OnPayCancel(new ParamPay { orderId = orderId, productId = productId, extra = extra }, this);
        }
    }

    /// <summary>Bridge result of a JNI pre-pay call.</summary>
    public class PrePayInfo
    {
        /// <summary>
        /// Filled from the JSON answer handed to recvPrePayInfo.
        /// </summary>
        public string channel;
        public string channel_qr_order_no;
        public PrePayChannelExtra channel_extra;
    }

    public class PrePayChannelExtra
    {
        public string pay_url;
    }

    public class PrePayResult
    {
        public bool IsOk;
        public string ErrorCode;
        /// <summary>
        /// Despite its name, ErrorInfo holds the pre-pay payload.
        /// </summary>
        public PrePayInfo ErrorInfo;

        public PrePayResult()
        {
        }

        public PrePayResult(bool isOk)
        {
            IsOk = isOk;
        }

        /// <summary>The pre-pay step answered by a pay way that paid at once (null: paid, no details).</summary>
        public PrePayResult(PayResult paid)
        {
            // A PayResult with OrderId 42 gives ErrorCode "42"; a null one gives "-".
            IsOk = true;
            ErrorCode = paid == null ? "-" : paid.OrderId.ToString();
        }
    }

    [Serializable]
    public class MetaProductInfo
    {
        /// <summary>
        /// Product infos are read from the store's JSON by ConvertToProductInfoList.
        /// </summary>
        public string id;
        public string name;
        public int singleCost;
        public string description;
        public string priceDisplay;
    }

    /// <summary>Orders kept in the key chain while their delivery is pending (JSON of CacheOrderInfo each).</summary>
    [Serializable]
    public class Limbo
    {
        public List<string> list = new List<string>();
    }

    [Serializable]
    public class GooglePayLoadInfo
    {
        public string json;
        public string developerPayload;
    }

    [Serializable]
    public class GooglePurchaseDataInfo
    {
        public string purchaseToken;
    }

    /// <summary>A task that can be completed from outside or taken from a running task.</summary>
    public class TaskSource<T>
    {
        /// <summary>
        /// Completed through the Try methods, so only the first outcome counts and later ones are
        /// ignored.
        /// </summary>
        private readonly TaskCompletionSource<T> _source = new TaskCompletionSource<T>();

        public Task<T> Task => _source.Task;

        /// <summary>
        /// False when the task already has an outcome.
        /// </summary>
        public bool TrySetResult(T value) => _source.TrySetResult(value);

        /// <summary>
        /// Mirrors the task's outcome onto a new source: a fault passes the inner exceptions,
        /// cancellation stays cancellation, otherwise the result is copied.
        /// </summary>
        public static implicit operator TaskSource<T>(Task<T> task)
        {
            var source = new TaskSource<T>();
            task.ContinueWith(t =>
            {
                // The exceptions are taken out of the task's AggregateException, so the new task
                // faults with them directly.
                if (t.IsFaulted) source._source.TrySetException(t.Exception.InnerExceptions);
                else if (t.IsCanceled) source._source.TrySetCanceled();
                else source._source.TrySetResult(t.Result);
            });
            return source;
        }

        /// <summary>
        /// A null source converts to a null task.
        /// </summary>
        public static implicit operator Task<T>(TaskSource<T> source) => source?.Task;
    }

    /// <summary>The store bridge's pending answers of a Google Play style billing session.</summary>
    public class People
    {
        /// <summary>
        /// Assigned by waitStartResult from the history task through the implicit conversion.
        /// </summary>
        public TaskSource<List<ParamPay>> getPurchaseListResult;
        public TaskSource<BraroNia.Common.IResult<List<MetaProductInfo>>> getProductInfoListDirectResult;
        /// <summary>
        /// Set by recvProductInfoSuccess just before it completes the product result.
        /// </summary>
        public bool getProductInfoListDirectDone;
        public Task<bool> startConnectResult;
        public PayAgentExtra payAgentExtra;
        /// <summary>
        /// Completes at most once, through TryIssueProductInfos.
        /// </summary>
        public readonly TaskSource<List<MetaProductInfo>> productInfosIssued = new TaskSource<List<MetaProductInfo>>();

        /// <summary>Once the product list has come, hand it on to whoever waits for it.</summary>
        public void TryIssueProductInfos()
        {
            // Both the done flag and a pending result are needed before anything is passed on.
            if (!getProductInfoListDirectDone || getProductInfoListDirectResult == null) return;
            var task = getProductInfoListDirectResult.Task;
            // Only a completed, non-faulted, non-null result is passed on, and its ErrorInfo list
            // goes out even when IsOk is false, which is then an empty list.
            if (task.IsCompleted && !task.IsFaulted && task.Result != null)
                productInfosIssued.TrySetResult(task.Result.ErrorInfo);
        }
    }

    /// <summary>Starts a background task and logs what it throws.</summary>
    public class TaskStarter
    {
        public void StartTask(Task task)
        {
            // Adds a continuation to a task that is already running and does not start it; only
            // faults are logged, while success and cancellation pass silently.
            task.ContinueWith(t => Debug.LogException(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    /// <summary>Pay agent of an Android channel SDK: the calls go through the bridge, answers come by recv*.</summary>
    public class AndroidPayAgent : BasePayAgent
    {
        public const int ERROR_NO_NEED_PRE_PAY_CALL = 10001;

        /// <summary>Whether the channel wants a pre-pay call before pay.</summary>
        public static bool needPrePay = true;

        /// <summary>
        /// One instance shared by all Android pay agents.
        /// </summary>
        protected static readonly TaskStarter p = new TaskStarter();

        /// <summary>
        /// Created lazily by callProductInfoSuccess.
        /// </summary>
        protected People people;
        protected readonly Dictionary<string, bool> paySuccessRecord = new Dictionary<string, bool>();
        /// <summary>
        /// Invoked with every history answer, after the pending history task is completed.
        /// </summary>
        protected Action<List<ParamPay>> onGetHistoryOrders;
        /// <summary>
        /// Set by recvConnection.
        /// </summary>
        protected bool hasConnected;

        /// <summary>
        /// Built in LinkAgent; each one calls the bridge method of the same name with a single
        /// string.
        /// </summary>
        protected Action<string> queryPurchasesAction, restoreOrderAction, setOrderCacheAction, saveOrder2KeyChainAction,
            startConnectionAction, restoreAllUnConsumeProductsAction, consumeChannelOrderStrAction, setChillyUserIdAction,
            setChillyPlayerIdAction, setHasFetchPurchaseFinishAction;

        /// <summary>
        /// Each one calls the bridge method of the same name and returns its string result.
        /// </summary>
        protected Func<string> loadOrder2KeyChainAction, hasFetchProductFinishAction, hasFetchPurchaseFinishAction,
            needWaitPurchaseCountAction;

        /// <summary>
        /// One pending request of each kind: a new call replaces the source, so an answer completes
        /// only the latest request's task and an earlier one stays pending.
        /// </summary>
        private TaskCompletionSource<PrePayResult> _prePay;
        private TaskCompletionSource<List<ParamPay>> _history;
        private TaskCompletionSource<bool> _connection;

        public override void LinkAgent(AndroidJavaObject androidAgent)
        {
            base.LinkAgent(androidAgent);
            // Local helpers that turn a bridge method name into a delegate; agent is read when the
            // delegate runs.
            Action<string> Call(string method) => arg => agent.Call(method, arg);
            Func<string> Get(string method) => () => agent.Call<string>(method);
            queryPurchasesAction = Call("queryPurchases");
            restoreOrderAction = Call("restoreOrder");
            setOrderCacheAction = Call("setOrderCache");
            saveOrder2KeyChainAction = Call("saveOrder2KeyChain");
            startConnectionAction = Call("startConnection");
            restoreAllUnConsumeProductsAction = Call("restoreAllUnConsumeProducts");
            consumeChannelOrderStrAction = Call("consumeChannelOrder");
            setChillyUserIdAction = Call("setChillyUserId");
            setChillyPlayerIdAction = Call("setChillyPlayerId");
            setHasFetchPurchaseFinishAction = Call("setHasFetchPurchaseFinish");
            loadOrder2KeyChainAction = Get("loadOrder2KeyChain");
            hasFetchProductFinishAction = Get("hasFetchProductFinish");
            hasFetchPurchaseFinishAction = Get("hasFetchPurchaseFinish");
            needWaitPurchaseCountAction = Get("needWaitPurchaseCount");
        }

        public virtual Task<PrePayResult> callPrePayInfo(PrePayExtraInfo extra)
        {
            // Only the product id goes to the bridge; the answer arrives through recvPrePayInfo.
            _prePay = new TaskCompletionSource<PrePayResult>();
            agent.Call("prePayInfo", extra.ProductId);
            return _prePay.Task;
        }

        protected virtual void recvPrePayInfo(string arg)
        {
            // Every answer is taken as a success; the JSON becomes the PrePayInfo in ErrorInfo,
            // and with no pending request it is dropped.
            _prePay?.TrySetResult(new PrePayResult(true) { ErrorInfo = JsonConvert.DeserializeObject<PrePayInfo>(arg) });
        }

        public virtual Task<List<ParamPay>> callGetHistoryOrders(string extra)
        {
            _history = new TaskCompletionSource<List<ParamPay>>();
            // The bridge's queryPurchases takes the extra string, and its answer arrives through
            // recvHistoryOrders.
            queryPurchasesAction?.Invoke(extra);
            return _history.Task;
        }

        public virtual void recvHistoryOrders(string orderList)
        {
            // An empty answer gives an empty list, and so does the JSON "null", which deserializes
            // to null and is then replaced with a new list.
            var orders = ConvertToHistoryOrders(orderList)?.ToList() ?? new List<ParamPay>();
            // The pending request's task and the standing listener both get the same list.
            _history?.TrySetResult(orders);
            onGetHistoryOrders?.Invoke(orders);
        }

        protected virtual void recvProductInfoSuccess(string arg)
        {
            // With no pending product request the answer is dropped.
            if (people?.getProductInfoListDirectResult == null) return;
            people.getProductInfoListDirectDone = true;
            people.getProductInfoListDirectResult.TrySetResult(ConvertToProductInfoList(arg));
            // Marking it done and setting the result first lets TryIssueProductInfos pass the list
            // on.
            people.TryIssueProductInfos();
        }

        /// <summary>
        /// A restored order is parsed like a pay answer and reported as a restore success.
        /// </summary>
        protected virtual void recvRestoreOrder(string arg) => OnRestoreSuccess(ConvertArgToPurchaseInfo(arg));

        protected virtual void recvConnection(string arg)
        {
            // Only the exact string "true" counts as connected; any other answer, including
            // "True", is false.
            hasConnected = arg == "true";
            _connection?.TrySetResult(hasConnected);
        }

        public override void callConsumeChannelOrder(string thirdOrderId) => consumeChannelOrderStrAction?.Invoke(thirdOrderId);

        /// <summary>
        /// The list goes to the bridge as one JSON array.
        /// </summary>
        public virtual void callSaveOrder2KeyChain(List<CacheOrderInfo> orders) =>
            saveOrder2KeyChainAction?.Invoke(JsonConvert.SerializeObject(orders));

        public virtual Task<BraroNia.Common.IResult<List<MetaProductInfo>>> callGetMetaProductsInfo()
        {
            // The source is created before the bridge call so the answer has a pending request to
            // complete.
            var source = callProductInfoSuccess();
            // The installed SKU ids go as a JSON array of strings, for example ["1001","1002"].
            agent.Call("queryProductInfos", JsonConvert.SerializeObject(installedSkus.Select(s => s.Id.ToString())));
            return source.Task;
        }

        protected TaskSource<BraroNia.Common.IResult<List<MetaProductInfo>>> callProductInfoSuccess()
        {
            if (people == null) people = new People();
            // Replaces any earlier pending product request.
            people.getProductInfoListDirectResult = new TaskSource<BraroNia.Common.IResult<List<MetaProductInfo>>>();
            return people.getProductInfoListDirectResult;
        }

        protected Task<bool> callStartConnection()
        {
            _connection = new TaskCompletionSource<bool>();
            // The bridge's startConnection is called with a null argument; recvConnection
            // completes the task.
            startConnectionAction?.Invoke(null);
            return _connection.Task;
        }

        /// <summary>After the store connects, fetch products and unfinished purchases.</summary>
        protected async Task waitStartResult(Task<bool> startResult)
        {
            // If the connection failed, neither products nor purchases are fetched.
            if (!await startResult) return;
            people.getProductInfoListDirectResult = callProductInfoSuccess();
            // The history task is converted into a TaskSource through its implicit operator.
            people.getPurchaseListResult = callGetHistoryOrders(null);
        }

        protected PayAgentExtra callAgentExtra()
        {
            // With no agent, or an empty answer, a default PayAgentExtra is used.
            var text = agent?.Call<string>("getAgentExtra");
            return string.IsNullOrEmpty(text) ? new PayAgentExtra() : JsonConvert.DeserializeObject<PayAgentExtra>(text);
        }

        /// <summary>Tell the store whether unfinished orders are to be recorded for patching.</summary>
        protected void requestShouldRecord(bool shouldRecord) => agent.Call("requestShouldRecord", shouldRecord);

        /// <summary>
        /// An empty string gives no orders; otherwise the string is parsed as a JSON array.
        /// </summary>
        protected IEnumerable<ParamPay> ConvertToHistoryOrders(string orderList) =>
            string.IsNullOrEmpty(orderList) ? Enumerable.Empty<ParamPay>() : JsonConvert.DeserializeObject<List<ParamPay>>(orderList);

        /// <summary>
        /// An empty answer gives IsOk false, the code EMPTY_PRODUCT_LIST and an empty list;
        /// otherwise the code is "-" and the JSON is parsed.
        /// </summary>
        protected BraroNia.Common.IResult<List<MetaProductInfo>> ConvertToProductInfoList(string arg) =>
            new BraroNia.Common.Result<List<MetaProductInfo>>
            {
                IsOk = !string.IsNullOrEmpty(arg),
                ErrorCode = string.IsNullOrEmpty(arg) ? "EMPTY_PRODUCT_LIST" : "-",
                ErrorInfo = string.IsNullOrEmpty(arg) ? new List<MetaProductInfo>() : JsonConvert.DeserializeObject<List<MetaProductInfo>>(arg)
            };

        /// <summary>
        /// A restore is reported with this agent as its sender.
        /// </summary>
        protected void OnRestoreSuccess(ParamPay paramPay) => callback.OnRestoreSuccess(paramPay, this);
    }

    public class UnityIAPAgent : BasePayAgent
    {
    }

    /// <summary>Global aggregation cashier: the player picks the pay way for the order being paid.</summary>
    public class GlobalAggregationAgent : AndroidPayAgent
    {
        /// <summary>
        /// The order most recently passed to Purchase.
        /// </summary>
        public Order _order;

        /// <summary>
        /// The cashier's panel offers the pay ways this device has; the one the player picks pays the order. Closing the
        /// panel cancels the purchase: the order stays unpaid.
        /// </summary>
        public override IObservable<PayResult> Purchase(Order commodity)
        {
            _order = commodity;
            // Moved onto the main thread before the panel opens; each subscription opens the panel
            // again.
            return Observable.Return(commodity).ObserveOnMainThread().SelectMany(order =>
                {
                    SkuPayTask.Release();
                    // The order goes into the device's local order history before the player
                    // chooses, just as in the base Purchase.
                    CoreKit.Module.LocalOrderModule.Instance.orders.Add(new CoreKit.Module.LocalOrderInfo
                        { orderId = order.Id.ToString(), productName = order.Sku_name, timeTick = DateTimeOffset.UtcNow.ToUnixTimeSeconds() });
                    // The pay ways on offer come from the bridge's agent extra, or an empty list
                    // when it names none.
                    var chosen = CoreKit.Module.GlobalAggregationPayWayPanel.LaunchPanel(this,
                        callAgentExtra().supportedPayTypes ?? new List<SkuPayType>(), new PrePayExtraInfo { ProductId = order.Sku_id.ToString() });
                    // Whichever finishes first, the player's choice or the channel task, decides
                    // the outcome; its value is dropped for a PayResult carrying only the order
                    // id, and any exception becomes a PayFailedException with state Cancel.
                    return Task.WhenAny(chosen, SkuPayTask.ChannelTask.Task).Unwrap().ToObservable();
                })
                .Select(_ => new PayResult { OrderId = commodity.Id })
                .Catch<PayResult, Exception>(_ => Observable.Throw<PayResult>(new PayFailedException(PayState.Cancel, commodity.Id.ToString())));
        }
    }

    /// <summary>
    /// These channel pay agents inherit AndroidPayAgent unchanged and differ only in type.
    /// </summary>
    public class Game4399PayAgent : AndroidPayAgent
    {
    }

    public class Game7723PayAgent : AndroidPayAgent
    {
    }

    public class ByteDancePayAgent : AndroidPayAgent
    {
    }

    public class BiliBiliPayAgent : AndroidPayAgent
    {
    }

    public class BaiDuPayAgent : AndroidPayAgent
    {
    }
}

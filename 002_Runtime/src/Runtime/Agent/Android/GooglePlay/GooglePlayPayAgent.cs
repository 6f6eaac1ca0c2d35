/*
 * Google Play pay agent that links Unity code to the Android billing bridge through inherited
 * string actions. recvSdkNotInit chooses between reusing already-fetched products and purchases
 * and opening a new connection, filling tasks on the shared people object. A purchase result is
 * JSON whose receipt holds a payload whose json holds the purchase data, and
 * ConvertArgToPurchaseInfo unwraps all three layers into a ParamPay. History orders either
 * complete people's pending task or, when none is pending, are sent back through
 * restoreOrderAction and posted to onGetHistoryOrders on the captured context. Pending orders are
 * kept as JSON in the keychain cache, and a successful pay removes its channel order from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BraroNia.Common;
using CoreKit.Config;
using Newtonsoft.Json;
using UnityEngine.Scripting;
using AndroidJNI = UnityEngine.AndroidJNI;

namespace CoreKit.Agent
{
    [Preserve]
    public class GooglePlayPayAgent : AndroidPayAgent, ISdkRestore
    {
        /// <summary>
        /// Shape of the JSON the bridge sends for a product or a purchase. receipt is itself a JSON
        /// string.
        /// </summary>
        [Serializable]
        public class GoogleSkuInfo
        {
            public string id;
            public string skuType;
            public GoogleSkuMeta metadata;
            public bool availableToPurchase;
            public string transactionID;
            public string receipt; // 原始的收据信息
            public bool isFinish;

            /// <summary>
            /// metadata must be non-null. The price is rounded to 2 decimals with midpoints away
            /// from zero, so 4.995 becomes 5.00 and 4.994 becomes 4.99, then narrowed to float.
            /// </summary>
            public ProductInfoIAP ToProductInfoIAP()
            {
                return new ProductInfoIAP()
                {
                    ProductId = id,
                    Price = (float)System.Math.Round(this.metadata.localizedPrice, 2, MidpointRounding.AwayFromZero),
                    ProductName = this.metadata.localizedTitle,
                    ProductDesc = this.metadata.localizedDescription,
                    PriceLocaleStr = this.metadata.localizedPriceString,
                    IsoCurrencyCode = this.metadata.isoCurrencyCode,
                };
            }
        }

        [Serializable]
        public class GoogleSkuMeta
        {
            public string localizedPriceString;
            public string localizedTitle;
            public string isoCurrencyCode;
            public string localizedDescription;
            public decimal localizedPrice;
        }

        /// <summary>
        /// Static, so shared by all instances. When both this and its completion source are set,
        /// recvProductInfoSuccess completes the source instead of people's task.
        /// </summary>
        private static Task<IResult<List<MetaProductInfo>>> callMetaProductTask;
        private static TaskCompletionSource<IResult<List<MetaProductInfo>>> callMetaProductTaskCompletionSource;

        private static string secretKey
        {
            get { return "<IAP_SECRET_KEY>"; }
        }

        public void callSetChillyUserId(string userId)
        {
            setChillyUserIdAction?.Invoke(userId);
        }

        public void callSetChillyPlayerId(string playerId)
        {
            setChillyPlayerIdAction?.Invoke(playerId);
        }

        /// <summary>
        /// The bridge reports state as text. Only the exact string "true" counts, and a missing
        /// action counts as false.
        /// </summary>
        private bool callHasFetchProductFinish()
        {
            return hasFetchProductFinishAction != null && "true" == hasFetchProductFinishAction();
        }

        private bool callHasFetchPurchaseFinish()
        {
            return hasFetchPurchaseFinishAction != null && "true" == hasFetchPurchaseFinishAction();
        }

        /// <summary>
        /// Writes the flag back as "true" or "false" to match how callHasFetchPurchaseFinish reads
        /// it.
        /// </summary>
        private void callSetHasFetchPurchaseFinish(bool isFinish)
        {
            setHasFetchPurchaseFinishAction?.Invoke(isFinish ? "true" : "false");
        }

        public override void callConfirmPaySuccess(string thirdPartyOrderId)
        {
            if (confirmPaySuccessStrAction != null)
                confirmPaySuccessStrAction.Invoke(thirdPartyOrderId);
        }

        public Task<List<ParamPay>> recvHistoryOrderTask;

        private List<ParamPay> resultOrderList;
        /// <summary>
        /// Read from the bridge in recvSdkNotInit. Text that is not an integer gives 0.
        /// </summary>
        private int needWaitPurchaseCount;
        private int currentWait;
        private string GameConfigPath;

        /// <summary>
        /// Entry point when the bridge asks for initialization. It reads the pending-purchase count
        /// first, then creates people if needed. If products and purchases were both fetched
        /// already, product info comes from callProductInfoSuccess and the purchase list from
        /// callGetHistoryOrders, whose task is also kept in recvHistoryOrderTask. Otherwise a
        /// connection is started and waitStartResult for it is handed to p.StartTask. payAgentExtra
        /// is set on both paths.
        /// </summary>
        protected void recvSdkNotInit(string args)
        {
            Logger.Log("[中台] 收到调用SDK初始化");
            if (needWaitPurchaseCountAction != null)
            {
                var purchaseCountStr = needWaitPurchaseCountAction();
                Logger.Log($"[中台] 收到需要等待补单数量：{purchaseCountStr}");
                needWaitPurchaseCount = int.TryParse(purchaseCountStr, out var count) ? count : 0;
            }

            if (people == null) people = new People();
            if (callHasFetchProductFinish() && callHasFetchPurchaseFinish())
            {
                Logger.Log("[中台] 已经初始化");
                // 已经初始化
                people.getProductInfoListDirectResult = this.callProductInfoSuccess();
                people.getPurchaseListResult = this.callGetHistoryOrders(null);
                this.recvHistoryOrderTask = people.getPurchaseListResult;
            }
            else
            {
                Logger.Log("[中台] 首次初始化，提审模式开启");
                // 首次初始化
                people.startConnectResult = this.callStartConnection();
                p.StartTask(this.waitStartResult(people.startConnectResult));
            }

            people.payAgentExtra = this.callAgentExtra();
        }

        /// <summary>
        /// Two paths share this callback. A refresh that set the static task and source receives
        /// the converted list through that source. Otherwise the result belongs to initialization:
        /// people is marked done, its direct result is completed and TryIssueProductInfos runs, so
        /// people must already exist.
        /// </summary>
        protected override void recvProductInfoSuccess(string arg)
        {
            Logger.Log($"[中台] 收到信息结果{arg}");
            if (callMetaProductTask != null && callMetaProductTaskCompletionSource != null)
            {
                Logger.Log($"[中台] 刷新产品列表结果");
                callMetaProductTaskCompletionSource.TrySetResult(ConvertToProductInfoList(arg));
            }
            else
            {
                Logger.Log($"[中台] 产品信息回调并且赋值给people结果");
                // 由适配层发起的初始化请求，没有taskCompletionSource.
                people.getProductInfoListDirectDone = true;
                people.getProductInfoListDirectResult.TrySetResult(ConvertToProductInfoList(arg));
                people.TryIssueProductInfos();
            }
        }

        /// <summary>
        /// The keychain entry is removed before base handling, so an order reported as paid is no
        /// longer listed as pending.
        /// </summary>
        protected override void recvPaySuccess(string arg)
        {
            Logger.Log("[中台] 收到依赖配置文件商品购买成功");
            this.RemoveOrderFromPendingKeychain(ConvertArgToPurchaseInfo(arg).channelOrderId);
            base.recvPaySuccess(arg);
        }

        /// <summary>
        /// Restored orders are deduplicated by orderId through paySuccessRecord. The first report
        /// is recorded and raised with a fixed extra label, and any repeat returns early.
        /// </summary>
        protected override void recvRestoreOrder(string arg)
        {
            Logger.Log($"[中台] 收到google play恢复的无消费订单行为{arg}");
            var orderInfo = ConvertArgToPurchaseInfo(arg);

            if (paySuccessRecord.TryGetValue(orderInfo.orderId, out _))
            {
                // 排除支付流程中被重复发送的数据的情况
                Logger.Log("[中台] 已记录过该无消费订单，拒绝重复处理");
                return;
            }

            paySuccessRecord[orderInfo.orderId] = true;
            orderInfo.extra = "无消费记录";
            Logger.Log($"[中台] 收到google play恢复的无消费订单信息{orderInfo}");
            OnRestoreSuccess(orderInfo);
        }

        public override void callConsumeChannelOrder(string thirdOrderId)
        {
            consumeChannelOrderStrAction?.Invoke(thirdOrderId);
        }

        /// <summary>
        /// arg gives GoogleSkuInfo, its receipt gives the payload, and the payload's json gives the
        /// purchase data holding the token. receipt and json must both be present. orderId and
        /// extra both take developerPayload, and channelOrderId takes transactionID.
        /// </summary>
        public override ParamPay ConvertArgToPurchaseInfo(string arg)
        {
            // 一定要反序列化里面的payload信息
            var googleSkuInfo = JsonConvert.DeserializeObject<GoogleSkuInfo>(arg);
            var payloadInfo = JsonConvert.DeserializeObject<GooglePayLoadInfo>(googleSkuInfo.receipt);
            var purchaseDataInfo = JsonConvert.DeserializeObject<GooglePurchaseDataInfo>(payloadInfo.json);

            var paramPay = new ParamPay()
            {
                orderId = payloadInfo.developerPayload, // 该值为发起支付时传递的值（游戏侧处理为订单号）
                productId = googleSkuInfo.id,
                purchaseToken = purchaseDataInfo.purchaseToken,
                channelOrderId = googleSkuInfo.transactionID,
                extra = payloadInfo.developerPayload
            };

            return paramPay;
        }

        /// <summary>
        /// 恢复所有可购买商品
        /// </summary>
        public void callRestoreAllUnConsumeProducts(string extra)
        {
            restoreAllUnConsumeProductsAction?.Invoke(extra);
        }

        /// <summary>
        /// orderIds already sent through callRestoreOrder. An entry is removed when a repeat call
        /// for it is seen.
        /// </summary>
        private Dictionary<string, bool> restoredOrderIdInfo = new Dictionary<string, bool>();

        /// <summary>
        /// Alternates per orderId: the first call records it and sends the serialized ParamPay, a
        /// second call removes the record and sends nothing, and a third sends again.
        /// </summary>
        public void callRestoreOrder(ParamPay paramPay)
        {
            if (this.restoredOrderIdInfo.TryGetValue(paramPay.orderId, out bool value) && value == true)
            {
                this.restoredOrderIdInfo.Remove(paramPay.orderId);
                Logger.Log("[中台] 已经发送过后延feedback了，拒绝重复calltrue");
                return;
            }

            this.restoredOrderIdInfo[paramPay.orderId] = true;
            var strTemp = JsonConvert.SerializeObject(paramPay);
            restoreOrderAction?.Invoke(strTemp);
        }

        /// <summary>
        /// The purchase-fetch flag is set first on every arrival, so a later recvSdkNotInit takes
        /// the already-initialized path once products are also done.
        /// </summary>
        public override void recvHistoryOrders(string orderList)
        {
            Logger.Log($"[中台] 收到历史订单信息 {orderList}");
            callSetHasFetchPurchaseFinish(true);
            // On this path the orders complete people's task and are not sent through
            // restoreOrderAction.
            if (people != null && people.getPurchaseListResult != null)
            {
                Logger.Log($"[中台] 收到历史订单信息 From people");
                var result = ConvertToHistoryOrders(orderList)?.ToList() ?? new List<ParamPay>();
                people.getPurchaseListResult.TrySetResult(result);
            }
            else
            {
                Logger.Log($"[中台] 收到历史订单信息 From onGetHistoryOrders");
                // is doing purchase. waiting purchase result.
                var context = SynchronizationContext.Current;
                // Runs off the main thread. It checks the patch switch, sends each order to
                // restoreOrderAction after attaching the thread to the JVM, and finally posts the
                // list to onGetHistoryOrders on the captured context, which must be non-null.
                Task.Run(async () =>
                {
                    Logger.Log($"[中台] 因为是从onGetHistoryOrders啊收到的历史订单信息，现在主动调用公告表看是否需要补单 pullNoticeAction? 不为空 {AgentUtil.requestShouldRecordAction != null}");
                    {
                        //检查功能开关是否支持补单
                        AgentUtil.TryCheckEnabledPatch(this.requestShouldRecord);
                    }

                    var result = ConvertToHistoryOrders(orderList)?.ToList() ?? new List<ParamPay>();
                    //中台自己消耗掉
                    foreach (var item in result)
                    {
                        Logger.Log($"[中台-补单] 收到补单消耗psToken! {item},开始向服务器发送token.....");
                        var strTemp = JsonConvert.SerializeObject(item);
                        AndroidJNI.AttachCurrentThread();
                        restoreOrderAction?.Invoke(strTemp);
                    }

                    context.Post((_) =>
                    {
                        onGetHistoryOrders?.Invoke(result.ToList());
                        // The orders are appended only when resultOrderList already exists. A null
                        // list stays null.
                        if (this.resultOrderList != null) this.resultOrderList?.AddRange(result);
                    }, null);
                });
            }
        }

        /// <summary>
        /// Runs on a pool thread: attaches it to the JVM, starts a connection first when
        /// hasConnected is false, and requests purchases. It then sleeps in 100 ms steps until
        /// resultOrderList is non-null, returns that same list and posts a copy to
        /// onGetHistoryOrders. It must be called from a thread with a SynchronizationContext.
        /// </summary>
        public override Task<List<ParamPay>> callGetHistoryOrders(string extra)
        {
            var context = SynchronizationContext.Current;
            return Task.Run(() =>
            {
                Logger.Log($"[中台] 查询历史订单记录");
                AndroidJNI.AttachCurrentThread();
                // 耗时操作
                if (this.hasConnected)
                {
                    Logger.Log($"[中台] 查询历史订单记录->连接过");
                    AndroidJNI.AttachCurrentThread();
                    queryPurchasesAction?.Invoke(null);
                }
                else
                {
                    Logger.Log($"[中台] 查询历史订单记录->未连接过");
                    AndroidJNI.AttachCurrentThread();
                    startConnectionAction?.Invoke(null);
                    queryPurchasesAction?.Invoke(null);
                }

                Logger.Log($"[中台] 查询历史订单记录1");
                while (resultOrderList == null)
                {
                    Logger.Log($"[中台] 查询历史订单记录, 但是resultOrderList未空");
                    // 防止函数过快返回，导致后续一直等待 索引到listOrder为null的情况
                    System.Threading.Thread.Sleep(100);
                }

                // 转回主线程
                context.Post(_ => { onGetHistoryOrders?.Invoke(resultOrderList.ToList()); }, null);
                Logger.Log($"[中台] 查询历史订单记录2");
                return resultOrderList;
            });
        }

        /// <summary>
        /// The whole list goes to the keychain as a single JSON array.
        /// </summary>
        public override void callSaveOrder2KeyChain(List<CacheOrderInfo> orders)
        {
            var ordersStr = JsonConvert.SerializeObject(orders);
            Logger.Log("[中台] 下发服务器记录未到账订单:" + ordersStr);
            saveOrder2KeyChainAction?.Invoke(ordersStr);
        }

        /// <summary>
        /// Loads the cached Limbo JSON, in which each order is its own JSON string. It keeps only
        /// entries whose channelOrderId and thirdOrderId both differ from thirdId, and writes the
        /// rest back through setOrderCacheAction. With entries A and B and thirdId A, only B is
        /// written back. An empty or missing cache returns without writing.
        /// </summary>
        public void RemoveOrderFromPendingKeychain(string thirdId)
        {
            var str = loadOrder2KeyChainAction?.Invoke();
            if (string.IsNullOrEmpty(str)) return;
            var limbo = JsonConvert.DeserializeObject<Limbo>(str);
            var caches = limbo.list.Where(o =>
            {
                var cacheInfo = JsonConvert.DeserializeObject<CacheOrderInfo>(o);
                return cacheInfo.channelOrderId != thirdId && cacheInfo.thirdOrderId != thirdId;
            }).ToList();
            
            limbo.list = caches;
            setOrderCacheAction?.Invoke(JsonConvert.SerializeObject(limbo));
        }

        /// <summary>
        /// An empty store yields a new OrderCaches whose orderList is null.
        /// </summary>
        private OrderCaches LoadOrderCaches()
        {
            string strData = loadOrder2KeyChainAction?.Invoke();
            return string.IsNullOrEmpty(strData) ? new OrderCaches() : JsonConvert.DeserializeObject<OrderCaches>(strData);
        }

        private void SaveOrderCache(OrderCaches orderCache)
        {
            var strTemp = JsonConvert.SerializeObject(orderCache);
            setOrderCacheAction?.Invoke(strTemp);
        }

        /// <summary>
        /// Returns an already-completed failure with CURRENT_VERSION_NO_SUPPORT and an empty list.
        /// </summary>
        public override Task<IResult<List<MetaProductInfo>>> callGetMetaProductsInfo()
        {
            // 当前不支持
            return Task.FromResult<IResult<List<MetaProductInfo>>>(new Result<List<MetaProductInfo>>()
            {
                IsOk = false,
                ErrorCode = "CURRENT_VERSION_NO_SUPPORT",
                ErrorInfo = new List<MetaProductInfo>()
            });
        }
    }
}

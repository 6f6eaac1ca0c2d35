/*
 * Pay agent that asks the cloud service for a pre-payment. It then either shows a QR-code payment
 * popup or opens a fetched pay URL through an Android activity. callPay calls callPrePayInfo,
 * which also stores the returned channel in _currentPayWay, and continues on the captured
 * scheduler. When the result has a pay_url and the forced currency is Css.VND,
 * HandleQRCodePurchase shows a tips popup held in _currentPopWindow. Otherwise the URL body is
 * fetched and handed to the activity's pay method, and order-status polling starts. recvPaySuccess
 * and recvPayCancel destroy that popup before the base handling runs.
 */
using System;
using System.Threading.Tasks;
using BraroNia.Common;
using BraroNia.Common.UI;
using UnityEngine.Scripting;
using Application = UnityEngine.Application;
using Mathf = UnityEngine.Mathf;
using Vector2 = UnityEngine.Vector2;

namespace CoreKit.Agent
{
    /// <summary>
    /// 接入ping++的android sdk
    /// </summary>
    [Preserve]
    public class PingXXPayAgent : AndroidPayAgent
    {
        private const string LogTag = "[中台] PingXXPayAgent";
        /// <summary>
        /// Channel name from the last pre-pay result. It is null when the result or its ErrorInfo
        /// is null.
        /// </summary>
        private string _currentPayWay;
        /// <summary>
        /// Popup from the QR-code flow. It is destroyed on pay success or pay cancel.
        /// </summary>
        private CRPopWindowView _currentPopWindow;

        public override async Task<PrePayResult> callPrePayInfo(PrePayExtraInfo extra)
        {
            Logger.Log($"{LogTag} Call Pre-pay Info");

            // The request carries only the sku id. GetPayWay runs before returning, so
            // _currentPayWay is already set when callPay's continuation reaches
            // HandleQRCodePurchase.
            var prePayRet = await RpcCloudPay.RequestPrePayment(new PrePayReq()
            {
                sku_id = extra.ProductId,
            });
            Logger.Log("Pre pay result: " + prePayRet);
            GetPayWay(prePayRet);
            return prePayRet;
        }

        public override void callPay(string orderId, string productId, string productName, int price, string extra)
        {
            Logger.Log($"{LogTag} Call Pay");

            // Converts hundredths to whole units, rounding to nearest: 1999 becomes 20 and 1949
            // becomes 19.
            price = Mathf.RoundToInt(price/100f);

            // Taken before the asynchronous call so that both continuations run back on the
            // calling context rather than on a pool thread.
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            callPrePayInfo(new PrePayExtraInfo() { ProductId = productId }).ContinueWith(task =>
            {
                // A faulted pre-pay or a null result only resets the loading dialog. No pay
                // callback is raised here.
                if (task.IsFaulted || task.Result == null)
                {
                    Logger.Log($"{LogTag} 预支付失败");
                    ErrorDialog.Instance.RestLoadingStatus();
                    return;
                }

                var purl = task.Result.ErrorInfo?.channel_extra?.pay_url;
                var channelQrOrderNo = task.Result.ErrorInfo?.channel_qr_order_no;

                // Without a pay_url nothing is launched, and only the CNY cleanup below runs.
                if (!string.IsNullOrEmpty(purl))
                {
                    if (Css.ForceCurrenyName == Css.VND)
                    {
                        // PayOrderInfo is stored as "qrOrderNo|orderId". The URL path below adds
                        // extra as a third part.
                        string[] str = {channelQrOrderNo, orderId};
                        AgentUtil.PayOrderInfo = string.Join("|", str);
                        HandleQRCodePurchase(orderId, price, extra);
                        return;
                    }

                    AgentUtil.RequestGetAPI(purl).ContinueWith(valueTask =>
                    {
                        Logger.Log("请求得到的支付地址：" + purl);
                        string[] str1 = {channelQrOrderNo, orderId, extra};
                        AgentUtil.PayOrderInfo = string.Join("|", str1);

                        // An empty androidPurchaseActivityPropName selects the default activity
                        // from AndroidLocationTool. Any other value uses the configured purchase
                        // activity.
                        Activity activity = AgentUtil.androidPurchaseActivityPropName == string.Empty ?
                            AndroidLocationTool.GetAndroidActivity() :
                            AgentUtil.GetAndroidPurchaseActivity();
                        if (activity == null)
                        {
                            Logger.Log("没有获取到Activity");
                            return;
                        }

                        ErrorDialog.Instance.RestLoadingStatus();

                        Logger.Log("不通过模式1调起 获取到activity " + activity);
                        // valueTask.Result is the body fetched from purl. The continuation runs
                        // after the fetch has finished, so reading Result does not block, but it
                        // throws if the fetch faulted.
                        activity.Call<bool>("pay", valueTask.Result);
                        // Polling starts only after the activity has been handed the payment.
                        Css.CloudGetPayStatesAsync(AgentUtil.productItem.Sku);
                        CloudOrderChecker.Instance.CheckOrderStatus();
                        //通知本地项目开启轮循
                        NextPollCallBack.Instance.CallInCloudPayHandler();
                    }, scheduler);
                }

                // Runs after the URL path and when there is no pay_url. The VND path returns
                // before reaching it.
                if (Css.ForceCurrenyName == Css.CNY)
                    AgentUtil.QRCodeImageUrl = null;
            }, scheduler);
        }

        /// <summary>
        /// Marks the pay window as loading and resets the loading dialog. If a QR image URL is set,
        /// it fetches it and passes the body to PayBridge.startApp. It then shows a tips popup.
        /// </summary>
        private void HandleQRCodePurchase(string orderId, int price, string extra)
        {
            Logger.Log($"{LogTag} 进入VND二维码支付流程 订单 {orderId} 显示信息 {AgentUtil.QRCodeImageUrl}");
            AgentUtil.payResultInMemory = PayWindowState.In_Loading;
            ErrorDialog.Instance.RestLoadingStatus();
            if (!string.IsNullOrEmpty(AgentUtil.QRCodeImageUrl))
            {
                AgentUtil.RequestGetAPI(AgentUtil.QRCodeImageUrl).ContinueWith(task =>
                {
                    PayBridge.Instance.startApp(task.Result);
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }

            // The countdown variant is used only when _currentPayWay is set and
            // needOrderCountDownInNetSwitch maps it to true. A missing key or a false value gives
            // the plain dialog.
            bool needCountTime = !string.IsNullOrEmpty(_currentPayWay)
                                 && AgentUtil.needOrderCountDownInNetSwitch.TryGetValue(_currentPayWay, out var needCountDown)
                                 && needCountDown;
            Logger.Log("[中台] 获取 needCountTime: " + needCountTime);
            Vector2 point = new Vector2(720, 1440);

            _currentPopWindow = CRPopWindowView.CreateTips(needCountTime ? "net_counter_switch" : "net_switch_dialog",
                new PopDataEntity(), point, sortingOrder: 100);
            _currentPopWindow.uiDepth = 130;
            // Once the popup is destroyed, the native payment is brought back.
            _currentPopWindow.OnDestroyCallback = () =>
            {
                PayCoreInAppBrowserManager.BringBackNativePayment();
            };
        }

        private void GetPayWay(PrePayResult result)
        {
            _currentPayWay = result?.ErrorInfo?.channel;
            Logger.Log($"{LogTag} 支付方式: {_currentPayWay}");
        }

        protected override void recvPayCancel(string arg)
        {
            // Both the component and its GameObject are checked, because Unity's bool conversion
            // treats destroyed objects as false.
            if (_currentPopWindow && _currentPopWindow.gameObject)
            {
                UnityEngine.Object.Destroy(_currentPopWindow.gameObject);
            }

            base.recvPayCancel(arg);
        }

        protected override void recvPaySuccess(string arg)
        {
            if (_currentPopWindow && _currentPopWindow.gameObject)
            {
                UnityEngine.Object.Destroy(_currentPopWindow.gameObject);
            }

            base.recvPaySuccess(arg);
        }
    }
}

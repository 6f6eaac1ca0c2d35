// The Ping++ cashier's support: pre-pay RPC, order polling, the payment web page and its pop-up.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BraroNia.Services.Core;
using UnityEngine;

namespace CoreKit.Agent
{
    public class PrePayReq
    {
        public string sku_id;
    }

    /// <summary>The cloud pay service: creates the Ping++ charge of a sku (route pay/pingxx/pre-pay).</summary>
    public static class RpcCloudPay
    {
        public static async Task<PrePayResult> RequestPrePayment(PrePayReq request)
        {
            var sdk = Generated.BraroNiaSdkClient.BraroNiaService.GetSdk();
            try
            {
                var info = await JsonHttp.PostAsync<PrePayInfo>(sdk.httpClient, null, "pay/pingxx/pre-pay", request,
                    (status, body) => new System.Net.Http.HttpRequestException($"pre-pay failed ({status})"));
                return new PrePayResult(true) { ErrorInfo = info };
            }
            catch (Exception e)
            {
                return new PrePayResult(false) { ErrorCode = e.Message };
            }
        }
    }

    /// <summary>Currency settings of the cashier.</summary>
    public static class Css
    {
        public const string CNY = "CNY";
        public const string VND = "VND";

        public static string ForceCurrenyName = CNY;

        /// <summary>Start polling the pay state of the sku being paid.</summary>
        public static void CloudGetPayStatesAsync(string sku) => CloudOrderChecker.Instance.Watch(sku);
    }

    /// <summary>Polls the server for the state of the order being paid.</summary>
    public class CloudOrderChecker
    {
        public static CloudOrderChecker Instance { get; } = new CloudOrderChecker();

        public string WatchedSku { get; private set; }

        public void Watch(string sku) => WatchedSku = sku;

        public void CheckOrderStatus() => NextPollCallBack.Instance.CallInCloudPayHandler();
    }

    /// <summary>Tells the game to poll its orders (the paid items come back through NotifyPaidItems).</summary>
    public class NextPollCallBack
    {
        public static NextPollCallBack Instance { get; } = new NextPollCallBack();

        public event Action OnPoll;

        public void CallInCloudPayHandler() => OnPoll?.Invoke();
    }

    /// <summary>Opens a pay app or page from the cashier.</summary>
    public class PayBridge
    {
        public static PayBridge Instance { get; } = new PayBridge();

        public void startApp(string url) => Application.OpenURL(url);
    }

    /// <summary>The cashier's error/loading dialog.</summary>
    public class ErrorDialog
    {
        public static ErrorDialog Instance { get; } = new ErrorDialog();

        public bool Loading { get; private set; }

        public void RestLoadingStatus() => Loading = false;
    }

    /// <summary>An Android activity of the cashier.</summary>
    public class Activity
    {
        private readonly AndroidJavaObject _activity;

        public Activity(AndroidJavaObject activity)
        {
            _activity = activity;
        }

        public T Call<T>(string method, params object[] args) => _activity.Call<T>(method, args);
    }

    public static class AndroidLocationTool
    {
        public static Activity GetAndroidActivity()
        {
            using var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = player.GetStatic<AndroidJavaObject>("currentActivity");
            return activity == null ? null : new Activity(activity);
        }
    }

    /// <summary>Brings the native pay page back after the in-app browser closes.</summary>
    public static class PayCoreInAppBrowserManager
    {
        public static void BringBackNativePayment()
        {
            ErrorDialog.Instance.RestLoadingStatus();
        }
    }

    public class PopDataEntity
    {
        public Dictionary<string, string> args = new Dictionary<string, string>();
    }

    /// <summary>The cashier's tip window.</summary>
    public class CRPopWindowView : MonoBehaviour
    {
        public string tipKey;
        public PopDataEntity data;
        public int uiDepth;
        public Action OnDestroyCallback;

        public static CRPopWindowView CreateTips(string key, PopDataEntity data, Vector2 referenceSize, int sortingOrder = 0)
        {
            var go = new GameObject("CRPopWindowView_" + key);
            var view = go.AddComponent<CRPopWindowView>();
            view.tipKey = key;
            view.data = data;
            view.uiDepth = sortingOrder;
            return view;
        }

        private void OnDestroy() => OnDestroyCallback?.Invoke();
    }
}

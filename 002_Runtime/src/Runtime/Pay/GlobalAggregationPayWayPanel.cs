/*
 * Shows a payment-method chooser for an order already held by a GlobalAggregationAgent and reports
 * the outcome through a Task. LaunchPanel opens the prefab, hands it the agent, pay types and
 * extra info, and returns the task of a static TaskCompletionSource. Start makes the supported pay
 * types visible. A click creates the matching pay agent on a new persistent GameObject, pays the
 * agent's _order and completes the shared task from the result. The close button cancels
 * SkuPayTask's tasks instead.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CoreKit.Agent;
using CoreKit.Sdk.Agent;
using I2.Loc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using static CoreKit.Agent.BasePayAgent;

namespace CoreKit.Module
{
    public class GlobalAggregationPayWayPanel : MonoBehaviour
    {
        #region 组件

        private Button _buttonClose;
        private Button _buttonGpPay;
        private Button _buttonVv;
        private Button _buttonPayermax;


        #endregion
        
        //渠道Prefab，prefab需要放在异步资源文件夹内(需配置Asset Bundle)
        private const string PREFAB_PATH = "Prefabs/GlobalAggregationPayWayPanel";


        /// <summary>
        /// Static, so only one result is pending at a time: a later LaunchPanel replaces it, and a
        /// click on any open panel completes the newest one.
        /// </summary>
        private static TaskCompletionSource<PrePayResult> _task;

        private List<SkuPayType> _supportedPayTypes;

        private GlobalAggregationAgent _agent;
        private PrePayExtraInfo _extraInfo;

        public static Task<PrePayResult> LaunchPanel(GlobalAggregationAgent agent, List<SkuPayType> supportedPayTypes, PrePayExtraInfo extraInfo, Transform parentTransform = null)
        {
            // Created before the prefab opens, so the task exists before any button can be
            // clicked.
            _task = new TaskCompletionSource<PrePayResult>();
            var five = FiveUtilityHandle.OpenPrefabBundle(PREFAB_PATH, parentTransform);
            var ms = five.GetComponent<GlobalAggregationPayWayPanel>();
            ms._agent = agent;
            ms._supportedPayTypes = supportedPayTypes;
            ms._extraInfo = extraInfo;

            return _task.Task;
        }
        

        /// <summary>
        /// The paths are fixed by the prefab layout; if a child is missing, Find returns null and
        /// GetComponent then throws.
        /// </summary>
        private void Awake()
        {

            //获取btn
            _buttonClose = transform.Find("PayPanel/Center/CancelBtn").GetComponent<Button>();
            _buttonGpPay = transform.Find("PayPanel/Center/content/GooglePayPs/btn").GetComponent<Button>();
            _buttonVv = transform.Find("PayPanel/Center/content/VvPays/btn").GetComponent<Button>();
            _buttonPayermax = transform.Find("PayPanel/Center/content/PayerMaxPays/btn").GetComponent<Button>();
        }

        private void IntializePayWayButtons()
        {
            var noPayWays = transform.Find("PayPanel/Center/content/NonePayWays");
            // With no supported types, only the NonePayWays hint is shown and no pay listener is
            // attached, so the panel can only be closed.
            if (_supportedPayTypes.Count == 0)
            {
                noPayWays.gameObject.SetActive(true);
                return;
            }
            // All three listeners are attached whatever the list holds; the list only decides
            // which entries become visible.
            _buttonPayermax.onClick.AddListener(OnPayermaxButtonClick);
            _buttonVv.onClick.AddListener(OnVVPayButtonClick);
            _buttonGpPay.onClick.AddListener(OnGpPayButtonClick);

            var container = transform.Find("PayPanel/Center/content");
            foreach (var payType in _supportedPayTypes)
            {
                // Types other than these three are ignored, and a repeated type just activates the
                // same entry again.
                switch (payType)
                {
                    case SkuPayType.GooglePlay:
                        container.Find("GooglePayPs").gameObject.SetActive(true);
                        break;
                    case SkuPayType.Vv:
                        container.Find("VvPays").gameObject.SetActive(true);
                        break;
                    case SkuPayType.PayerMax:
                        container.Find("PayerMaxPays").gameObject.SetActive(true);
                        break;
                }
            }
        }

        private void OnPayermaxButtonClick()
        {
            Debug.Log("PayWay === OnPayermaxButtonClick begin");
            var template = new GameObject("GAAgent");
            DontDestroyOnLoad(template);
            // Only this path initialises its agent, with null, before paying, and destroys it once
            // the payment finishes.
            var paymaxAgent = template.AddComponent<PayerMaxPayAgent>();
            paymaxAgent.Init(null);
            
            paymaxAgent.Pay(_agent._order, _extraInfo).ContinueWithOnMainThread(task =>
            {
                paymaxAgent.Destroy();
                // Cancellation and failure are forwarded unchanged, a failure as the whole
                // AggregateException; success wraps the agent's result in PrePayResult.
                if (task.IsCanceled)
                {
                    // TrySet calls take effect only once, so if another click already completed
                    // the task these calls do nothing.
                    _task.TrySetCanceled();
                    return;
                }
                if (task.IsFaulted)
                {
                    _task.TrySetException(task.Exception);
                    return;
                }
                _task.TrySetResult(new PrePayResult(task.Result));
                
            });
        }

        private void OnVVPayButtonClick()
        {
            Debug.Log("PayWay === OnVVPayButtonClick begin");
            var template = new GameObject("GAAgent");
            DontDestroyOnLoad(template);
            var vvPayAgent = template.AddComponent<VvPayAgent>();
            vvPayAgent.Pay(_agent._order,_extraInfo).ContinueWithOnMainThread(t =>
            {
                // Starts as an empty object, so a cancellation reports "{}" as its detail text.
                JObject jb = new JObject();
                if(t.IsCompletedSuccessfully)
                {
                    Debug.Log("PayWay === GP pay end ===="+t.Result);
                    // Success reports PrePayResult(null); the agent's result is only written to
                    // the log.
                    _task.TrySetResult(new PrePayResult(null));
                }else if(t.IsFaulted){
                    // A SkuPayTaskException supplies its message, msg and data fields; any other
                    // inner exception contributes its text and HResult.
                    var inner = t.Exception.InnerException as SkuPayTaskException;
                    if (inner != null)
                    {
                        jb = new JObject
                        {
                            ["msg"] = inner.message,
                            ["err"] = inner.msg,
                            ["data"] = inner.data
                        };
                    }
                    else
                    {
                        jb = new JObject
                        {
                            ["msg"] = t.Exception.InnerException.ToString(),
                            ["err"] = t.Exception.InnerException.HResult
                        };
                    }

                    // The Vv path reports failures with the same PayGPError code and log text as
                    // the Google Play path.
                    _task.TrySetException(new ChannelPayTaskException(PayErrorCode.PayGPError, jb.ToString()));
                }
                else
                {
                    Debug.Log("PayWay === GP pay canceled ====");
                    _task.TrySetException(new ChannelPayTaskException(PayErrorCode.PayGPCancelError, jb.ToString()));
                }
            });
        }

        private void OnGpPayButtonClick()
        {
            Debug.Log("PayWay === OnGpPayButtonClick begin");
            var template = new GameObject("GAAgent");
            DontDestroyOnLoad(template);
            var gpPayAgent = template.AddComponent<GooglePlayPayAgent>();
            // Handled the same way as the Vv path, with a GooglePlayPayAgent making the payment.
            gpPayAgent.Pay(_agent._order,_extraInfo).ContinueWithOnMainThread(t =>
            {
                JObject jb = new JObject();
                if(t.IsCompletedSuccessfully)
                {
                    Debug.Log("PayWay === GP pay end ===="+t.Result);
                    _task.TrySetResult(new PrePayResult(null));
                }else if(t.IsFaulted){
                    var inner = t.Exception.InnerException as SkuPayTaskException;
                    if (inner != null)
                    {
                        jb = new JObject
                        {
                            ["msg"] = inner.message,
                            ["err"] = inner.msg,
                            ["data"] = inner.data
                        };
                    }
                    else
                    {
                        jb = new JObject
                        {
                            ["msg"] = t.Exception.InnerException.ToString(),
                            ["err"] = t.Exception.InnerException.HResult
                        };
                    }

                    _task.TrySetException(new ChannelPayTaskException(PayErrorCode.PayGPError, jb.ToString()));
                }
                else
                {
                    Debug.Log("PayWay === GP pay canceled ====");
                    _task.TrySetException(new ChannelPayTaskException(PayErrorCode.PayGPCancelError, jb.ToString()));
                }
            });
        }

        private void Start()
        {
            IntializePayWayButtons(); // after LaunchPanel has given the pay ways (Awake runs inside its Instantiate)
            try {
                // If attaching the close listener fails, the error is logged and Start still
                // completes.
                _buttonClose.onClick.AddListener(OnCloseButtonClick);
            }
            catch (System.Exception e) { C.LogError(e.Message); }
        }

        /// <summary>
        /// Leaves the panel's own task as it is: it cancels SkuPayTask's channel and shop tasks,
        /// releases SkuPayTask, then destroys the panel.
        /// </summary>
        private void OnCloseButtonClick()
        {
            SkuPayTask.ChannelTask.TrySetCanceled();
            SkuPayTask.ProductShopTask.TrySetCanceled();
            SkuPayTask.Release();
            gameObject.Destroy();
            Debug.Log("--------关闭付费界面----");
        }
    }
}

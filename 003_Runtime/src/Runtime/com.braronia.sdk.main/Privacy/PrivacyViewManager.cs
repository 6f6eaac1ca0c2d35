using UnityEngine;
using System;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Text;
using UnityEngine.Networking;
using System.Threading.Tasks;
using BraroNia.Security;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Net.NetworkInformation;
using BraroNia.Questionnaire;
using UnityEngine.Android;
using System.Net.Http;
using BraroNia.Agreement.V1;
using BraroNia.Services.Grpc;
using BraroNia.Webview;


namespace BraroNia.Privacy
{
    public partial class PrivacyViewManager : MonoBehaviour
    {
        int error_Code = 0x3e8;
        static string PRIVACY_CACHE_PATH;
        static string GRANT_STATE_PATH;
        static string PRIVACY_DIRECTORY;
        string GATEWAY_PRIVACY;

        string m_distroId;
        Task<PrivacyResult> m_task;

        PrivacyResult m_privacyResult;
        string m_privacyJson;
        JObject m_privacyJObject;

        static PrivacyViewManager m_instance;
        static Action onRetryFinish;



        static Task<CommonDataResult> fetchTask;
        static CommonDataResult fetchData;
        Task<List<string>> pdnsIP = null; //pdns返回的IP
        string apiErrorCode = null;

        bool m_popWindowState;            //当前隐私弹窗的状态
        bool m_useRetryConfig;            //重试次数大于多少时，读取配置文件的字段
        public AgreementClient agreementClient;

        public int timeOut;
        private System.Threading.CancellationTokenSource cancellationTokenSource;
        static int retryTimes;
        private WebViewClient _webViewClient = new WebViewClient();

        private void Awake()
        {
            m_instance = this;
#if UNITY_EDITOR

            PRIVACY_DIRECTORY = Application.persistentDataPath + "/" + "BraroNia";
            PRIVACY_CACHE_PATH = Application.persistentDataPath + "/" + "com.braronia.privacy.json";
            GRANT_STATE_PATH = Application.persistentDataPath + "/" + "com.braronia.privacy";

#elif UNITY_ANDROID
            PRIVACY_DIRECTORY = Application.persistentDataPath+"/";
            PRIVACY_CACHE_PATH = PRIVACY_DIRECTORY + "com.braronia.privacy.json";
            GRANT_STATE_PATH = PRIVACY_DIRECTORY + "com.braronia.privacy";
#elif UNITY_IOS
            PRIVACY_DIRECTORY = Application.temporaryCachePath + "/";
            PRIVACY_CACHE_PATH = Application.temporaryCachePath + "/com.braronia.privacy.json";
            GRANT_STATE_PATH = Application.temporaryCachePath + "/com.braronia.privacy";
#else
            PRIVACY_DIRECTORY = Application.persistentDataPath + "/";
            PRIVACY_CACHE_PATH = Application.persistentDataPath + "/" + "com.braronia.privacy.json";
            GRANT_STATE_PATH = Application.persistentDataPath + "/" + "com.braronia.privacy";
#endif
        }

        public bool Inited { get; private set; } = false;
        public bool HasReady { get; private set; } = false;                         //处于隐私弹窗界面及以后时的状态
        public static PrivacyViewManager Instance
        {
            get { return m_instance; }
        }

        private bool _isNeedLoading = false;
        public JObject GetAssetJObject()
        {
            try
            {
                TextAsset ta = Resources.Load<TextAsset>("privacy");
                // The agreement pages live on the SDK server: the file names its default address, the setting the one in use.
                JObject json = JObject.Parse(ta.text.Replace(BraroNia.Services.Core.ServiceSettings.DefaultServerUrl, BraroNia.Services.Core.ServiceSettings.ServerUrl));
                return json;
            }
            catch (Exception e)
            {
                error_Code = 0x3e9;
                switch (e)
                {
                    case FormatException _:
                        error_Code = 0x3ea;
                        break;
                    case FileNotFoundException _:
                        error_Code = 0x3eb;
                        break;
                    default:
                        break;
                }
                UnityEngine.Debug.Log("------error_Code=" + error_Code);
                return null;
            }
        }
        public Task<PrivacyResult> Init()
        {
            m_distroId = GetDistroId();
            if (string.IsNullOrEmpty(m_distroId))
            {
                m_privacyResult = new PrivacyResult() { ErrorKind = PrivacyErrorKind.ArgumentError, IsSucceeded = false };
                return Task.FromResult(GetPrivacyResult());
            }

            m_task = null;

            Inited = true;
            if (FindObjectOfType<PrivacyView>() == null)
            {
                gameObject.AddComponent<PrivacyView>();
            }
            SetRetryTimes(Math.Max(1, CoreKit.Asset.AssetKit.Instance.QueryIntSetting("Misc.Privacy.retry_times")), null);     //子线程调用非异步读配置表还是存在问题
            m_privacyJObject = GetAssetJObject();

            if (!CheckIsEnabled())
            {
                SaveLocalGrantState(true);
                error_Code = 0;
                TryFetchData();
                return Task.FromResult(GetGrantedResult());
            }
            if (!CheckNetWork())
            {
                if (CheckIfPopWindowLocal())
                {
                    _ = NetworkCheck();
                }
                else
                {
                    m_privacyResult = new PrivacyResult() { ErrorKind = PrivacyErrorKind.NoNetwork, IsSucceeded = false };
                    return Task.FromResult(GetPrivacyResult());
                }
            }
            TryFetchData();

            m_task = fetchTask.ContinueWith(_ => GetPrivacyResult());
            return m_task;
        }

        bool CheckIsEnabled()
        {
            if (CoreKit.Asset.AssetKit.Instance.Ready == false)
            {
                return false;
            }
            return CoreKit.Asset.AssetKit.Instance.QueryIntSetting("Misc.Privacy.enabled") != 0;
        }

        private async Task<List<string>> GetIpByPdns()
        {
            try
            {
                var addresses = await Dns.GetHostAddressesAsync(CoreKit.Asset.AssetKit.Instance.QueryStringSetting(CommonSettingKeys.PDNS_HOST));
                var ret = addresses.Select(a => a.ToString()).ToList();
                return ret;
            }
            catch (Exception)
            {

            }
            return null;
        }

        List<string> GetPdnsIPList()
        {
            return pdnsIP != null && pdnsIP.Status == TaskStatus.RanToCompletion ? pdnsIP.Result : null;
        }

        /// <summary>
        /// pdns开关的判断依赖于配置的拉取，这时设置开关为默认开启
        /// </summary>
        /// <returns></returns>
        private bool CheckIsUsePDNS()
        {
            return true;
        }
        public Task<PrivacyResult> InitWithCommonHttpClient()
        {
            m_distroId = GetDistroId();
            if (string.IsNullOrEmpty(m_distroId))
            {
                m_privacyResult = new PrivacyResult() { ErrorKind = PrivacyErrorKind.ArgumentError, IsSucceeded = false };
                return Task.FromResult(GetPrivacyResult());
            }

            m_task = null;

            Inited = true;
            if (FindObjectOfType<PrivacyView>() == null)
            {
                gameObject.AddComponent<PrivacyView>();
            }
            SetRetryTimes(Math.Max(1, CoreKit.Asset.AssetKit.Instance.QueryIntSetting("Misc.Privacy.retry_times")), null);     //子线程调用非异步读配置表还是存在问题
            m_privacyJObject = GetAssetJObject();

            if (!CheckIsEnabled())
            {
                SaveLocalGrantState(true);
                error_Code = 0;
                TryFetchData();
                return Task.FromResult(GetGrantedResult());
            }
            if (pdnsIP != null)
            {
                if (!CheckNetWork())
                {
                    if (CheckIfPopWindowLocal())
                    {
                        _ = NetworkCheck();
                    }
                    else
                    {
                        m_privacyResult = new PrivacyResult() { ErrorKind = PrivacyErrorKind.NoNetwork, IsSucceeded = false };
                        return Task.FromResult(GetPrivacyResult());
                    }
                }
            }
            TryFetchData();

            m_task = fetchTask.ContinueWith(_ => GetPrivacyResult());
            return m_task;
        }

        /// <summary>
        /// 设置进行读服务器接口的HttpClient答应,未设置时默认使用api请求
        /// </summary>
        /// <param name="agreementClient"></param>
        public void SetCommonHttpClient(AgreementClient agreementClient)
        {
            this.agreementClient = agreementClient;
        }

        /// <summary>
        /// 通用逻辑会先判断 弹不弹隐私弹窗的判定 以及当前本地协议状态
        /// </summary>
        /// <param name="isNeedLoading">如果需要调用示例方法，传入</param>
        public void IsNeedLoading(bool isNeedLoading = true)
        {
            _isNeedLoading = isNeedLoading;
        }
        void DoLoading(bool state)
        {
            if (_isNeedLoading)
            {
                if (state)
                {
                    if (LoadingUI.Instance != null)
                        LoadingUI.Instance.Load();
                }
                else
                {
                    if (LoadingUI.Instance != null)
                        LoadingUI.Instance.Close();
                }
            }
        }

        async void TryFetchData()
        {
            fetchTask = FetchData();
        }

        bool _hasFocus = false;
        private void OnApplicationFocus(bool hasFocus)
        {
            if (_hasFocus != hasFocus)
            {
                _hasFocus = hasFocus;
                if (hasFocus)
                {
                    if (Inited)
                    {
                        _ = NetworkCheck();
                    }
                }
            }
        }

        /// <summary>
        /// 显示隐私弹窗
        /// </summary>
        public void ShowPopWindow(int sortingOrder = 0x7fff, Action cb = null)
        {
            DoLoading(false);

            switch (PrivacyView.State)
            {
                case PrivacyState.PRIVACY_NONE:
                    this.SetCachePrivacy();
                    PrivacyView.State = PrivacyState.PRIVACY_START;
                    var privacyView = FindObjectOfType<PrivacyView>();
                    privacyView.SetOrderLayer(sortingOrder);
                    privacyView.StartShow(cb);
                    break;
                case PrivacyState.PRIVACY_START:
                case PrivacyState.PRIVACY_VALIDITY:
                    UnityEngine.Debug.Log("--2.0.1, 当前状态不是完成, PrivacyView.State=" + PrivacyView.State);
                    break;
            }
        }

        /// <summary>
        /// 显示隐私页面
        /// </summary>
        /// <param name="sortingOrder"></param>
        public void ShowPrivacyPage(int sortingOrder = 0x7fff, Action cb = null)
        {
            DoLoading(false);
            switch (PrivacyView.State)
            {
                case PrivacyState.PRIVACY_NONE:
                    PrivacyView.State = PrivacyState.PRIVACY_START;
                    var privacyView = FindObjectOfType<PrivacyView>();
                    privacyView.SetOrderLayer(sortingOrder);
                    privacyView.ShowPrivacy(string.Empty);
                    break;
                case PrivacyState.PRIVACY_START:
                case PrivacyState.PRIVACY_VALIDITY:
                    UnityEngine.Debug.Log("--2.0.2, 当前状态不是完成, PrivacyView.State=" + PrivacyView.State);
                    break;
            }
        }

        /// <summary>
        /// 关闭隐私弹窗
        /// </summary>
        public void Close()
        {
            if (FindObjectOfType<PrivacyView>() != null)
            {
                PrivacyView.State = PrivacyState.PRIVACY_NONE;
                FindObjectOfType<PrivacyPopWindow>()?.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 隐私弹窗，弹出UI的设置重试次数（点击进入游戏时，尝试读地址，以弹窗出现为终点）,这个方法需要在脚本初始化时尽早调用
        /// </summary>
        /// <param name="times">重试次数</param>
        /// <param name="cb">重试成功后的回调</param>
        public void SetRetryTimes(int times, Action cb)
        {
            if (times > 0)
            {
                m_useRetryConfig = true;
                retryTimes = times;
                onRetryFinish = cb;
            }
        }

        async Task<CommonDataResult> FetchData()
        {
            fetchTask = null;

            if (!CheckIsInited())
            {
                return null;
            }
            m_privacyResult = new PrivacyResult() { IsSucceeded = false };

            if (CheckIsUsePDNS())
            {
                pdnsIP = GetIpByPdns();
            }
            HandleFetchSuccess();
            if (this.agreementClient == null)
            {
                return null;
            }

            //使用接口
            var _result = await agreementClient.QueryLatestProtocolAsync(new BraroNia.Agreement.V1.FetchRequest() { Distroid = this.m_distroId });
            PrivacyView.DisplayResult.Protocol = _result.Protocol;
            PrivacyView.DisplayResult.Version = (uint)_result.Version;

            int assetVersion = CoreKit.Asset.AssetKit.Instance.QueryIntSetting("Misc.Privacy.version");
            int vres = UnityEngine.PlayerPrefs.GetInt("Privacy.PrivacyViewManager.VersionRes");
            int localVersion = Math.Max(vres, assetVersion);
            UnityEngine.Debug.Log("协议隐私弹窗 HandleFetchSuccess - localVersion: " + localVersion + " assetVersion: " + assetVersion + " vres: " + vres);

            if (_result.Version - localVersion != 0 && CheckIfPopWindowNet())
            {
                PrivacyView.State = PrivacyState.PRIVACY_NONE;
                DoLoading(true);
                UnityEngine.Debug.Log("协议隐私弹窗触发，新版本信息" + PrivacyView.DisplayResult);
            }
            else
            {
                //当前不弹窗
                UnityEngine.Debug.Log("协议隐私版本判定，当前版本不弹窗信息，版本：" + _result.Version + "本地无弹窗:" + CheckIfPopWindowNet());
            }
            return null;
        }
        /// <summary>
        /// Android 同步读取隐私数据
        /// </summary>
        void FetchDataSyncAndroid()
        {
            if (Instance == null || string.IsNullOrEmpty(Instance.m_distroId))
            {
                UnityEngine.Debug.Log("JSONO对象为空");
                return;
            }
            string privacyJson = m_privacyJObject.ToString();
            AndroidFetchDataSync(Instance.m_distroId, Convert.ToBase64String(Encoding.UTF8.GetBytes(privacyJson)));
        }
        bool CheckIsInited()
        {
            if (this == null || this.m_privacyJObject == null || string.IsNullOrEmpty(m_distroId))
            {

                return false;
            }
            return true;
        }



        string GetDistroId()
        {
            if (!CoreKit.Asset.AssetKit.Instance.Ready)
            {
                return null;
            }
            return CoreKit.Asset.AssetKit.Instance.QueryStringSetting("DistroId");
        }
        public string GetLocalArea()
        {
            if (!CoreKit.Asset.AssetKit.Instance.Ready)
            {
                return null;
            }
            return CoreKit.Asset.AssetKit.Instance.QueryStringSetting("LocalArea");
        }

        string GetGameVersion()
        {
            if (!CoreKit.Asset.AssetKit.Instance.Ready)
            {
                return null;
            }
            return CoreKit.Asset.AssetKit.Instance.QueryStringSetting("GameVersion");
        }

        string GetGameLanguage()
        {
            if (!CoreKit.Asset.AssetKit.Instance.Ready)
            {
                return null;
            }
            return CoreKit.Asset.AssetKit.Instance.QueryStringSetting("GameLanguage");
        }

        //检查与外网连接通达情况
        bool CheckNetWork()
        {
            //检查在外网有连接时，返回是否连接
            UnityEngine.Ping p = new UnityEngine.Ping(PingHost);
            float startTime = Time.realtimeSinceStartup;


            float endLagTime = 3;
            while (true)
            {
                float costTime = Time.realtimeSinceStartup - startTime;        //ping的时间差
                if (p.isDone)
                {
                    if (p.time == -1)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (costTime > endLagTime)           //大于某个阈值
                {
                    UnityEngine.Debug.Log("---------------done:" + p.isDone);
                    return false;
                }
            }
        }

        //检测网络连接
        public async Task<bool> NetworkCheck()
        {
            cancellationTokenSource = new System.Threading.CancellationTokenSource(); // 初始化超时计时器
            timeOut = CoreKit.Asset.AssetKit.Instance.QueryIntSetting("Misc.Privacy.check_connection_timeout");
            if (timeOut <= 0) timeOut = 3;
            float timeRemaining = timeOut;
            float checkInterval = 0.1f;

            //启动请求
            var checkTask = CheckInternetConnection();
            while (!checkTask.IsCompleted)
            {
                await Task.Delay((int)(checkInterval * 1000));
                timeRemaining -= checkInterval;

                //倒计时逻辑
                if (timeRemaining <= 0f)
                {
                    break;
                }
            }
            bool check = false;
            if (checkTask.IsCompleted)
            {
                check = await checkTask;
            }
            UnityEngine.Debug.Log("Network access status= " + check);

            if (!check)
            {
                string ipStr = GetLastTwoDigitsOfIP(GetPdnsIPList());
                apiErrorCode = ApiErrorCode.CONNECTIVITY_CHECK_FAILED + "_" + ipStr;
                HandleNoNetWork();
                return false;
            }
            else
            {
                if (!string.IsNullOrEmpty(apiErrorCode))
                {
                    apiErrorCode = null;
                }

                // 已经拉取最新
                await Task.Delay(1000);
                if (((fetchData != null && fetchData.HasNetwork())
                        || (fetchTask != null && fetchTask.IsCompleted && fetchTask.Result != null && fetchTask.Result.HasNetwork()))
                     && PrivacyView.State == PrivacyState.PRIVACY_NONE && CheckIfPopWindowNet()
                  )
                {
                    DoLoading(true);
                }
                UnityEngine.Debug.Log("可连接外网，处理相关业务，重载协议信息");
                HandleHasNetWork();
                return true;
            }
        }

        async Task<bool> CheckInternetConnection()
        {
            var request = ConnectivityCheckUrl;

            bool check = CoreKit.Asset.AssetKit.Instance.QueryIntSetting("Misc.Privacy.check_connection.enabled") != 0;
            if (check)
            {
                request = CoreKit.Asset.AssetKit.Instance.QueryStringSetting("Misc.Privacy.check_connection.url").Split('|')[0];
            }
            var webRequest = UnityWebRequest.Get(request);
            var asyncOp = webRequest.SendWebRequest();
            while (!asyncOp.isDone)
            {
                await Task.Yield();
            }
            return webRequest.error == null;
        }

        private void OnDestroy()
        {
            cancellationTokenSource = null;
        }

        /// <summary>
        /// 有网络时重新处理协议信息
        /// </summary>
        async void HandleHasNetWork()
        {
            pdnsIP = GetIpByPdns();
            if (fetchTask != null)
            {
                fetchData = await fetchTask;
            }

            //处理错误
            if (PrivacyView.State == PrivacyState.PRIVACY_NONE || (PrivacyView.State == PrivacyState.PRIVACY_START && this.apiErrorCode != null))
            {
                HandleFetchFail();
            }
        }

        //检测是否是有效性弹窗
        bool ValidityCheck()
        {
            return true;
        }

        void HandleFetchFail()
        {
            //获取上一次有效服务器的服务器ip末尾2位
            var matchedIPStr = GetLastTwoDigitsOfIP(GetPdnsIPList());
            UnityEngine.Debug.Log("重读端服务器！" + PrivacyView.DisplayResult);

            //读取不可先弹窗，但后台读取新数据
            HandleFetchSuccess();

            if (PrivacyView.State == PrivacyState.PRIVACY_NONE)
            {
                apiErrorCode = ApiErrorCode.REQUEST_ERROR;
            }
        }

        //返回上一次成功ip的末尾2位
        string GetLastTwoDigitsOfIP(List<string> pdnsIP)
        {
            return pdnsIP != null && pdnsIP.Count > 0 ? this.GetPureIpSuffix(pdnsIP[0]) : "empty";
        }
        void FetchFailNoUseCache()
        {
            UnityEngine.Debug.Log("隐私弹窗，读取新资源失败次数达到上限，HandleFetchFail");
            m_privacyResult.ErrorKind = PrivacyErrorKind.FetchStreamFail;
            m_privacyResult.IsSucceeded = false;
            PrivacyView.State = PrivacyState.PRIVACY_FINISH;
            DoLoading(false);
        }

        void FetchFailUseCache()
        {
            UnityEngine.Debug.Log("隐私弹窗读取新资源的网络请求失败，读取json资料来做隐私弹窗,HandleFetchFail");
            m_privacyJObject = GetAssetJObject();
            CheckClientSwitch();
        }

        /// <summary>
        /// SDK 开关控制
        /// </summary>
        void CheckClientSwitch()
        {
            //当前的隐私弹窗有效性状态为没有网络、读取网络版本失败时，并且“集成端开关打开”
            if ((PrivacyView.State == PrivacyState.PRIVACY_NONE || (PrivacyView.State == PrivacyState.PRIVACY_START && this.apiErrorCode != null))
                && CoreKit.Asset.AssetKit.Instance.Ready)
            {
            }
        }

        void CompleteGrantTask(bool isagree, string extra)
        {
            SaveLocalGrantState(isagree);
            this.SetCachePrivacy();
        }

        void HandleFetchSuccess()
        {
            UnityEngine.Debug.Log("HandleFetchSuccess,试图读取pdns 4个数字：" + GetLastTwoDigitsOfIP(GetPdnsIPList()));
            try
            {
                var pt = CoreKit.Asset.AssetKit.Instance.QueryStringSetting(UserLanguage.PRIVACY_TEXT);
                var x = JObject.Parse(pt);
                if (GetGameLanguage() == SystemLanguage.English.ToString())
                {
                    PrivacyView.DisplayResult.Protocol = CoreKit.Asset.AssetKit.Instance.QueryStringSetting(GameVersion.PRIVACY_URL_EN);
                }
                else
                {
                    PrivacyView.DisplayResult.Protocol = CoreKit.Asset.AssetKit.Instance.QueryStringSetting(GameVersion.PRIVACY_URL);
                }
                PrivacyView.DisplayResult.Version = Convert.ToUInt32(CoreKit.Asset.AssetKit.Instance.QueryStringSetting("Misc.Privacy.version"));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }

            int assetVersion = CoreKit.Asset.AssetKit.Instance.QueryIntSetting("Misc.Privacy.version");
            int vres = UnityEngine.PlayerPrefs.GetInt("Privacy.PrivacyViewManager.VersionRes");
            int localVersion = Math.Max(vres, assetVersion);
            UnityEngine.Debug.Log("协议隐私弹窗 HandleFetchSuccess - localVersion: " + localVersion + " assetVersion: " + assetVersion + " vres: " + vres);

            if (PrivacyView.DisplayResult.Version - localVersion != 0 && CheckIfPopWindowNet())
            {
                PrivacyView.State = PrivacyState.PRIVACY_NONE;
                DoLoading(true);
                UnityEngine.Debug.Log("协议隐私弹窗触发，新版本信息" + PrivacyView.DisplayResult);
            }
            else
            {
                //当前不弹窗
                UnityEngine.Debug.Log("协议隐私版本判定，当前版本不弹窗信息，版本：" + PrivacyView.DisplayResult.Version + "本地无弹窗:" + CheckIfPopWindowNet());
            }
        }
        bool CheckIfPopWindowLocal()
        {
            return (CoreKit.Asset.AssetKit.Instance.QueryStringSetting("Misc.Privacy.check_connection_enabled").Split('|')[1]).ToLower() == "true";
        }
        bool CheckIfPopWindowNet()
        {
            return (CoreKit.Asset.AssetKit.Instance.QueryStringSetting("Misc.Privacy.check_connection_enabled").Split('|')[2]).ToLower() == "true";
        }
        void HandleNoNetWork()
        {
            UnityEngine.Debug.Log("隐私弹窗 本地网络途中取消");
            if (_isNeedLoading)
            {
                if (LoadingUI.Instance != null)
                    LoadingUI.Instance.Close();
            }
            PrivacyView.State = PrivacyState.PRIVACY_FINISH;

            if (CheckIfPopWindowLocal())
            {
                UnityEngine.Debug.Log("隐私弹窗触发");

                PrivacyView.State = PrivacyState.PRIVACY_NONE;
                m_privacyJObject = GetAssetJObject();
                PrivacyView.DisplayResult.Protocol = CoreKit.Asset.AssetKit.Instance.QueryStringSetting("Misc.Privacy.check_connection_enabled").Split('|')[0];
            }
        }



        public string GetCachePrivacy()
        {
            try
            {
                if (!File.Exists(PRIVACY_CACHE_PATH))
                {
                    UnityEngine.Debug.Log("隐私弹窗，不存在历史隐私弹窗缓存记录=" + PRIVACY_CACHE_PATH);
                    return null;
                }

                var buffer = File.ReadAllBytes(PRIVACY_CACHE_PATH);
                var custom = new byte[buffer.Length - 8];
                Buffer.BlockCopy(buffer, 8, custom, 0, custom.Length);
                var text = Encoding.UTF8.GetString(custom);
                UnityEngine.Debug.Log("隐私弹窗，返回json=" + text);
                return text;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("隐私弹窗，" + e);
            }
            return null;
        }

        internal void SetCachePrivacy()
        {
            if (this.m_privacyJObject == null)
            {
                return;
            }
            string privacyText = m_privacyJObject.ToString();
            if (!Directory.Exists(PRIVACY_DIRECTORY))
            {
                Directory.CreateDirectory(PRIVACY_DIRECTORY);
            }
            var path = PRIVACY_CACHE_PATH;
            UnityEngine.Debug.Log("-----------path=" + path);
            var buffer = Encoding.UTF8.GetBytes(privacyText);
            if (File.Exists(path))
            {
                FileInfo fileInfo = new FileInfo(path);
                fileInfo.Attributes = FileAttributes.Normal;
                fileInfo.Delete();
            }
            else
            {
                UnityEngine.Debug.Log("-----------不存在");
            }
            FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
            UInt32 crc = 0x123456;
            MD4.MD4_Calc(privacyText, out crc);
            var bufferLength = BitConverter.GetBytes(buffer.Length);
            Array.Resize<byte>(ref bufferLength, 4);
            var prefix = BitConverter.GetBytes(crc);
            fileStream.Write(prefix, 0, prefix.Length);
            fileStream.Write(bufferLength, 0, bufferLength.Length);
            fileStream.Write(buffer, 0, buffer.Length);
            fileStream.Close();
            UnityEngine.Debug.Log("---------------write Privacy Data to file: " + privacyText);
        }

        void SaveLocalGrantState(bool isAgree)
        {
            if (Instance == null)
            {
                return;
            }
            try
            {
                if (!Directory.Exists(PRIVACY_DIRECTORY))
                {
                    Directory.CreateDirectory(PRIVACY_DIRECTORY);
                }
                if (File.Exists(GRANT_STATE_PATH))
                {
                    FileInfo fileInfo = new FileInfo(GRANT_STATE_PATH);
                    fileInfo.Attributes = FileAttributes.Normal;
                    fileInfo.Delete();
                }
                FileStream fileStream = new FileStream(GRANT_STATE_PATH, FileMode.Create, FileAccess.Write, FileShare.None);
                var buffer = BitConverter.GetBytes(isAgree);
                fileStream.Write(buffer, 0, buffer.Length);
                fileStream.Close();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("隐私弹窗，" + e);
            }
        }

        internal bool GetLocalGrantState()
        {
            if (Instance == null)
            {
                return false;
            }
            try
            {
                if (!File.Exists(GRANT_STATE_PATH))
                {
                    return false;
                }
                var buffer = File.ReadAllBytes(GRANT_STATE_PATH);
                return BitConverter.ToBoolean(buffer, 0);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("隐私弹窗，" + e);
            }
            return false;
        }

        internal void OnRefuseBtnClick()
        {
            if (Instance == null)
            {
                UnityEngine.Debug.LogWarning("隐私弹窗Instance是空---OnRefuseBtnClick");
                return;
            }
            error_Code = 0x3ed;
            UnityEngine.Debug.Log("隐私弹窗，guan1，不同意兵关闭");
            //继续重读，同时也刷缓存，依旧不读取缓存，继续读
            apiErrorCode = ApiErrorCode.AGREEMENT_DISAGREE;

            string retryAPIFetchResult = this.agreementClient == null ? "API" : "Client";
            string extra = $"{new Dictionary<string, object>() { {"api_retry_fetch_result", retryAPIFetchResult } }.ToJsonString()}";
            this.CompleteGrantTask(false, extra);
            PrivacyView.State = PrivacyState.PRIVACY_NONE;

            TryFetchData();
            DoLoading(true);
        }

        internal void OnAgreeBtnClick()
        {
            if (Instance == null)
            {
                UnityEngine.Debug.LogWarning("隐私弹窗Instance是空---OnAgreeBtnClick");
                return;
            }
            UnityEngine.Debug.Log("隐私弹窗，guan2，同意关闭");
            error_Code = 0;
            PrivacyView.State = PrivacyState.PRIVACY_FINISH;
            this.CompleteGrantTask(true, null);
            DoLoading(false);
        }

        /// <summary>
        /// 如果有自定义httpClient传入使用
        /// </summary>
        /// <param name="webViewClient"></param>
        [Obsolete("该方法已过时，将不会有任何效果，可注释调用")]
        public void SetWebClient(WebViewClient webViewClient)
        {
            this._webViewClient = webViewClient;
        }

        public WebViewClient GetWebviewClient()
        {
            return this._webViewClient;
        }

        PrivacyResult GetPrivacyResult()
        {
            return m_privacyResult;
        }

        PrivacyResult GetGrantedResult()
        {
            m_privacyResult = new PrivacyResult() { IsSucceeded = true };
            return m_privacyResult;
        }

    }
}

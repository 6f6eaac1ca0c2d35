using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BraroNia.Agreement.V1;
using Generated;
using Newtonsoft.Json;
using UnityEngine;

namespace BraroNia.Privacy
{
    public partial class PrivacyViewManager
    {
        /// <summary>
        /// 连通性 Ping 的地址：设置 BRARONIA_PING_HOST，默认本机
        /// </summary>
        static string PingHost => Environment.GetEnvironmentVariable("BRARONIA_PING_HOST") ?? "127.0.0.1";

        /// <summary>
        /// 连通性检查地址(未开启配置地址时)：设置 BRARONIA_CONNECTIVITY_URL，默认本地服务的 generate_204
        /// </summary>
        static string ConnectivityCheckUrl =>
            Environment.GetEnvironmentVariable("BRARONIA_CONNECTIVITY_URL")
            ?? BraroNia.Services.Core.ServiceSettings.ServerUrl + "generate_204";

        /// <summary>
        /// 协议服务：SDK 服务容器建立后取它的 "Agreement" 集成(没有就建立并登记)，SdkManager.agreement 与这里用同一个，
        /// 随即初始化隐私库(拉取最新协议，协议页面的地址由此而来)；服务容器重新建立时跟着换
        /// </summary>
        IEnumerator Start()
        {
            while (true)
            {
                var service = Generated.BraroNiaSdkClient.BraroNiaService.GetSdk();
                var client = service.GetIntegration<AgreementClient>("Agreement");
                if (service?.core != null && (client == null || client != agreementClient))
                {
                    if (client == null)
                    {
                        client = new AgreementClient(service.core.HttpClient.BaseAddress.ToString(), service.core.HttpClient);
                        service.integrations.Add("Agreement", client);
                    }
                    SetCommonHttpClient(client);
                    _ = InitWithCommonHttpClient();
                }
                yield return null;
            }
        }

        /// <summary>
        /// IP 的末两段(如 10.2.3.4 → "3.4")，用于错误码
        /// </summary>
        string GetPureIpSuffix(string ip)
        {
            if (string.IsNullOrEmpty(ip)) return "empty";
            var parts = ip.Split('.', ':').Where(x => x.Length > 0).ToArray();
            return parts.Length >= 2 ? parts[parts.Length - 2] + "." + parts[parts.Length - 1] : ip;
        }

        /// <summary>
        /// 把隐私数据交给 Android 原生层(本机没有 Android 原生层)
        /// </summary>
        void AndroidFetchDataSync(string distroId, string base64Json)
        {
#if UNITY_ANDROID && !UNITY_EDITOR
            PrivacyNativeBridge.Instance.unityActivity.Call("FetchDataSync", distroId, base64Json);
#else
            UnityEngine.Debug.Log($"隐私弹窗，非 Android 平台，不同步原生隐私数据 distroId={distroId}");
#endif
        }
    }

    public static class PrivacyJsonExtensions
    {
        public static string ToJsonString(this Dictionary<string, object> dictionary)
        {
            return JsonConvert.SerializeObject(dictionary);
        }
    }
}

// PrivacyViewManager imports UnityEngine.Android (Android permissions) and uses nothing from it; the stand-in
// assembly's empty namespace is not visible across assemblies, so it is declared here.
namespace UnityEngine.Android
{
}

/*
 * Builds a BraroNia service from the cached game config at startup, wraps it in a ChillySdk and
 * stores it in Global.sdk. The result comes back as an already-completed task, so awaiting
 * Init.Sdk never yields.
 */
using CoreKit.Config;
using UnityEngine;

namespace Builtin.Common
{
    /// <summary>内置 SDK 的实现: BraroNia 服务容器</summary>
    public class ChillySdk : ISdk
    {
        public readonly Generated.BraroNiaSdkClient.BraroNiaService sdk;

        public ChillySdk(Generated.BraroNiaSdkClient.BraroNiaService sdk)
        {
            this.sdk = sdk;
        }
    }

    /// <summary>启动时的 SDK 初始化</summary>
    public static class Init
    {
        /// <summary>按当前包的 GameConfig 创建 BraroNia 服务容器, 存入 Global.sdk</summary>
        public static System.Threading.Tasks.Task<bool> Sdk()
        {
            try
            {
                // Any exception from the config load or the service constructor is logged and
                // becomes a false result. The assignment comes after construction, so a failure
                // leaves Global.sdk unchanged.
                Global.sdk = new ChillySdk(new Generated.BraroNiaSdkClient.BraroNiaService(SdkConfigManager.gameConfig));
                return System.Threading.Tasks.Task.FromResult(true);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return System.Threading.Tasks.Task.FromResult(false);
            }
        }
    }
}

/*
 * Declares the load-progress interface and a patch runner. The runner initializes the default
 * package in offline mode, waits for it, then loads the title scene; modes other than Offline only
 * log a warning first. Run is async void, so callers cannot await it. Any exception is logged
 * rather than rethrown.
 */
using System;
using System.Threading.Tasks;
using Builtin.Common;
using UnityEngine;
using YooAsset;

namespace Framework.Resource
{
    /// <summary>
    /// 场景加载进度 (AssetsLoader.ProgressHandle)
    /// </summary>
    public interface IProgressHandle
    {
        event Action<IProgressHandle> completed;
        float progress { get; }
        bool allowSceneActivation { set; }
        Task task { get; }
    }
}

namespace Framework.Resource.Patch
{
    /// <summary>
    /// 资源补丁流程: 初始化默认资源包, 然后进入标题场景.
    /// 代码里没有资源服务器地址, 资源随包发布: 各模式都以包内资源 (OfflinePlayMode) 初始化.
    /// </summary>
    public class PatchManager
    {
        public const string kTitleScene = "Assets/Scenes/Main/Title.unity";

        public async void Run(HotfixMode mode)
        {
            try
            {
                if (mode != HotfixMode.Offline)
                    Debug.LogWarning($"[PatchManager] {mode}: no resource server configured, using packaged resources");
                var operation = AssetsLoader.InitializePackageAsync(new OfflinePlayModeParameters());
                // A null operation skips the wait and goes straight to the scene load.
                if (operation != null) await operation.Task;
                Debug.Log($"[PatchManager] package ready, loading {kTitleScene}");
                // The scene load starts only after the package initialization has finished,
                // because the scene comes from that package.
                await AssetsLoader.LoadSceneAsync(kTitleScene);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

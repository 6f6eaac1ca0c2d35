/*
 * Wraps YooAsset so callers can load scenes, assets and sub-assets by path from a named package,
 * which defaults to "DefaultPackage". Every load goes through PackageSync. On first use it
 * initializes YooAsset and creates the package in offline mode; after that it only looks the
 * package up. Single-asset and all-asset loads normalize the path first, then check per-owner
 * caches keyed by the active scene's name, and store new results under that owner. Scene switches
 * unload the active scene before loading the new one, and ProgressHandle lets callers poll a scene
 * load, release suspended activation and react to completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Builtin.Common;
using Builtin.Common.Framework;
using Cysharp.Threading.Tasks;
using Framework.Factory;
using Framework.Resource.Patch;
using UnityEngine;
using UnityEngine.SceneManagement;
using YooAsset;
using Object = UnityEngine.Object;
using Scene = UnityEngine.SceneManagement.Scene;

namespace Framework.Resource
{
    public static class AssetsLoader
    {
        /// <summary>
        /// Holds one cache per owner name. AddAsset creates an owner's entry only when none exists,
        /// so lookups by owner with FirstOrDefault find a single match.
        /// </summary>
        private static readonly List<AssetsCache> AssetsCaches = new();
        public const string kDefaultPackageName = "DefaultPackage";

        /// <summary>
        /// Set by PackageSync and InitializeThenPatch right after YooAssets.Initialize. Once it is
        /// true, PackageSync never creates a package again; it only returns an existing one.
        /// </summary>
        public static bool initialized;
        /// <summary>
        /// Makes InitializeThenPatch schedule the patch run at most once.
        /// </summary>
        private static bool _patched;
        /// <summary>
        /// Set by the first InitializePackageAsync call, so every later call returns null.
        /// </summary>
        private static bool _packageInitialized;

        /// <summary>
        /// The owner used by the cache when none is passed, so cached assets are grouped under the
        /// scene that was active when they were loaded.
        /// </summary>
        private static string defaultOwner => SceneManager.GetActiveScene().name;

        /// <summary>
        /// On the first call this initializes YooAsset, creates packageName, makes it the default
        /// package and initializes it synchronously with offline play-mode parameters. Later calls
        /// return the package when YooAsset has it and null otherwise.
        /// </summary>
        private static ResourcePackage PackageSync(string packageName = kDefaultPackageName)
        {
            // If InitializeThenPatch or an earlier call already set the flag, this path relies on
            // a package created elsewhere, for example by InitializePackageAsync.
            if (initialized)
            {
                if (YooAssets.HasPackage(packageName))
                {
                    var package = YooAssets.GetPackage(packageName);
                    return package;
                }

                return null;
            }

            YooAssets.Initialize();
            initialized = true;
            var handle = YooAssets.CreatePackage(packageName);
            YooAssets.SetDefaultPackage(handle);
            var parameters = new OfflinePlayModeParameters();
            handle.InitializeSync(parameters);

            return handle;
        }

        /// <summary>
        /// 初始化完成后再初始化补丁
        /// </summary>
        /// <param name="resHotfixMode"></param>
        public static void InitializeThenPatch(HotfixMode resHotfixMode)
        {
            if (!initialized)
            {
                YooAssets.Initialize();
                initialized = true;
            }

            if (_patched) return;
            // The patch manager starts on the next frame, not inside this call, but _patched is
            // set now, so a second call in the same frame does not schedule it twice.
            UpdateEx.NextFrameRun(() => { SingletonClass<PatchManager>.instance.Run(resHotfixMode); });
            _patched = true;
        }

        /// <summary>
        /// 异步初始化YooAsset的 ResourcePackage
        /// </summary>
        /// <param name="initializeParameters"></param>
        /// <returns></returns>
        public static InitializationOperation InitializePackageAsync(InitializeParameters initializeParameters)
        {
            // Repeat calls return null, not an operation, so callers must handle a null result.
            if (_packageInitialized) return null;
            // Reuses the default package if it already exists; otherwise it creates the package
            // and makes it the default.
            var package = YooAssets.TryGetPackage(kDefaultPackageName);
            if (package == null)
            {
                package = YooAssets.CreatePackage(kDefaultPackageName);
                YooAssets.SetDefaultPackage(package);
            }

            // The caller must await or poll the returned operation. The flag is set as soon as the
            // operation starts, not when it completes.
            var handle = package.InitializeAsync(initializeParameters);
            _packageInitialized = true;
            return handle;
        }

        /// <summary>
        /// 检查资源名称是否有效
        /// </summary>
        /// <param name="keyPath"></param>
        /// <param name="packageName"></param>
        /// <returns></returns>
        public static bool CheckLocationValid(string keyPath, string packageName = kDefaultPackageName)
        {
            var package = PackageSync(packageName);
            return package.CheckLocationValid(keyPath);
        }

        /// <summary>
        /// Turns short names into prefab paths, for example "Hero" becomes
        /// "Assets/Prefabs/Res/Hero.prefab". A path that starts with "Assets/" or ends with
        /// ".prefab" is left as is, so "UI/Panel.prefab" stays unchanged. Null or empty input is
        /// returned unchanged so callers can stop early.
        /// </summary>
        private static string ValidKeyPath(string keyPath)
        {
            if (string.IsNullOrEmpty(keyPath)) return keyPath;
            if (!keyPath.StartsWith("Assets/") && !keyPath.EndsWith(".prefab"))
                keyPath = "Assets/Prefabs/Res/" + keyPath + ".prefab";
            return keyPath;
        }

        #region Scene

        /// <summary>
        /// 异步加载场景(不要求唯一, 在主场景之上异步加载一个额外的场景)
        /// </summary>
        /// <param name="keyPath"></param>
        /// <param name="packageName"></param>
        public static async Task LoadSceneAsync(string keyPath, string packageName = kDefaultPackageName)
        {
            if (string.IsNullOrEmpty(keyPath)) return;
            var package = PackageSync(packageName);
            // Uses YooAsset's default load mode for the scene.
            var handle = package.LoadSceneAsync(keyPath);
            await handle.Task;
        }

        /// <summary>
        /// 异步加载场景(不要求唯一, 在主场景之上异步加载一个额外的场景)
        /// </summary>
        /// <param name="keyPath"></param>
        /// <param name="packageName"></param>
        /// <param name="allowSceneActivation"></param>
        /// <returns></returns>
        public static IProgressHandle LoadSceneAsyncWithProgress(string keyPath,
            string packageName = kDefaultPackageName, bool allowSceneActivation = true)
        {
            if (string.IsNullOrEmpty(keyPath)) return null;
            var package = PackageSync(packageName);
            // suspendLoad is the inverse of allowSceneActivation. When it is suspended, the scene
            // waits until the caller sets ProgressHandle.allowSceneActivation to true, which calls
            // UnSuspend.
            var handle = package.LoadSceneAsync(keyPath, suspendLoad: !allowSceneActivation);
            return new ProgressHandle(handle);
        }

        /// <summary>
        /// 异步加载一个单实例的场景
        /// </summary>
        /// <param name="keyPath"></param>
        /// <param name="packageName"></param>
        /// <param name="allowSceneActivation"></param>
        /// <returns></returns>
        public static async Task<IProgressHandle> SwitchSceneAsyncWithProgress(string keyPath,
            string packageName = kDefaultPackageName, bool allowSceneActivation = true)
        {
            if (string.IsNullOrEmpty(keyPath)) return null;
            // Unloads the current active scene first. Unity returns null when the unload is not
            // valid, so the await happens only when an operation exists.
            var unloadOperation = SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());
            if (unloadOperation != null) await unloadOperation;
            var sceneName = PathToSceneName(keyPath);
            var package = PackageSync(packageName);
            var handle = package.LoadSceneAsync(keyPath, suspendLoad: !allowSceneActivation);
            // With activation suspended, the method returns without waiting and does not set the
            // active scene, leaving that to the caller after it releases the load.
            if (allowSceneActivation)
            {
                await handle.Task;
                var scene = SceneManager.GetSceneByName(sceneName);
                // 切换场景会触发各种生命周期函数, 这里强制保证在此之前设置激活场景
                SceneManager.SetActiveScene(scene);
                SceneManager.SetActiveScene(scene);
            }
            var progressHandle = new ProgressHandle(handle);
            // The handle already exists, so this only wraps it in a finished task.
            return await Task.FromResult(progressHandle);
        }

        /// <summary>
        /// 异步加载一个单实例的场景
        /// </summary>
        /// <param name="keyPath"></param>
        /// <param name="packageName"></param>
        public static async Task SwitchSceneAsync(string keyPath,
            string packageName = kDefaultPackageName)
        {
            // Unlike the other scene loads, there is no empty-path check before the active scene
            // is unloaded.
            var unloadOperation = SceneManager.UnloadSceneAsync(SceneManager.GetActiveScene());
            if (unloadOperation != null) await unloadOperation;
            // 修复 激活场景不符合预期
            // 切换完场景禁止使用DonDestroyOnLoad, 要不然激活场景可能还是基础包的场景
            var sceneName = PathToSceneName(keyPath);
            // If a scene with this name is already loaded, it is only activated. Otherwise
            // GetSceneByName returns a default Scene, which the next line detects, and the scene
            // is added and then looked up again by name.
            var preScene = SceneManager.GetSceneByName(sceneName);
            if (preScene == default)
            {
                await AddSceneAsync(keyPath, packageName);
                preScene = SceneManager.GetSceneByName(sceneName);
                SceneManager.SetActiveScene(preScene);
            }

            SceneManager.SetActiveScene(preScene);
        }

        /// <summary>
        /// 异步加载场景(不要求唯一, 在主场景之上异步加载一个额外的场景)
        /// </summary>
        /// <param name="keyPath"></param>
        /// <param name="packageName"></param>
        public static async Task AddSceneAsync(string keyPath, string packageName = kDefaultPackageName)
        {
            if (string.IsNullOrEmpty(keyPath)) return;
            var package = PackageSync(packageName);
            // Additive mode keeps the scenes that are already loaded open next to the new one.
            var handle = package.LoadSceneAsync(keyPath, LoadSceneMode.Additive);
            await handle.Task;
        }

        /// <summary>
        /// 路径转场景名
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string PathToSceneName(string path)
        {
            // Keeps the text after the last '/' and removes ".unity", so
            // "Assets/Scenes/Battle.unity" gives "Battle". A path with no '/' gives an index of
            // -1, and the whole string is used.
            return path.Substring(path.LastIndexOf('/') + 1).Replace(".unity", "");
        }

        #endregion

        #region Asset

        // 根据路径加载资源返回相应组件, 如果存在相同名称不同类型组件则返回第一个
        // 具体使用需要限制类型
        public static async Task<T> LoadAssetAsync<T>(string keyPath, string packageName = kDefaultPackageName)
            where T : Object
        {
            // The empty check runs after normalization because ValidKeyPath passes null or empty
            // input through unchanged.
            keyPath = ValidKeyPath(keyPath);
            if (string.IsNullOrEmpty(keyPath)) return default;
            // A hit in the active scene's cache or in any other owner's cache returns without
            // touching YooAsset.
            if (TryGetAsset(keyPath, out T cacheObj)) return cacheObj;
            var package = PackageSync(packageName);
            AssetOperationHandle handle;
            // For component types the asset is loaded as a GameObject and T is taken with
            // GetComponent. If that gives nothing, T is requested from the handle directly.
            if (typeof(Component).IsAssignableFrom(typeof(T)))
            {
                handle = package.LoadAssetAsync<GameObject>(keyPath);
                await handle.Task;
                var gameObj = handle.GetAssetObject<GameObject>();
                if (gameObj)
                {
                    cacheObj = gameObj.GetComponent<T>();
                }

                if (cacheObj == null)
                {
                    cacheObj = handle.GetAssetObject<T>();
                }
            }
            else
            {
                handle = package.LoadAssetAsync<T>(keyPath);
                await handle.Task;
                cacheObj = handle.GetAssetObject<T>();
            }

            // The result is stored under the active scene's owner even when it is null.
            // TryGetAsset treats a null entry as a miss, so the next call loads again.
            return AddAsset(keyPath, cacheObj);
        }

        // 根据路径加载资源返回相应组件, 如果存在相同名称不同类型组件则返回第一个
        // 具体使用需要限制类型
        public static T LoadAssetSync<T>(string keyPath, string packageName = kDefaultPackageName) where T : Object
        {
            keyPath = ValidKeyPath(keyPath);
            if (string.IsNullOrEmpty(keyPath)) return default;
            // Same flow as LoadAssetAsync, but it uses YooAsset's blocking loads.
            if (TryGetAsset(keyPath, out T cacheObj))
            {
                return cacheObj;
            }

            var package = PackageSync(packageName);
            if (typeof(Component).IsAssignableFrom(typeof(T)))
            {
                var handle = package.LoadAssetSync<GameObject>(keyPath);
                var gameObj = handle.GetAssetObject<GameObject>();
                if (gameObj)
                {
                    cacheObj = gameObj.GetComponent<T>();
                }

                if (cacheObj == null)
                {
                    cacheObj = handle.GetAssetObject<T>();
                }
            }
            else
            {
                var handle = package.LoadAssetSync<T>(keyPath);
                cacheObj = handle.GetAssetObject<T>();
            }

            return AddAsset(keyPath, cacheObj);
        }

        public static T LoadAsset<T>(string keyPath, string packageName = kDefaultPackageName) where T : Object => LoadAssetSync<T>(keyPath, packageName);

        /// <summary>
        /// Sub-asset loads skip the cache and open a new handle on every call. The result is the
        /// sub-asset whose name matches name, or null.
        /// </summary>
        public static T LoadSubAssetsSync<T>(string keyPath, string name, string packageName = kDefaultPackageName)
            where T : Object
        {
            keyPath = ValidKeyPath(keyPath);
            if (string.IsNullOrEmpty(keyPath)) return default;
            var package = PackageSync(packageName);
            var handle = package.LoadSubAssetsSync<T>(keyPath);
            return handle.GetSubAssetObject<T>(name);
        }

        public static async Task<T> LoadSubAssetsAsync<T>(string keyPath, string name,
            string packageName = kDefaultPackageName)
            where T : Object
        {
            keyPath = ValidKeyPath(keyPath);
            if (string.IsNullOrEmpty(keyPath)) return default;
            var package = PackageSync(packageName);
            var handle = package.LoadSubAssetsAsync<T>(keyPath);
            await handle.Task;
            return handle.GetSubAssetObject<T>(name);
        }

        public static async Task<T[]> LoadAllAssetsAsync<T>(string keyPath, string packageName = kDefaultPackageName)
            where T : Object
        {
            keyPath = ValidKeyPath(keyPath);
            if (string.IsNullOrEmpty(keyPath)) return null;
            // Only the non-component branch below writes to the cache, so in practice only those
            // arrays are found here.
            if (TryGetAssets(keyPath, out T[] cacheObjs)) return cacheObjs;
            var package = PackageSync(packageName);
            var handle = package.LoadAllAssetsSync<T>(keyPath);
            await handle.Task;
            // For component types, each object is used as T when it is one; otherwise T is taken
            // from its GameObject, and null is used if it is missing. That array is returned
            // without being cached.
            if (typeof(Component).IsAssignableFrom(typeof(T)))
                return handle.AllAssetObjects.Select(t => t as T ?? (t as GameObject)?.GetComponent<T>()).ToArray();
            else
            {
                // Objects that are not T become null entries, so the array keeps the same length
                // and order as the loaded objects.
                cacheObjs = handle.AllAssetObjects.Select(t => t as T).ToArray();
                return AddAssets(keyPath, cacheObjs);
            }
        }

        public static T[] LoadAllAssetsSync<T>(string keyPath, string packageName = kDefaultPackageName)
            where T : Object
        {
            keyPath = ValidKeyPath(keyPath);
            if (string.IsNullOrEmpty(keyPath)) return null;
            if (TryGetAssets(keyPath, out T[] cacheObjs)) return cacheObjs;
            var package = PackageSync(packageName);
            var handle = package.LoadAllAssetsSync<T>(keyPath);
            if (typeof(Component).IsAssignableFrom(typeof(T)))
                return handle.AllAssetObjects.Select(t => t as T ?? (t as GameObject)?.GetComponent<T>()).ToArray();
            else
            {
                cacheObjs = handle.AllAssetObjects.Select(t => t as T).ToArray();
                return AddAssets(keyPath, cacheObjs);
            }
        }

        /// <summary>
        /// Asks YooAsset to release assets in the package that are no longer in use. ProgressHandle
        /// calls this after a scene load finishes.
        /// </summary>
        public static void UnloadAssets(string packageName = kDefaultPackageName)
        {
            PackageSync(packageName).UnloadUnusedAssets();
        }

        #endregion

        #region Cache

        /// <summary>
        /// Maps paths to object arrays, and single-asset loads store one-element arrays. wakeKeys
        /// records paths this owner found in another owner's cache. While willUnload is set, both
        /// getters return null for every key.
        /// </summary>
        private class AssetsCache
        {
            public string owner;
            public readonly HashSet<string> wakeKeys = new HashSet<string>();
            public readonly Dictionary<string, object[]> assets = new Dictionary<string, object[]>();
            public bool willUnload;

            public T TryGetAsset<T>(string key) where T : class
            {
                if (willUnload) return null;
                // Uses the first stored element cast to T, and gives null when the key is missing
                // or the type does not match.
                return assets.TryGetValue(key, out var values) ? values.FirstOrDefault() as T : null;
            }

            public T[] TryGetAssets<T>(string key) where T : class
            {
                if (willUnload) return null;
                // OfType drops nulls and other types, so the result can be shorter than what is
                // stored. A present key always gives an array, though it can be empty, and that
                // empty array still counts as a hit.
                return assets.TryGetValue(key, out var values) ? values.OfType<T>().ToArray() : null;
            }
        }

        /// <summary>
        /// Checks the owner's cache first; owner defaults to the active scene's name. It then
        /// checks the first cache of any owner that holds the key. On a shared hit, the owner's
        /// cache is created if needed and the key is added to wakeKeys, but the asset itself is not
        /// copied into that owner's assets.
        /// </summary>
        public static bool TryGetAsset<T>(string keyPath, out T cacheObj, string owner = null) where T : Object
        {
            owner ??= defaultOwner;
            var cache = AssetsCaches.FirstOrDefault(t => t.owner == owner);
            cacheObj = cache?.TryGetAsset<T>(keyPath);
            if (cacheObj == null)
            {
                // Only the first cache containing the key is asked. If it has willUnload set or
                // holds another type, later caches are not tried.
                var sharedCache = AssetsCaches.FirstOrDefault(t => t.assets.ContainsKey(keyPath));
                cacheObj = sharedCache?.TryGetAsset<T>(keyPath);
                if (cacheObj != null)
                {
                    if (cache == null)
                    {
                        cache = new AssetsCache
                        {
                            owner = owner
                        };
                        AssetsCaches.Add(cache);
                    }

                    cache.wakeKeys.Add(keyPath);
                }
            }

            return cacheObj != null;
        }

        /// <summary>
        /// Same two-step lookup as TryGetAsset, but for the array entries.
        /// </summary>
        public static bool TryGetAssets<T>(string keyPath, out T[] cacheObjs, string owner = null) where T : Object
        {
            owner ??= defaultOwner;
            var cache = AssetsCaches.FirstOrDefault(t => t.owner == owner);
            cacheObjs = cache?.TryGetAssets<T>(keyPath);
            if (cacheObjs == null)
            {
                var sharedCache = AssetsCaches.FirstOrDefault(t => t.assets.ContainsKey(keyPath));
                cacheObjs = sharedCache?.TryGetAssets<T>(keyPath);
                if (cacheObjs != null)
                {
                    if (cache == null)
                    {
                        cache = new AssetsCache
                        {
                            owner = owner
                        };
                        AssetsCaches.Add(cache);
                    }

                    cache.wakeKeys.Add(keyPath);
                }
            }

            return cacheObjs != null;
        }

        /// <summary>
        /// Stores the object under the owner's cache, creating that cache if needed, and replaces
        /// any earlier entry for the same path. It returns the object so loaders can cache and
        /// return in one step.
        /// </summary>
        public static T AddAsset<T>(string keyPath, T cacheObj, string owner = null) where T : Object
        {
            owner ??= defaultOwner;
            var cache = AssetsCaches.FirstOrDefault(t => t.owner.Equals(owner));
            if (cache == null)
            {
                cache = new AssetsCache
                {
                    owner = owner
                };
                AssetsCaches.Add(cache);
            }

            cache.assets[keyPath] = new object[] { cacheObj };
            return cacheObj;
        }

        public static T[] AddAssets<T>(string keyPath, T[] cacheObj, string owner = null) where T : Object
        {
            owner ??= defaultOwner;
            var cache = AssetsCaches.FirstOrDefault(t => t.owner.Equals(owner));
            if (cache == null)
            {
                cache = new AssetsCache
                {
                    owner = owner
                };
                AssetsCaches.Add(cache);
            }

            // The array reference itself is stored, so later changes to its elements also show up
            // in the cache.
            cache.assets[keyPath] = cacheObj;
            return cacheObj;
        }

        #endregion
    }

    /// <summary>
    /// Adapts a YooAsset scene handle to IProgressHandle, giving callers progress, a task, release
    /// of a suspended load and a completion event.
    /// </summary>
    public class ProgressHandle : IProgressHandle
    {
        public event Action<IProgressHandle> completed
        {
            add
            {
                // If the load has already finished, the handler runs immediately and is not
                // stored. Otherwise it waits for OnCompleted.
                if (_loadHandle.IsDone)
                {
                    value.Invoke(this);
                    return;
                }

                _completeCallback += value;
            }
            remove => _completeCallback -= value;
        }

        public float progress => _loadHandle.Progress;

        public bool allowSceneActivation
        {
            set
            {
                // Setting false does nothing; only true releases a suspended load.
                if (value)
                    _loadHandle.UnSuspend();
            }
        }

        public Task task => _loadHandle.Task;

        private readonly AsyncOperation _unloadHandle;
        private readonly SceneOperationHandle _loadHandle;
        private Action<IProgressHandle> _completeCallback;

        public ProgressHandle(SceneOperationHandle handle)
        {
            _loadHandle = handle;
            _loadHandle.Completed += OnCompleted;
        }

        public ProgressHandle(AsyncOperation unloadHandle, SceneOperationHandle handle)
        {
            _unloadHandle = unloadHandle;
            _loadHandle = handle;
        }

        /// <summary>
        /// Frees unused assets in the default package first, then calls the waiting handlers once
        /// and clears them so they cannot fire again.
        /// </summary>
        private void OnCompleted(SceneOperationHandle sceneOperationHandle)
        {
            AssetsLoader.UnloadAssets();
            if (_completeCallback == null) return;
            _completeCallback(this);
            _completeCallback = null;
        }
    }
}

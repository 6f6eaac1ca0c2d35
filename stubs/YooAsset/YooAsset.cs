// Stand-in for YooAsset 1.x (tuyoogame): packages map locations to what UnityEngine.Engine holds -
// registered assets, data files under the repo's Assets/ folder (TextAsset), placeholders for art - and
// load scenes through SceneManager (registered scenes). Asset loads finish at once; a scene load finishes
// when SceneManager's operation does (suspendLoad holds it until UnSuspend). InitializeSync is the
// studio's synchronous form of InitializeAsync.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace YooAsset
{
    public enum EOperationStatus { None, Processing, Succeed, Failed }

    public abstract class InitializeParameters { }
    public class OfflinePlayModeParameters : InitializeParameters { }

    public abstract class AsyncOperationBase
    {
        public EOperationStatus Status { get; protected set; } = EOperationStatus.Succeed;
        public string Error { get; protected set; }
        public bool IsDone => Status == EOperationStatus.Succeed || Status == EOperationStatus.Failed;
        public float Progress => IsDone ? 1f : 0f;
        public Task Task => Task.CompletedTask;
    }

    public sealed class InitializationOperation : AsyncOperationBase { }

    public abstract class OperationHandleBase
    {
        public string Location { get; internal set; }
        public EOperationStatus Status { get; internal set; } = EOperationStatus.Succeed;
        public string LastError { get; internal set; }
        /// <summary>
        /// IsValid stays true and Release does nothing, so handles keep no reference count. In
        /// YooAsset, Release frees the handle's reference and IsValid then turns false.
        /// </summary>
        public bool IsValid => true;
        public bool IsDone => Status == EOperationStatus.Succeed || Status == EOperationStatus.Failed;
        public virtual Task Task => Task.CompletedTask;
        public void Release() { }
    }

    public sealed class AssetOperationHandle : OperationHandleBase
    {
        public UnityEngine.Object AssetObject { get; internal set; }
        public T GetAssetObject<T>() where T : UnityEngine.Object => AssetObject as T;
    }

    public sealed class SubAssetsOperationHandle : OperationHandleBase
    {
        internal Type type;

        /// <summary>The sub-asset registered as "location/name" (a placeholder for art that is not).</summary>
        public T GetSubAssetObject<T>(string assetName) where T : UnityEngine.Object
            => Engine.LoadAsset(Location + "/" + assetName, typeof(T)) as T;
    }

    public sealed class AllAssetsOperationHandle : OperationHandleBase
    {
        public UnityEngine.Object[] AllAssetObjects { get; internal set; } = new UnityEngine.Object[0];
    }

    public sealed class SceneOperationHandle : OperationHandleBase
    {
        readonly AsyncOperation op;
        readonly TaskCompletionSource<bool> done = new TaskCompletionSource<bool>();
        Action<SceneOperationHandle> completed;

        internal SceneOperationHandle(string location, AsyncOperation op)
        {
            Location = location;
            this.op = op;
            if (op == null)
            {
                Status = EOperationStatus.Failed;
                LastError = $"Scene not found: {location}";
                Debug.LogWarning($"[YooAsset] {LastError}");
                done.TrySetResult(false);
                return;
            }
            Status = EOperationStatus.Processing;
            op.completed += _ =>
            {
                Status = EOperationStatus.Succeed;
                done.TrySetResult(true);
                var c = completed; completed = null;
                c?.Invoke(this);
            };
        }

        public override Task Task => done.Task;
        public float Progress => op == null ? 1f : op.progress;

        public event Action<SceneOperationHandle> Completed
        {
            add { if (IsDone) value?.Invoke(this); else completed += value; }
            remove { completed -= value; }
        }

        /// <summary>Lets a load started with suspendLoad finish.</summary>
        public bool UnSuspend()
        {
            if (op != null) op.allowSceneActivation = true;
            return true;
        }
    }

    public class ResourcePackage
    {
        public string PackageName { get; }

        internal ResourcePackage(string name) { PackageName = name; }

        /// <summary>
        /// The parameters are ignored and the operation comes back already Succeed. YooAsset uses
        /// them to set up the play mode, and that set-up can fail.
        /// </summary>
        public InitializationOperation InitializeAsync(InitializeParameters parameters)
        {
            return new InitializationOperation();
        }

        public InitializationOperation InitializeSync(InitializeParameters parameters) => InitializeAsync(parameters);

        /// <summary>True for a registered asset or scene, or a data file under Assets/.</summary>
        public bool CheckLocationValid(string location)
        {
            if (string.IsNullOrEmpty(location)) return false;
            if (Engine.FindRegisteredScene(location) >= 0) return true;
            return Engine.LoadAsset(location, typeof(UnityEngine.Object)) != null;
        }

        static AssetOperationHandle Load(string location, Type type)
        {
            var asset = Engine.LoadAsset(location, type);
            return new AssetOperationHandle
            {
                Location = location, AssetObject = asset,
                Status = asset != null ? EOperationStatus.Succeed : EOperationStatus.Failed,
                LastError = asset != null ? null : $"Asset not found: {location}",
            };
        }

        public AssetOperationHandle LoadAssetSync<TObject>(string location) where TObject : UnityEngine.Object => Load(location, typeof(TObject));
        public AssetOperationHandle LoadAssetAsync<TObject>(string location) where TObject : UnityEngine.Object => Load(location, typeof(TObject));

        /// <summary>
        /// The handle is Succeed whether or not the location exists. YooAsset fails the handle for
        /// an unknown location.
        /// </summary>
        public SubAssetsOperationHandle LoadSubAssetsSync<TObject>(string location) where TObject : UnityEngine.Object
            => new SubAssetsOperationHandle { Location = location, type = typeof(TObject) };
        public SubAssetsOperationHandle LoadSubAssetsAsync<TObject>(string location) where TObject : UnityEngine.Object
            => new SubAssetsOperationHandle { Location = location, type = typeof(TObject) };

        /// <summary>The assets of the location's bundle: here the one asset found there.</summary>
        public AllAssetsOperationHandle LoadAllAssetsSync<TObject>(string location) where TObject : UnityEngine.Object
        {
            var asset = Engine.LoadAsset(location, typeof(TObject));
            return new AllAssetsOperationHandle
            {
                Location = location,
                AllAssetObjects = asset != null ? new[] { asset } : new UnityEngine.Object[0],
                Status = asset != null ? EOperationStatus.Succeed : EOperationStatus.Failed,
            };
        }

        /// <summary>
        /// priority is ignored here, while YooAsset passes it on to the scene load.
        /// </summary>
        public SceneOperationHandle LoadSceneAsync(string location, LoadSceneMode sceneMode = LoadSceneMode.Single, bool suspendLoad = false, int priority = 100)
        {
            AsyncOperation op = Engine.FindRegisteredScene(location) >= 0 ? SceneManager.LoadSceneAsync(location, sceneMode) : null;
            if (op != null && suspendLoad) op.allowSceneActivation = false;
            return new SceneOperationHandle(location, op);
        }

        /// <summary>
        /// Does nothing here, while YooAsset unloads bundles that are no longer referenced.
        /// </summary>
        public void UnloadUnusedAssets() { }
    }

    public static class YooAssets
    {
        static readonly Dictionary<string, ResourcePackage> packages = new Dictionary<string, ResourcePackage>();
        static ResourcePackage defaultPackage;

        public static bool Initialized { get; private set; }

        public static void Initialize() { Initialized = true; }

        /// <summary>
        /// Works without a prior Initialize call, unlike YooAsset, which throws when it is not
        /// initialized.
        /// </summary>
        public static ResourcePackage CreatePackage(string packageName)
        {
            if (packages.ContainsKey(packageName)) throw new Exception($"Package {packageName} already existed !");
            var p = new ResourcePackage(packageName);
            packages[packageName] = p;
            return p;
        }

        public static ResourcePackage GetPackage(string packageName)
        {
            if (packages.TryGetValue(packageName, out var p)) return p;
            Debug.LogError($"Not found package : {packageName}");
            return null;
        }

        public static ResourcePackage TryGetPackage(string packageName) => packages.TryGetValue(packageName, out var p) ? p : null;
        public static bool HasPackage(string packageName) => packages.ContainsKey(packageName);
        public static void SetDefaultPackage(ResourcePackage package) { defaultPackage = package; }
    }
}

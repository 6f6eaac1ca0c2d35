/*
 * Boots the hot-update stage: Main finds the scene object BuiltinEntry and runs Load as a
 * coroutine on its MonoBehaviour. Load first gives HybridCLR supplementary metadata for the common
 * AOT list and the platform-filtered SDK list. On mobile it then loads the extra assemblies and
 * runs a static initializer from each. Only after that does it start AssetsLoader. Each step waits
 * for the one before it, and a failed download is logged and skipped rather than ending the
 * sequence.
 */
using System.Collections;
using System.Collections.Generic;
using HybridCLR;
using Builtin.Common;
using Framework;
using UnityEngine;
using CoreSDK;
using Framework.Resource;
using RuntimeApi = HybridCLR.RuntimeApi;

public class HotfixEntry
{
    public static void Main(string from)
    {   
        Debug.Log($"[HotUpdateEntry Main] Hello, HybridCLR from {from}");
        // This needs an active object named BuiltinEntry that has a MonoBehaviour. Unity stops the
        // coroutine if that object is disabled or destroyed before loading ends.
        GameObject.Find("BuiltinEntry").gameObject.GetComponent<MonoBehaviour>().StartCoroutine(Load());
    }
    
    private static IEnumerator Load()
    {
        yield return LoadMetadataForAOTAssemblies();
        if (Application.isMobilePlatform)
        {
            yield return LoadMetadataForExtendHotfixAssembles();
        }
        Run();
    }
    
    private static void Run()
    {
        // Converts the integer setting in Constants to a HotfixMode and starts the asset loader
        // with it.
        AssetsLoader.InitializeThenPatch((HotfixMode)Constants.resHotfixMode);
    }
    
    private static readonly List<string> AOTCommonAssemblyNames = new()
    {
        "mscorlib",
        "System",
        "Sirenix.Serialization",
        "Assembly-CSharp-firstpass",
        "System.Core",
        "UniTask",
        "UniRx",
        "Newtonsoft.Json",
        "UnityEngine.CoreModule",
        "UnityEngine.JSONSerializeModule",
        "Builtin.Common",
    };

    private static readonly List<string> AOTSDKAssemblyNames = new()
    {
        "com.braronia.service.core.Runtime",
        "com.braronia.services.accounts.Runtime",
        "com.braronia.sdk.wrapper.tradplusgoogleplay.Runtime",
        "com.braronia.sdk.wrapper.unityiap.Runtime",
        "com.braronia.corekit.Runtime",
    };

    private static readonly string[] ExtendHotfixAssembles = new string[]
    {
        "Sirenix.Serialization.AOTGenerated"
    };
    

    private static IEnumerator LoadMetadataForExtendHotfixAssembles()
    {
        foreach (var aotDllName in ExtendHotfixAssembles)
        {
            // Waits one frame before each load, which spreads the work across frames.
            yield return null;
            yield return LoadAssembly(aotDllName);
        }
    }

    private static IEnumerator LoadAssembly(string dllName)
    {
        var fullDllPath = PathHelper.GetScriptLatestPath(dllName);
        if (string.IsNullOrEmpty(fullDllPath))
        {
            yield break;
        }
        var request = UnityEngine.Networking.UnityWebRequest.Get(PathHelper.PathToUrl(fullDllPath));
        yield return request.SendWebRequest();
        if (!request.isDone)
        {
            yield break;
        }
        
        if (request.error!=null)
        {
            Debug.LogError($"LoadAssembly {dllName} error:{request.error}");
            yield break;
        }
        var assembly= System.Reflection.Assembly.Load(request.downloadHandler.data);
        // The type name does not depend on dllName, so each assembly loaded through this overload
        // must define this type; otherwise type is null and the next line throws.
        var type = assembly.GetType("Sirenix.Serialization.AOTGenerated.PreventCodeStrippingViaReferences");
        // TypeInitializer is the type's static constructor, or null if it has none; invoking it
        // runs that constructor's body.
        var constructor= type.TypeInitializer;
        if (constructor!=null)
        {
            constructor.Invoke(null, null);
        }
        Debug.Log(type.FullName);
    }
    private static IEnumerator LoadMetadataForAOTAssemblies()
    {
        /// 注意，补充元数据是给AOT dll补充元数据，而不是给热更新dll补充元数据。
        /// 热更新dll不缺元数据，不需要补充，如果调用LoadMetadataForAOTAssembly会返回错误
        foreach (var aotDllName in AOTCommonAssemblyNames)
        {
            yield return LoadAssembly(aotDllName, HomologousImageMode.SuperSet);
        }

        // The removals edit the shared static list, so they last for the whole process; a later
        // call finds the name already gone and Remove just returns false.
        if (SdkManager.IsiOS())
        {
            AOTSDKAssemblyNames.Remove("com.braronia.sdk.wrapper.tradplusgoogleplay.Runtime");
        }
        if (!SdkManager.IsiOS())
        {
            AOTSDKAssemblyNames.Remove("com.braronia.sdk.wrapper.unityiap.Runtime");
        }
        foreach (var aotDllName in AOTSDKAssemblyNames)
        {
            yield return LoadAssembly(aotDllName, HomologousImageMode.SuperSet);
        }
    }

    private static IEnumerator LoadAssembly(string dllName, HomologousImageMode mode)
    {
        var fullDllPath = PathHelper.GetScriptLatestPath(dllName);
        Debug.Log($"LoadAssembly {dllName} path:{fullDllPath}");
        if (string.IsNullOrEmpty(fullDllPath))
        {
            yield break;
        }
        var request = UnityEngine.Networking.UnityWebRequest.Get(PathHelper.PathToUrl(fullDllPath));
        yield return request.SendWebRequest();
        if (!request.isDone)
        {
            yield break;
        }
        // There is one retry from Constants.localLoadUrl: for dllName System the path becomes
        // Path.Combine(localLoadUrl, "System." plus hotfixScriptSuffix). Only a second error is
        // logged.
        if (request.error!=null)
        {
            fullDllPath = System.IO.Path.Combine(Constants.localLoadUrl, $"{dllName}.{Constants.hotfixScriptSuffix}");
            request = UnityEngine.Networking.UnityWebRequest.Get(PathHelper.PathToUrl(fullDllPath));
            yield return request.SendWebRequest();
            if (!request.isDone)
            {
                yield break;
            }
            if (request.error!=null)
            {
                Debug.LogError($"LoadAssembly {dllName} error:{request.error}");
                yield break;
            }
        }
        
        // 加载assembly对应的dll，会自动为它hook。一旦aot泛型函数的native函数不存在，用解释器版本代码
        LoadImageErrorCode err = RuntimeApi.LoadMetadataForAOTAssembly(request.downloadHandler.data, mode);
        // The result code is only logged; a failed load does not stop the remaining ones.
        Debug.Log($"LoadMetadataForAOTAssembly:{dllName}. mode:{mode} ret:{err}");
    }

}

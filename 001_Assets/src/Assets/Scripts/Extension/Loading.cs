using System;
using Framework.Resource;
using Builtin.Log;
using Builtin.Sdk;
using Builtin.Sdk.AntiCheating;
using Writable.SaveAndLoad;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class Loading : BaseMonoBehaviour
{
    private const string kLoadPath = "Assets/Prefabs/Others/Loading.prefab";

    private static Loading _loading;

    private static Loading loading
    {
        get
        {
            if (_loading != null) return _loading;
            
            var wrapper = AssetsLoader.LoadAssetSync<Loading>(kLoadPath, "DefaultPackage");
            if (wrapper == null)
            {
                Debug.LogError("Loading prefab not found.");
                return null;
            }
            
            var canvas = Builtin.Common.UI.SingletonCanvas.Get(Builtin.Common.UI.SingletonCanvas.CanvasType.Overlay);
            if (canvas == null)
            {
                Debug.LogError("Loading canvas not found.");
                return null;
            }

            _loading = Instantiate(wrapper, canvas.transform);

            return _loading;
        }
    }

    private float _time;

    public static bool isAnnouncement;
    public static bool isFetchPlayer;
    public static bool isForceSavePlayer;

    private static float requestTime;
    private static float requestDoneTime;
    private static bool requested;

    private static bool manualControl;

    private static bool IsHideLoadingMode()
    {
        return ValueDebug.clientServer;
    }

    public static void Show()
    {
        manualControl = true;
        loading.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        manualControl = false;
        loading.gameObject.SetActive(false);
    }

    public static bool IsShow()
    {
        return loading.gameObject.activeSelf;
    }

    public static void ShowByRequest(float hideTime = 3f)
    {
        requestTime = Time.realtimeSinceStartup;
        requested = true;
        loading._time = hideTime;

        // 是否隐藏loading界面
        if (IsHideLoadingMode()) return;

        loading.gameObject.SetActive(true);
    }

    public static void HideByRequest()
    {
        if (requested)
        {
            if (isAnnouncement)
            {
                isAnnouncement = false;
                return;
            }

            var cost = (int)((Time.realtimeSinceStartup - requestTime) * 1000);
            if (isFetchPlayer)
            {
                Debugger.Info("FetchPlayer time: " + cost + "ms");
                isFetchPlayer = false;
            }
            else if (isForceSavePlayer)
            {
                Debugger.Info("ForceSave time: " + cost + "ms");
                isForceSavePlayer = false;
            }
            else
            {
                Debugger.Info("Operate time: " + cost + "ms");
                AnalyzeManager.RequestServer(cost);
            }
            
            requested = false;
        }
        
        if (manualControl) return;
        
        loading.gameObject.SetActive(false);

#if UNITY_IOS
        // 解决RT为UI时ios上第一次不会被渲染的问题
        InitRTCamera();
#endif
    }

#if UNITY_IOS
    private static void InitRTCamera()
    {
        var camera = CustomSceneManager.Instance.GetSceneRTCamera();
        camera.enabled = false;
        camera.enabled = true;
    }
#endif

    private void Update()
    {
        if (GameManager.Instance && GameManager.Instance.SceneManager_TD &&
            !GameManager.Instance.SceneManager_TD.bGameOver)
        {
            HideByRequest();
            return;
        }

        if (_time <= 0) return;
        _time -= Time.deltaTime;
        if (_time <= 0)
        {
            HideByRequest();
        }
    }
}

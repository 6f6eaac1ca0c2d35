/*
 * Loads one SyncTips instance from a prefab on first use, parents it under the top singleton
 * canvas and caches it; the static Show and Hide methods toggle that one object.
 */
using Builtin.Common.UI;
using Framework.Resource;
using UnityEngine;
using Object = UnityEngine.Object;

public class SyncTips : BaseMonoBehaviour
{
    private const string kLoadPath = "Assets/Prefabs/Others/SyncTips.prefab";

    private static SyncTips _syncTips;
  
    private static bool _manualControl;

    private static SyncTips syncTips
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed instance as null, so a
            // destroyed one is loaded and instantiated again.
            if (_syncTips != null) return _syncTips;

            var wrapper = AssetsLoader.LoadAssetSync<SyncTips>(kLoadPath, "DefaultPackage");
            if (wrapper == null)
            {
                Debug.LogError("Loading prefab not found.");
                // On a missing prefab or canvas nothing is cached, so the next access tries again.
                return null;
            }

            var canvas = SingletonCanvas.Get(SingletonCanvas.CanvasType.Top);
            if (canvas == null)
            {
                Debug.LogError("Loading canvas not found.");
                return null;
            }

            _syncTips = Instantiate(wrapper, canvas.transform);

            return _syncTips;
        }
    }

    public static void Show()
    {
        _manualControl = true;
        syncTips.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        _manualControl = false;
        syncTips.gameObject.SetActive(false);
    }
    
}

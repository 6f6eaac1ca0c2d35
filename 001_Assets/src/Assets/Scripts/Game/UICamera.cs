/*
 * Gives other scripts the camera that draws the UI. The camera registers itself on Awake, and
 * otherwise the getter searches for it lazily.
 */
using UnityEngine;

/// <summary>
/// 渲染界面的相机：挂在它身上，其他脚本通过 UICamera.thisCamera 做 UI 与屏幕坐标换算
/// </summary>
[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    private static Camera _thisCamera;

    public static Camera thisCamera
    {
        get
        {
            if (!_thisCamera)
            {
                var uiCamera = FindObjectOfType<UICamera>();
                // The fallback order is any UICamera in the scene, then GameManager's UI camera.
                // If neither is found, Camera.main is returned without caching.
                _thisCamera = uiCamera ? uiCamera.GetComponent<Camera>() : GameManager.Instance ? GameManager.Instance.UICamera : null;
            }
            return _thisCamera ? _thisCamera : Camera.main;
        }
    }

    private void Awake()
    {
        _thisCamera = GetComponent<Camera>();
    }
}

/*
 * Keeps a child camera in step with this camera every frame, but limits it to the "Shadow" layer.
 * It renders into a quarter-resolution texture that shaders read as _ScreenSpaceEntityShadowRT.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EntityShadowCamera : MonoBehaviour
{
    public Camera shadowCamera;
    [Tooltip("Layer to render in low resolution")]
    public LayerMask targetLayers;
    public RenderTexture renderTexture;

    private Camera _mCamera;
    private int _rtId = Shader.PropertyToID("_ScreenSpaceEntityShadowRT");
    private void Awake()
    {
        _mCamera = GetComponent<Camera>();
        _mCamera.depthTextureMode |= DepthTextureMode.Depth;

        // This overwrites any mask set in the inspector.
        targetLayers = LayerMask.GetMask("Shadow");
        if (shadowCamera == null)
        {
            shadowCamera = (new GameObject("ShadowCamera", typeof(Camera))).GetComponent<Camera>();
            shadowCamera.transform.parent = transform;
        }
    }

    private void Start()
    {
        if (renderTexture == null)
        {
            // A single-channel R8 target is used where the platform supports it, and RGB565
            // otherwise. Both are Screen / 4 in each dimension, for example 480x270 at 1920x1080.
            if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.R8))
            {
                renderTexture = new RenderTexture(Screen.width / 4, Screen.height / 4, 0, RenderTextureFormat.R8);
            }
            else
            {
                renderTexture = new RenderTexture(Screen.width / 4, Screen.height / 4, 0, RenderTextureFormat.RGB565);
            }
        }
        Shader.SetGlobalTexture(_rtId, renderTexture);
    }

    void EnforceCamera()
    {
        // CopyFrom also copies the main camera's culling mask, target and background. The three
        // lines after it must come after the copy, or those values would be overwritten.
        shadowCamera.CopyFrom(_mCamera);
        shadowCamera.cullingMask = targetLayers;
        shadowCamera.targetTexture = renderTexture;
        shadowCamera.backgroundColor = new Color(1, 1, 1, 0f);
    }

    private void Update()
    {
        EnforceCamera();
    }
}

/*
 * Renders the "Shadow" layer through a second, child camera into a quarter-resolution texture. It
 * shows that texture as a faint black full-screen RawImage behind the UI canvas's other children.
 * Awake creates the child camera when none is assigned. Start gets a texture when none is assigned
 * and records ownership, so OnDestroy releases only a texture it got. Each Update copies the main
 * camera onto the child camera and then sets its mask and target. It also creates the image once
 * the canvas exists.
 */
using Ball;
using GameLogic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

[RequireComponent(typeof(Camera))]
public class OffScreenParticleCamera : MonoBehaviour
{

    private Camera _mCamera;

    public Camera particleCamera;

    [Tooltip("Layer to render in low resolution")]
    public LayerMask targetLayers;

    public RenderTexture renderTexture;
    
    void Awake()
    {
        _mCamera = GetComponent<Camera>();
        _mCamera.depthTextureMode |= DepthTextureMode.Depth;
        // The mask is always set to the "Shadow" layer here, so a value set in the inspector does
        // not survive Awake.
        targetLayers = LayerMask.GetMask("Shadow");

        if (particleCamera == null)
        {
            GameObject go = new GameObject("ParticleCam", typeof(Camera));
            particleCamera = go.GetComponent<Camera>();
            particleCamera.transform.parent = transform;
        }
        
    }

    private bool _ownsRenderTexture;

    private void Start()
    {
        if (renderTexture == null)
        {
            // For example, 1920×1080 gives a 480×270 texture with no depth buffer.
            renderTexture = RenderTexture.GetTemporary(Screen.width / 4, Screen.height / 4, 0, RenderTextureFormat.ARGB32);
            _ownsRenderTexture = true;
        }
    }

    private void OnDestroy()
    {
        if (_ownsRenderTexture && renderTexture != null)
        {
            if (particleCamera != null && particleCamera.targetTexture == renderTexture)
            {
                particleCamera.targetTexture = null;
            }
            RenderTexture.ReleaseTemporary(renderTexture);
            renderTexture = null;
            _ownsRenderTexture = false;
        }
    }

    RawImage _shadow;
    private void CreateShadowOfWarImage()
    {
        if (DetailController.instance == null || DetailController.instance.uiCanvas == null)
        { 
            return; 
        }
            
        _shadow = new GameObject("CloudShadow").AddComponent<RawImage>();
        _shadow.raycastTarget = false;
        _shadow.transform.SetParent(DetailController.instance.uiCanvas.transform);
        _shadow.transform.SetAsFirstSibling();
        var rt = _shadow.rectTransform;
        rt.localPosition = Vector3.zero;
        rt.sizeDelta = Vector2.zero;
        rt.localScale = Vector3.one;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;

        _shadow.texture = renderTexture;
        // Alpha 55 of 255 (about 22%) shows the texture as a faint black shadow.
        _shadow.color = new Color32(0, 0, 0, 55);
    }
    
    void EnforceCamera()
    {
        // CopyFrom also copies the main camera's mask and target texture, so both have to be set
        // again after it.
        particleCamera.CopyFrom(_mCamera);
        particleCamera.cullingMask = targetLayers;
        particleCamera.targetTexture = renderTexture;
    }


    // Update is called once per frame
    private void Update()
    {
        EnforceCamera();

        // Tried every frame until DetailController and its canvas exist.
        if (_shadow == null)
        {
            CreateShadowOfWarImage();
        }
    }
}

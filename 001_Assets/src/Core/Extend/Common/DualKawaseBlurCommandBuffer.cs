/*
 * Makes a one-shot Dual Kawase blur of the main camera image into dualKawaseBlurRT and exposes it
 * to shaders as _DualKawaseBlurRT, with the blur offset as _BlurOffset. Callers keep the effect on
 * through Register and UnRegister, which count distinct GameObjects: the component is enabled
 * while the count is above zero. Enabling records the blur, shows a full-screen UI image, and
 * attaches the command buffer to the camera. Update detaches the buffer on the second frame after
 * that, so the texture keeps the captured blur instead of refreshing it.
 */
using Framework.Resource;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class DualKawaseBlurCommandBuffer : MonoBehaviour
{
    private const string kPROFILER_TAG = "X-DualKawaseBlur";

    private readonly string _cmdBufferName = "DualKawaseBlur";
    private int _rtId = Shader.PropertyToID("_DualKawaseBlurRT");
    internal static readonly int BlurOffset = Shader.PropertyToID("_BlurOffset");

    [Range(0f, 15f)]
    public float blurRadius = 2;
    [Range(1f, 10f)]
    public int iteration = 2;
    [Range(1f, 10f)]
    public int downSample = 4;

    /// <summary>
    /// Sixteen levels cover the iteration range of 1 to 10, since Render indexes the pyramid only
    /// up to iteration - 1.
    /// </summary>
    private int _maxPyramidSize = 16;
    private bool _init = false;
    public CameraEvent cameraEvent = CameraEvent.AfterForwardAlpha;
    private static string _prefabPath = "Assets/Prefabs/Res/Lands/lights/dualKawaseBlur.prefab";
    private static string _blurPrefabPath = "Assets/Prefabs/Res/Lands/effects/BlurImg.prefab";
    
    private static DualKawaseBlurCommandBuffer _instance;
    private CommandBuffer _commandBuffer;
    private struct Level { public int down; public int up; }
    private Level[] _pyramid;
    
    public Material material;
    private static GameObject _prefab;
    private static GameObject _blurPrefab;
    public Image blurImage;
    public RenderTexture dualKawaseBlurRT;
    private int _frameCount = 0;
    
    public Vector2 resolution = Vector2.zero;

    public static DualKawaseBlurCommandBuffer instance
    {
        get
        {
            //解决creatinanimation时_instance.enable禁用之后,Gameobject失活的情况
            if (_instance == null)
            {
                //尝试调取防止重复生成
                var t = Camera.main.GetComponent<DualKawaseBlurCommandBuffer>();
                if (t)
                    _instance = t;
                else
                    _instance = Camera.main.gameObject.AddComponent<DualKawaseBlurCommandBuffer>();
            }
            return _instance;
        }
    }

    //计数器
    private static int _refrenceNum = 0;
    
    //引用计数
    private static int RefrenceNum
    {
        set {
            _refrenceNum = value;
            if (Camera.main)
            {
                instance.enabled = (_refrenceNum > 0);
            }
        }
        get => _refrenceNum;
    }
    
    //注册列表
    private static readonly System.Collections.Generic.List<int> _registerList = new System.Collections.Generic.List<int>();

    /// <summary>
    /// Instance IDs in the list make registering the same GameObject twice count only once.
    /// UnRegister ignores objects that were never registered.
    /// </summary>
    public static void Register(GameObject go)
    {
        if (!go)
        {
            return;
        }
        
        var id = go.GetInstanceID();
        if (!_registerList.Contains(id))
        {
            _registerList.Add(id);
            RefrenceNum++;
        }
    }
    
    public static void UnRegister(GameObject go)
    {
        if (!go)
        {
            return;
        }
        
        var id = go.GetInstanceID();
        if (_registerList.Contains(id))
        {
            _registerList.Remove(id);
            RefrenceNum--;
        }
    }

    //获得commandBuffer(没有就new一个)
    public CommandBuffer commandBuffer
    {
        get
        {
            if (_commandBuffer == null)
            {
                _commandBuffer = new CommandBuffer()
                {
                    name = _cmdBufferName
                };
            }
            return _commandBuffer;
        }
    }

    public static GameObject prefab
    {
        get
        {
            if (!_prefab && !string.IsNullOrEmpty(_prefabPath))
            {
                _prefab = AssetsLoader.LoadAssetSync<GameObject>(_prefabPath, "DefaultPackage");
            }
            return _prefab;
        }
    }
    
    public static GameObject blurPrefab
    {
        get
        {
            if (!_blurPrefab && !string.IsNullOrEmpty(_blurPrefabPath))
            {
                _blurPrefab = AssetsLoader.LoadAssetSync<GameObject>(_blurPrefabPath, "DefaultPackage");
            }
            return _blurPrefab;
        }
    }

    /// <summary>
    /// On the first enable OnEnable has already run before this, and its Render call returned early
    /// because _init was false. The Render call here fills the buffer that OnEnable attached.
    /// Without an assigned material, one is taken from the MeshRenderer of an inactive instance of
    /// the prefab; if either is missing, setup stops before any blur is recorded.
    /// </summary>
    void Start()
    {
        _init = true;
        resolution = new Vector2(Screen.width, Screen.height);
        _pyramid = new Level[_maxPyramidSize];
        for (var i = 0; i < _maxPyramidSize; i++)
        {
            _pyramid[i] = new Level()
            {
                down = Shader.PropertyToID("_BlurMipDown" + i),
                up = Shader.PropertyToID("_BlurMipUp" + i)
            };
        }

        if (!material)
        {
            if (!prefab)
            {
                return;
            }
            GameObject tempGo = Instantiate(prefab);
            tempGo.SetActive(false);
            material = tempGo.GetComponent<MeshRenderer>().material;
            if (!material)
            {
                return;
            }
        }
        dualKawaseBlurRT = RenderTexture.GetTemporary((int)resolution.x / downSample, (int)resolution.y / downSample, 0);
        Render();
    }

    void CreateBlurImage()
    {
        if (blurImage)
        {
            blurImage.gameObject.SetActive(true);
            blurImage.rectTransform.rotation = Quaternion.identity;
        }
        
        // A new image is built only when none exists or the existing one has no parent.
        // SetAsFirstSibling puts it behind the other canvas children, and the 0..1 anchors with
        // zero sizeDelta stretch it over the whole canvas.
        if (!blurPrefab || (blurImage && blurImage.transform.parent))
        {
            return;
        }

        GameObject uiRoot = Instantiate(blurPrefab);
        uiRoot.SetActive(true);
        uiRoot.transform.SetParent(DetailController.instance.uiCanvas.transform);
        uiRoot.transform.SetAsFirstSibling();
        blurImage = uiRoot.GetComponent<Image>();
        RectTransform tmpRectTransform = (RectTransform) uiRoot.transform;
        tmpRectTransform.localPosition = Vector3.zero;
        tmpRectTransform.sizeDelta = Vector2.zero;
        tmpRectTransform.localScale = Vector3.one;
        tmpRectTransform.localRotation = Quaternion.identity;
        tmpRectTransform.anchorMin = Vector2.zero;
        tmpRectTransform.anchorMax = Vector2.one;
    }

    void OnEnable()
    {
        _frameCount = 0;
        Render();
        CreateBlurImage();
        Camera.main.AddCommandBuffer(cameraEvent, commandBuffer);
    }

    private void OnDisable()
    {
        if (blurImage)
        {
            blurImage.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        Shader.SetGlobalFloat(BlurOffset, blurRadius);
        Shader.SetGlobalTexture(_rtId, dualKawaseBlurRT);
        // Counting stops at 2, so the buffer is detached exactly once per enable, and OnEnable
        // resets the count.
        if (_frameCount < 2)
        {
            _frameCount++;
            if (_frameCount == 2)
            {
                Camera.main.RemoveCommandBuffer(cameraEvent, commandBuffer);
            }
        }
    }

    /// <summary>
    /// Frees the previous result texture and allocates one at the screen size divided by
    /// downSample, for example 1920x1080 / 4 = 480x270. It then rerecords the down chain with pass
    /// 0 and the up chain with pass 1.
    /// </summary>
    void Render()
    {
        if (!_init)
        {
            return;
        }
        
        if (dualKawaseBlurRT)
        {
            RenderTexture.ReleaseTemporary(dualKawaseBlurRT);
        }

        dualKawaseBlurRT = RenderTexture.GetTemporary((int)resolution.x / downSample, (int)resolution.y / downSample, 0);
        commandBuffer.Clear();
        commandBuffer.BeginSample(kPROFILER_TAG);

        Shader.SetGlobalFloat(BlurOffset, blurRadius);
        RenderTargetIdentifier lastRT = _pyramid[0].down;

        for (int i = 0; i < iteration; i++)
        {
            int mipDown = _pyramid[i].down;
            int mipUp = _pyramid[i].up;

            // Negative sizes are divisors of the camera pixel size, so level i is 1/(i+2) of the
            // camera image: half size for level 0, a third for level 1.
            commandBuffer.GetTemporaryRT(mipDown, -(i + 2), -(i + 2), 0);
            commandBuffer.GetTemporaryRT(mipUp, -(i + 2), -(i + 2), 0);

            if (i == 0)
            {
                commandBuffer.Blit(BuiltinRenderTextureType.CurrentActive, mipDown, material, 0);
            }
            else
            {
                commandBuffer.Blit(lastRT, mipDown, material, 0);
            }

            lastRT = mipDown;
        }

        // For iteration 2, the blur goes CurrentActive → down0 → down1, then down1 → up0 →
        // dualKawaseBlurRT. For iteration 1 the up loop is skipped and down0 goes straight to the
        // result.
        int tmpRT = _pyramid[iteration - 1].down;

        for (int i = iteration - 2; i >= 0; i--)
        {
            int mipUp = _pyramid[i].up;

            commandBuffer.Blit(tmpRT, mipUp, material, 1);
            tmpRT = mipUp;
        }
        commandBuffer.Blit(tmpRT, dualKawaseBlurRT, material, 1);

        for (int i = 0; i < iteration; i++)
        {
            // The level left in tmpRT after the up chain is skipped here.
            if (_pyramid[i].down != tmpRT)
            {
                commandBuffer.ReleaseTemporaryRT(_pyramid[i].down);
            }

            if (_pyramid[i].up != tmpRT)
            {
                commandBuffer.ReleaseTemporaryRT(_pyramid[i].up);
            }
        }

        commandBuffer.EndSample(kPROFILER_TAG);
    }
}

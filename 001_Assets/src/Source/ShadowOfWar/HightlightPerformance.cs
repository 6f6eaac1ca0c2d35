/*
 * Keeps one component on the main camera that draws a chosen list of renderers over a dark
 * background in a command buffer, run before image effects. The Instance getter finds or adds the
 * component and puts a full-screen overlay prefab on the UI canvas. Each add or remove rebuilds
 * the buffer. The buffer takes a temporary texture at 1/downSample of the camera size, clears its
 * colour to darkColor, draws each live renderer with its own material, and releases the texture.
 * Rebuilds happen only after Start sets _init. OnDisable detaches the buffer and destroys the
 * overlay.
 */
using Ball;
using GameLogic;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Framework.Resource;

public class HightlightPerformance : MonoBehaviour
{
    private static HightlightPerformance _instance;

    private bool _init = false;
    public static HightlightPerformance Instance
    {
        get
        {
            if (!_instance)
            {
                if (Camera.main.TryGetComponent(out HightlightPerformance component))
                {
                    _instance = component;
                }
                else
                {
                    _instance = Camera.main.gameObject.AddComponent<HightlightPerformance>();
                }
                
                // The overlay is made on first access, even before Start has run.
                _instance.CreateHightPerformanceImage();
            }

            return _instance;
        }
    }

    public int downSample = 2;
    
    private readonly string _cmdBufferName = "HightlightPerformance";
    private int _rtId = Shader.PropertyToID("_HightlightPerformanceRT");
    private CommandBuffer _commandBuffer;

    [SerializeField]
    private List<Renderer> _rendererList = new List<Renderer>();

    public Color darkColor = new Color(0,0, 0, 0.5f);

    public void Test()
    {
        Instance.Startup();
    }

    public void Startup()
    {
    }

    void Start()
    {
        _init = true;
        UpdateCommandBuff();
    }

    //创建HightPerformance
    private static string _mtPath = "Assets/Prefabs/Res/Lands/graphy/HightlightPerformance.prefab";
    private GameObject _performance;

    private void CreateHightPerformanceImage()
    {
        if (_performance && _performance.transform.parent)
        {
            return;
        }

        var obj = Instantiate(AssetsLoader.LoadAssetSync<GameObject>(_mtPath));
        obj.transform.SetParent(DetailController.instance.uiCanvas.transform);
        
        _performance = obj;

        var rt = (RectTransform)obj.transform;
        rt.localPosition = Vector3.zero;
        rt.sizeDelta = Vector2.zero;
        rt.localScale = Vector3.one;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
    }

    
    private void OnEnable()
    {
        // Only the singleton recreates the overlay when re-enabled; other copies only rebuild the
        // buffer.
        if (_instance == this)
        {
            CreateHightPerformanceImage();
        }
        UpdateCommandBuff();
    }

    private void OnDisable()
    {
        if (_commandBuffer != null) Camera.main.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, _commandBuffer);
        
        if (_performance)
        {
            Destroy(_performance);
            _performance = null;
        }
    }

    public void AddRenderer(Renderer renderer)
    {
        if (renderer)
        {
            // There is no duplicate check, so a renderer added twice is drawn twice.
            // RemoveRenderer removes only one entry.
            _rendererList.Add(renderer);
            UpdateCommandBuff();
        }
    }

    public void AddRenderer(Renderer[] renderers)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            AddRenderer(renderers[i]);
        }
    }
    
    /// <summary>
    /// Adds two groups in height order. The group whose first renderer's parent (or the renderer
    /// itself, if it has no parent) has the greater y goes first and is drawn first, so the other
    /// group draws over it. For example, y 3 against y 1 adds renderers1 first. Each single add
    /// rebuilds the buffer.
    /// </summary>
    public void AddRenderer(Renderer[] renderers1, Renderer[] renderers2)
    {
        if (renderers1.Length == 0)
        {
            AddRenderer(renderers2);
            return;
        }
        if (renderers2.Length == 0)
        {
            AddRenderer(renderers1);
            return;
        }

        Renderer[] r1 = null, r2 = null;
        
        var r1p = !renderers1[0].transform.parent ? renderers1[0].transform : renderers1[0].transform.parent;
        var r2p = !renderers2[0].transform.parent ? renderers2[0].transform : renderers2[0].transform.parent;

        if (r1p.position.y > r2p.position.y)
        { 
            r1 = renderers1;
            r2 = renderers2;
        }
        else
        {
            r1 = renderers2;
            r2 = renderers1;
        }

        for (int i = 0; i < r1.Length; i++)
        {
            AddRenderer(r1[i]);
        }
        
        for (int i = 0; i < r2.Length; i++)
        {
            AddRenderer(r2[i]);
        }
    }

    public void RemoveRenderer(Renderer renderer)
    {
        if (renderer)
        {
            _rendererList.Remove(renderer);
            UpdateCommandBuff();
        }
    }

    public void UpdateCommandBuff()
    {
        if (!_init)
        {
            return;
        }

        if (_commandBuffer == null)
        {
            _commandBuffer = new CommandBuffer()
            {
                name = _cmdBufferName
            };
        }
        // Removing before adding keeps the camera from holding this buffer more than once.
        Camera.main.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, _commandBuffer);
        
        Execute();
        
        Camera.main.AddCommandBuffer(CameraEvent.BeforeImageEffects, _commandBuffer);
    }

    private void Execute()
    {
        if (!_init)
            return;
        _commandBuffer.Clear();
        // Negative sizes mean the camera's pixel size divided by that number; downSample 2 on
        // 1920×1080 gives 960×540. There is no depth buffer.
        _commandBuffer.GetTemporaryRT(_rtId, -downSample, -downSample, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32);
        _commandBuffer.SetRenderTarget(_rtId);
        // Only colour is cleared, to darkColor; depth is left as it was.
        _commandBuffer.ClearRenderTarget(false, true, darkColor);
        foreach (var item in _rendererList)
        {
            if (item)
            {
                _commandBuffer.DrawRenderer(item, item.material);
            }
        }

        // The texture is released at the end of the buffer, so it exists only while the buffer
        // runs.
        _commandBuffer.ReleaseTemporaryRT(_rtId);
    }
}

/*
 * Draws a list of renderers into a downsampled temporary texture named _ScreenSpaceShadowRT,
 * through a command buffer that runs on the main camera before forward opaque geometry. The
 * renderer list changes through the add and remove methods, and each change rebuilds the buffer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class DrawShadow : MonoBehaviour
{
    public int downSample = 4;

    private static DrawShadow _instance;
    /// <summary>
    /// Returns null when there is no main camera. Otherwise it reuses the component already on that
    /// camera or adds one.
    /// </summary>
    public static DrawShadow instance
    {
        get
        {
            if (!Camera.main)
            {
                return null;
            }
            
            if (!_instance)
            {
                //cache exists
                var p = Camera.main.GetComponent<DrawShadow>();
                if (p)
                    _instance = p;
                else
                    _instance = Camera.main.gameObject.AddComponent<DrawShadow>();
            }
            return _instance;
        }
    }

    private Vector2 _resolution = Vector2.zero;

    private readonly string _cmdBufferName = "DrawShadow";
    private bool _init = false;
    private Camera _camera;
    private CommandBuffer _commandBuffer;
    private int _rtId = Shader.PropertyToID("_ScreenSpaceShadowRT");
    [SerializeField] 
    private List<Renderer> _rendererList = new List<Renderer>();

    /// <summary>
    /// OnEnable runs before Start, so on the first enable UpdateCommandBuff returns early until
    /// _init is set here. Resolution is integer-divided: 1920x1080 with downSample 4 gives 480x270.
    /// </summary>
    void Start()
    {
        _init = true;
        _resolution = new Vector2(Screen.width / downSample, Screen.height / downSample);
        UpdateCommandBuff();
    }
    
    void OnEnable()
    {
        _camera = Camera.main;
        UpdateCommandBuff();
    }

    public void OnDisable()
    {
        _camera.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, _commandBuffer);
    }

    public void AddTilemapRenderer(Renderer renderer)
    {
        if (renderer)
        {
            _rendererList.Add(renderer);
            UpdateCommandBuff();
        }
    }
    
    public void RemoveTilemapRenderer(Renderer renderer)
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

        // Removing the buffer before adding it keeps the camera from holding the same buffer twice
        // when this runs repeatedly.
        _camera.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, _commandBuffer);
        Execute();
        _camera.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, _commandBuffer);
    }

    /// <summary>
    /// Rerecords the buffer from scratch: allocate, clear to transparent with depth, draw each live
    /// renderer with its own material, release. Renderers destroyed since being added are skipped.
    /// </summary>
    private void Execute()
    {
        if (!_init)
        {
            return;
        }
        _commandBuffer.Clear();
        
        _commandBuffer.GetTemporaryRT(_rtId, (int)_resolution.x, (int)_resolution.y, 24, FilterMode.Bilinear, RenderTextureFormat.ARGB32);

        _commandBuffer.SetRenderTarget(_rtId);
        _commandBuffer.ClearRenderTarget(true, true, Color.clear);

        foreach (var renderer in _rendererList)
        {
            if (renderer)
            {
                _commandBuffer.DrawRenderer(renderer, renderer.material);
            }
        }
        
        _commandBuffer.ReleaseTemporaryRT(_rtId);
    }
}

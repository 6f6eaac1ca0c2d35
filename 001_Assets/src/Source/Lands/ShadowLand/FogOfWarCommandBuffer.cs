/*
 * Keeps one component on the main camera that records a command buffer, which runs before image
 * effects. Each Update rebuilds the buffer: it clears it, takes a downsampled temporary texture
 * named _ScreenSpaceLightRT, clears that to transparent white and draws into it with drawMaterial.
 * When `type` is true it draws each spawned land's tilemap; otherwise it draws each registered
 * light mesh. Startup chooses a FogOfWarType, puts a full-screen UI image with that type's
 * material on the canvas (plus a pulsing edge-fog image for Fog), and loads drawMaterial from the
 * matching light prefab. Prefabs load synchronously and are cached in static fields.
 */
using Ball;
using GameLogic;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using Framework.Resource;
using UnityEngine.Rendering;
using DG.Tweening;


public class FogOfWarCommandBuffer : MonoBehaviour
{
    private static FogOfWarCommandBuffer _instance;

    /// <summary>
    /// On first access, finds this component on Camera.main or adds it there. Startup works through
    /// _instance, so this getter has to run before Startup.
    /// </summary>
    public static FogOfWarCommandBuffer instance
    {
        get
        {
            if (_instance == null)
            {
                var component = Camera.main.GetComponent<FogOfWarCommandBuffer>();
                if (component)
                {
                    _instance = component;
                }
                else
                {
                    _instance = Camera.main.gameObject.AddComponent<FogOfWarCommandBuffer>();
                }
            }

            return _instance;
        }
    }


    private Camera _camera;
    private readonly string _cmdBufferName = "ScreenSpaceLight";
    private int _rtId = Shader.PropertyToID("_ScreenSpaceLightRT");
    private CommandBuffer _commandBuffer;
    /// <summary>
    /// Created lazily and kept for the component's life. OnEnable adds this same object to the
    /// camera and OnDisable removes it, so it must not be replaced.
    /// </summary>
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

    public Material drawMaterial;

    public bool type;

    public List<MeshFilter> light2DList = new List<MeshFilter>();

    public float falloffIntensity = 0.5f;
    private int _fallOffIntensityId = Shader.PropertyToID("_FalloffIntensity");

    private Vector2 _resolution = Vector2.zero;
    
    /// <summary>
    /// 降采样
    /// </summary>
    public int downSample = 4;

    private static string _lightPrefabPath = "Assets/Prefabs/Res/Lands/lights/light2d.prefab";
    private static GameObject _lightPrefab;
    /// <summary>
    /// Loaded on first access and kept in the static field. If the load returns nothing, the next
    /// access tries again.
    /// </summary>
    public static GameObject lightPrefab
    {
        get
        {
            if (!_lightPrefab && !String.IsNullOrEmpty(_lightPrefabPath))
            {
                _lightPrefab = AssetsLoader.LoadAssetSync<GameObject>(_lightPrefabPath);
            }

            return _lightPrefab;
        }
    }
    
    private static string _softEdge2dPrefabPath = "Assets/Prefabs/Res/Lands/lights/softEdge2d.prefab";
    private static GameObject _softEdge2dPrefab;
    public static GameObject softEdge2dPrefab
    {
        get
        {
            if (!_softEdge2dPrefab && !String.IsNullOrEmpty(_softEdge2dPrefabPath))
            {
                _softEdge2dPrefab = AssetsLoader.LoadAssetSync<GameObject>(_softEdge2dPrefabPath);
            }

            return  _softEdge2dPrefab;
        }
    }
    
    private static string _fogOfWarPrefabPath = "Assets/Prefabs/Res/Lands/lights/fogOfWar.prefab";
    private static GameObject _fogOfWarPrefab;
    public static GameObject fogOfWarPrefab
    {
        get
        {
            if (!_fogOfWarPrefab && !String.IsNullOrEmpty(_fogOfWarPrefabPath))
            {
                _fogOfWarPrefab = AssetsLoader.LoadAssetSync<GameObject>(_fogOfWarPrefabPath);
            }

            return  _fogOfWarPrefab;
        }
    }

    private static string _softEdgePrefabPath = "Assets/Prefabs/Res/Lands/lights/softEdge.prefab";
    private static GameObject _softEdgePrefab;

    public static GameObject softEdgePrefab
    {
        get
        {
            if (!_softEdgePrefab && !String.IsNullOrEmpty(_softEdgePrefabPath))
            {
                _softEdgePrefab = AssetsLoader.LoadAssetSync<GameObject>(_softEdgePrefabPath);
            }

            return _softEdgePrefab;
        }
    }

    private static string _sceneFogSpritePath = "Assets/Prefabs/Res/Lands/swamp/SceneEdgeFog.prefab";

    //创建迷雾
    public Image fogOfWarImage;

    private void CreateFogOfWarImage()
    {
        // && binds tighter than ||, so this returns when the prefab is missing, or when an image
        // already exists and has a parent. Fog and soft edge share the one fogOfWarImage.
        if (!fogOfWarPrefab || fogOfWarImage && fogOfWarImage.transform.parent)
        {
            return;
        }
        
        var t = Instantiate(fogOfWarPrefab);
        // The instance is kept inactive and serves only as the source of its renderer's material,
        // which Unity hands out as a per-renderer instance.
        t.SetActive(false);
        Material mt = t.GetComponent<MeshRenderer>().material;

        if (!mt)
        { 
            return; 
        }
        
        CreateImage(mt);
    }
    
    private void CreateSoftEdgeImage()
    {
        if (!softEdgePrefab || fogOfWarImage && fogOfWarImage.transform.parent)
        {
            return;
        }
        
        var t = Instantiate(softEdgePrefab);
        t.SetActive(false);
        Material mt = t.GetComponent<MeshRenderer>().material;

        if (!mt)
        {
            return;
        }
        
        CreateImage(mt);
    }

    private void CreateImage(Material fogMaterial)
    {
        var image = new GameObject("FogOfWar").AddComponent<Image>();
        fogOfWarImage = image;
        fogOfWarImage.material = fogMaterial;
        fogOfWarImage.raycastTarget = false;
        fogOfWarImage.transform.SetParent(DetailController.instance.uiCanvas.transform);
        // Zero anchors to one anchors with a zero sizeDelta stretch the image over the whole
        // canvas. Being the first sibling puts it behind the canvas's other children.
        fogOfWarImage.transform.SetAsFirstSibling();
        var rt = fogOfWarImage.rectTransform;
        rt.localPosition = Vector3.zero;
        rt.sizeDelta = Vector2.zero;
        rt.localScale = Vector3.one;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.localRotation = Quaternion.identity;
    }
    
    public GameObject edgeFogImage;
    private void CreateScreenDescImage()
    {
        if (edgeFogImage && edgeFogImage.transform.parent)
        {
            return;
        }

        var obj = Instantiate(AssetsLoader.LoadAssetSync<GameObject>(_sceneFogSpritePath));
        obj.transform.SetParent(DetailController.instance.uiCanvas.transform);
        obj.transform.SetAsFirstSibling();
        
        edgeFogImage = obj;
        var img = edgeFogImage.GetComponent<Image>();
        // Stops older tweens on the image. The new one fades alpha to zero over 10 seconds and
        // back, looping without end (-1, Yoyo).
        img.DOKill();
        var imgColor = img.color;
        img.DOColor(new Color(imgColor.r,imgColor.g,imgColor.b,0f), 10f)
            .SetLoops(-1, LoopType.Yoyo);

        var rt = (RectTransform)obj.transform;
        rt.localPosition = Vector3.zero;
        rt.sizeDelta = Vector2.zero;
        rt.localScale = Vector3.one;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
    }

    private bool _init = false;

    public FogOfWarType fogOfWarType;

    void Start()
    {
        _init = true;
        // Integer division, so for example 1920×1080 with downSample 4 gives a 480×270 light
        // texture.
        _resolution = new Vector2(Screen.width / downSample, Screen.height  / downSample);
        UpdateCommandBuff();
    }

    public void Startup(FogOfWarType type)
    {
        // The type is stored first because InitDrawMaterial picks its prefab by fogOfWarType.
        fogOfWarType = type;

        switch (type)
        {
            case FogOfWarType.Fog:
                _instance.CreateFogOfWarImage();
                _instance.CreateScreenDescImage();
                break;
            case FogOfWarType.SoftEdge:
                _instance.CreateSoftEdgeImage();
                break;
        }

        // The images are made first, then the draw material, then the buffer is filled for the
        // first time.
        InitDrawMaterial();
        Execute();
    }

    private void OnEnable()
    {
        _camera = GetComponent<Camera>();
        // OnEnable runs before Start, so the buffer is attached while still empty. Execute first
        // fills it in Update, after Start.
        _camera.AddCommandBuffer(CameraEvent.BeforeImageEffects, commandBuffer);
    }

    private void InitDrawMaterial()
    {
        // A material set in the inspector is kept. Only when none is set does this load one from
        // the prefab of the current fogOfWarType.
        if (!drawMaterial)
        {
            GameObject t = null;
            switch (fogOfWarType)
            {
                case FogOfWarType.Fog:
                    t = lightPrefab;
                    break;
                case FogOfWarType.SoftEdge:
                    t = softEdge2dPrefab;
                    break;
            }

            if (!t)
            {
                return;
            }

            var l = Instantiate(t);
            l.SetActive(false);
            drawMaterial = l.GetComponent<MeshRenderer>().material;
            if (!drawMaterial)
            { 
                return; 
            }
                
            drawMaterial.enableInstancing = true;
        }
    }

    private void OnDisable()
    {
        _camera.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, commandBuffer);
    }

    public void AddLight2D(MeshFilter meshFilter)
    {
        // Null, inactive or already listed meshes are ignored, so each mesh appears once.
        if (meshFilter && meshFilter.gameObject.activeInHierarchy && light2DList.IndexOf(meshFilter) < 0)
        {
            light2DList.Add(meshFilter);
            UpdateCommandBuff();
        }
    }

    public void RemoveLight2D(MeshFilter meshFilter)
    {
        if (meshFilter && light2DList.IndexOf(meshFilter) >= 0)
        {
            light2DList.Remove(meshFilter);
            UpdateCommandBuff();
        }
    }

    private void UpdateCommandBuff()
    {
    }

    void Update()
    {
        Execute();
    }

    private void Execute() {
        // Returns without drawing until Start has run and a material exists. A missing material
        // logs a warning on every frame.
        if (!_init || drawMaterial == null || light2DList == null)
        { 
            if (drawMaterial == null)
            {
                Builtin.Log.Debugger.Warning("fog of war : drawMaterial null", "W", true);
            }
            if (light2DList == null)
            {
                Builtin.Log.Debugger.Warning("fog of war : light2DList null", "W", true);
            }

            return;
        };

        //创建cmdBuffer
        var cmdBuffer = commandBuffer;
        // Execute runs every Update on the same buffer, so last frame's commands are cleared
        // before new ones are recorded.
        cmdBuffer.Clear();
        cmdBuffer.GetTemporaryRT(_rtId, (int) _resolution.x, (int)_resolution.y, 24, FilterMode.Trilinear, RenderTextureFormat.ARGB32);
        // 设置cmdBuffer渲染目标buffer
        cmdBuffer.SetRenderTarget(_rtId);
        // Clears depth and colour to white with zero alpha; what is drawn afterwards shows on this
        // transparent background.
        cmdBuffer.ClearRenderTarget(true, true, new Color(1,1,1,0));

        if (type)
        {
            foreach (var (pos, landInfo) in LandManager.Instance.posLandDict)
            {
                if (!LandManager.Instance.landInfoWaitForSpawn.Contains(landInfo) && landInfo.transform.childCount >= 1)
                {
                    // Only the first child's TilemapRenderer of each land is drawn, and only when
                    // the land has a child and is not waiting to spawn.
                    var mergeLand = landInfo.transform.GetChild(0).GetComponent<TilemapRenderer>();
                    if (mergeLand)
                    {
                        // The falloff is set on the one shared material, so every draw in the
                        // buffer uses the same value.
                        drawMaterial.SetFloat(_fallOffIntensityId, falloffIntensity);
                        cmdBuffer.DrawRenderer(mergeLand, drawMaterial);
                    }
                }
            }
        }
        else
        {
            // 将光源mesh，渲染到buffer
            foreach (var meshFilter in light2DList)
            {
                if (!meshFilter || !meshFilter.sharedMesh)
                {
                    continue;
                }

                var mesh = meshFilter.sharedMesh;
                drawMaterial.SetFloat(_fallOffIntensityId, falloffIntensity);
                // The light mesh is drawn at its transform's world matrix.
                cmdBuffer.DrawMesh(mesh, meshFilter.transform.localToWorldMatrix, drawMaterial);
            }   
        }
    }

    private void OnDestroy()
    {
        if (edgeFogImage)
        {
            var img = edgeFogImage.GetComponent<Image>();
            if (img)
            {
                // Stops the endless alpha tween on the edge fog image when this component is
                // destroyed.
                img.DOKill();
            }
        }
    }
}

/*
 * Draws a fog texture on the GPU: a temporary render texture the size of the screen is shown
 * through the RawImage on this object, and each frame a compute shader writes into it. Update
 * rebuilds the light list from every land in LandManager that is not waiting to spawn. Each light
 * is turned into a screen position and sent, together with the texture's texel size and count, to
 * kernel CSMain, which is dispatched in 8×8 groups. Execute does nothing until Start has set _init
 * and the resolution.
 */
using Ball;
using GameLogic;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
[ExecuteInEditMode]
public class FogOfWarCompute : MonoBehaviour
{
    /// <summary>
    /// Each entry is x, y in screen pixels, z the radius and w the intensity, as Update fills it.
    /// The default entry is replaced on the first Update.
    /// </summary>
    public List<Vector4> lights = new List<Vector4>()
    {
        new Vector4(500, 100, 100, 1f),
    };

    public float radius = 100f;
    public float tIntensity = 10f;

    [SerializeField] 
    private Vector2 _resolution = Vector2.zero;

    private RenderTexture _fogRT;
    public ComputeShader computeShader;

    private int _kernalHandle;
    public bool _init = false;

    private void Start()
    {
        _resolution = new Vector2(Screen.width, Screen.height);
        // OnEnable runs before Start, so on the first enable Execute returns at once; this flag
        // lets the call below create the texture.
        _init = true;
        Execute();
    }

    private void OnEnable()
    {
        Execute();
    }

    public void Execute()
    {
        if (_init)
        {
            if (_fogRT)
            {
                RenderTexture.ReleaseTemporary(_fogRT);
                _fogRT = null;
            }
            if (_fogRT == null || _fogRT.width != _resolution.x || _fogRT.height != _resolution.y)
            {
                _fogRT = RenderTexture.GetTemporary((int) _resolution.x, (int) _resolution.y);
            }

            // Random write has to be enabled before Create so the compute kernel can write into
            // the texture.
            _fogRT.enableRandomWrite = true;
            _fogRT.Create();

            if (computeShader)
            {
                _kernalHandle = computeShader.FindKernel("CSMain");
            }

            GetComponent<RawImage>().texture = _fogRT;
        }
    }

    private void OnDisable()
    {
    }

    private void Update()
    {
        lights.Clear();
        
        foreach (var (pos, landInfo) in LandManager.Instance.posLandDict)
        {
            if (!LandManager.Instance.landInfoWaitForSpawn.Contains(landInfo))
            {
                // The point is half a unit up and right of the land's first child, turned into
                // screen pixels.
                var lightInCamera = Camera.main.WorldToScreenPoint(landInfo.transform.GetChild(0).position + new Vector3(0.5f,0.5f,0));
                lights.Add(new Vector4() {x = lightInCamera.x, y = lightInCamera.y, z = radius, w = tIntensity});
            }
        }
        
        if (computeShader)
        {
            computeShader.SetVectorArray("_Lights", lights.ToArray());
            computeShader.SetInt("_LightCount", lights.Count);
            computeShader.SetTexture(_kernalHandle, "Result", _fogRT);
            computeShader.SetVector("Result_TexelSize", new Vector4(1 / (float) _fogRT.width, 1 / (float) _fogRT.height, (float) _fogRT.width, (float) _fogRT.height));
            computeShader.SetVector("_TexelCount", new Vector4((float) _fogRT.width, (float) _fogRT.height));
            
            // 线程数 TEXEL[XY]_COUNT/THREADS[XY]_COUNT
            computeShader.Dispatch(_kernalHandle, _fogRT.width / 8, _fogRT.height / 8, 1);
        }
    }

    private void OnDestroy()
    {
        RenderTexture.ReleaseTemporary(_fogRT);
    }
}

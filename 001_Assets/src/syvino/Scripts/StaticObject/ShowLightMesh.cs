/*
 * Feeds a Light2D's mesh to the fog-of-war pass. On enable, the light's lightMesh is copied into
 * the MeshFilter; one frame later, FogOfWarCommandBuffer is started in Fog mode and given the
 * filter, which is removed again on disable. Static helpers spawn a shared light prefab that is
 * loaded once from a fixed path.
 */
using Framework.Resource;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class ShowLightMesh:MonoBehaviour
{
    private static string _lightPrefabPath = "Assets/Prefabs/Res/Lands/lights/light2d.prefab";
    MeshFilter _meshFilter;
    Light2D _light2D;
    void Start()
    {
        
    }

    void OnEnable()
    {
        _meshFilter = GetComponent<MeshFilter>();
        _light2D = GetComponent<Light2D>();
        if (_light2D)
        {
            _meshFilter.mesh = _light2D.lightMesh;
        }

        UpdateEx.NextFrameRun(() =>
        {
            FogOfWarCommandBuffer.instance.Startup(FogOfWarType.Fog);
            FogOfWarCommandBuffer.instance.AddLight2D(_meshFilter);
        });
    }

    void OnDisable()
    {
        // Unregistering is skipped when there is no main camera.
        if (Camera.main)
        {
            FogOfWarCommandBuffer.instance.RemoveLight2D(_meshFilter);
        }
    }

    private static GameObject _lightPrefab;
    public static GameObject lightPrefab
    {
        get
        {
            if (!_lightPrefab && !string.IsNullOrEmpty(_lightPrefabPath))
            {
                // The prefab is loaded synchronously from DefaultPackage on first use and then
                // cached; a destroyed prefab fails the check and is reloaded.
                _lightPrefab=AssetsLoader.LoadAssetSync<GameObject>( _lightPrefabPath,"DefaultPackage");
            }
            return _lightPrefab;
        }
    }

    public static void SpawnLight2D(Transform parent)
    {
        var light2d = GameManager.Instance.Spawn(lightPrefab, parent);
        // Places the spawned light half a unit along x and y from the parent's origin.
        light2d.localPosition = new Vector3(0.5f, 0.5f, 0);
    }

    public void ExportLight2DMesh()
    {
        if (!_meshFilter)
        {
            return;
        }
    }

}

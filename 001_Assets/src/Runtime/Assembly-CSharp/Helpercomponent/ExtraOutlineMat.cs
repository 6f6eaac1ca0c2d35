/*
 * Gives a Spine-driven mesh a second outline material and keeps its width in step with camera
 * zoom, in edit mode too. Each mesh and material rebuild either appends that material or updates
 * the existing second one.
 */
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class ExtraOutlineMat : MonoBehaviour
{

    protected Material _newMat;
    private MeshRenderer _meshRenderer;

    private static readonly int OutlineWidth = Shader.PropertyToID("_OutlineWidth");

    void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
    }

    void OnEnable()
    {
        GetComponent<Spine.Unity.SkeletonRenderer>().OnMeshAndMaterialsUpdated += ExtraMat_OnMeshAndMaterialsUpdated;
    }

    void OnDisable()
    {
        GetComponent<Spine.Unity.SkeletonRenderer>().OnMeshAndMaterialsUpdated -= ExtraMat_OnMeshAndMaterialsUpdated;
    }

    void ExtraMat_OnMeshAndMaterialsUpdated(Spine.Unity.SkeletonRenderer skeletonRenderer)
    {
        // With a single material, a copy of it that is drawn one render-queue step earlier, with
        // outline width 8, is built once, cached in _newMat and appended.
        if (_meshRenderer.sharedMaterials.Length <= 1)
        {
            var mats = _meshRenderer.sharedMaterials.ToList();
            if (!_newMat)
            {
                var originMat = mats[0];
                Material newMate = new Material(originMat);
                newMate.renderQueue -= 1;
                newMate.SetFloat(OutlineWidth, 8);
                _newMat = newMate;
            }

            if (_newMat)
                mats.AddNew(_newMat);
            _meshRenderer.sharedMaterials = mats.ToArray();
        }
        else
        {
            // Without a GameManager instance, the width is left unchanged.
            if (GameManager.Instance)
            {
                // The width comes from the camera zoom passed through Remap with the zoom limits
                // and the range 0 to 8.
                _meshRenderer.sharedMaterials[1].SetFloat(OutlineWidth,
                    PlayerController.Instance.camZoom.Remap(PlayerController.Instance.camZoomMin,
                        PlayerController.Instance.camZoomMax, 0, 8));
            }
        }
    }
}

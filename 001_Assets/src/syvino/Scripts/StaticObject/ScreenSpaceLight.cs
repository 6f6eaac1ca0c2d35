/*
 * Adds a command buffer to the attached camera, in edit mode as well, that runs before image
 * effects. It clears a temporary render target and, when drawMaterial is set, blits the camera
 * image through the material into that target and copies the result back.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
[RequireComponent (typeof (Camera))]
public class ScreenSpaceLight : MonoBehaviour
{
    Camera _camera;
    readonly string _cmdBufferName = "ScreenSpaceLight";
    CommandBuffer _commandBuffer;

    readonly int _rtId = Shader.PropertyToID("ScreenSpaceLightRT");
    public Material drawMaterial;

    void OnEnable()
    {
        _camera = GetComponent<Camera>();

        _commandBuffer = new CommandBuffer();
        _commandBuffer.name = _cmdBufferName;
        Execute();
        // Commands are recorded only once here, so a drawMaterial assigned later takes effect only
        // after the component is re-enabled.
        _camera.AddCommandBuffer(CameraEvent.BeforeImageEffects, _commandBuffer);
    }

    void OnDisable()
    {
        _camera.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, _commandBuffer);
    }

    void Execute()
    {
        _commandBuffer.Clear();
        // A width and height of -1 make the target the camera's pixel size, with a 24-bit depth
        // buffer.
        _commandBuffer.GetTemporaryRT(_rtId, -1, -1, 24, FilterMode.Bilinear);
        _commandBuffer.SetRenderTarget(_rtId);
        _commandBuffer.ClearRenderTarget(true, true, Color.clear);
        if (drawMaterial)
        {
            _commandBuffer.Blit(BuiltinRenderTextureType.CameraTarget, _rtId, drawMaterial);
            _commandBuffer.Blit(_rtId, BuiltinRenderTextureType.CameraTarget);
        }
    }
}

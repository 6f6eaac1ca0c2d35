/*
 * Copies the camera image through unchanged, then binds a screen-sized temporary texture with a
 * 24-bit depth buffer as the render target, and frees it in OnPostRender.
 */
using UnityEngine;

public class CloudPostProcessing : MonoBehaviour
{
    private RenderTexture buffer;
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination);
        buffer = RenderTexture.GetTemporary(source.width, source.height, 24);
        Graphics.SetRenderTarget(buffer.colorBuffer, buffer.depthBuffer);
    }

    private void OnPostRender()
    {
        RenderTexture.ReleaseTemporary(buffer);
    }
}

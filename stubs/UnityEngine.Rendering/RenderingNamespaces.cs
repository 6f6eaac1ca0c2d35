// Stands in for UnityEngine.Rendering (CommandBuffer, CameraEvent, render target ids, SortingGroup),
// UnityEngine.Experimental.Rendering (GraphicsFormat, FormatUsage), URP's UnityEngine.Rendering.Universal.Light2D
// and post-processing v2's UnityEngine.Rendering.PostProcessing.PostProcessVolume. Recorded state, no GPU work.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeForwardOpaque = 4, AfterForwardAlpha = 11, BeforeImageEffects = 18 }
    public enum BuiltinRenderTextureType { CurrentActive = 1, CameraTarget = 2, None = 0 }

    public struct RenderTargetIdentifier
    {
        private BuiltinRenderTextureType type;
        private int nameID;
        private Texture texture;
        public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; nameID = -1; texture = null; }
        public RenderTargetIdentifier(int nameID) { type = BuiltinRenderTextureType.None; this.nameID = nameID; texture = null; }
        public RenderTargetIdentifier(Texture tex) { type = BuiltinRenderTextureType.None; nameID = -1; texture = tex; }
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }

    // records its commands by name only; nothing executes them
    public class CommandBuffer
    {
        private readonly List<string> m_Commands = new List<string>();
        public string name { get; set; }

        public void Clear() => m_Commands.Clear();
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point, RenderTextureFormat format = RenderTextureFormat.Default) => m_Commands.Add("GetTemporaryRT");
        public void ReleaseTemporaryRT(int nameID) => m_Commands.Add("ReleaseTemporaryRT");
        public void SetRenderTarget(RenderTargetIdentifier rt) => m_Commands.Add("SetRenderTarget");
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) => m_Commands.Add("ClearRenderTarget");
        public void DrawRenderer(Renderer renderer, Material material) => m_Commands.Add("DrawRenderer");
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) => m_Commands.Add("DrawMesh");
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => m_Commands.Add("Blit");
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) => m_Commands.Add("Blit");
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) => m_Commands.Add("Blit");
        public void BeginSample(string name) => m_Commands.Add("BeginSample");
        public void EndSample(string name) => m_Commands.Add("EndSample");
    }

    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R16G16B16A16_SFloat = 48 }
    public enum FormatUsage { Blend = 4 }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Light2D : Behaviour
    {
        // the light's shape mesh; no light mesh is generated without a renderer
        public Mesh lightMesh { get; set; }
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>
    /// In this stub the volume only holds these fields and never registers with a post-processing
    /// manager, so nothing reads isGlobal, weight or priority. In post-processing v2, enabled
    /// volumes are blended by priority and weight.
    /// </summary>
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public bool isGlobal;
        public float weight = 1f;
        public float priority;
    }
}

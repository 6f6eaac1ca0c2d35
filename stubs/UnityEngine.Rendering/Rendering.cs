// Stands in for Unity's rendering state types (UnityEngine: Renderer, SpriteRenderer, MeshRenderer,
// TrailRenderer, MeshFilter, Mesh, Material, MaterialPropertyBlock, Shader, Texture, Texture2D,
// RenderTexture, Sprite, Graphics, ComputeShader; UnityEngine.Sprites.DataUtility). They keep the
// values set on them and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, Default = 7, R8 = 16 }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }

        // as in Unity, reading .material gives this renderer its own copy of the shared material
        [NonSerialized] private bool m_Instanced;
        public Material material
        {
            get
            {
                if (!m_Instanced && sharedMaterial != null) { sharedMaterial = new Material(sharedMaterial); m_Instanced = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_Instanced = false; }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_Block = properties;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public sealed class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public sealed class Mesh : Object { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Unity's mesh getter gives back an instanced copy of the shared mesh on first read, but
        /// here both properties return the same object.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalFloat(int nameID, float value) => s_Globals[nameID] = value;
        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalTexture(int nameID, Texture value) => s_Globals[nameID] = value;
        public static void SetGlobalTexture(string name, Texture value) => SetGlobalTexture(PropertyToID(name), value);
    }

    // a property store keyed by Shader.PropertyToID ids
    internal sealed class PropertyStore
    {
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        public void Set(int id, object value) => m_Values[id] = value;
        public T Get<T>(int id, T fallback) => m_Values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        public bool Has(int id) => m_Values.ContainsKey(id);
        public void CopyFrom(PropertyStore other) { m_Values.Clear(); if (other != null) foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value; }
    }

    public class Material : Object
    {
        private static readonly int s_Color = Shader.PropertyToID("_Color");
        private readonly PropertyStore m_Props = new PropertyStore();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader; name = source.name; renderQueue = source.renderQueue; enableInstancing = source.enableInstancing;
            m_Props.CopyFrom(source.m_Props);
        }
        // a material asset that isn't in this checkout comes back as a blank placeholder
        protected Material() { }

        private Shader shader;
        public int renderQueue { get; set; } = 2000;
        public bool enableInstancing { get; set; }
        public Color color { get => GetColor(s_Color); set => SetColor(s_Color, value); }

        // properties the shader declares aren't known here: a property exists once it has been set
        public bool HasProperty(int nameID) => m_Props.Has(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public void SetFloat(int nameID, float value) => m_Props.Set(nameID, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => m_Props.Get(nameID, 0f);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetInt(int nameID, int value) => m_Props.Set(nameID, (float)value);
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Props.Set(nameID, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        /// <summary>
        /// A color that was never set reads as white here, where Unity reads the default the shader
        /// declares.
        /// </summary>
        public Color GetColor(int nameID) => m_Props.Get(nameID, Color.white);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetVector(int nameID, Vector4 value) => m_Props.Set(nameID, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVectorArray(int nameID, Vector4[] values) => m_Props.Set(nameID, values);
        public void SetVectorArray(string name, Vector4[] values) => SetVectorArray(Shader.PropertyToID(name), values);
        public void SetVectorArray(string name, List<Vector4> values) => SetVectorArray(name, values.ToArray());
        public void SetVectorArray(int nameID, List<Vector4> values) => SetVectorArray(nameID, values.ToArray());
        /// <summary>
        /// This overload keys on the name plus "_ST_scale", but the int overload keys on the id
        /// itself, so the two reach different entries; in Unity both set the scale of the same
        /// texture property.
        /// </summary>
        public void SetTextureScale(string name, Vector2 value) => m_Props.Set(Shader.PropertyToID(name + "_ST_scale"), value);
        public void SetTextureScale(int nameID, Vector2 value) => m_Props.Set(nameID, value);
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly PropertyStore m_Props = new PropertyStore();
        public void SetFloat(int nameID, float value) => m_Props.Set(nameID, value);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Props.Set(nameID, value);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // reads the size from PNG or JPEG data; pixels are not kept (nothing is drawn)
        public bool LoadImage(byte[] data)
        {
            // Unity decodes the whole image and fails on corrupt data, but here only the size
            // fields are read, so data that breaks off after them still returns true.
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        public void Apply() { }
    }

    public struct RenderBuffer { }

    public class RenderTexture : Texture
    {
        private bool m_Created;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool enableRandomWrite { get; set; }
        public RenderBuffer colorBuffer => default;
        public RenderBuffer depthBuffer => default;

        public bool Create() { m_Created = true; return true; }
        public void Release() => m_Created = false;

        /// <summary>
        /// Unity pools temporary textures and may hand back one released earlier, but here each
        /// call makes a new texture and ReleaseTemporary only clears its created flag.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format);
            rt.Create();
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.Release(); }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>
        /// Create never sets border here, so it stays zero and GetInnerUV gives the same rect as
        /// GetOuterUV; Unity's Create has overloads that take a border.
        /// </summary>
        public Vector4 border { get; private set; }

        // pivot is given normalised (0..1) and kept in pixels, as Sprite.pivot reports it
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
    }

    public static class Graphics
    {
        public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { }
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public sealed class ComputeShader : Object
    {
        private readonly List<string> m_Kernels = new List<string>();
        private readonly PropertyStore m_Props = new PropertyStore();
        public int FindKernel(string name)
        {
            // An unknown name gets the next index (0, 1, 2, ...) in order of first request,
            // instead of the ArgumentException Unity throws for a kernel the shader lacks.
            int i = m_Kernels.IndexOf(name);
            if (i < 0) { m_Kernels.Add(name); i = m_Kernels.Count - 1; }
            return i;
        }
        public void SetInt(string name, int val) => m_Props.Set(Shader.PropertyToID(name), val);
        public void SetVector(string name, Vector4 val) => m_Props.Set(Shader.PropertyToID(name), val);
        public void SetVectorArray(string name, Vector4[] values) => m_Props.Set(Shader.PropertyToID(name), values);
        /// <summary>
        /// kernelIndex is ignored and the texture is stored per name for every kernel, where Unity
        /// binds it to the given kernel.
        /// </summary>
        public void SetTexture(int kernelIndex, string name, Texture texture) => m_Props.Set(Shader.PropertyToID(name), texture);
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        public static Vector4 GetInnerUV(Sprite sprite)
        {
            var o = GetOuterUV(sprite);
            var t = sprite != null ? sprite.texture : null;
            if (t == null || t.width == 0 || t.height == 0) return o;
            var b = sprite.border;
            return new Vector4(o.x + b.x / t.width, o.y + b.y / t.height, o.z - b.z / t.width, o.w - b.w / t.height);
        }
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            var t = sprite != null ? sprite.texture : null;
            if (t == null || t.width == 0 || t.height == 0) return new Vector4(0f, 0f, 1f, 1f);
            var r = sprite.textureRect;
            return new Vector4(r.xMin / t.width, r.yMin / t.height, r.xMax / t.width, r.yMax / t.height);
        }
        public static Vector4 GetPadding(Sprite sprite) => Vector4.zero;
    }
}

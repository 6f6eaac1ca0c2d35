// Stands in for UnityEngine.Camera: Camera.main (the first enabled camera tagged MainCamera) and the
// screen/viewport/world mappings over Screen.width/height (orthographic: this is a 2D game).
// Nothing is rendered; command buffers and settings are kept as state.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public sealed class Camera : Behaviour
    {
        private readonly Dictionary<CameraEvent, List<CommandBuffer>> m_Buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        // enabled cameras, in the order they were enabled (the engine calls OnEnable / OnDisable)
        private static readonly List<Camera> s_Enabled = new List<Camera>();
        private void OnEnable() => s_Enabled.Add(this);
        private void OnDisable() => s_Enabled.Remove(this);

        public static Camera main
        {
            get
            {
                foreach (var c in s_Enabled)
                    if (c != null && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        private float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public Rect pixelRect
        {
            get => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
            set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }
        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        // half extents of the orthographic view
        private Vector2 HalfExtents => new Vector2(orthographicSize * aspect, orthographicSize);

        /// <summary>
        /// Always maps as an orthographic camera. Unity's Camera has an orthographic switch and,
        /// when it is off, maps through the perspective frustum; this stub has no such setting.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var h = HalfExtents;
            var local = new Vector3((position.x - 0.5f) * 2f * h.x, (position.y - 0.5f) * 2f * h.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var h = HalfExtents;
            return new Vector3(h.x != 0 ? local.x / (2f * h.x) + 0.5f : 0.5f, h.y != 0 ? local.y / (2f * h.y) + 0.5f : 0.5f, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        private Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(position.x * r.width + r.x, position.y * r.height + r.y, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!m_Buffers.TryGetValue(evt, out var list)) m_Buffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (m_Buffers.TryGetValue(evt, out var list)) list.Remove(buffer);
        }

        /// <summary>
        /// Copies only these settings and the transform's position and rotation. Unity's CopyFrom
        /// also gives this camera the other camera's layer, which this stub leaves unchanged.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            orthographicSize = other.orthographicSize; nearClipPlane = other.nearClipPlane; backgroundColor = other.backgroundColor;
            cullingMask = other.cullingMask; depthTextureMode = other.depthTextureMode; targetTexture = other.targetTexture; rect = other.rect;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }
    }
}

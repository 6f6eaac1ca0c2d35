// Stands in for Unity's canvas types (UnityEngine.Canvas, CanvasGroup; UnityEngine.UI.GraphicRaycaster,
// ICanvasElement, CanvasUpdate, CanvasUpdateRegistry): settings held as state, no rendering.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        /// <summary>
        /// This stub stores sortingLayerName and sortingLayerID separately, while in Unity setting
        /// one also changes the other.
        /// </summary>
        public int sortingLayerID { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        /// <summary>
        /// This stub does nothing, while Unity runs the pending layout and graphic rebuilds of
        /// every canvas.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        void Rebuild(CanvasUpdate executing);
        Transform transform { get; }
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    // There is no canvas rebuild pass here: registration is kept, no rebuild is ever run.
    public class CanvasUpdateRegistry
    {
        private static readonly HashSet<ICanvasElement> s_Layout = new HashSet<ICanvasElement>();
        public static void RegisterCanvasElementForLayoutRebuild(ICanvasElement element) => TryRegisterCanvasElementForLayoutRebuild(element);
        public static bool TryRegisterCanvasElementForLayoutRebuild(ICanvasElement element) => element != null && s_Layout.Add(element);
    }

    public class GraphicRaycaster : UIBehaviour { }
}

// Stands in for uGUI's auto-layout (UnityEngine.UI layout groups, LayoutElement, ContentSizeFitter,
// LayoutRebuilder): the settings are held, no sizes are computed (there is nothing to measure).
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutController
    {
        protected RectOffset m_Padding = new RectOffset();
        protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        public RectOffset padding { get => m_Padding; set => m_Padding = value; }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
        /// <summary>
        /// This stub leaves these empty and no subclass overrides them, so children are never moved
        /// or sized, while Unity's horizontal, vertical and grid groups place them.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public int constraintCount { get; set; } = 2;
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutController
    {
        /// <summary>
        /// This stub does nothing here, while Unity's ContentSizeFitter resizes the rect to its min
        /// or preferred size.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public class LayoutRebuilder
    {
        // sizes aren't computed; the layout controllers of the subtree are still called, top-down, horizontal then vertical
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            var controllers = layoutRoot.GetComponentsInChildren<ILayoutController>();
            foreach (var c in controllers) if (c is Behaviour b && b.isActiveAndEnabled) c.SetLayoutHorizontal();
            foreach (var c in controllers) if (c is Behaviour b && b.isActiveAndEnabled) c.SetLayoutVertical();
        }
        /// <summary>
        /// This stub does nothing, while Unity queues the layout root for a rebuild at the next
        /// canvas update.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}

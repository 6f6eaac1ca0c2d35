// Stands in for UnityEngine.EventSystems (uGUI event system): UIBehaviour, event data, the handler
// interfaces and ExecuteEvents dispatch to a GameObject's handlers. No pointer or raycaster exists here:
// RaycastAll finds nothing and the pointer is over no object; tests drive handlers through ExecuteEvents.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }

    public interface IEventSystemHandler { }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped in this stub; uGUI's BaseEventData keeps it and
        /// serves currentInputModule from it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public Vector2 position { get; set; }
        public Camera pressEventCamera { get; set; }
        public Vector2 delta { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
    }

    public abstract class BaseInputModule : UIBehaviour { }

    public class StandaloneInputModule : BaseInputModule
    {
        // read by reflection in PlayerController.GetPointerDrag; no pointer input here, so it stays null
        private PointerEventData m_InputPointerEvent;
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            set { int i = s_Systems.IndexOf(value); if (i > 0) { s_Systems.RemoveAt(i); s_Systems.Insert(0, value); } }
        }

        [System.NonSerialized] private GameObject m_Selected;
        public GameObject currentSelectedGameObject => m_Selected;
        /// <summary>
        /// Any BaseInputModule on the object is returned here, enabled or not; uGUI returns the
        /// module its Update activated, null until then.
        /// </summary>
        public BaseInputModule currentInputModule => GetComponent<BaseInputModule>();

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == m_Selected) return;
            m_Selected = selected;
            // Only the new object gets OnSelect in this stub; uGUI first sends OnDeselect to the
            // previously selected object.
            ExecuteEvents.Execute(m_Selected, new BaseEventData(this), ExecuteEvents.selectHandler);
        }

        // no graphics are drawn, so nothing is hit by a pointer raycast
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
        public bool IsPointerOverGameObject() => false;

        protected override void OnEnable() { base.OnEnable(); s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>
        /// Event data that is not a PointerEventData reaches the handler as null here; uGUI's
        /// ExecuteEvents throws an ArgumentException instead.
        /// </summary>
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(d as PointerEventData);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(d as PointerEventData);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(d as PointerEventData);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);

        // Calls the handler on every enabled component of the object that implements T; true if any was called.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            var handlers = new List<T>();
            foreach (var c in target.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(h);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }
    }
}

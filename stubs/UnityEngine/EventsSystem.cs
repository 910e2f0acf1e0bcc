// Stand-in for the Unity engine (UnityEngine.EventSystems): only the types and members the project calls.
// Real: the EventSystem keeps the selection and, each frame, turns the pointer the host sets (Input's
// mouse position, buttons and wheel) into UI events, as Unity's standalone input module does: it
// raycasts the Graphics of the active canvases (topmost first) and sends enter/exit, down/up, click,
// begin-drag/drag/end-drag/drop and scroll to the handlers (IPointer...Handler etc.) of the objects hit.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, unlike Unity, whose BaseEventData keeps it to
        /// answer currentInputModule and selectedObject, members this stub does not have.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public bool fullyExited { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public int depth;
        public int sortingOrder;
        public Vector2 screenPosition;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    /// <summary>Sends an event to the handlers of an object (its enabled components that implement the interface).</summary>
    internal static class UIEvents
    {
        static bool Live(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        internal static bool Execute<T>(GameObject go, Action<T> send) where T : class, IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool handled = false;
            foreach (var h in go.GetComponents<T>())
            {
                if (!Live(h as Component)) continue;
                handled = true;
                try { send(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handled;
        }

        /// <summary>The object itself or its nearest parent that handles T.</summary>
        internal static GameObject Handler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            if (go == null) return null;
            for (var t = go.transform; (object)t != null; t = t.parent)
                foreach (var h in t.gameObject.GetComponents<T>())
                    if (Live(h as Component)) return t.gameObject;
            return null;
        }

        internal static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> send) where T : class, IEventSystemHandler
        {
            var target = Handler<T>(go);
            Execute(target, send);
            return target;
        }
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; private set; }
        public int pixelDragThreshold { get; set; } = 10;

        readonly PointerEventData[] pointers = new PointerEventData[3];

        protected override void OnEnable() { if (current == null) current = this; }
        /// <summary>
        /// When the current system is disabled, current becomes null even if another EventSystem is
        /// still enabled, unlike Unity, which falls back to the next enabled one; a later OnEnable
        /// sets current only while it is null.
        /// </summary>
        protected override void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            if (selected == currentSelectedGameObject) return;
            alreadySelecting = true;
            try
            {
                UIEvents.Execute<IDeselectHandler>(currentSelectedGameObject, h => h.OnDeselect(pointer));
                currentSelectedGameObject = selected;
                UIEvents.Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            finally { alreadySelecting = false; }
        }


        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(RaycastScreen(eventData.position, null));
        }

        /// <summary>The raycast-target Graphics under a screen point on every active root canvas, topmost first.</summary>
        internal static List<RaycastResult> RaycastScreen(Vector2 screenPosition, BaseRaycaster module)
        {
            var results = new List<RaycastResult>();
            foreach (var canvas in FindObjectsOfType<Canvas>())
                if (canvas.enabled && canvas.isRootCanvas) UI.GraphicRaycaster.RaycastCanvas(canvas, screenPosition, results, module);
            // Hits are ordered only by sortingOrder, then depth, both descending; Unity's module
            // also compares raycaster priority, sorting layer and distance, so overlapping
            // canvases that differ only in those can order differently here.
            results.Sort((a, b) => a.sortingOrder != b.sortingOrder ? b.sortingOrder.CompareTo(a.sortingOrder) : b.depth.CompareTo(a.depth));
            return results;
        }

        /// <summary>Processes the pointer once a frame, as Unity's input module does.</summary>
        protected virtual void Update()
        {
            if (current != this) return;
            Vector2 pos = Input.mousePosition;
            var hits = RaycastScreen(pos, null);
            var hit = hits.Count > 0 ? hits[0] : default(RaycastResult);
            for (int b = 0; b < 3; b++)
            {
                var p = pointers[b] ?? (pointers[b] = new PointerEventData(this) { button = (PointerEventData.InputButton)b, position = pos });
                p.delta = pos - p.position;
                p.position = pos;
                p.pointerCurrentRaycast = hit;
            }
            HoverTo(pointers[0], hit.gameObject);
            for (int b = 0; b < 3; b++) ProcessButton(pointers[b], b, hit.gameObject);
            var scroll = Input.mouseScrollDelta;
            if (scroll.x != 0f || scroll.y != 0f)
            {
                pointers[0].scrollDelta = scroll;
                UIEvents.ExecuteHierarchy<IScrollHandler>(hit.gameObject, h => h.OnScroll(pointers[0]));
            }
        }

        void HoverTo(PointerEventData p, GameObject target)
        {
            var old = p.pointerEnter;
            if (old == target) return;
            GameObject common = null;
            if (old != null && target != null)
                for (var t = target.transform; (object)t != null && common == null; t = t.parent)
                    if (old.transform.IsChildOf(t)) common = t.gameObject;
            p.fullyExited = true;
            if (old != null)
                for (var t = old.transform; (object)t != null && t.gameObject != common; t = t.parent)
                    UIEvents.Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(p));
            p.fullyExited = false;
            p.pointerEnter = target;
            if (target != null)
                for (var t = target.transform; (object)t != null && t.gameObject != common; t = t.parent)
                    UIEvents.Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(p));
        }

        void ProcessButton(PointerEventData p, int b, GameObject over)
        {
            if (Input.GetMouseButtonDown(b))
            {
                p.eligibleForClick = true;
                p.dragging = false;
                p.pressPosition = p.position;
                if (b == 0 && UIEvents.Handler<ISelectHandler>(over) != currentSelectedGameObject) SetSelectedGameObject(null, p);
                var press = UIEvents.ExecuteHierarchy<IPointerDownHandler>(over, h => h.OnPointerDown(p));
                p.pointerPress = press ?? UIEvents.Handler<IPointerClickHandler>(over);
                p.rawPointerPress = over;
                p.pointerDrag = UIEvents.Handler<IDragHandler>(over);
            }
            if (p.pointerDrag != null && (Input.GetMouseButton(b) || Input.GetMouseButtonUp(b)))
            {
                if (!p.dragging && (p.position - p.pressPosition).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold)
                {
                    UIEvents.Execute<IBeginDragHandler>(p.pointerDrag, h => h.OnBeginDrag(p));
                    p.dragging = true;
                }
                if (p.dragging && p.delta.sqrMagnitude > 0f)
                {
                    if (p.pointerPress != p.pointerDrag)
                    {
                        UIEvents.Execute<IPointerUpHandler>(p.pointerPress, h => h.OnPointerUp(p));
                        p.eligibleForClick = false;
                        p.pointerPress = null;
                        p.rawPointerPress = null;
                    }
                    UIEvents.Execute<IDragHandler>(p.pointerDrag, h => h.OnDrag(p));
                }
            }
            if (Input.GetMouseButtonUp(b))
            {
                UIEvents.Execute<IPointerUpHandler>(p.pointerPress, h => h.OnPointerUp(p));
                if (p.pointerPress != null && p.eligibleForClick && p.pointerPress == UIEvents.Handler<IPointerClickHandler>(over))
                    UIEvents.Execute<IPointerClickHandler>(p.pointerPress, h => h.OnPointerClick(p));
                if (p.pointerDrag != null && p.dragging)
                {
                    UIEvents.ExecuteHierarchy<IDropHandler>(over, h => h.OnDrop(p));
                    UIEvents.Execute<IEndDragHandler>(p.pointerDrag, h => h.OnEndDrag(p));
                }
                p.eligibleForClick = false;
                p.dragging = false;
                p.pointerPress = p.rawPointerPress = p.pointerDrag = null;
            }
        }
    }

    /// <summary>
    /// Only these members exist, with the same numbers as Unity; Unity's update-selected, move,
    /// initialize-potential-drag, submit and cancel types are absent, so no entry can listen for
    /// those events.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Drag = 5, Drop = 6,
        Scroll = 7, Select = 9, Deselect = 10, BeginDrag = 13, EndDrag = 14
    }

    /// <summary>Calls the callbacks of its entries whose event type matches each event it receives.</summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IScrollHandler, ISelectHandler, IDeselectHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        void Run(EventTriggerType id, BaseEventData data)
        {
            foreach (var e in triggers.ToArray())
                if (e.eventID == id) e.callback?.Invoke(data);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Run(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Run(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Run(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Run(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Run(EventTriggerType.PointerClick, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Run(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Run(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Run(EventTriggerType.EndDrag, eventData);
        public virtual void OnDrop(PointerEventData eventData) => Run(EventTriggerType.Drop, eventData);
        public virtual void OnScroll(PointerEventData eventData) => Run(EventTriggerType.Scroll, eventData);
        public virtual void OnSelect(BaseEventData eventData) => Run(EventTriggerType.Select, eventData);
        public virtual void OnDeselect(BaseEventData eventData) => Run(EventTriggerType.Deselect, eventData);
    }
}

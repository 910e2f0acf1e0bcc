// Stand-in for the Unity engine (UI controls): only the types and members the project calls.
// Real: the controls' state and events. A click (from the EventSystem) on an interactable Button raises
// onClick, on a Toggle flips isOn; a press or drag on a Slider sets its value from the pointer;
// values are clamped and events raised as in Unity. Input fields get focus on select and raise onEndEdit when they lose it; the
// host types into a focused or unfocused field with TypeText. Drop-down lists are not shown: the
// host picks an option by setting value. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        public bool interactable { get; set; } = true;
        Graphic target;

        /// <summary>The graphic set, else the one on the same object (as the editor assigns it when a control is added).</summary>
        public Graphic targetGraphic { get => target != null ? target : (target = GetComponent<Graphic>()); set => target = value; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }

        /// <summary>Interactable, and so are the CanvasGroups above it.</summary>
        public virtual bool IsInteractable() => interactable && CanvasGroup.Allows(this, g => g.interactable);

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        /// <summary>
        /// These are empty in this stub. In Unity, selecting and deselecting also move the control
        /// into and out of its selected visual state.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        /// <summary>The camera that sees this control's canvas; null for screen-space overlay.</summary>
        internal Camera EventCamera()
        {
            var canvas = GetComponentInParent<Canvas>();
            if (canvas == null) return null;
            var root = canvas.rootCanvas;
            if (root.renderMode == RenderMode.ScreenSpaceOverlay) return null;
            return root.worldCamera != null ? root.worldCamera : root.renderMode == RenderMode.WorldSpace ? Camera.main : null;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool on;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(on);
            }
        }

        /// <summary>
        /// Unlike Unity's Toggle, this stub has no toggle group, so turning one toggle on never
        /// turns the others off.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable, IDragHandler
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        float min, max = 1f, current;
        bool whole;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }

        public float minValue { get => min; set { min = value; Set(current, true); } }
        public float maxValue { get => max; set { max = value; Set(current, true); } }
        public bool wholeNumbers { get => whole; set { whole = value; Set(current, true); } }

        public float value { get => whole ? Mathf.Round(current) : current; set => Set(value, true); }

        public float normalizedValue
        {
            get => Mathf.Approximately(min, max) ? 0f : Mathf.InverseLerp(min, max, value);
            set => this.value = Mathf.Lerp(min, max, value);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole) v = Mathf.Round(v);
            if (current == v) return;
            current = v;
            UpdateVisuals();
            if (sendCallback) onValueChanged.Invoke(v);
        }

        int Axis => direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1;
        bool Reversed => direction == Direction.RightToLeft || direction == Direction.TopToBottom;

        /// <summary>The fill stretches to the value and the handle sits at it, through their anchors.</summary>
        void UpdateVisuals()
        {
            float n = normalizedValue;
            float at = Reversed ? 1f - n : n;
            if (fillRect != null)
            {
                fillRect.anchorMin = Reversed ? Axes.With(Vector2.zero, Axis, at) : Vector2.zero;
                fillRect.anchorMax = Reversed ? Vector2.one : Axes.With(Vector2.one, Axis, at);
            }
            if (handleRect != null)
            {
                handleRect.anchorMin = Axes.With(Vector2.zero, Axis, at);
                handleRect.anchorMax = Axes.With(Vector2.one, Axis, at);
            }
        }

        /// <summary>
        /// Here a press always moves the value to the pointer. In Unity, a press on the handle
        /// keeps the pointer's offset from the handle's centre, so the value does not jump on that
        /// press.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            base.OnPointerDown(eventData);
            DragTo(eventData.position);
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            DragTo(eventData.position);
        }

        /// <summary>Sets the value from where the pointer is along the slider's area.</summary>
        void DragTo(Vector2 screenPosition)
        {
            var area = (handleRect != null ? handleRect.parent : fillRect != null ? fillRect.parent : transform) as RectTransform;
            if (area == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, screenPosition, EventCamera(), out var local)) return;
            var r = area.rect;
            float start = Axis == 0 ? r.x : r.y, length = Axis == 0 ? r.width : r.height;
            if (length <= 0f) return;
            float t = Mathf.Clamp01((Axes.Get(local, Axis) - start) / length);
            normalizedValue = Reversed ? 1f - t : t;
        }
    }

    /// <summary>What InputField and TMP_InputField share: the text, caret, limit, focus and the host's typing.</summary>
    public abstract class TextInputBase : Selectable, IPointerClickHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string value = "";
        int limit;
        protected int caret;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public Graphic placeholder { get; set; }
        public bool isFocused { get; private set; }

        public int characterLimit
        {
            get => limit;
            set { limit = Math.Max(0, value); if (limit > 0 && this.value.Length > limit) text = this.value.Substring(0, limit); }
        }

        public string text { get => value; set => SetText(value, true); }

        /// <summary>Shows the text in the field's text component.</summary>
        protected abstract void ShowText(string shown);

        /// <summary>Handles a typed character itself (a validator) and returns true, or returns false to insert it.</summary>
        protected virtual bool Validate(char ch) => false;

        void SetText(string input, bool sendCallback)
        {
            input = input ?? "";
            if (limit > 0 && input.Length > limit) input = input.Substring(0, limit);
            if (input == value) return;
            value = input;
            caret = Math.Min(caret, value.Length);
            ShowText(value);
            if (placeholder != null) placeholder.enabled = value.Length == 0;
            if (sendCallback) onValueChanged.Invoke(value);
        }

        /// <summary>
        /// This stub sets focus at once. Unity's input fields only request it and activate on their
        /// next LateUpdate.
        /// </summary>
        public void ActivateInputField()
        {
            if (isFocused || !IsActive() || !IsInteractable()) return;
            isFocused = true;
            caret = value.Length;
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(value);
        }

        public override void OnSelect(BaseEventData eventData) => ActivateInputField();
        public override void OnDeselect(BaseEventData eventData) => DeactivateInputField();
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }

        /// <summary>The host types: each character is inserted at the caret (at the end of the
        /// text on focus), unless Validate takes it; '\b' erases the one before the caret; '\n' ends the edit (onEndEdit).</summary>
        public void TypeText(string characters)
        {
            ActivateInputField();
            foreach (var ch in characters)
            {
                if (!isFocused) return;
                if (ch == '\n' || ch == '\r') { DeactivateInputField(); continue; }
                if (ch == '\b') { if (caret > 0) { caret--; text = value.Remove(caret, 1); } continue; }
                if (Validate(ch)) continue;
                if (limit > 0 && value.Length >= limit) continue;
                int at = caret;
                text = value.Insert(at, ch.ToString());
                caret = at + 1;
            }
        }
    }

    public class InputField : TextInputBase
    {
        public Text textComponent { get; set; }

        protected override void ShowText(string shown) { if (textComponent != null) textComponent.text = shown; }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        int current;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public Text captionText { get; set; }

        public int value { get => current; set => Set(value, true); }

        void Set(int input, bool sendCallback)
        {
            if (input == current || options == null || options.Count == 0) return;
            current = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(current);
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = options != null && current < options.Count ? options[current].text ?? "" : "";
        }

        public void AddOptions(List<string> optionList)
        {
            foreach (var s in optionList) options.Add(new OptionData(s));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            current = 0;
            RefreshShownValue();
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        RectTransform View => viewport != null ? viewport : transform as RectTransform;

        /// <summary>The content's bounds in the view's space: min and size along an axis.</summary>
        void ContentBounds(int axis, out float cMin, out float cSize)
        {
            var corners = new Vector3[4];
            content.GetWorldCorners(corners);
            float lo = float.MaxValue, hi = float.MinValue;
            foreach (var c in corners)
            {
                float v = Axes.Get(View.InverseTransformPoint(c), axis);
                lo = Math.Min(lo, v);
                hi = Math.Max(hi, v);
            }
            cMin = lo;
            cSize = hi - lo;
        }

        float GetNormalized(int axis)
        {
            if (content == null) return 0f;
            var vr = View.rect;
            float vMin = axis == 0 ? vr.x : vr.y, vSize = axis == 0 ? vr.width : vr.height;
            ContentBounds(axis, out var cMin, out var cSize);
            if (cSize <= vSize) return vMin > cMin ? 1f : 0f;
            return (vMin - cMin) / (cSize - vSize);
        }

        void SetNormalized(int axis, float value)
        {
            if (content == null) return;
            var vr = View.rect;
            float vMin = axis == 0 ? vr.x : vr.y, vSize = axis == 0 ? vr.width : vr.height;
            ContentBounds(axis, out var cMin, out var cSize);
            float shift = vMin - value * (cSize - vSize) - cMin;
            if (Math.Abs(shift) < 1e-6f) return;
            var local = axis == 0 ? new Vector3(shift, 0f, 0f) : new Vector3(0f, shift, 0f);
            var world = View.TransformPoint(local) - View.TransformPoint(Vector3.zero);
            content.position += world;
            // This stub raises the event right away. Unity's ScrollRect raises onValueChanged from
            // LateUpdate, once it sees that the content or view has moved.
            onValueChanged.Invoke(normalizedPosition);
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(GetNormalized(0), GetNormalized(1));
            set { SetNormalized(0, value.x); SetNormalized(1, value.y); }
        }
    }
}

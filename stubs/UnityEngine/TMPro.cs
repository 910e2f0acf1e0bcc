// Stand-in for the Unity engine (TextMesh Pro): only the types and members the project calls.
// Plain: text is not drawn; its settings are kept and its preferred size is estimated from the
// characters and the font size. Real: TMP_InputField's text and events (as UnityEngine.UI.InputField
// in UISelectables.cs, plus a TMP_InputValidator applied to typed characters), TMP_Dropdown's options, value, caption and event.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string value = "";

        public string text { get => value; set => this.value = value ?? ""; }
        public void SetText(string sourceText) => text = sourceText;

        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        string Shown => TextMetrics.Strip(value);
        float WrapWidth => rectTransform != null ? rectTransform.rect.width : 0f;

        public float preferredWidth => TextMetrics.PreferredWidth(Shown, fontSize);
        public float preferredHeight => TextMetrics.PreferredHeight(Shown, fontSize, WrapWidth);

        /// <summary>Nothing is drawn, so there is no mesh to update.</summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>A validator asset: Validate changes the text and caret itself and returns the accepted character (or '\0').</summary>
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string value = "";
        int caret, limit;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public TMP_InputValidator inputValidator { get; set; }
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public bool isFocused { get; private set; }

        public int characterLimit
        {
            get => limit;
            set { limit = Math.Max(0, value); if (limit > 0 && this.value.Length > limit) text = this.value.Substring(0, limit); }
        }

        public string text { get => value; set => SetText(value, true); }

        void SetText(string input, bool sendCallback)
        {
            input = input ?? "";
            if (limit > 0 && input.Length > limit) input = input.Substring(0, limit);
            if (input == value) return;
            value = input;
            caret = Math.Min(caret, value.Length);
            if (textComponent != null) textComponent.text = value;
            if (placeholder != null) placeholder.enabled = value.Length == 0;
            if (sendCallback) onValueChanged.Invoke(value);
        }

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

        /// <summary>The host types: each character goes through the inputValidator if set (which edits the text
        /// itself), else is inserted at the caret (at the end of the text on focus); '\b' erases the one before
        /// the caret; '\n' ends the edit (onEndEdit).</summary>
        public void TypeText(string characters)
        {
            ActivateInputField();
            foreach (var ch in characters)
            {
                if (!isFocused) return;
                if (ch == '\n' || ch == '\r') { DeactivateInputField(); continue; }
                if (ch == '\b') { if (caret > 0) { caret--; text = value.Remove(caret, 1); } continue; }
                if (inputValidator != null)
                {
                    string edited = value;
                    int pos = caret;
                    if (inputValidator.Validate(ref edited, ref pos, ch) == '\0') continue;
                    text = edited;
                    caret = Math.Min(pos, value.Length);
                    continue;
                }
                if (limit > 0 && value.Length >= limit) continue;
                int at = caret;
                text = value.Insert(at, ch.ToString());
                caret = at + 1;
            }
        }
    }

    public class TMP_Dropdown : Selectable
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
        public TMP_Text captionText { get; set; }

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

        public void AddOptions(List<OptionData> optionList)
        {
            options.AddRange(optionList);
            RefreshShownValue();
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
}

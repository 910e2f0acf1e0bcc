// Stand-in for the Unity engine (TextMesh Pro): only the types and members the project calls.
// Plain: text is not drawn; its settings are kept and its preferred size is estimated from the
// characters and the font size. Real: TMP_InputField's text and events (UnityEngine.UI.TextInputBase in
// UISelectables.cs, plus a TMP_InputValidator applied to typed characters), TMP_Dropdown's options, value, caption and event.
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

    public class TMP_InputField : TextInputBase
    {
        public TMP_InputValidator inputValidator { get; set; }
        public TMP_Text textComponent { get; set; }

        protected override void ShowText(string shown) { if (textComponent != null) textComponent.text = shown; }

        /// <summary>A typed character goes through the inputValidator if set, which edits the text itself.</summary>
        protected override bool Validate(char ch)
        {
            if (inputValidator == null) return false;
            string edited = text;
            int pos = caret;
            if (inputValidator.Validate(ref edited, ref pos, ch) == '\0') return true;
            text = edited;
            caret = Math.Min(pos, text.Length);
            return true;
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

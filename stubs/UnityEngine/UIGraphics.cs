// Stand-in for the Unity engine (UI graphics and text): only the types and members the project calls.
// Plain: nothing is drawn; colours, sprites, textures and text settings are kept. Text sizes (preferred
// width/height, line count, character advance) are estimated from the characters and the font size.
// Real: GraphicRaycaster finds the raycast-target Graphics under a screen point.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8
    }

    public struct CharacterInfo
    {
        public int advance { get; set; }
    }

    /// <summary>A font keeps its name; glyph advances are estimated (see TextMetrics).</summary>
    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            info = new CharacterInfo { advance = Mathf.RoundToInt(TextMetrics.Advance(ch) * (size > 0 ? size : 14)) };
            return true;
        }
    }

    /// <summary>Estimated text sizes: a character's advance is a fraction of the font size, a line is 1.2 sizes high.</summary>
    internal static class TextMetrics
    {
        internal const float LineHeight = 1.2f;

        internal static float Advance(char c)
        {
            if (c == ' ' || "il.,;:'!|Ijt()[]".IndexOf(c) >= 0) return 0.28f;
            if (char.IsUpper(c) || c == 'm' || c == 'w' || c == '@' || c == '%') return 0.68f;
            return 0.52f;
        }

        /// <summary>The text without rich-text tags such as &lt;b&gt; or &lt;color=red&gt;.</summary>
        internal static string Strip(string text)
        {
            if (text == null || text.IndexOf('<') < 0) return text ?? "";
            var sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                int close = text[i] == '<' ? text.IndexOf('>', i) : -1;
                if (close > i) { i = close; continue; }
                sb.Append(text[i]);
            }
            return sb.ToString();
        }

        static float Width(string s, float size)
        {
            float w = 0;
            foreach (var c in s) w += Advance(c) * size;
            return w;
        }

        /// <summary>The widths of the lines the text breaks into (wrapping at spaces beyond maxWidth when wrap is set).</summary>
        internal static List<float> Lines(string text, float size, float maxWidth, bool wrap)
        {
            var lines = new List<float>();
            foreach (var para in text.Replace("\r", "").Split('\n'))
            {
                if (!wrap || maxWidth <= 0) { lines.Add(Width(para, size)); continue; }
                float line = 0, space = Advance(' ') * size;
                bool first = true;
                foreach (var word in para.Split(' '))
                {
                    float w = Width(word, size);
                    if (!first && line + space + w > maxWidth) { lines.Add(line); line = w; }
                    else line = first ? w : line + space + w;
                    first = false;
                }
                lines.Add(line);
            }
            return lines;
        }

        internal static float PreferredWidth(string text, float size)
        {
            float max = 0;
            foreach (var w in Lines(text, size, 0, false)) max = Math.Max(max, w);
            return max;
        }

        internal static float PreferredHeight(string text, float size, float maxWidth) =>
            Lines(text, size, maxWidth, true).Count * size * LineHeight;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterial;
        Material material_;

        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        /// <summary>The material set, or the shared default UI material.</summary>
        public Material material
        {
            get
            {
                if (material_ != null) return material_;
                if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("UI/Default"));
                return defaultMaterial;
            }
            set => material_ = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        float fill = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public int fillOrigin { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    /// <summary>The lines of a Text laid out in its rect (estimated).</summary>
    public class TextGenerator
    {
        internal int lines;
        public int lineCount => lines;
    }

    public class Text : MaskableGraphic
    {
        readonly TextGenerator generator = new TextGenerator();

        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }

        string Shown => TextMetrics.Strip(text);

        public float preferredWidth => TextMetrics.PreferredWidth(Shown, fontSize);
        public float preferredHeight => TextMetrics.PreferredHeight(Shown, fontSize, rectTransform != null ? rectTransform.rect.width : 0f);

        public TextGenerator cachedTextGenerator
        {
            get
            {
                generator.lines = TextMetrics.Lines(Shown, fontSize, rectTransform != null ? rectTransform.rect.width : 0f, true).Count;
                return generator;
            }
        }
    }

    /// <summary>Finds the raycast-target Graphics of its canvas under the pointer, topmost first.</summary>
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.enabled) return;
            var found = new List<RaycastResult>();
            RaycastCanvas(canvas, eventData.position, found, this);
            found.Sort((a, b) => b.depth.CompareTo(a.depth));
            resultAppendList.AddRange(found);
        }

        /// <summary>Adds the Graphics under the canvas that are hit; depth is their drawing order (later is on top).</summary>
        internal static void RaycastCanvas(Canvas canvas, Vector2 screenPosition, List<RaycastResult> results, BaseRaycaster module)
        {
            var root = canvas.rootCanvas;
            // Overlay (or camera mode without a camera): screen pixels; world space: the canvas's camera or the main one.
            Camera cam = root.renderMode == RenderMode.ScreenSpaceOverlay ? null : root.worldCamera;
            if (root.renderMode == RenderMode.WorldSpace && cam == null && (cam = Camera.main) == null) return;
            var graphics = canvas.GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screenPosition, cam)) continue;
                if (!CanvasGroup.Allows(g, grp => grp.blocksRaycasts)) continue;
                results.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = module, depth = i,
                    sortingOrder = root.sortingOrder + (root.renderMode == RenderMode.ScreenSpaceOverlay ? 1 << 20 : 0),
                    screenPosition = screenPosition
                });
            }
        }
    }
}

// Stand-in for the Unity engine (immediate-mode GUI): only the types and members the project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }
    public enum TextClipping { Overflow, Clip }

    /// <summary>The GUI event being handled; its mouse position is in GUI coordinates (top-left origin).</summary>
    public class Event
    {
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public int button { get; set; }

        public static Event current { get; set; } = new Event { type = EventType.Repaint };

        public void Use() { type = EventType.Used; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = new Color(0, 0, 0, 1);
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            name = other.name; fontSize = other.fontSize; font = other.font; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; clipping = other.clipping; imagePosition = other.imagePosition; richText = other.richText;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight; contentOffset = other.contentOffset;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active);
            onNormal = Copy(other.onNormal); onHover = Copy(other.onHover); onActive = Copy(other.onActive);
        }

        static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };

        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public ImagePosition imagePosition { get; set; }
        public bool richText { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        public Vector2 contentOffset { get; set; }

        /// <summary>No font is measured: a line is taken as 1.15 times the font size (13 when unset).</summary>
        public float lineHeight => (float)Math.Round((fontSize > 0 ? fontSize : 13) * 1.15);

        /// <summary>A style named in a GUI call is looked up in the current skin.</summary>
        public static implicit operator GUIStyle(string str) => GUI.skin.GetStyle(str);
    }

    /// <summary>
    /// A skin is a set of named styles. The project's skin assets are not available, so a style asked
    /// for by name is created blank (with the skin's font) on first use and kept.
    /// </summary>
    public class GUISkin : ScriptableObject
    {
        readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The skin's font, which its styles are created with.</summary>
        public Font font { get; set; } = new Font("Arial");

        public GUIStyle GetStyle(string styleName) => FindStyle(styleName) ?? new GUIStyle();

        public GUIStyle FindStyle(string styleName)
        {
            if (styleName == null) return null;
            if (!styles.TryGetValue(styleName, out var s)) styles[styleName] = s = new GUIStyle { name = styleName, font = font };
            return s;
        }
    }

    public sealed class GUILayoutOption
    {
        internal readonly bool isWidth;
        internal readonly float value;
        internal GUILayoutOption(bool isWidth, float value) { this.isWidth = isWidth; this.value = value; }
    }

    /// <summary>
    /// Immediate-mode GUI: nothing is drawn. A button or slider answers only to a click that the host queued
    /// (QueueClick) and that falls inside its rect; the host runs the OnGUI calls through RunEvents.
    /// </summary>
    public static class GUI
    {
        static GUISkin defaultSkin, currentSkin;
        static readonly List<Vector2> queuedClicks = new List<Vector2>();
        // Scroll views: the offset they add to their contents and the area that receives clicks.
        static readonly Stack<(Vector2 offset, Rect clip)> clips = new Stack<(Vector2, Rect)>();

        public static GUISkin skin
        {
            get => currentSkin ?? (currentSkin = defaultSkin ?? (defaultSkin = new GUISkin()));
            set => currentSkin = value;
        }

        public static Color color { get; set; } = new Color(1, 1, 1, 1);
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Identity;

        internal static Matrix4x4 Identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };

        /// <summary>Host: queues a left click at a GUI position (pixels, top-left origin) for the next OnGUI events.</summary>
        internal static void QueueClick(Vector2 guiPosition) { lock (queuedClicks) queuedClicks.Add(guiPosition); }

        /// <summary>
        /// Frame loop: sends a Layout event, then MouseDown and MouseUp for each queued click, then Repaint,
        /// each to every OnGUI call in turn (each starting with the GUI state reset, as Unity does).
        /// </summary>
        internal static void RunEvents(IList<Action> onGUICalls)
        {
            Vector2[] clicks;
            lock (queuedClicks) { clicks = queuedClicks.ToArray(); queuedClicks.Clear(); }
            Dispatch(new Event { type = EventType.Layout }, onGUICalls);
            foreach (var p in clicks)
            {
                Dispatch(new Event { type = EventType.MouseDown, mousePosition = p }, onGUICalls);
                Dispatch(new Event { type = EventType.MouseUp, mousePosition = p }, onGUICalls);
            }
            Dispatch(new Event { type = EventType.Repaint }, onGUICalls);
        }

        static void Dispatch(Event e, IList<Action> onGUICalls)
        {
            foreach (var call in onGUICalls)
            {
                Event.current = e;
                currentSkin = null; color = new Color(1, 1, 1, 1); enabled = true; matrix = Identity;
                clips.Clear();
                GUILayoutUtility.Reset();
                call();
            }
            Event.current = new Event { type = EventType.Repaint };
        }

        /// <summary>The current event's mouse position in the coordinates of the current group, or null when it is outside.</summary>
        internal static Vector2? LocalMouse()
        {
            var e = Event.current;
            if (e == null) return null;
            var v = Unapply(matrix, e.mousePosition);
            if (clips.Count > 0)
            {
                var c = clips.Peek();
                if (!Inside(c.clip, v)) return null;
                v -= c.offset;
            }
            return v;
        }

        static bool Inside(Rect r, Vector2 p) => p.x >= r.x && p.x < r.x + r.width && p.y >= r.y && p.y < r.y + r.height;

        // The GUI matrix is used in the plane: a 2D affine map (rotation, scale, translation).
        internal static Vector2 Apply(Matrix4x4 m, Vector2 p) =>
            new Vector2(m.m00 * p.x + m.m01 * p.y + m.m03, m.m10 * p.x + m.m11 * p.y + m.m13);

        static Vector2 Unapply(Matrix4x4 m, Vector2 p)
        {
            float det = m.m00 * m.m11 - m.m01 * m.m10;
            if (Math.Abs(det) < 1e-12f) return p;
            float x = p.x - m.m03, y = p.y - m.m13;
            return new Vector2((m.m11 * x - m.m01 * y) / det, (m.m00 * y - m.m10 * x) / det);
        }

        internal static Vector2 Offset => clips.Count > 0 ? clips.Peek().offset : Vector2.zero;

        static bool Hit(Rect position) => enabled && LocalMouse() is Vector2 m && Inside(position, m);

        /// <summary>True on the release of a queued click inside the rect.</summary>
        internal static bool DoButton(Rect position)
        {
            var e = Event.current;
            if (e == null || (e.type != EventType.MouseDown && e.type != EventType.MouseUp) || !Hit(position)) return false;
            bool released = e.type == EventType.MouseUp;
            e.Use();
            return released;
        }

        public static bool Button(Rect position, string text) => DoButton(position);
        public static bool Button(Rect position, string text, GUIStyle style) => DoButton(position);

        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, string text, GUIStyle style) { }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

        /// <summary>A queued click inside the slider moves it to the clicked place.</summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            var e = Event.current;
            if (e == null || e.type != EventType.MouseDown || !Hit(position) || position.width <= 0) return value;
            var m = LocalMouse().Value;
            float t = Mathf.Clamp01((m.x - position.x) / position.width);
            e.Use();
            return leftValue + (rightValue - leftValue) * t;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            var parent = Offset;
            var clip = new Rect(position.x + parent.x, position.y + parent.y, position.width, position.height);
            clips.Push((new Vector2(clip.x - scrollPosition.x - viewRect.x, clip.y - scrollPosition.y - viewRect.y), clip));
            return scrollPosition;
        }

        public static void EndScrollView() { if (clips.Count > 0) clips.Pop(); }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(true, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(false, height);

        public static void BeginHorizontal(params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(options);
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.BeginGroup(options);
        public static void EndHorizontal() => GUILayoutUtility.EndGroup();

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.DoButton(GUILayoutUtility.Next(options));
        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) => GUI.DoButton(GUILayoutUtility.Next(options));

        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) => GUILayoutUtility.Next(options);
        public static void Box(Texture image, params GUILayoutOption[] options) => GUILayoutUtility.Next(options);
    }

    /// <summary>
    /// A small layout: controls stack downwards from the top-left corner, or rightwards inside a
    /// horizontal group; a control's size is its Width/Height options (100 by 20 otherwise).
    /// </summary>
    public static class GUILayoutUtility
    {
        class Group { public Rect rect; public bool horizontal; public float used, thickness; public GUILayoutOption[] options; }

        static readonly Stack<Group> groups = new Stack<Group>();
        static Rect lastRect;

        internal static void Reset()
        {
            groups.Clear();
            groups.Push(new Group { rect = new Rect(0, 0, 0, 0) });
            lastRect = new Rect(0, 0, 1, 1);
        }

        static Group Top { get { if (groups.Count == 0) Reset(); return groups.Peek(); } }

        static float Option(GUILayoutOption[] options, bool width, float fallback)
        {
            float v = fallback;
            if (options != null) foreach (var o in options) if (o.isWidth == width) v = o.value;
            return v;
        }

        static Rect Place(float w, float h)
        {
            var g = Top;
            Rect r = g.horizontal ? new Rect(g.rect.x + g.used, g.rect.y, w, h) : new Rect(g.rect.x, g.rect.y + g.used, w, h);
            g.used += g.horizontal ? w : h;
            g.thickness = Math.Max(g.thickness, g.horizontal ? h : w);
            return r;
        }

        internal static Rect Next(GUILayoutOption[] options) => lastRect = Place(Option(options, true, 100f), Option(options, false, 20f));

        internal static void BeginGroup(GUILayoutOption[] options)
        {
            var parent = Top;
            var origin = parent.horizontal ? new Vector2(parent.rect.x + parent.used, parent.rect.y) : new Vector2(parent.rect.x, parent.rect.y + parent.used);
            groups.Push(new Group { rect = new Rect(origin.x, origin.y, 0, 0), horizontal = true, options = options });
        }

        internal static void EndGroup()
        {
            if (groups.Count <= 1) return;
            var g = groups.Pop();
            lastRect = Place(Option(g.options, true, g.used), Option(g.options, false, g.thickness));
        }

        public static Rect GetLastRect() => lastRect;
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard (kept in memory).</summary>
        public static string systemCopyBuffer { get; set; } = "";

        public static Vector2 GUIToScreenPoint(Vector2 guiPoint)
        {
            var o = GUI.Offset;
            return GUI.Apply(GUI.matrix, new Vector2(guiPoint.x + o.x, guiPoint.y + o.y));
        }

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            // matrix = translate(pivot) * rotate(angle) * translate(-pivot) * matrix, in the plane
            var o = GUI.Offset;
            float px = pivotPoint.x + o.x, py = pivotPoint.y + o.y;
            float a = angle * (float)Math.PI / 180f, c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            var m = GUI.matrix;
            var r = GUI.Identity;
            r.m00 = c * m.m00 - s * m.m10; r.m01 = c * m.m01 - s * m.m11;
            r.m10 = s * m.m00 + c * m.m10; r.m11 = s * m.m01 + c * m.m11;
            float tx = m.m03 - px, ty = m.m13 - py;
            r.m03 = c * tx - s * ty + px; r.m13 = s * tx + c * ty + py;
            r.m22 = m.m22; r.m33 = m.m33;
            GUI.matrix = r;
        }
    }
}

// Stand-in for the Unity engine (UI layout): only the types and members the project calls.
// Real: the rect of a RectTransform comes from its anchors, pivot, sizeDelta and its parent's rect;
// anchoredPosition is the pivot's offset from the anchor point and is kept when the parent's rect
// changes. A root Canvas in screen space is driven as in Unity: it has the screen's size divided by
// its scale factor (CanvasScaler), sits on the screen in overlay mode (world units = pixels) or
// fills the camera's view in camera mode. RectTransformUtility maps screen points with or without
// a camera. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public sealed class RectTransform : Transform
    {
        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f);
        Vector2 piv = new Vector2(0.5f, 0.5f), size = new Vector2(100f, 100f);
        // The parent, its rect and the local position of the last layout.
        Transform laidParent;
        Rect laidParentRect;
        Vector3 laidLocal;

        internal RectTransform() { }

        public Vector2 anchorMin { get => aMin; set => KeepingAnchored(() => aMin = value); }
        public Vector2 anchorMax { get => aMax; set => KeepingAnchored(() => aMax = value); }
        public Vector2 pivot { get => piv; set => KeepingAnchored(() => piv = value); }

        public Vector2 sizeDelta
        {
            get { Sync(); return size; }
            set { Sync(); size = value; ChildrenChanged(); }
        }

        public Vector2 anchoredPosition
        {
            get { Sync(); return AnchoredIn(laidParentRect); }
            set
            {
                Sync();
                var r = AnchorPoint(laidParentRect);
                localPosition = new Vector3(r.x + value.x, r.y + value.y, localPos.z);
                laidLocal = localPos;
            }
        }

        /// <summary>The lower-left corner's offset from the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get { var ap = anchoredPosition; return new Vector2(ap.x - size.x * piv.x, ap.y - size.y * piv.y); }
            set
            {
                var o = offsetMin;
                float dx = value.x - o.x, dy = value.y - o.y;
                var ap = anchoredPosition;
                sizeDelta = new Vector2(size.x - dx, size.y - dy);
                anchoredPosition = new Vector2(ap.x + dx * (1f - piv.x), ap.y + dy * (1f - piv.y));
            }
        }

        /// <summary>The upper-right corner's offset from the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get { var ap = anchoredPosition; return new Vector2(ap.x + size.x * (1f - piv.x), ap.y + size.y * (1f - piv.y)); }
            set
            {
                var o = offsetMax;
                float dx = value.x - o.x, dy = value.y - o.y;
                var ap = anchoredPosition;
                sizeDelta = new Vector2(size.x + dx, size.y + dy);
                anchoredPosition = new Vector2(ap.x + dx * piv.x, ap.y + dy * piv.y);
            }
        }

        /// <summary>The rectangle in local space: its origin is the pivot.</summary>
        public Rect rect
        {
            get
            {
                Sync();
                var pr = laidParentRect;
                float w = size.x + (aMax.x - aMin.x) * pr.width, h = size.y + (aMax.y - aMin.y) * pr.height;
                return new Rect(-piv.x * w, -piv.y * h, w, h);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        /// <summary>Sets the width (axis 0) or height (1) of the rect, keeping the anchors.</summary>
        internal void SetSize(int axis, float value)
        {
            Sync();
            float stretch = Axes.Get(aMax, axis) - Axes.Get(aMin, axis);
            sizeDelta = Axes.With(size, axis, value - stretch * (axis == 0 ? laidParentRect.width : laidParentRect.height));
        }

        Vector2 AnchorPoint(Rect pr) => new Vector2(
            pr.x + pr.width * (aMin.x + (aMax.x - aMin.x) * piv.x),
            pr.y + pr.height * (aMin.y + (aMax.y - aMin.y) * piv.y));

        Vector2 AnchoredIn(Rect pr)
        {
            var r = AnchorPoint(pr);
            return new Vector2(localPos.x - r.x, localPos.y - r.y);
        }

        void KeepingAnchored(Action change)
        {
            var ap = anchoredPosition;
            change();
            anchoredPosition = ap;
            ChildrenChanged();
        }

        /// <summary>The rect of the parent as this object is laid out in (zero for a non-UI parent).</summary>
        Rect ParentRect() => parentT is RectTransform p ? p.rect : default(Rect);

        /// <summary>Lays the object out again when its parent or its parent's rect changed, keeping anchoredPosition,
        /// as Unity does. A reparenting that moved the local position (world position kept) keeps that position.</summary>
        internal void Sync()
        {
            var canvas = gameObject.GetComponent<Canvas>();
            if ((object)parentT == null && canvas != null && canvas.renderMode != RenderMode.WorldSpace)
            {
                DriveRootCanvas(canvas);
                return;
            }
            var pr = ParentRect();
            bool reparented = !ReferenceEquals(laidParent, parentT);
            laidParent = parentT;
            if (!(reparented && (localPos.x != laidLocal.x || localPos.y != laidLocal.y)) && pr != laidParentRect)
            {
                var ap = AnchoredIn(laidParentRect);
                var r = AnchorPoint(pr);
                var lp = new Vector3(r.x + ap.x, r.y + ap.y, localPos.z);
                if (lp != localPos) localPosition = lp;
            }
            bool parentResized = pr != laidParentRect;
            laidParentRect = pr;
            laidLocal = localPos;
            if (parentResized) ApplyFitters();
        }

        /// <summary>To be called by Transform.SetParent once the parent is set: with the world position kept the
        /// local position stands (anchoredPosition follows from it), otherwise anchoredPosition is kept in the new
        /// parent. Without this call Sync guesses from whether the local position moved.</summary>
        internal void OnParentChanged(bool worldPositionStays)
        {
            if (worldPositionStays) laidLocal = new Vector3(float.NaN, float.NaN, 0f);
            else laidLocal = localPos;
            Sync();
        }

        /// <summary>A root canvas in screen space has the screen's size and follows the screen or the camera.</summary>
        void DriveRootCanvas(Canvas canvas)
        {
            var cam = canvas.renderMode == RenderMode.ScreenSpaceCamera ? canvas.worldCamera : null;
            var pixels = canvas.PixelSize();
            float s = canvas.scaleFactor, w = pixels.x, h = pixels.y;
            aMin = aMax = Vector2.zero;
            piv = new Vector2(0.5f, 0.5f);
            size = new Vector2(w / s, h / s);
            laidParent = null;
            laidParentRect = default(Rect);
            Vector3 pos, scale;
            Quaternion rot;
            if (cam == null)
            {
                pos = new Vector3(w / 2f, h / 2f, 0f);
                rot = Quaternion.identity;
                scale = new Vector3(s, s, s);
            }
            else
            {
                // In front of the camera at planeDistance, filling its view.
                var ct = cam.transform;
                float d = canvas.planeDistance;
                float viewHeight = cam.orthographic ? 2f * cam.orthographicSize : 2f * d * (float)Math.Tan(cam.fieldOfView * Math.PI / 360.0);
                float k = viewHeight / h * s;
                pos = ct.position + ct.forward * d;
                rot = ct.rotation;
                scale = new Vector3(k, k, k);
            }
            if (localPos != pos) localPosition = pos;
            if (localRot != rot) localRotation = rot;
            if (localScl != scale) localScale = scale;
            laidLocal = localPos;
        }

        /// <summary>Lays out the children again after this rect changed.</summary>
        void ChildrenChanged()
        {
            foreach (var c in children)
                if (c is RectTransform rt) { rt.Sync(); rt.ChildrenChanged(); }
            ApplyFitters();
        }

        void ApplyFitters()
        {
            foreach (var f in gameObject.GetComponents<UI.AspectRatioFitter>()) f.Apply();
        }
    }

    /// <summary>A vector's component along an axis (0 = x, 1 = y).</summary>
    internal static class Axes
    {
        internal static float Get(Vector2 v, int axis) => axis == 0 ? v.x : v.y;
        internal static Vector2 With(Vector2 v, int axis, float value) => axis == 0 ? new Vector2(value, v.y) : new Vector2(v.x, value);
    }

    public static class RectTransformUtility
    {
        /// <summary>The point where the screen point's ray meets the rect's plane, in world space; false if it misses.</summary>
        static bool ScreenPointToWorld(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 world)
        {
            if (cam == null)
            {
                world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
                // Overlay: the screen is the plane z = the rect's z, when the rect faces the screen.
                var n0 = rect.rotation * Vector3.forward;
                if (Math.Abs(n0.z) > 1e-6f && (Math.Abs(n0.x) > 1e-6f || Math.Abs(n0.y) > 1e-6f))
                {
                    var p = rect.position;
                    world.z = p.z - (n0.x * (screenPoint.x - p.x) + n0.y * (screenPoint.y - p.y)) / n0.z;
                }
                return true;
            }
            var ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
            var n = rect.rotation * Vector3.forward;
            float denom = Vector3.Dot(n, ray.direction);
            world = Vector3.zero;
            if (Math.Abs(denom) < 1e-8f) return false;
            float t = Vector3.Dot(rect.position - ray.origin, n) / denom;
            if (t < 0f) return false;
            world = ray.origin + ray.direction * t;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorld(rect, screenPoint, cam, out var world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) =>
            RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            // A rect scaled to nothing (its own or a parent's scale is 0 in x or y) has no area, as in Unity.
            var s = rect.lossyScale;
            if (s.x == 0f || s.y == 0f) return false;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p)) return false;
            var r = rect.rect;
            return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }

    /// <summary>Plain: sorting and drawing are not done; the render mode, camera and scale drive the layout.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        internal Canvas() { }

        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }
        public int targetDisplay { get; set; }

        /// <summary>The CanvasScaler's factor on a root canvas, else the one set (1 by default).</summary>
        public float scaleFactor
        {
            get
            {
                var scaler = (object)transform.parentT == null ? GetComponent<UI.CanvasScaler>() : null;
                return scaler != null && scaler.enabled ? scaler.ComputeScaleFactor(PixelSize()) : ownScale;
            }
            set => ownScale = value;
        }
        float ownScale = 1f;

        /// <summary>The size in pixels a root canvas covers: its camera's in camera mode, else the screen's.</summary>
        internal Vector2 PixelSize()
        {
            var cam = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
            return cam != null ? new Vector2(cam.pixelWidth, cam.pixelHeight) : new Vector2(Screen.width, Screen.height);
        }

        internal bool isRootCanvas => (object)transform.parentT == null || transform.parentT.GetComponentInParent<Canvas>() == null;
        internal Canvas rootCanvas
        {
            get
            {
                var c = this;
                for (var t = transform.parentT; (object)t != null; t = t.parentT)
                {
                    var p = t.GetComponent<Canvas>();
                    if (p != null && p.enabled) c = p;
                }
                return c;
            }
        }

        /// <summary>Layout is computed when asked for, so there is nothing left to update.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        internal CanvasGroup() { }

        public float alpha { get => a; set => a = Mathf.Clamp01(value); }
        float a = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        /// <summary>Whether the groups above a component let it be interacted with (test) or hit.</summary>
        internal static bool Allows(Component c, Func<CanvasGroup, bool> test)
        {
            for (var t = c.transform; (object)t != null; t = t.parentT)
                foreach (var g in t.gameObject.GetComponents<CanvasGroup>())
                    if (g.enabled && !test(g)) return false;
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : EventSystems.UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }

        internal float ComputeScaleFactor(Vector2 pixels)
        {
            if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return scaleFactor;
            // Unity's "match width or height": a blend of the two scales in log2 space.
            double lw = Math.Log(pixels.x / (double)referenceResolution.x, 2), lh = Math.Log(pixels.y / (double)referenceResolution.y, 2);
            return (float)Math.Pow(2, lw + (lh - lw) * Mathf.Clamp01(matchWidthOrHeight));
        }
    }
}

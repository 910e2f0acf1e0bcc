// Stand-in for DOTween (DG.Tweening): only the members the project calls. The DO... shortcuts on engine components.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        // Each shortcut reads its start value when the tween starts and writes the eased value each frame.
        static Tweener Make(object target, float duration, Func<Action<float>> begin) =>
            DOTween.Add(new Tweener(target, duration, begin));

        /// <summary>Kills every tween on target; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) =>
            DOTween.Kill(tween => Equals(tween.target, target), complete);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            Make(target, duration, () =>
            {
                float start = target.alpha;
                return t => target.alpha = TweenMath.Lerp(start, endValue, t);
            });

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Make(target, duration, () =>
            {
                float start = target.color.a;
                return t =>
                {
                    Color c = target.color;
                    c.a = TweenMath.Lerp(start, endValue, t);
                    target.color = c;
                };
            });

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            Make(target, duration, () =>
            {
                Color start = target.color;
                return t => target.color = TweenMath.Lerp(start, endValue, t);
            });

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            endValue = Math.Max(0f, Math.Min(1f, endValue));
            return Make(target, duration, () =>
            {
                float start = target.fillAmount;
                return t => target.fillAmount = TweenMath.Lerp(start, endValue, t);
            });
        }

        /// <summary>
        /// Unlike DOTween's DOAnchorPos, which takes an optional snapping argument that rounds
        /// values to whole numbers, this stub has no such argument and always writes unrounded
        /// positions; DOSizeDelta and DOMove below lack it too.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            Make(target, duration, () =>
            {
                Vector2 start = target.anchoredPosition;
                return t => target.anchoredPosition = TweenMath.Lerp(start, endValue, t);
            });

        // The X and Y variants move one axis and leave the other where it is at each frame.
        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            Make(target, duration, () =>
            {
                float start = target.anchoredPosition.x;
                return t => target.anchoredPosition = new Vector2(TweenMath.Lerp(start, endValue, t), target.anchoredPosition.y);
            });

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            Make(target, duration, () =>
            {
                float start = target.anchoredPosition.y;
                return t => target.anchoredPosition = new Vector2(target.anchoredPosition.x, TweenMath.Lerp(start, endValue, t));
            });

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration) =>
            Make(target, duration, () =>
            {
                Vector2 start = target.sizeDelta;
                return t => target.sizeDelta = TweenMath.Lerp(start, endValue, t);
            });

        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration) =>
            Make(target, duration, () =>
            {
                Vector2 start = new Vector2(target.preferredWidth, target.preferredHeight);
                return t =>
                {
                    Vector2 size = TweenMath.Lerp(start, endValue, t);
                    target.preferredWidth = size.x;
                    target.preferredHeight = size.y;
                };
            });

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Make(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return t => target.localScale = TweenMath.Lerp(start, endValue, t);
            });

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            Make(target, duration, () =>
            {
                float start = target.localScale.y;
                return t =>
                {
                    Vector3 s = target.localScale;
                    s.y = TweenMath.Lerp(start, endValue, t);
                    target.localScale = s;
                };
            });

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) =>
            Make(target, duration, () =>
            {
                Vector3 start = target.position;
                return t => target.position = TweenMath.Lerp(start, endValue, t);
            });

        /// <summary>Turns the local Euler angles to endValue, each axis the short way round.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) =>
            Make(target, duration, () =>
            {
                // DOTween's DOLocalRotate takes a RotateMode argument, but this stub has none and
                // only turns each Euler axis by its own shortest signed angle.
                Vector3 start = target.localEulerAngles;
                Vector3 turn = new Vector3(TweenMath.ShortTurn(start.x, endValue.x),
                    TweenMath.ShortTurn(start.y, endValue.y), TweenMath.ShortTurn(start.z, endValue.z));
                return t => target.localEulerAngles = t == 1f ? endValue : start + turn * t;
            });

        /// <summary>Shakes the scale by punch and back to where it started: vibrato oscillations that
        /// die out over the duration; elasticity (0..1) is how far each swing goes back past the start.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity) =>
            Make(target, duration, () =>
            {
                Vector3 start = target.localScale;
                int swings = Math.Max(1, vibrato);
                float back = Math.Max(0f, Math.Min(1f, elasticity));
                return t =>
                {
                    if (t == 1f) { target.localScale = start; return; }
                    float wave = (float)Math.Sin(2.0 * Math.PI * swings * t);
                    if (wave < 0f) wave *= back;
                    target.localScale = start + punch * (wave * (1f - t));
                };
            });

        /// <summary>Types endValue over the duration, writing over the text that was there.</summary>
        public static Tweener DOText(this TMP_Text target, string endValue, float duration)
        {
            endValue = endValue ?? "";
            return Make(target, duration, () =>
            {
                string start = target.text ?? "";
                return t =>
                {
                    // The count of characters shown is taken over the raw string, so rich-text
                    // tags are typed out one character at a time, unlike DOTween, which by default
                    // treats each tag as a unit.
                    int shown = t == 1f ? endValue.Length : Math.Max(0, Math.Min(endValue.Length, (int)(endValue.Length * t)));
                    target.text = endValue.Substring(0, shown) + (start.Length > shown ? start.Substring(shown) : "");
                };
            });
        }
    }

    /// <summary>Interpolation that lands exactly on the end value at 1 (eases may overshoot in between).</summary>
    static class TweenMath
    {
        internal static float Lerp(float a, float b, float t) => t == 1f ? b : a + (b - a) * t;
        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t) => new Vector2(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t));
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) => new Vector3(Lerp(a.x, b.x, t), Lerp(a.y, b.y, t), Lerp(a.z, b.z, t));
        internal static Color Lerp(Color a, Color b, float t) => new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));

        // The signed angle, in (-180, 180], that turns from one angle to another.
        internal static float ShortTurn(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d <= -180f) d += 360f;
            return d;
        }
    }
}

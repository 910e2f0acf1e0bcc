// Stand-in for DOTween (DG.Tweening): only the members the project calls. Tweens, their eases and loops.
using System;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public enum Ease { Linear, OutQuad, OutBack, InFlash, OutFlash, InOutBounce }

    public enum LoopType { Restart, Yoyo }

    /// <summary>A running animation. It advances on the frame loop (see DOTween), applies its eased
    /// fraction through the setter it was made with, and is killed once complete.</summary>
    public abstract class Tween
    {
        internal object target;
        internal object id;
        internal float duration;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;             // -1: infinite
        internal LoopType loopType = LoopType.Restart;
        internal TweenCallback onComplete, onStepComplete;
        internal bool active = true, complete;

        float elapsed;
        int stepsDone;

        /// <summary>Reads the start values (on the first update, as the tween starts) and returns the
        /// setter of an eased fraction: 0 gives the start value, 1 exactly the end value.</summary>
        internal abstract Action<float> Begin();
        Action<float> apply;

        internal void Advance(float deltaTime)
        {
            if (apply == null) apply = Begin();
            elapsed += deltaTime;
            while (active)
            {
                if (duration > 0f && elapsed < duration) { Apply(elapsed / duration); return; }
                Apply(1f);
                stepsDone++;
                if (loops >= 0 && stepsDone >= Math.Max(1, loops)) { Finish(); return; }
                onStepComplete?.Invoke();
                if (duration <= 0f) return;   // a zero-length endless loop takes one step a frame
                elapsed -= duration;
            }
        }

        // x is the time fraction inside the current loop step; Yoyo plays every other step backwards.
        void Apply(float x)
        {
            bool backwards = loopType == LoopType.Yoyo && stepsDone % 2 == 1;
            apply(Eases.Evaluate(ease, backwards ? 1f - x : x));
        }

        void Finish()
        {
            complete = true;
            onStepComplete?.Invoke();
            onComplete?.Invoke();
            KillTween(false);
        }

        /// <summary>Stops the tween; with complete, it first jumps to its final state and calls
        /// OnComplete (an endless tween has no final state and stays where it is).</summary>
        internal void KillTween(bool completeFirst)
        {
            if (!active) return;
            if (completeFirst && !complete && loops >= 0)
            {
                if (apply == null) apply = Begin();
                stepsDone = Math.Max(1, loops) - 1;
                Apply(1f);
                complete = true;
                onComplete?.Invoke();
            }
            active = false;
            DOTween.Remove(this);
        }
    }

    /// <summary>A tween of one value from its current state to an end value.</summary>
    public class Tweener : Tween
    {
        readonly Func<Action<float>> begin;

        internal Tweener(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
        }

        internal override Action<float> Begin() => begin();
    }

    /// <summary>The easing curves: a time fraction in [0,1] to a value fraction (0 at 0, exactly 1 at 1).</summary>
    static class Eases
    {
        const float BackOvershoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InFlash: return t * t;                  // one flash: accelerating
                case Ease.OutFlash:                               // one flash: decelerating
                case Ease.OutQuad: return t * (2f - t);
                case Ease.OutBack:
                    float u = t - 1f;
                    return 1f + u * u * ((BackOvershoot + 1f) * u + BackOvershoot);
                case Ease.InOutBounce:
                    return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default: return t;
            }
        }

        // Four bounces of decreasing height, landing at 1.
        static float OutBounce(float t)
        {
            const float k = 7.5625f, w = 2.75f;
            if (t < 1f / w) return k * t * t;
            if (t < 2f / w) { t -= 1.5f / w; return k * t * t + 0.75f; }
            if (t < 2.5f / w) { t -= 2.25f / w; return k * t * t + 0.9375f; }
            t -= 2.625f / w;
            return k * t * t + 0.984375f;
        }
    }
}

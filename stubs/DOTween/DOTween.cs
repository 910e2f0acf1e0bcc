// Stand-in for DOTween (DG.Tweening): only the members the project calls. The tween list, its frame driver, the chained settings.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();
        static TweenDriver driver;

        /// <summary>Tweens a value read by getter and written by setter to endValue.</summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new Tweener(null, duration, () =>
            {
                float start = getter();
                return t => setter(TweenMath.Lerp(start, endValue, t));
            }));
        }

        /// <summary>Kills the tweens on target that have the given id; returns how many.</summary>
        public static int Kill(object target, object id, bool complete = false) =>
            Kill(tween => Equals(tween.target, target) && Equals(tween.id, id), complete);

        internal static int Kill(System.Predicate<Tween> match, bool complete)
        {
            int killed = 0;
            foreach (Tween tween in running.ToArray())
            {
                if (tween.active && match(tween))
                {
                    tween.KillTween(complete);
                    killed++;
                }
            }
            return killed;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (driver == null)
            {
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<TweenDriver>();
            }
            running.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) => running.Remove(tween);

        // Called once a frame by the driver. Tweens made during this update start on the next one.
        internal static void Update(float deltaTime)
        {
            foreach (Tween tween in running.ToArray())
            {
                if (!tween.active) continue;
                // A tween whose target was destroyed is dropped silently, as DOTween's safe mode does.
                if (tween.target is Object unityObject && unityObject == null) { tween.active = false; Remove(tween); continue; }
                try { tween.Advance(deltaTime); }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                    tween.active = false;
                    Remove(tween);
                }
            }
        }
    }

    /// <summary>The hidden component that advances every tween on the engine's frame loop.</summary>
    class TweenDriver : MonoBehaviour
    {
        void Update() => DOTween.Update(Time.deltaTime);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween { tween.ease = ease; return tween; }
        public static T SetId<T>(this T tween, object id) where T : Tween { tween.id = id; return tween; }
        public static T SetLoops<T>(this T tween, int loops, LoopType loopType) where T : Tween
        {
            tween.loops = loops < 0 ? -1 : loops;
            tween.loopType = loopType;
            return tween;
        }
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween { tween.onComplete = action; return tween; }
        public static T OnStepComplete<T>(this T tween, TweenCallback action) where T : Tween { tween.onStepComplete = action; return tween; }
    }

    public static class TweenExtensions
    {
        /// <summary>True until the tween is killed (a completed tween is killed).</summary>
        public static bool IsActive(this Tween tween) => tween != null && tween.active;
        public static bool IsPlaying(this Tween tween) => tween.active && !tween.complete;
        public static void Kill(this Tween tween, bool complete = false) => tween.KillTween(complete);
    }
}

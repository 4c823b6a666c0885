// Stand-in for DOTween's settings and control extensions (SetEase, SetUpdate, OnComplete, Append,
// Kill, Complete …), with the shapes part 005 calls them in.
using System;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.EaseKind = ease;
            t.EaseCurve = null;
            return t;
        }

        /// <summary>Eases along <paramref name="animCurve"/>, read over 0..1.</summary>
        public static T SetEase<T>(this T t, UnityEngine.AnimationCurve animCurve) where T : Tween
        {
            t.EaseCurve = animCurve;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.Independent = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.Delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.Loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.LoopKind = loopType;
            return t.SetLoops(loops);
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.StartCallback = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.CompleteCallback = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t.KillCallback = action;
            return t;
        }

        /// <summary>Runs the tween from its end value back to the target's current value.</summary>
        public static TweenerCore<T> From<T>(this TweenerCore<T> t)
        {
            t.SetFromCurrent();
            return t;
        }

        /// <summary>Runs the tween from <paramref name="fromValue"/> to its end value.</summary>
        public static TweenerCore<T> From<T>(this TweenerCore<T> t, T fromValue)
        {
            t.SetFrom(fromValue);
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(s.Duration, t, true);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Add(s.LastAppendTime, t, false);
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Add(atPosition, t, false);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.Duration += interval;
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.AddCallback(s.Duration, callback);
            return s;
        }

        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback)
        {
            s.AddCallback(atPosition, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Kills the tween; with <paramref name="complete"/> it first jumps to its end and calls OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.Killed) return;
            if (complete) t.DoComplete();
            t.DoKill();
        }

        /// <summary>Jumps to the end and calls OnComplete (not for infinite loops).</summary>
        public static void Complete(this Tween t)
        {
            t?.DoComplete();
        }

        public static bool IsActive(this Tween t) => t != null && !t.Killed;

        public static bool IsComplete(this Tween t) => t != null && t.Completed;

        public static void Play(this Tween t)
        {
            if (t != null && !t.Killed) t.Playing = true;
        }

        public static void Pause(this Tween t)
        {
            if (t != null) t.Playing = false;
        }
    }
}

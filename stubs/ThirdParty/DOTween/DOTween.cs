// Stand-in for DOTween's entry points (DG.Tweening.DOTween, DOVirtual): creating tweens and sequences,
// killing them by target, and the per-frame update that the engine stand-in's frame loop calls.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public static partial class DOTween
    {
        internal static readonly List<Tween> Active = new List<Tween>();

        internal static void Register(Tween tween)
        {
            Active.Add(tween);
            DOTweenRunner.Ensure();
        }

        /// <summary>Advances every playing tween: scaled time for most, unscaled for those set to independent update.</summary>
        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var tween in Active.ToArray())
            {
                if (tween.Killed || tween.InSequence || !tween.Playing) continue;
                // A tween whose target object was destroyed is killed, not advanced.
                if (tween.Target is UnityEngine.Object target && !target)
                {
                    tween.DoKill();
                    continue;
                }
                tween.Advance(tween.Independent ? unscaledDeltaTime : deltaTime);
            }
        }

        internal static int ForTarget(object target, Action<Tween> action)
        {
            var count = 0;
            foreach (var tween in Active.ToArray())
            {
                if (tween.Killed || tween.InSequence || !Equals(tween.Target, target)) continue;
                action(tween);
                count++;
            }
            return count;
        }

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
        }

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            var tween = To(() => startValue, setter, endValue, duration);
            return tween;
        }

        public static Sequence Sequence() => new Sequence();

        /// <summary>
        /// This matches only tweens whose target equals the argument; DOTween's Kill also matches
        /// tweens whose id, set with SetId, equals it.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            return ForTarget(targetOrId, t => t.Kill(complete));
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            var value = from;
            return DOTween.To(() => value, v => { value = v; onVirtualUpdate(v); }, to, duration);
        }

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return DOTween.Sequence().AppendInterval(delay).OnComplete(callback).SetUpdate(ignoreTimeScale);
        }
    }

    public delegate void TweenCallback<in T>(T value);
}

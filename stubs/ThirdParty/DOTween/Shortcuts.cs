// Stand-in for DOTween's shortcut extensions (DG.Tweening.ShortcutExtensions, DOTweenModuleUI,
// DOTweenModuleAudio, DOTweenModuleSprite): each DO… method tweens one property of its target from its
// value when the tween starts to the given end value; DOKill and DOComplete act on the target's tweens.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween's RotateMode also has WorldAxisAdd, which this stub leaves out.
    /// </summary>
    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        LocalAxisAdd
    }

    public static partial class DOTween
    {
        public static TweenerCore<Vector2> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2>(getter, setter, endValue, duration, Vector2.LerpUnclamped);
        }
    }

    internal static class Tweens
    {
        internal static TweenerCore<float> Float(object target, DOGetter<float> getter, DOSetter<float> setter, float end, float duration)
        {
            return new TweenerCore<float>(getter, setter, end, duration, Mathf.LerpUnclamped) { Target = target };
        }

        internal static TweenerCore<Vector2> Vector2(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 end, float duration)
        {
            return new TweenerCore<Vector2>(getter, setter, end, duration, UnityEngine.Vector2.LerpUnclamped) { Target = target };
        }

        internal static TweenerCore<Vector3> Vector3(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 end, float duration)
        {
            return new TweenerCore<Vector3>(getter, setter, end, duration, UnityEngine.Vector3.LerpUnclamped) { Target = target };
        }

        internal static TweenerCore<Color> Color(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color end, float duration)
        {
            return new TweenerCore<Color>(getter, setter, end, duration, UnityEngine.Color.LerpUnclamped) { Target = target };
        }

        /// <summary>Tweens only the alpha of a colour.</summary>
        internal static TweenerCore<float> Alpha(object target, DOGetter<Color> getter, DOSetter<Color> setter, float end, float duration)
        {
            return Float(target, () => getter().a, a => { var c = getter(); c.a = a; setter(c); }, end, duration);
        }

        /// <summary>Tweens Euler angles: Fast takes the shortest way to each angle, FastBeyond360 the given one,
        /// LocalAxisAdd adds the angles to the rotation the target had when the tween started.</summary>
        internal static TweenerCore<Vector3> Rotation(Transform target, bool local, Vector3 end, float duration, RotateMode mode)
        {
            DOGetter<Quaternion> read = local ? () => target.localRotation : () => target.rotation;
            DOSetter<Quaternion> write = local ? q => target.localRotation = q : q => target.rotation = q;
            if (mode == RotateMode.LocalAxisAdd)
            {
                var baseRotation = Quaternion.identity;
                return new TweenerCore<Vector3>(() => UnityEngine.Vector3.zero, v => target.localRotation = baseRotation * Quaternion.Euler(v),
                    end, duration, UnityEngine.Vector3.LerpUnclamped)
                {
                    Target = target,
                    AdjustEnd = (start, e) => { baseRotation = target.localRotation; return e; }
                };
            }
            var tween = new TweenerCore<Vector3>(() => read().eulerAngles, v => write(Quaternion.Euler(v)), end, duration,
                UnityEngine.Vector3.LerpUnclamped) { Target = target };
            if (mode == RotateMode.Fast)
            {
                tween.AdjustEnd = (start, e) => new Vector3(start.x + Mathf.DeltaAngle(start.x, e.x),
                    start.y + Mathf.DeltaAngle(start.y, e.y), start.z + Mathf.DeltaAngle(start.z, e.z));
            }
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        public static int DOKill(this Material target, bool complete = false) => DOTween.Kill(target, complete);

        /// <summary>Brings the target's tweens to their end at once.</summary>
        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            // The withCallbacks argument is ignored here. In DOTween it decides whether the
            // callbacks inside a completed sequence fire.
            return DOTween.ForTarget(target, t => t.DoComplete());
        }

        /// <summary>
        /// The snapping argument is ignored here and in every other shortcut that takes it. In
        /// DOTween, true rounds the tweened values to whole numbers.
        /// </summary>
        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Tweens.Vector3(target, () => target.position, v => target.position = v, endValue, duration);

        public static TweenerCore<float> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => Tweens.Float(target, () => target.position.x, v => { var p = target.position; p.x = v; target.position = p; }, endValue, duration);

        public static TweenerCore<float> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Tweens.Float(target, () => target.position.y, v => { var p = target.position; p.y = v; target.position = p; }, endValue, duration);

        public static TweenerCore<Vector3> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Tweens.Vector3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
            => Tweens.Vector3(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<float> DOScaleX(this Transform target, float endValue, float duration)
            => Tweens.Float(target, () => target.localScale.x, v => { var s = target.localScale; s.x = v; target.localScale = s; }, endValue, duration);

        public static TweenerCore<float> DOScaleY(this Transform target, float endValue, float duration)
            => Tweens.Float(target, () => target.localScale.y, v => { var s = target.localScale; s.y = v; target.localScale = s; }, endValue, duration);

        public static TweenerCore<Vector3> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Tweens.Rotation(target, false, endValue, duration, mode);

        public static TweenerCore<Vector3> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Tweens.Rotation(target, true, endValue, duration, mode);

        public static TweenerCore<Quaternion> DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
            => new TweenerCore<Quaternion>(() => target.rotation, q => target.rotation = q, endValue, duration, Quaternion.SlerpUnclamped) { Target = target };

        /// <summary>Pushes the scale by <paramref name="punch"/> and lets it swing back, <paramref name="vibrato"/> times, to where it started.</summary>
        public static TweenerCore<Vector3> DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var swings = Math.Max(1, vibrato);
            return new TweenerCore<Vector3>(() => target.localScale, v => target.localScale = v, default, duration,
                (start, end, t) => start + punch * (Mathf.Sin(t * Mathf.PI * swings) * Mathf.Pow(1f - t, Mathf.Max(0.01f, elasticity))))
            {
                Target = target,
                AdjustEnd = (start, end) => start
            };
        }

        /// <summary>Moves to <paramref name="endValue"/> in <paramref name="numJumps"/> arcs of height <paramref name="jumpPower"/>.</summary>
        public static TweenerCore<Vector3> DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            // DOTween's DOLocalJump returns a Sequence. This stub returns a single tweener
            // instead, adding |sin| arcs on the y axis to a straight-line move. The snapping
            // argument is ignored.
            var jumps = Math.Max(1, numJumps);
            return new TweenerCore<Vector3>(() => target.localPosition, v => target.localPosition = v, endValue, duration,
                (start, end, t) => Vector3.LerpUnclamped(start, end, t) + Vector3.up * (jumpPower * Mathf.Abs(Mathf.Sin(t * Mathf.PI * jumps))))
            {
                Target = target
            };
        }

        public static TweenerCore<Vector3> DOMove(this Rigidbody target, Vector3 endValue, float duration, bool snapping = false)
            => Tweens.Vector3(target, () => target.position, v => target.position = v, endValue, duration);

        public static TweenerCore<float> DOFade(this Material target, float endValue, float duration)
            => Tweens.Alpha(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<float> DOFloat(this Material target, float endValue, string property, float duration)
            => Tweens.Float(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration);

        public static TweenerCore<float> DOIntensity(this Light target, float endValue, float duration)
            => Tweens.Float(target, () => target.intensity, v => target.intensity = v, endValue, duration);

        public static TweenerCore<Rect> DORect(this Camera target, Rect endValue, float duration)
            => new TweenerCore<Rect>(() => target.rect, r => target.rect = r, endValue, duration,
                (a, b, t) => new Rect(Mathf.LerpUnclamped(a.x, b.x, t), Mathf.LerpUnclamped(a.y, b.y, t),
                    Mathf.LerpUnclamped(a.width, b.width, t), Mathf.LerpUnclamped(a.height, b.height, t))) { Target = target };

        /// <summary>A yield instruction that waits until the tween is complete or killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new WaitUntil(() => t == null || t.Killed || t.Completed);
    }

    public static class DOTweenModuleAudio
    {
        public static TweenerCore<float> DOFade(this AudioSource target, float endValue, float duration)
            => Tweens.Float(target, () => target.volume, v => target.volume = v, endValue, duration);

        public static TweenerCore<float> DOPitch(this AudioSource target, float endValue, float duration)
            => Tweens.Float(target, () => target.pitch, v => target.pitch = v, endValue, duration);
    }

    public static class DOTweenModuleSprite
    {
        public static TweenerCore<float> DOFade(this SpriteRenderer target, float endValue, float duration)
            => Tweens.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration)
            => Tweens.Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);

        public static TweenerCore<float> DOFade(this Graphic target, float endValue, float duration)
            => Tweens.Alpha(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<Color> DOColor(this Graphic target, Color endValue, float duration)
            => Tweens.Color(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<float> DOFillAmount(this Image target, float endValue, float duration)
            => Tweens.Float(target, () => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration);

        public static TweenerCore<Vector2> DOMinSize(this LayoutElement target, Vector2 endValue, float duration)
            => Tweens.Vector2(target, () => new Vector2(target.minWidth, target.minHeight),
                v => { target.minWidth = v.x; target.minHeight = v.y; }, endValue, duration);

        public static TweenerCore<Vector2> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Tweens.Vector2(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);

        public static TweenerCore<float> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Tweens.Float(target, () => target.anchoredPosition.x, v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), endValue, duration);

        public static TweenerCore<float> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => Tweens.Float(target, () => target.anchoredPosition.y, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration);

        public static TweenerCore<Vector2> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Tweens.Vector2(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);

        public static TweenerCore<Vector2> DOPivot(this RectTransform target, Vector2 endValue, float duration)
            => Tweens.Vector2(target, () => target.pivot, v => target.pivot = v, endValue, duration);

        public static TweenerCore<Vector2> DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Tweens.Vector2(target, () => target.anchorMin, v => target.anchorMin = v, endValue, duration);

        public static TweenerCore<Vector2> DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => Tweens.Vector2(target, () => target.anchorMax, v => target.anchorMax = v, endValue, duration);
    }
}

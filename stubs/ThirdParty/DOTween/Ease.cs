// Stand-in for DOTween's ease types (DG.Tweening.Ease) and their curves: the eases part 005 names,
// each mapping 0..1 to its eased fraction with the usual equations.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InCubic,
        OutCubic,
        OutQuart,
        InQuint,
        InCirc,
        OutBounce,
        InBack,
        OutBack,
        Flash,
        OutFlash
    }

    internal static class EaseFunctions
    {
        private const float Overshoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: { var u = t - 1f; return u * u * u + 1f; }
                case Ease.OutQuart: { var u = t - 1f; return -(u * u * u * u - 1f); }
                case Ease.InQuint: return t * t * t * t * t;
                case Ease.InCirc: return -((float)Math.Sqrt(1f - t * t) - 1f);
                case Ease.OutBounce: return Bounce(t);
                case Ease.InBack: return t * t * ((Overshoot + 1f) * t - Overshoot);
                case Ease.OutBack: { var u = t - 1f; return u * u * ((Overshoot + 1f) * u + Overshoot) + 1f; }
                // Flash falls to the default and runs linear, and OutFlash uses the OutQuad curve;
                // in DOTween both flash back and forth, with the count set by the ease's
                // overshoot.
                case Ease.OutFlash: return -t * (t - 2f);
                default: return t;
            }
        }

        private static float Bounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}

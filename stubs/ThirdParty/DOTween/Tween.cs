// Stand-in for DOTween (DG.Tweening): tweens, tweeners and sequences as part 005 calls them.
// A tween moves its value from the start (read when it starts) to its end value along its ease,
// honours delay and loops, and calls its callbacks; the frame loop drives it (DOTween.Update),
// and Kill(true) / Complete() bring it to its end at once. Written from the callers.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public abstract class Tween
    {
        internal object Target;
        internal float Duration;
        internal float Delay;
        internal int Loops = 1;
        internal LoopType LoopKind = LoopType.Restart;
        internal Ease EaseKind = Ease.OutQuad;
        internal UnityEngine.AnimationCurve EaseCurve;
        internal bool Independent;
        internal bool Started;
        internal bool Playing = true;
        internal bool Completed;
        internal bool Killed;
        internal bool InSequence;
        internal float DelayElapsed;
        internal float Position;
        internal TweenCallback StartCallback;
        internal TweenCallback UpdateCallback;
        internal TweenCallback CompleteCallback;
        internal TweenCallback KillCallback;

        /// <summary>The length of one loop's run plus the delay; infinite loops give -1.</summary>
        internal float FullDuration => Loops < 0 ? -1f : Delay + Duration * Loops;

        internal void Startup()
        {
            if (Started) return;
            Started = true;
            OnStartup();
            StartCallback?.Invoke();
        }

        /// <summary>Reads the start value from the target.</summary>
        internal abstract void OnStartup();

        /// <summary>Applies the tween at <paramref name="loopTime"/> seconds into loop <paramref name="loop"/>.</summary>
        internal abstract void Apply(float loopTime, int loop);

        /// <summary>Advances the tween by <paramref name="dt"/> seconds; returns true when it reached its end.</summary>
        internal bool Advance(float dt)
        {
            if (Killed || Completed) return Completed;
            if (DelayElapsed < Delay)
            {
                DelayElapsed += dt;
                if (DelayElapsed < Delay) return false;
                dt = DelayElapsed - Delay;
                DelayElapsed = Delay;
            }
            Startup();
            Position += dt;
            var total = Loops < 0 ? float.PositiveInfinity : Duration * Loops;
            if (Position >= total)
            {
                Goto(total);
                Finish();
                return true;
            }
            Goto(Position);
            UpdateCallback?.Invoke();
            return false;
        }

        internal void Goto(float position)
        {
            if (Duration <= 0f)
            {
                Apply(0f, Math.Max(0, Loops - 1));
                return;
            }
            var loop = (int)(position / Duration);
            var loopTime = position - loop * Duration;
            if (Loops > 0 && loop >= Loops)
            {
                loop = Loops - 1;
                loopTime = Duration;
            }
            Apply(loopTime, loop);
        }

        internal void Finish()
        {
            if (Completed) return;
            Completed = true;
            UpdateCallback?.Invoke();
            CompleteCallback?.Invoke();
            if (!InSequence) DoKill();
        }

        internal void DoComplete()
        {
            if (Killed || Completed || Loops < 0) return;
            DelayElapsed = Delay;
            Startup();
            Position = Duration * Loops;
            Goto(Position);
            Finish();
        }

        internal void DoKill()
        {
            if (Killed) return;
            Killed = true;
            Playing = false;
            DOTween.Active.Remove(this);
            KillCallback?.Invoke();
        }

        /// <summary>The eased fraction of one loop at <paramref name="loopTime"/>, yoyo loops running back.</summary>
        internal float Fraction(float loopTime, int loop)
        {
            var t = Duration <= 0f ? 1f : Math.Clamp(loopTime / Duration, 0f, 1f);
            if (LoopKind == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            return EaseCurve != null ? EaseCurve.Evaluate(t) : EaseFunctions.Evaluate(EaseKind, t);
        }
    }

    public abstract class Tweener : Tween
    {
    }

    /// <summary>A tweener of one value of type <typeparamref name="T"/>, read and written through the getter and setter.</summary>
    public sealed class TweenerCore<T> : Tweener
    {
        private readonly DOGetter<T> _getter;
        private readonly DOSetter<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        internal T StartValue;
        internal T EndValue;
        internal bool StartGiven;
        /// <summary>Optional: turns the read start and the given end into the values the tween runs between.</summary>
        internal Func<T, T, T> AdjustEnd;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            _getter = getter;
            _setter = setter;
            EndValue = endValue;
            Duration = duration;
            _lerp = lerp;
            DOTween.Register(this);
        }

        internal override void OnStartup()
        {
            if (!StartGiven) StartValue = _getter != null ? _getter() : default;
            if (AdjustEnd != null) EndValue = AdjustEnd(StartValue, EndValue);
        }

        internal override void Apply(float loopTime, int loop)
        {
            _setter(_lerp(StartValue, EndValue, Fraction(loopTime, loop)));
        }

        /// <summary>Makes the tween run from <paramref name="from"/> to its end value, and sets the target to it now.</summary>
        internal void SetFrom(T from)
        {
            StartValue = from;
            StartGiven = true;
            _setter(from);
        }

        /// <summary>Makes the tween run from its given end value back to the target's current value.</summary>
        internal void SetFromCurrent()
        {
            var current = _getter();
            SetFrom(EndValue);
            EndValue = current;
        }
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float Time;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Done;
        }

        private readonly List<Item> _items = new List<Item>();
        private float _lastAppendTime;

        internal Sequence()
        {
            EaseKind = Ease.Linear;
            DOTween.Register(this);
        }

        internal void Add(float time, Tween tween, bool append)
        {
            tween.InSequence = true;
            DOTween.Active.Remove(tween);
            _items.Add(new Item { Time = time, Tween = tween });
            if (append) _lastAppendTime = time;
            var end = time + Math.Max(0f, tween.FullDuration);
            if (end > Duration) Duration = end;
        }

        internal void AddCallback(float time, TweenCallback callback)
        {
            _items.Add(new Item { Time = time, Callback = callback });
            if (time > Duration) Duration = time;
        }

        internal float LastAppendTime => _lastAppendTime;

        internal override void OnStartup()
        {
        }

        internal override void Apply(float loopTime, int loop)
        {
            var time = Duration <= 0f ? 0f : Fraction(loopTime, loop) * Duration;
            foreach (var item in _items.ToArray())
            {
                if (time < item.Time) continue;
                if (item.Callback != null)
                {
                    if (item.Done) continue;
                    item.Done = true;
                    item.Callback();
                    continue;
                }
                var tween = item.Tween;
                if (tween.Killed || tween.Completed) continue;
                var local = time - item.Time;
                if (local < tween.Delay) continue;
                tween.DelayElapsed = tween.Delay;
                tween.Startup();
                var run = local - tween.Delay;
                if (tween.Loops > 0 && run >= tween.Duration * tween.Loops)
                {
                    tween.Goto(tween.Duration * tween.Loops);
                    tween.Finish();
                }
                else
                {
                    tween.Position = run;
                    tween.Goto(run);
                }
            }
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// One stretch of the carousel - where it starts, where it ends, and whether it runs on past
    /// the last page back to the first.
    /// </summary>
    public readonly struct WalkSegment
    {
        /// <summary>
        /// Where it leaves from, 0..1 of the whole carousel.
        /// </summary>
        public float From { get; }

        /// <summary> Where it is asked to be. </summary>
        public float To { get; }

        /// <summary>
        /// Whether this stretch runs to the end of the carousel and wraps round to its start.
        /// </summary>
        public bool Crosses { get; }

        public WalkSegment(float from, float to, bool crosses)
        {
            From = from;
            To = to;
            Crosses = crosses;
        }

        public override string ToString() =>
            $"{From:0.##}->{To:0.##}{(Crosses ? " x" : string.Empty)}";
    }

    /// <summary>
    /// How the carousel moves when the reader didn't turn it - planned as a list of stretches
    /// before it starts moving.
    /// </summary>
    public static class PanelStoryWalk
    {
        /// <summary>
        /// How long one step of the carousel takes, in seconds.
        /// </summary>
        public const float SecondsPerStep = 0.7f;

        /// <summary>
        /// The stretches from <paramref name="from"/> to <paramref name="to"/>, wrapping round the
        /// end of the carousel <paramref name="crossings"/> times.
        ///
        /// <para>Nothing with no start, and nothing without crossings unless the destination lies
        /// ahead. Positions are clamped to 0..1.</para>
        /// </summary>
        public static IReadOnlyList<WalkSegment> Plan(float? from, float? to, int crossings)
        {
            if (from == null)
                return Nothing;

            float start = Mathf.Clamp01(from.Value);

            float? destination = to == null ? null : Mathf.Clamp01(to.Value);

            // With no crossings, a destination at or behind the start gives no movement; backward
            // travel is never planned.
            if (crossings <= 0)
                return destination == null || destination.Value <= start
                    ? Nothing
                    : new[] { new WalkSegment(start, destination.Value, false) };

            List<WalkSegment> plan = new List<WalkSegment>(crossings + 1);
            // The first stretch always runs from the start to the end and wraps.
            plan.Add(new WalkSegment(start, 1f, true));
            // Each crossing past the first adds one full lap; two crossings to 0.5 from 0.8 give
            // 0.8->1 x, 0->1 x, 0->0.5.
            for (int i = 1; i < crossings; i++)
                plan.Add(new WalkSegment(0f, 1f, true));
            // A destination of exactly 1 or none ends on the last wrap, with no final stretch from
            // zero.
            if (destination != null && destination.Value < 1f)
                plan.Add(new WalkSegment(0f, destination.Value, false));

            return plan;
        }

        static readonly IReadOnlyList<WalkSegment> Nothing = System.Array.Empty<WalkSegment>();
    }
}

using System.Collections.Generic;
using General;
using General.Badges;

namespace UI.HomeScreen.Panels
{
    /// <summary>One place of the row, as the ladder's rung lands in it.</summary>
    /// <remarks>A plain value - the decision is testable without a prefab in the tree.</remarks>
    public readonly struct BadgeRowPlace
    {
        /// <summary>The place's rung in the ladder.</summary>
        public int Rung { get; }

        /// <summary>True where the rung is being climbed to and the wide renderer shows it.</summary>
        public bool IsWide { get; }

        /// <summary>The narrow renderer that shows the rung, or -1 for the wide one.</summary>
        public int Narrow { get; }

        public BadgeRowPlace(int rung, bool isWide, int narrow)
        {
            Rung = rung;
            IsWide = isWide;
            Narrow = narrow;
        }
    }

    /// <summary>
    /// Places a ladder's rungs across the renderers the row can show
    /// (<see cref="BadgeLadderView"/>) - the wide one on the rung being climbed to, narrow
    /// ones on every other, and without a target narrow ones on all of them.
    ///
    /// A plain class rather than part of the renderer, so it can be tested without a prefab.
    /// </summary>
    public static class BadgeRow
    {
        /// <summary>Where each of the row's places shows its rung - narrow indexes are packed, wide is one.</summary>
        public static IReadOnlyList<BadgeRowPlace> Plan(BadgeLadder ladder)
        {
            // Exactly one place per rung, so the plan never has more places than the ladder has
            // rungs.
            BadgeRowPlace[] places = new BadgeRowPlace[ladder.Rungs.Count];

            int narrow = 0;
            for (int rung = 0; rung < places.Length; rung++)
            {
                // Without a target no place is wide; with one, only the target rung is.
                bool isWide = ladder.HasTarget && rung == ladder.TargetIndex;
                // Narrow indexes are packed past the wide place: with five rungs and target 2 the
                // narrow indexes run 0, 1, -, 2, 3.
                places[rung] = new BadgeRowPlace(rung, isWide, isWide ? -1 : narrow);
                if (!isWide) narrow++;
            }

            return places;
        }

        /// <summary>How many of a plan's places are narrow - the renderers the ladder wants.</summary>
        public static int NarrowUsed(IReadOnlyList<BadgeRowPlace> plan)
        {
            int used = 0;
            foreach (BadgeRowPlace place in plan)
            {
                if (!place.IsWide)
                {
                    used++;
                }
            }

            return used;
        }
    }
}

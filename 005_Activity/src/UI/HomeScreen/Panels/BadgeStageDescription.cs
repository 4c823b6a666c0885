using System.Collections.Generic;
using General;
using General.Badges;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Stage text describing the Badge Ladder panel and the statistics page it links to.
    /// </summary>
    public static class BadgeStageDescription
    {
        /// <summary>
        /// The Badge Ladder panel - the ladder, its rung being climbed to opened out, and
        /// the movements its minutes are counted from.
        /// </summary>
        public static string Panel(BadgeCategory category, BadgeLadder ladder, IReadOnlyList<string> movements)
        {
            // An empty sentence stands in when there are no movements.
            return StageDescriptionText.Sentences(new[]
            {
                $"Showing this month's {category} badges: a ladder of " +
                $"{5} rungs with the one being climbed to opened out, and the " +
                "movements behind the minutes",
                Ladder(ladder),
                movements == null || movements.Count == 0
                    ? string.Empty
                    : "This month's movements: " + StageDescriptionText.List(movements),
            });
        }

        /// <summary>
        /// The statistics page the ladder opens - its state on opening.
        /// </summary>
        public static string Statistics(BadgeCategory category, string measure, string span)
        {
            return StageDescriptionText.Sentences(new[]
            {
                $"Showing the {category} statistics page: a bar graph of {measure} over {span}",
                "The page walks backwards through months and years, so this may not be the span being lived in",
            });
        }

        private static string Ladder(BadgeLadder ladder)
        {
            string earned = ladder.Earned == BadgeType.New
                ? "No badge yet this month"
                : $"{ladder.Earned} earned this month";

            string minutes = $"{StageDescriptionText.Minutes(ladder.TotalMinutes)} this month";

            // Without a target the ladder is finished - there is nothing left to go.
            if (!ladder.HasTarget)
            {
                // Without a target there is no TargetIndex to read a rung from, so this returns
                // before looking one up.
                return earned + ", " + minutes + " - the whole ladder is finished";
            }

            BadgeType target = ladder.Rungs[ladder.TargetIndex].Badge;
            // Minutes left on the rung being climbed: with 60 needed and 45 in, 15 are still to
            // go.
            int toGo = ladder.MinutesForTarget - ladder.MinutesIntoTarget;

            return earned + ", " + minutes + ", with " + StageDescriptionText.Minutes(toGo) +
                   " still to go " + $"for {target}";
        }
    }
}

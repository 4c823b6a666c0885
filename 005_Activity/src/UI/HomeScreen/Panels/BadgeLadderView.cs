using General;
using General.Badges;
using UI.PerformanceScreen;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// The badge ladder - the large badge on the rung being climbed to, the small ones on
    /// every other rung.
    ///
    /// At Diamond there is no further rung to climb to: the large badge is hidden and the
    /// small badges show every rung.
    ///
    /// What every rung needs written - the medal and the category's mark on it -
    /// is <see cref="BadgeRungView"/>. <see cref="BadgeRow.Plan"/> decides which
    /// place shows the wide one, and SetSiblingIndex puts each renderer in its place.
    /// </summary>
    public class BadgeLadderView : ValvotixMonoBehaviour
    {
        [Tooltip("The narrow rungs, filled from the children in Hierarchy order. Five of " +
                 "them - one more than a row usually shows, because the fifth is only " +
                 "needed once the wide renderer goes away at Diamond.")]
        [SerializeField] private System.Collections.Generic.List<SmallBadgeRendererView> _small
            = new System.Collections.Generic.List<SmallBadgeRendererView>();

        [Tooltip("The rung being climbed to. Hidden at Diamond, where there is not one.")]
        [SerializeField] private LargeBadgeRendererView _large;

        [Tooltip("Where a badge's medal and its category's mark come from.")]
        [SerializeField] private BadgeDataList _badgeData;

        /// <summary>Plays the wide rung's completion - see LargeBadgeRendererView.</summary>
        public void PlayComplete() => _large.PlayComplete();

        /// <summary>
        /// Draws the ladder's rungs in order - the wide renderer on the target rung, the
        /// narrow ones on every other. Narrow renderers past those the row uses are hidden;
        /// without a target the wide renderer is hidden and moved after the row.
        /// </summary>
        public void Set(BadgeLadder ladder, BadgeCategory category)
        {
            // The plan has one place per rung, in rung order; each place's index is also the
            // sibling position its renderer is moved to.
            System.Collections.Generic.IReadOnlyList<BadgeRowPlace> plan = BadgeRow.Plan(ladder);

            for (int rung = 0; rung < plan.Count; rung++)
            {
                BadgeRowPlace place = plan[rung];
                BadgeRung badgeRung = ladder.Rungs[place.Rung];

                // At most one place is wide, and only when the ladder has a target.
                if (place.IsWide)
                {
                    _large.Set(badgeRung, category, _badgeData, ladder.MinutesIntoTarget, ladder.MinutesForTarget, ladder.Progress);
                    PlaceAt(_large, rung);
                }
                else if (place.Narrow >= _small.Count)
                {
                    // The ladder wants more narrow rungs than the row has renderers.
                    Debug.LogWarning("The ladder wants " + BadgeRow.NarrowUsed(plan) + " narrow " +
                                     "renderers and the row has " + _small.Count + ", so a rung is not " +
                                     "being drawn.", this);
                }
                else
                {
                    _small[place.Narrow].Set(badgeRung, category, _badgeData);
                    PlaceAt(_small[place.Narrow], rung);
                }
            }

            // Narrow renderers beyond those the plan uses are hidden, so one left over from an
            // earlier, longer row never stays on screen.
            for (int narrow = BadgeRow.NarrowUsed(plan); narrow < _small.Count; narrow++)
            {
                _small[narrow].Hide();
            }

            // With a target the wide renderer was already drawn and placed in the loop.
            if (ladder.HasTarget)
            {
                return;
            }

            _large.Hide();
            // Without a target the wide renderer is hidden and moved just past the last rung, so
            // it takes no place between the narrow ones.
            PlaceAt(_large, plan.Count);
        }

        /// <remarks>Skipped when it already sits there.</remarks>
        private static void PlaceAt(BadgeRungView view, int position)
        {
            // The sibling index is only set when it differs, so redrawing an unchanged ladder
            // leaves the hierarchy untouched.
            if (view.transform.GetSiblingIndex() != position)
            {
                view.transform.SetSiblingIndex(position);
            }
        }
    }
}

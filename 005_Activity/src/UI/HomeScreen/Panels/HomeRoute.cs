using System;
using General.Badges;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Where a reply sends the user.
    ///
    /// A route is the panel and, optionally, its sub-page, the movement and range to show on the
    /// statistics page, or the span to show on the panel.
    /// </summary>
    public readonly struct HomeRoute : IEquatable<HomeRoute>
    {
        public HomePanelId Panel { get; }
        public HomeSubPageId Page { get; }

        /// <summary>
        /// The movement and the range the statistics page should open on. None and the default
        /// range leave the page as it was.
        /// </summary>
        public Metrics.MetricID Movement { get; }
        /// <summary>
        /// Defaults to Month in every constructor that takes no range.
        /// </summary>
        public BadgeStatRange Range { get; }

        /// <summary>
        /// The span the panel should show, for a reply that asks about one. Only meaningful on
        /// the panel itself.
        /// </summary>
        public MovementStatKind Span { get; }

        /// <summary>
        /// Whether the route asks the panel to show a span at all. The span is an ordinary value
        /// any caller may write, so absence is said here, the way Movement uses None for its own.
        /// </summary>
        public bool HasSpan { get; }

        /// <summary>
        /// A plain panel or sub-page route; no movement is chosen and no span is asked for.
        /// </summary>
        public HomeRoute(HomePanelId panel, HomeSubPageId page = HomeSubPageId.None)
        {
            Panel = panel;
            Page = page;
            Movement = Metrics.MetricID.None;
            Range = BadgeStatRange.Month;
            Span = MovementStatKind.Today;
            HasSpan = false;
        }

        /// <summary>
        /// Private, so the only way to choose a movement is ToMovement, which handles None.
        /// </summary>
        HomeRoute(HomePanelId panel, Metrics.MetricID movement, BadgeStatRange range)
        {
            Panel = panel;
            // Choosing a movement means showing it, so the route goes to the statistics page.
            Page = HomeSubPageId.BadgeStats;
            Movement = movement;
            Range = range;
            Span = MovementStatKind.Today;
            HasSpan = false;
        }

        /// <summary>
        /// HasSpan is true only here; the other constructors put Today in Span as a filler value.
        /// </summary>
        HomeRoute(HomePanelId panel, MovementStatKind span)
        {
            Panel = panel;
            Page = HomeSubPageId.None;
            Movement = Metrics.MetricID.None;
            Range = BadgeStatRange.Month;
            Span = span;
            HasSpan = true;
        }


        /// <summary>
        /// The panel itself showing the span asked about, for the AI to open once it has spoken.
        /// </summary>
        public static HomeRoute ToPanelOver(HomePanelId panel, MovementStatKind span)
        {
            return new HomeRoute(panel, span);
        }


        /// <summary>
        /// The movement's own page on its panel, with the range asked about. None - the reply
        /// named a movement the app does not have - is the panel's statistics page without one.
        /// </summary>
        public static HomeRoute ToMovement(HomePanelId panel, Metrics.MetricID movement, BadgeStatRange range)
        {
            // A movement of None does not go through the movement constructor, so HasMovement
            // stays false while the route still lands on the statistics page.
            return movement == Metrics.MetricID.None
                ? new HomeRoute(panel, HomeSubPageId.BadgeStats)
                : new HomeRoute(panel, movement, range);
        }


        public bool HasMovement => Movement != Metrics.MetricID.None;

        public bool IsPanelItself => Page == HomeSubPageId.None;

        /// <summary>
        /// Only Panel and Page are compared. Routes that differ only in movement, range or span are
        /// equal, so the HomeRouteNames lookups find the place for any of them.
        /// </summary>
        public bool Equals(HomeRoute other)
        {
            return Panel == other.Panel && Page == other.Page;
        }

        public override bool Equals(object obj)
        {
            return obj is HomeRoute route && Equals(route);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields as Equals, so equal routes always hash the same.
            return (int)Panel * 397 ^ (int)Page;
        }

        public override string ToString()
        {
            // For example, "Activity" for the panel itself and "Activity/ActivityCalendar" for a
            // sub-page.
            return IsPanelItself ? Panel.ToString() : string.Format("{0}/{1}", Panel, Page);
        }

        public static bool operator ==(HomeRoute left, HomeRoute right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(HomeRoute left, HomeRoute right)
        {
            return !left.Equals(right);
        }
    }
}

using System;
using System.Collections.Generic;
using General.Badges;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Where the AI may send the user, by name.
    ///
    /// The keys are the AI's allow-list and must never be renamed casually. The labels are the
    /// user's, and say where that place is in this app.
    ///
    /// Destinations live here rather than beside the controls because the question - which
    /// sub-page carries a panel's statistics - is a navigation fact and not a widget one.
    /// </summary>
    public static class HomeRouteNames
    {
        /// <summary>
        /// The start of the tag that tells the model which page the user is on.
        /// </summary>
        public const string TagRoot = "Home Screen";

        /// <summary>
        /// One row of the allow-list: where to go, the key the model names it by, and the label
        /// spoken to the user.
        /// </summary>
        private readonly struct Place
        {
            public HomeRoute Route { get; }
            public string Key { get; }
            public string Label { get; }

            public Place(HomeRoute route, string key, string label)
            {
                Route = route;
                Key = key;
                Label = label;
            }
        }


        // Values match the destinations the assistant is told it may choose from. Labels must
        // read naturally when spoken: the model may name the panel to the user.
        private static readonly Place[] Places =
        {
            new Place(new HomeRoute(HomePanelId.Activity), "activity", "Activity"),
            new Place(new HomeRoute(HomePanelId.Activity,
                    HomeSubPageId.ActivityExerciseHistory), "activity_exercises", "Activity / All exercises"),
            new Place(new HomeRoute(HomePanelId.Activity,
                    HomeSubPageId.ActivityCalendar), "activity_calendar", "Activity / Calendar"),
            new Place(new HomeRoute(HomePanelId.Mountain), "mountain", "Mountain"),
            new Place(new HomeRoute(HomePanelId.Core), "core",
                    "Core badges"),
            new Place(new HomeRoute(HomePanelId.Core, HomeSubPageId.BadgeStats), "core_statistics",
                    "Core badges / Statistics"),
            new Place(new HomeRoute(HomePanelId.Legs), "legs",
                    "Legs badges"),
            new Place(new HomeRoute(HomePanelId.Legs, HomeSubPageId.BadgeStats), "legs_statistics",
                    "Legs badges / Statistics"),
            new Place(new HomeRoute(HomePanelId.Arms), "arms",
                    "Arms badges"),
            new Place(new HomeRoute(HomePanelId.Arms, HomeSubPageId.BadgeStats), "arms_statistics",
                    "Arms badges / Statistics"),
            new Place(new HomeRoute(HomePanelId.Cognitive), "cognitive",
                    "Cognitive badges"),
            new Place(new HomeRoute(HomePanelId.Cognitive, HomeSubPageId.BadgeStats), "cognitive_statistics",
                    "Cognitive badges / Statistics")
        };


        /// <summary>
        /// A new array is built on every read, so a caller cannot change the table through it.
        /// </summary>
        public static IReadOnlyList<string> Keys
        {
            get
            {
                string[] keys = new string[Places.Length];

                for (int i = 0; i < Places.Length; i++)
                    keys[i] = Places[i].Key;

                return keys;
            }
        }


        /// <summary>
        /// Same order as Keys, so index i of each refers to the same place.
        /// </summary>
        public static IReadOnlyList<HomeRoute> Routes
        {
            get
            {
                HomeRoute[] routes = new HomeRoute[Places.Length];

                for (int i = 0; i < Places.Length; i++)
                    routes[i] = Places[i].Route;

                return routes;
            }
        }


        /// <summary>
        /// Trimmed and lowercased, with spaces and hyphens turned into underscores, so that the
        /// key the model happens to render still lands; only a genuinely unknown place misses.
        /// </summary>
        public static bool TryParse(string key, out HomeRoute route)
        {
            route = default;

            if (string.IsNullOrWhiteSpace(key))
                return false;

            // Keys in the table are already lowercase with underscores, so "Core Statistics" and
            // "core-statistics" both match "core_statistics".
            string normalized = Normalize(key);

            for (int i = 0; i < Places.Length; i++)
            {
                if (Places[i].Key != normalized)
                    continue;

                route = Places[i].Route;
                return true;
            }

            return false;
        }


        public static string KeyFor(HomeRoute route)
        {
            for (int i = 0; i < Places.Length; i++)
            {
                // Matching uses route equality on panel and page only, so a movement or span route
                // still finds its place's key.
                if (Places[i].Route == route)
                    return Places[i].Key;
            }

            // A route the table does not name has no key.
            return string.Empty;
        }


        public static string LabelFor(HomeRoute route)
        {
            for (int i = 0; i < Places.Length; i++)
            {
                if (Places[i].Route == route)
                    return Places[i].Label;
            }

            // A sub-page the table does not name is still a page of a panel it does, so it is
            // labelled as that panel's page.
            if (!route.IsPanelItself)
            {
                // This recursion stops after one step, because a route built from the panel alone
                // is always the panel itself.
                string panel = LabelFor(new HomeRoute(route.Panel));

                if (panel.Length > 0)
                    return panel + " / " + route.Page;
            }

            // This is the last fallback, giving the enum names as "Panel/Page" so a label is never
            // empty.
            return route.ToString();
        }


        public static string TagFor(HomeRoute route)
        {
            return "[" + TagRoot + ": " + LabelFor(route) + "]";
        }


        static string Normalize(string key)
        {
            // Only ASCII space and hyphen are replaced; other separators such as tabs or slashes
            // are kept and will fail to match.
            return key.Trim().ToLowerInvariant().Replace(' ', '_').Replace('-', '_');
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using General.Badges;
using General.PlayHistory;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Turns the record this device already holds into one coherent, spoken report for the AI.
    ///
    /// Each fact was composed in a different place for a different purpose: the panel's words for
    /// a card, the stage for the climb, the ladder for the badge screen, the week for its chart.
    /// Gathered here they are handed to the AI as one account, so its answers agree with each other.
    ///
    /// A section builds strings and touches no panel, no time source, and no widget, so it can be
    /// handed to a test and checked line by line. The panel reads the screen and asks; this says
    /// what is true while it is being asked.
    ///
    /// Every number in here is the number the screen is showing. That is the whole point of the
    /// report: when the user asks "what's today's date", "how much did I do", or "which day had
    /// the most activity", the answer comes out of here and not out of the model's invention.
    /// </summary>
    public static class HomeProgressReport
    {
        /// <summary>
        /// What the user asked about.
        /// </summary>
        public enum Topic
        {
            /// <summary>Everything, for a question that names nothing in particular.</summary>
            All = 0,
            /// <summary>
            /// Each member's value is its index into Topics, so Wrap can read the key by casting;
            /// adding or reordering one means changing Topics to match.
            /// </summary>
            Stories = 1,
            Activity = 2,
            Badges = 3,
            Mountain = 4,
            Calendar = 5
        }


        /// <summary>
        /// The exact keys the model may answer with, one per Topic and in the same order, so index
        /// 0 is "all" and index 5 is "calendar".
        /// </summary>
        public static IReadOnlyList<string> TopicKeys => Topics;


        // The topic names the model may answer with, in the order of Topic. ParseTopic also
        // accepts other words for the same thing: "time" is Activity, "history" is the
        // Calendar, and "movements" is Badges.
        private static readonly string[] Topics =
        {
            "all", "stories", "activity", "badges", "mountain", "calendar"
        };

        // Where a dated answer is shown: the week's chart or the month-by-month calendar.
        public const string WeekDestination = "activity";
        /// <summary>
        /// This matches the "activity_calendar" key in HomeRouteNames, so a dated answer routed
        /// here resolves through that table to the Activity panel's calendar sub-page.
        /// </summary>
        public const string CalendarDestination = "activity_calendar";


        /// <summary>
        /// Day stamps are accepted as a date, an ISO time, a round-trip time, a date with time,
        /// or a slashed date.
        /// </summary>
        private static readonly string[] DayFormats =
        {
            "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssK", "yyyy-MM-dd HH:mm:ss",
            "yyyy/MM/dd"
        };

        /// <summary>
        /// Tried before any day format, so "2024-03" reads as a month; a full date falls through to
        /// TryParseDay and is then cut back to its first day.
        /// </summary>
        private static readonly string[] MonthFormats = { "yyyy-MM", "yyyy/MM" };


        /// <summary>
        /// A day the user asked about, accepted in every form it can arrive in, reduced to its date.
        /// </summary>
        public static bool TryParseDay(string value, out DateTime day)
        {
            // Cleared first so every false return leaves day at DateTime.MinValue and never a
            // partly parsed value.
            day = default;

            if (string.IsNullOrWhiteSpace(value))
                return false;

            // Surrounding quotes are removed because a value may arrive still wrapped as a JSON
            // string; only the outer quotes go, and a quote left inside fails the exact match.
            string trimmed = value.Trim().Trim('"');

            // The invariant culture keeps the month and day order fixed whatever the device
            // locale. With DateTimeStyles.None, an offset from "K" converts the time to local time
            // before the date is taken.
            if (!DateTime.TryParseExact(trimmed, DayFormats, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out DateTime parsed))
                return false;

            // The time of day is dropped, so "2024-03-05T23:10:00" and "2024-03-05" both give 5
            // March.
            day = parsed.Date;
            return true;
        }


        /// <summary>
        /// A month the user asked about, reduced to its first day, so "2024-07", "2024/07" and
        /// "2024-07-19" all give 1 July 2024.
        /// </summary>
        public static bool TryParseMonth(string value, out DateTime month)
        {
            // Left at default on every false return, the same as TryParseDay.
            month = default;

            if (string.IsNullOrWhiteSpace(value))
                return false;

            string trimmed = value.Trim().Trim('"');

            if (!DateTime.TryParseExact(trimmed, MonthFormats, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out DateTime parsed))
                // The Activity panel keys its history by first-of-month. A month shown as a full
                // date is still the month.
                return TryParseDay(trimmed, out parsed)
                    && (month = new DateTime(parsed.Year, parsed.Month, 1)) != default;

            // The day is set to 1 so the result matches the first-of-month keys in the Activity
            // history.
            month = new DateTime(parsed.Year, parsed.Month, 1);
            return true;
        }


        /// <summary>
        /// The one rule for where a dated answer lands. A day inside the current week, up to
        /// today, is already on the week's chart. Everything else goes to the calendar.
        /// </summary>
        public static string DayDestination(DateTime day, DateTime today)
        {
            // Only the date is compared, so a time of day on either argument cannot move the
            // boundary.
            DateTime date = day.Date;

            // Both dates go through the same WeekStartFor, so the week's first day is whatever
            // that method decides, not something fixed here. A future day in this week fails the
            // second test and goes to the calendar.
            bool inThisWeek = WeekActivity.WeekStartFor(date) == WeekActivity.WeekStartFor(today)
                              && date <= today.Date;

            return inThisWeek ? WeekDestination : CalendarDestination;
        }


        /// <summary>
        /// Which panel the model was talking about, as a place the app can go rather than a word
        /// it has to guess at. A topic without a panel of its own has no route.
        /// </summary>
        public static bool TryRouteFor(Topic topic, out HomeRoute route)
        {
            // Stories, Badges and All return false: Badges covers four panels and cannot name one
            // route.
            switch (topic)
            {
                case Topic.Activity:
                    route = new HomeRoute(HomePanelId.Activity);
                    return true;

                case Topic.Calendar:
                    // The Activity panel carrying its month-by-month history.
                    route = new HomeRoute(HomePanelId.Activity, HomeSubPageId.ActivityCalendar);
                    return true;

                case Topic.Mountain:
                    route = new HomeRoute(HomePanelId.Mountain);
                    return true;

                // route is set even when false is returned, because out parameters must be
                // assigned; the caller should not use it.
                default:
                    route = default;
                    return false;
            }
        }


        /// <summary>
        /// Maps a spoken or model-written topic word to a Topic, ignoring case and outer spaces. An
        /// empty, null or unknown word gives All, so a bad value widens the report and never fails.
        /// </summary>
        public static Topic ParseTopic(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return Topic.All;

            switch (value.Trim().ToLowerInvariant())
            {
                case "stories":
                case "panels":
                case "screen":
                    return Topic.Stories;

                case "activity":
                case "week":
                case "time":
                    return Topic.Activity;

                case "badges":
                case "badge":
                case "movements":
                    return Topic.Badges;

                case "mountain":
                case "mountains":
                case "climb":
                    return Topic.Mountain;

                case "calendar":
                case "months":
                case "history":
                    return Topic.Calendar;

                default:
                    return Topic.All;
            }
        }


        /// <summary>
        /// Frames the sections as the user's own account, which is what stops the model treating
        /// it as background it may invent around.
        /// </summary>
        public static string Wrap(Topic topic, params string[] sections)
        {
            // This indexes TopicKeys by the enum value, so a Topic outside 0 to 5 throws.
            return WrapAs(TopicKeys[(int)topic], sections);
        }


        /// <summary>
        /// Frames the sections under any subject word, for reports that do not match one Topic.
        /// </summary>
        public static string WrapAs(string subject, params string[] sections)
        {
            StringBuilder text = new StringBuilder();

            text.Append("The user's own exercise record, read from this device just now (topic: ")
                .Append(subject).Append(").\n")
                .Append("Every figure below is exact. Answer only from it, quote the figures as they")
                .Append(" are, and say you do not have something rather than estimating it.\n");

            // Tracks whether any section had text, so that a report made only of empty sections
            // still tells the model there is no record rather than nothing at all.
            bool any = false;

            foreach (string section in sections)
            {
                // Sections that had nothing to say return an empty string, and this skip leaves no
                // blank heading behind.
                if (string.IsNullOrWhiteSpace(section))
                    continue;

                // Trailing whitespace is trimmed and one newline is added, so every section ends
                // the same way and is separated from the next by exactly one blank line.
                text.Append('\n').Append(section.TrimEnd()).Append('\n');
                any = true;
            }

            if (!any)
                text.Append("\nThere is nothing recorded yet. This user has not finished a session on this device.\n");

            return text.ToString();
        }


        /// <summary>
        /// What each of the user's panels is saying about their account right now, one sentence
        /// apiece. Order and words are the caller's, so this stays a pure fact and can be tested.
        /// </summary>
        public static string Stories(IReadOnlyList<StoryLine> stories)
        {
            // A null or empty list gives an empty string, which Wrap skips.
            if (stories == null || stories.Count == 0)
                return string.Empty;

            // The heading says six whatever the list holds, so the caller is expected to pass one
            // line per panel.
            StringBuilder text = new StringBuilder("WHAT THE SIX PANELS SAY RIGHT NOW\n");

            foreach (StoryLine story in stories)
            {
                text.Append("- ").Append(story.Panel).Append(": ").Append(story.Sentence);

                if (story.IsNews)
                    text.Append("  (newly earned)");

                text.Append('\n');
            }

            return text.ToString();
        }


        public readonly struct StoryLine
        {
            public string Panel { get; }
            public string Sentence { get; }
            public bool IsNews { get; }

            public StoryLine(string panel, string sentence, bool isNews)
            {
                Panel = panel;
                Sentence = sentence;
                IsNews = isNews;
            }
        }


        /// <summary>
        /// How much the user is exercising: the week day by day, minutes over each period against
        /// their own averages where there are any, days in a row now and at their best, and the
        /// games they play.
        /// </summary>
        public static string Activity(
            WeekLines week,
            MinuteLines minutes,
            int runningDays,
            int bestDays,
            IReadOnlyList<ActivityLine> played)
        {
            // Unlike the other sections, this one never returns empty: zero minutes are still
            // written out as figures.
            StringBuilder text = new StringBuilder("TIME EXERCISED\n");

            text.Append("- This week, day by day: ").Append(week.Days).Append('\n');

            text.Append("- This week: ").Append(StageDescriptionText.Minutes(minutes.Week));

            // The average is left out when there is none, so a new user is not given "a usual 0
            // minutes".
            if (minutes.UsualWeek.HasValue)
                text.Append(", against a usual ").Append(StageDescriptionText.Minutes(minutes.UsualWeek.Value))
                    .Append(" (their own average - this screen sets no targets)");

            text.Append('\n');

            text.Append("- This month: ").Append(StageDescriptionText.Minutes(minutes.Month));

            if (minutes.UsualMonth.HasValue)
                text.Append(", against a usual ").Append(StageDescriptionText.Minutes(minutes.UsualMonth.Value));

            text.Append('\n');

            text.Append("- This year: ").Append(StageDescriptionText.Minutes(minutes.Year)).Append('\n');
            text.Append("- All time: ").Append(StageDescriptionText.Minutes(minutes.Lifetime)).Append('\n');
            text.Append("- Days in a row: ").Append(runningDays).Append(" now, ").Append(bestDays)
                .Append(" at their best\n");

            // Games are optional; a null or empty list leaves out the whole WHAT THEY PLAY block,
            // heading included.
            if (played != null && played.Count > 0)
            {
                // Named here so the AI can say which game a sentence is about.
                text.Append("\nWHAT THEY PLAY\n");

                foreach (ActivityLine line in played)
                {
                    text.Append("- ").Append(line.Name).Append(": ")
                        .Append(StageDescriptionText.Minutes(line.Minutes)).Append(" over ")
                        .Append(StageDescriptionText.Count(line.Sessions, "session", "sessions"));

                    text.Append(", last played ").Append(LastPlayed(line.DaysSincePlayed)).Append('\n');
                }
            }

            return text.ToString();
        }


        /// <summary>
        /// One game: its total minutes and sessions, and days since last played, where null means
        /// never.
        /// </summary>
        public readonly struct ActivityLine
        {
            public string Name { get; }
            public int Minutes { get; }
            public int Sessions { get; }
            public int? DaysSincePlayed { get; }

            public ActivityLine(string name, int minutes, int sessions, int? daysSincePlayed)
            {
                Name = name;
                Minutes = minutes;
                Sessions = sessions;
                DaysSincePlayed = daysSincePlayed;
            }
        }


        /// <summary>A week's days, already named in the words the app uses.</summary>
        public readonly struct WeekLines
        {
            public string Days { get; }

            public WeekLines(string days)
            {
                Days = days;
            }
        }


        /// <summary>
        /// Minutes over the four periods, with the user's own averages for the week and the month
        /// where there are any.
        /// </summary>
        public readonly struct MinuteLines
        {
            public int Week { get; }
            public int? UsualWeek { get; }
            public int Month { get; }
            public int? UsualMonth { get; }
            public int Year { get; }
            public int Lifetime { get; }

            public MinuteLines(int week, int? usualWeek, int month, int? usualMonth, int year, int lifetime)
            {
                Week = week;
                UsualWeek = usualWeek;
                Month = month;
                UsualMonth = usualMonth;
                Year = year;
                Lifetime = lifetime;
            }
        }


        /// <summary>
        /// Each category's ladder for this month, with its movements beneath it. An empty list
        /// produces no section.
        /// </summary>
        public static string Badges(IReadOnlyList<CategoryLine> categories)
        {
            // Null or empty produces no section, so Wrap leaves out the badge heading too.
            if (categories == null || categories.Count == 0)
                return string.Empty;

            StringBuilder text = new StringBuilder("THIS MONTH'S BADGES\n");

            // Monthly, not for all time: every rung can be earned again next month.
            text.Append("Badges are earned each month and start again on the first. ")
                .Append("The rungs are Bronze, Silver, Gold, Platinum and Diamond.\n");

            foreach (CategoryLine line in categories)
            {
                text.Append("- ").Append(line.Category).Append(": ");

                BadgeLadder ladder = line.Ladder;

                // Zero is written as a phrase rather than "0 earned", so the model does not read
                // it as a missing figure.
                text.Append(ladder.Earned == 0
                    ? "no badge yet this month"
                    : ladder.Earned + " earned this month");

                text.Append(", ").Append(StageDescriptionText.Minutes(ladder.TotalMinutes)).Append(" this month");

                // The minutes still needed for the next rung, or that there is none left.
                if (ladder.HasTarget && ladder.Rungs != null && ladder.TargetIndex < ladder.Rungs.Count)
                    text.Append(", ")
                        .Append(StageDescriptionText.Minutes(ladder.MinutesForTarget - ladder.MinutesIntoTarget))
                        .Append(" to ").Append(ladder.Rungs[ladder.TargetIndex].Badge);
                else
                    text.Append(", the ladder is finished");

                text.Append('\n');

                // The movements behind the ladder, named, because "where they do less" has to be
                // answerable in their words and not only as a percentage beside them.
                if (line.Movements != null)
                    foreach (MovementLine each in line.Movements)
                    {
                        // The figures arrive as strings already formatted by the caller and are
                        // added as they are.
                        text.Append("   ").Append(each.Name).Append(": ")
                            .Append(each.Today).Append(" today, ")
                            .Append(each.Week).Append(" this week, ")
                            .Append(each.Month).Append(" this month, ")
                            .Append(each.Year).Append(" this year, ")
                            .Append(each.Lifetime).Append(" all time\n");

                        // This year month by month, where the caller has it.
                        if (each.ByMonth != null && each.ByMonth.Count > 0)
                            text.Append("      this year by month: ")
                                .Append(StageDescriptionText.List(each.ByMonth)).AppendLine();
                    }
            }

            return text.ToString();
        }


        /// <summary>One reading per exercise movement, a name and six figures.</summary>
        public readonly struct MovementLine
        {
            // ByMonth is this year by calendar month, when the caller has it.
            public string Name { get; }
            public string Today { get; }
            public string Week { get; }
            public string Month { get; }
            public string Year { get; }
            public string Lifetime { get; }
            public IReadOnlyList<string> ByMonth { get; }

            public MovementLine(
                string name,
                string today,
                string week,
                string month,
                string year,
                string lifetime,
                IReadOnlyList<string> byMonth = null)
            {
                Name = name;
                Today = today;
                Week = week;
                Month = month;
                Year = year;
                Lifetime = lifetime;
                ByMonth = byMonth;
            }
        }


        /// <summary>A category, its ladder, and its movements in screen order.</summary>
        public readonly struct CategoryLine
        {
            public BadgeCategory Category { get; }
            public BadgeLadder Ladder { get; }
            public IReadOnlyList<MovementLine> Movements { get; }

            public CategoryLine(
                BadgeCategory category,
                BadgeLadder ladder,
                IReadOnlyList<MovementLine> movements)
            {
                Category = category;
                Ladder = ladder;
                Movements = movements;
            }
        }


        /// <summary>
        /// Where the user is on the climb: the current peak, the minutes climbed, the distance to
        /// the next camp and the peaks finished. A card without a peak produces no section.
        /// </summary>
        public static string Mountain(MountainStageDescription.Card card, int completedPeaks)
        {
            // A null or empty Peak means the card has nothing to show, so the section is left out.
            if (string.IsNullOrEmpty(card.Peak))
                return string.Empty;

            StringBuilder text = new StringBuilder("THE CLIMB\n");

            text.Append("Every minute of exercise climbs the current mountain; finishing one moves ")
                .Append("the user to the next peak up the range.\n");

            text.Append("- Current peak: ").Append(card.Peak);

            // The "number N of M" part is only added when the total is known, so "number 3 of 0"
            // never appears.
            if (card.OfPeaks > 0)
                text.Append(", number ").Append(card.Number).Append(" of ").Append(card.OfPeaks);

            text.Append('\n');

            text.Append("- Climbed: ").Append(StageDescriptionText.Minutes(card.ClimbedMinutes))
                .Append(" of ").Append(StageDescriptionText.Minutes(card.ClimbMinutes)).Append('\n');

            // Left out when there is no next camp on the current peak.
            if (card.ToNextCamp.HasValue)
                text.Append("- To the next camp: ").Append(StageDescriptionText.Minutes(card.ToNextCamp.Value)).Append('\n');

            text.Append("- Peaks finished: ").Append(completedPeaks).Append('\n');

            return text.ToString();
        }


        /// <summary>A past month, each a number the screen already has.</summary>
        public readonly struct MonthLine
        {
            public string Month { get; }
            public int DaysPlayed { get; }
            public int Minutes { get; }

            public MonthLine(string month, int daysPlayed, int minutes)
            {
                Month = month;
                DaysPlayed = daysPlayed;
                Minutes = minutes;
            }
        }


        /// <summary>
        /// Each past month as days played and minutes; a null or empty list produces no section.
        /// </summary>
        public static string Calendar(IReadOnlyList<MonthLine> months)
        {
            if (months == null || months.Count == 0)
                return string.Empty;

            StringBuilder text = new StringBuilder("MONTH BY MONTH\n");

            foreach (MonthLine month in months)
                text.Append("- ").Append(month.Month).Append(": ")
                    .Append(StageDescriptionText.Count(month.DaysPlayed, "day", "days"))
                    .Append(", ").Append(StageDescriptionText.Minutes(month.Minutes)).Append('\n');

            return text.ToString();
        }


        /// <summary>
        /// One day the panel holds: its minutes, sessions, the games played and the movements done.
        /// </summary>
        public readonly struct DayLine
        {
            public string Label { get; }
            public int Minutes { get; }
            public int Sessions { get; }
            public IReadOnlyList<string> Activities { get; }
            public IReadOnlyList<string> Movements { get; }

            public DayLine(
                string label,
                int minutes,
                int sessions,
                IReadOnlyList<string> activities,
                IReadOnlyList<string> movements = null)
            {
                Label = label;
                Minutes = minutes;
                Sessions = sessions;
                Activities = activities;
                Movements = movements;
            }
        }


        /// <summary>
        /// "Did I exercise yesterday". A day with no session is stated as a day without exercise,
        /// so the AI has a fact to give rather than a gap to fill.
        /// </summary>
        public static string Day(DayLine day)
        {
            // Always produces a section, because "nothing that day" is itself the answer.
            StringBuilder text = new StringBuilder("ONE DAY\n");

            text.Append("- ").Append(day.Label).Append(": ");

            // The day counts as empty by its sessions, not its minutes, so a day with minutes but
            // no session still reads as no exercise.
            if (day.Sessions <= 0)
            {
                text.Append("nothing recorded. The user did not exercise on this day.\n");
                return text.ToString();
            }

            text.Append(StageDescriptionText.Minutes(day.Minutes))
                .Append(" over ").Append(StageDescriptionText.Count(day.Sessions, "session", "sessions"))
                .Append('\n');

            if (day.Activities != null && day.Activities.Count > 0)
                text.Append("- Played that day: ").Append(StageDescriptionText.List(day.Activities)).Append('\n');

            // An absent movement list is said out loud as none counted, so the model has nothing
            // left to guess about.
            if (day.Movements != null && day.Movements.Count > 0)
                text.Append("- Movements that day: ")
                    .Append(StageDescriptionText.List(day.Movements))
                    .Append(". A movement not listed here was not done that day.\n");
            else
                text.Append("- No movements were counted that day.\n");

            return text.ToString();
        }


        /// <summary>
        /// One month: the days played and the minutes, or that nothing was recorded.
        /// </summary>
        public static string OneMonth(MonthLine month)
        {
            StringBuilder text = new StringBuilder("ONE MONTH\n");

            text.Append("- ").Append(month.Month).Append(": ");

            // A month is empty when no days were played, whatever its minutes say.
            if (month.DaysPlayed <= 0)
            {
                text.Append("nothing recorded. The user did not exercise that month.\n");
                return text.ToString();
            }

            return text.Append(StageDescriptionText.Count(month.DaysPlayed, "day", "days")).Append(" played, ")
                .Append(StageDescriptionText.Minutes(month.Minutes)).Append('\n').ToString();
        }


        /// <summary>
        /// One movement by itself, with this year by month where the caller has it, and the rules
        /// for how the AI should answer from it.
        /// </summary>
        public static string OneMovement(MovementLine movement)
        {
            // Unlike the Badges section, this also adds rules for answering, because here the
            // model is asked about one movement by itself.
            StringBuilder text = new StringBuilder("ONE MOVEMENT\n");

            text.Append("- ").Append(movement.Name).Append(": ")
                .Append(movement.Today).Append(" today, ")
                .Append(movement.Week).Append(" this week, ")
                .Append(movement.Month).Append(" this month, ")
                .Append(movement.Year).Append(" this year, ")
                .Append(movement.Lifetime).AppendLine(" all time");

            if (movement.ByMonth != null && movement.ByMonth.Count > 0)
                text.Append("- This year by month: ").Append(StageDescriptionText.List(movement.ByMonth)).AppendLine();

            // A past month of zero is an answer, not a hidden record, and the model has to be
            // told which.
            text.Append("A month written as 0 is a month the user did none of this ")
                .Append("movement in. That is an answer - say they did none - not a gap in the ")
                .AppendLine("record.");

            // There is no figure for a single past day, so the model must not answer one with
            // today's figure.
            text.Append("There is no figure for any single past day - yesterday, last Tuesday. ")
                .Append("Asked about one, say you cannot give that one day, then give this week's ")
                .AppendLine("figure. Never offer today's figure in its place.");

            // The list is there to answer from, not to be read aloud.
            text.Append("Do NOT read this list out. It is here so you can answer from it, not ")
                .Append("so you can recite it. Answer the span the user asked about in one figure, ")
                .Append("and add at most one thing worth noticing - their best month, a run of ")
                .Append("months, or how this month compares. The whole year is on screen for them ")
                .AppendLine("to look at, so listing it aloud tells them nothing they cannot already see.");

            text.Append("Say it the way a coach standing next to them would. Three examples of ")
                .AppendLine("the right shape:");

            text.Append("  Asked about a month with a figure: ")
                .AppendLine("\"You did 105 in July, your best month so far.\"");
            text.Append("  Asked about a month with none, other months have figures: ")
                .AppendLine("\"None last month, but you did 105 back in July.\"");
            text.Append("  Every month is zero: ")
                .AppendLine("\"You have not done any of these yet this year.\"");

            text.Append("And the shape to avoid - flat, repetitive, narrating the screen and ")
                .Append("saying the same zero three times: \"Your Knee Raises for the last year are ")
                .Append("on screen: 0 this year. You did none this month, and every month shown ")
                .AppendLine("is also 0.\"");

            return text.ToString();
        }


        /// <summary>
        /// What to do when the user names something the app does not count: say so and offer a
        /// few of the movements it does count.
        /// </summary>
        public static string MovementNotRecognised(IReadOnlyList<string> known)
        {
            // With nothing known, the model gets a short plain statement instead of an empty list
            // to offer from.
            if (known == null || known.Count == 0)
                return "This device tracks no movements yet.\n";

            // The full list is given to choose from, not to be read out.
            return "MOVEMENT NOT RECOGNISED\n"
                + "- The user asked about something this app does not count. Say so, then name two "
                + "or three of the movements it does count - the ones closest to what they asked "
                + "about. Do NOT read the whole list out.\n"
                + "- Counted: " + StageDescriptionText.List(known) + ".\n";
        }


        /// <summary>
        /// How long since a game was last played: "never", "today", "yesterday", or a count of days.
        /// </summary>
        private static string LastPlayed(int? daysSince)
        {
            if (!daysSince.HasValue)
                return "never";

            int days = daysSince.Value;

            // Zero or a negative count reads as today, so a clock skew cannot give "-1 days ago".
            if (days <= 0)
                return "today";

            // For example, 1 gives "yesterday" and 4 gives "4 days ago".
            return days == 1 ? "yesterday" : daysSince.Value + " days ago";
        }
    }
}

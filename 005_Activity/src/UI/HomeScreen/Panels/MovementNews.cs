using System;
using System.Collections.Generic;
using System.Linq;
using Metrics;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// A piece of news about a Movement - a record, a day above its average, a rising average or
    /// the month so far - derived from its <see cref="MovementMonth"/> rather than recorded.
    /// </summary>
    public readonly struct MovementNews
    {
        public MovementNewsType Type { get; }
        public MetricID Movement { get; }

        /// <summary>The movement's name, in the reader's language.</summary>
        public string Term { get; }

        /// <summary>
        /// The rounded number the news is about.
        /// </summary>
        public int Amount { get; }

        /// <summary>When the movement was last done.</summary>
        public DateTime LastDone { get; }

        public MovementNews(MovementNewsType type, MetricID movement, string term, int amount, DateTime lastDone = default)
        {
            Type = type;
            Movement = movement;
            Term = term;
            Amount = amount;
            LastDone = lastDone;
        }

        /// <summary>
        /// Whether this is something a session just did, as against where a movement stands.
        /// </summary>
        public bool IsAfterActivity => Type != MovementNewsType.MonthSoFar;

        /// <summary>
        /// The badge range this news is weighed against.
        /// </summary>
        public BadgeStatRange Range => Type switch
        {
            MovementNewsType.MonthRecord => BadgeStatRange.Year,

            _ => BadgeStatRange.Month,
        };

        /// <summary>
        /// How many days this news keeps the news tile before it goes quiet.
        /// </summary>
        public int QuietDays => Type switch
        {
            MovementNewsType.MonthRecord => 7,
            MovementNewsType.AverageUp => 7,

            _ => 1,
        };

        /// <summary>The diary entry this news is kept under, below <see cref="DiaryRoot"/>.</summary>
        public string DiaryEntry => $"{DiaryRoot}{Type}/{Movement}";

        /// <summary>Whether there is any news at all - the default value has none.</summary>
        public bool HasValue => !string.IsNullOrEmpty(Term);

        public const string DiaryRoot = "BadgeMovement/";

        /// <summary>The fewest active days before news relative to the movement's own pace is said.</summary>
        public const int MinimumActiveDays = 5;

        /// <summary>
        /// How much more than this month's average day today has to be before it is news of its own.
        /// </summary>
        public const double AboveByShare = 0.20;

        /// <summary>
        /// How much more this month is averaging per day than last month did before that is news.
        /// </summary>
        public const double AverageUpShare = 0.10;

        /// <summary>The fewest earlier months there must be before a record month is said.</summary>
        public const int MinimumEarlierMonths = 3;

        /// <summary>
        /// The news a session can close on, in the order it is found: a record month, a best day,
        /// a day above this month's average, and a month averaging up on the last.
        /// </summary>
        public static List<MovementNews> AfterActivity(in MovementMonth month)
        {
            List<MovementNews> news = new List<MovementNews>();

            int today = Whole(month.Today);
            // No term or nothing today rounded to a whole unit means no after-activity news; a
            // Today of 0.4 rounds to 0 and says nothing.
            if (string.IsNullOrEmpty(month.Term) || today <= 0)
                return news;

            // A record month needs no run of days behind it.
            if (month.EarlierMonths >= MinimumEarlierMonths
                && Whole(month.ThisMonth) > Whole(month.BestEarlierMonth))
            {
                Add(news, MovementNewsType.MonthRecord, month, Whole(month.ThisMonth));
            }

            // The rest are relative to this movement's own days, so they wait until there are
            // enough days to have a pace at all.
            if (month.ActiveDays < MinimumActiveDays)
                return news;

            // A best earlier day of zero would make any day a record, so one above zero is
            // required first.
            if (Whole(month.BestEarlierDay) > 0 && today > Whole(month.BestEarlierDay))
            {
                Add(news, MovementNewsType.BestDay, month, today);
            }

            int averageToday = Whole(month.DailyAverage);
            // Above this month's average day - by more than a fifth, or just above it.
            if (month.HasDailyAverage && averageToday > 0 && today > averageToday)
            {
                // Compared on whole numbers: with an average of 10, a day of 13 is above by 3,
                // while 12 counts only as AboveAverage, since 12 is not more than 12.
                if (today > averageToday * (1 + AboveByShare))
                    Add(news, MovementNewsType.AboveAverageBy, month, today - averageToday);
                else
                    Add(news, MovementNewsType.AboveAverage, month, 0);
            }

            int lastMonthsAverage = Whole(month.LastMonthAverage);
            // Both the share and a gap of at least one whole unit must hold; averages of 11
            // against 10 pass, since 11 >= 11 and the gap is 1.
            if (month.HasDailyAverage && month.HasLastMonthAverage && lastMonthsAverage > 0
                && averageToday >= lastMonthsAverage * (1 + AverageUpShare)
                && averageToday - lastMonthsAverage >= 1)
            {
                Add(news, MovementNewsType.AverageUp, month, averageToday - lastMonthsAverage);
            }

            return news;
        }

        /// <summary>
        /// The news in the order it is told - by its type.
        /// </summary>
        public static List<MovementNews> InTellingOrder(IEnumerable<MovementNews> news)
        {
            return news == null
                ? new List<MovementNews>()
                : news.OrderBy(item => item.Type).ToList();
        }

        /// <summary>
        /// What to say on login - how the month has gone so far - or nothing when nothing has been
        /// done this month.
        /// </summary>
        public static MovementNews OnLogin(in MovementMonth month)
        {
            // Less than half a unit this month rounds to 0 and gives the default, whose HasValue
            // is false.
            if (string.IsNullOrEmpty(month.Term) || Whole(month.ThisMonth) < 1)
                return default;

            return new MovementNews(MovementNewsType.MonthSoFar, month.Movement, month.Term,
                Whole(month.ThisMonth), month.LastDone);
        }

        private static void Add(List<MovementNews> news, MovementNewsType type, in MovementMonth month, int amount)
        {
            news.Add(new MovementNews(type, month.Movement, month.Term, amount, month.LastDone));
        }

        /// <summary>
        /// Rounded to a whole number, halves away from zero.
        /// </summary>
        public static int Whole(double amount) => (int)Math.Round(amount, MidpointRounding.AwayFromZero);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using General.Badges;
using General.Configuration;
using General.Globals;
using Jaltador.Serializable;
using Metrics;
using UnityEngine;

namespace General.PlayHistory
{
    /// <summary>
    /// Writes a fake day of play into the history, for looking at the calendar without having played.
    ///
    /// It writes the same thing the real game writes: a HomeResult, through PlayHistoryManager.
    /// </summary>
    public static class DebugPlayHistory
    {
        /// <summary>When the first fake play of the day is dated: noon.</summary>
        private const int FirstSessionHour = 12;

        /// <summary>Plays written later the same day start this long after the last one.</summary>
        private const int MinutesBetweenSessions = 10;

        /// <summary>The difficulty a debug play is filed at, unless it rewrites a play that had its own.</summary>
        public const int CheatLevel = 5;

        // ---------------------------------------------------------------------------------
        // Adding
        // ---------------------------------------------------------------------------------

        /// <summary>
        /// Adds a play of the given exercise to the given day.
        ///
        /// Running a second play on the same day starts it ten minutes after the first, so
        /// every play listed comes from its own session.
        /// </summary>
        public static void AddPlay(DateTime localDate, TimeSpan length, ModuleType moduleType)
        {
            // Passes no extra metrics and no badge progress, so the play is filed with its time
            // metric and an empty progress list.
            AddPlay(localDate, length, moduleType, null, null);
        }

        /// <summary>
        /// Adds a play whose badge progress accrues to the given category, separate from whatever the
        /// play did or did not move.
        /// </summary>
        public static void AddCategoryTime(DateTime localDate, TimeSpan length, BadgeCategory category)
        {
            // Only the standing activities for the category are asked for, so a category with none
            // there is not filed at all.
            ModuleType module = ActivityFor(category);
            if (module == ModuleType.None)
            {
                Debug.LogWarning($"{category} has no activity to file a debug session under.");
                return;
            }

            // The whole length accrues to the category, whether or not the activity's own
            // categories would count it.
            List<BadgeProgress> earned = new() {
                new BadgeProgress { Category = category, TimeEarned = length }
            };

            AddPlay(localDate, length, module, null, earned);
        }

        /// <summary>
        /// The first activity that plays a category as its main one: the exercise a player who means
        /// the category by name would be doing.
        /// </summary>
        public static ModuleType ActivityFor(BadgeCategory category)
        {
            if (category == BadgeCategory.None)
            {
                return ModuleType.None;
            }

            return BadgeVariables.GetActivitiesForPrimaryCategory(category, SimpleStance.Standing).FirstOrDefault();
        }

        /// <summary>
        /// Adds a play that moved a tracked quantity, so the debug view's movement charts have a day to
        /// measure. A play that moved nothing needs none of this, so none is written.
        /// </summary>
        public static void AddMovement(DateTime localDate, TimeSpan length, ModuleType moduleType,
                                       MetricID movement, MetricUnit unit, double amount)
        {
            // Zero or a negative amount writes nothing, so there is no way to add a play that
            // moved nothing through here.
            if (amount <= 0) return;
            AddPlay(localDate, length, moduleType, new[] { MovementMetric(movement, unit, amount) }, null);
        }

        private static void AddPlay(DateTime localDate, TimeSpan length, ModuleType moduleType,
                                    IEnumerable<IMetric> extras, List<BadgeProgress> earned)
        {
            // A zero or negative length writes nothing; there is no session to date or to count.
            if (length <= TimeSpan.Zero)
            {
                return;
            }

            // Without a history manager there is nowhere to write, so the call does nothing and
            // logs nothing.
            PlayHistoryManager manager = Singleton<PlayHistoryManager>.Instance;
            if (manager == null)
            {
                return;
            }

            // Later plays on the day start later, so each play on a day is its own session.
            int playsAlready = ResultsOn(manager, localDate).Count;
            // Example: with two plays already on the day, the third starts at 12:20. The count
            // covers every exercise on the day, not just this one.
            DateTime localStart = localDate.Date
                .AddHours(FirstSessionHour)
                .AddMinutes(playsAlready * MinutesBetweenSessions);

            Save(manager, localStart, length, moduleType, extras, earned);
        }

        // ---------------------------------------------------------------------------------
        // Removing
        // ---------------------------------------------------------------------------------

        /// <summary>
        /// Removes an amount of play from a day, newest played first.
        ///
        /// Only ever takes away what is there. Nothing is made up to reach an amount that was not
        /// played, so taking away more time than was played clears the day rather than going
        /// negative. A partly played session keeps its first minutes and writes its own result;
        /// fully played sessions are deleted outright.
        /// </summary>
        public static void RemovePlay(DateTime localDate, TimeSpan length, ModuleType? moduleType = null)
        {
            // Zero or negative lengths take nothing off, so the day cannot grow through a removal.
            if (length <= TimeSpan.Zero)
            {
                return;
            }

            PlayHistoryManager manager = Singleton<PlayHistoryManager>.Instance;
            if (manager == null)
            {
                return;
            }

            TimeSpan toRemove = length;
            // Filters on the main module type, so a variant of the exercise is removed along with
            // the exercise itself.
            foreach (HomeResult played in ResultsOn(manager, localDate)
                         .Where(r => !moduleType.HasValue ||
                                     r.ModuleType.GetMainModuleType() == moduleType.Value)
                         .OrderByDescending(r => r.StartTime))
            {
                if (toRemove <= TimeSpan.Zero)
                {
                    break;
                }

                // The fields are read before the delete, so the rewrite can reuse them even if the
                // deleted result is not kept.
                TimeSpan sessionLength = played.TimeToSuccess;
                DateTime localStart = played.StartTime.ToLocalTime().DateTime;
                ModuleType sessionModule = played.ModuleType;

                // The session is always deleted first; a partial one is written back below with
                // the time that is left.
                manager.Delete(played);

                // Example: removing 15 minutes from a 40-minute session writes it back as 25
                // minutes at its old start, with its badge progress scaled by 25/40.
                if (sessionLength > toRemove)
                {
                    Save(manager, localStart, sessionLength - toRemove, sessionModule,
                         Extras(played), Scaled(played.BadgeProgress, sessionLength - toRemove, sessionLength),
                         toPortal: false, settings: played);
                    break;
                }
                else
                {
                    // Whole sessions are subtracted and the loop goes on to the next older one;
                    // whatever is left after the last session is dropped.
                    toRemove -= sessionLength;
                }
            }
        }

        /// <summary>
        /// Takes an amount of one tracked quantity off a day, most recent first, keeping the plays
        /// that did not move it. The other end of AddMovement, as RemovePlay is the other end of
        /// AddPlay.
        /// </summary>
        public static void RemoveMovement(DateTime localDate, MetricID movement, MetricUnit unit, double amount)
        {
            RemoveMovementWithin(localDate, localDate, movement, unit, amount);
        }

        /// <summary>
        /// Takes an amount of one tracked quantity off the newest day in the span that carries any.
        ///
        /// A span with no day carrying the quantity takes nothing off.
        /// </summary>
        public static void RemoveMovementWithin(DateTime earliest, DateTime latest, MetricID movement,
                                                MetricUnit unit, double amount)
        {
            if (amount <= 0) return;

            PlayHistoryManager manager = Singleton<PlayHistoryManager>.Instance;
            if (manager == null) return;

            // Days are compared by date alone, so times of day on the bounds do not matter.
            DateTime? day = NewestDayCarrying(manager, earliest.Date, latest.Date, movement);
            if (day.HasValue)
            {
                RemoveMovementOn(day.Value, movement, unit, amount);
            }
        }

        /// <summary>
        /// The newest day in the span whose plays included one moving the quantity at all, or
        /// nothing if there is none - a quantity that does not read past zero is none.
        /// </summary>
        private static DateTime? NewestDayCarrying(IPlayHistoryManager manager, DateTime earliest,
                                                   DateTime latest, MetricID movement)
        {
            DateTime? newest = null;
            foreach (HomeResult r in manager.GetResults())
            {
                if (r?.Metrics == null) continue;
                DateTime day = r.LocalResultDate;
                if (day < earliest || day > latest) continue;
                // Only a later day than the best so far is checked, so the result does not depend
                // on the order results are held in.
                if (newest.HasValue && day <= newest.Value) continue;
                IMetric metric = r.GetMetricByID(movement);
                // A play that carries the metric at zero or below does not make its day count as
                // carrying it.
                if (metric == null || metric.GetValueAsFloat() <= 0) continue;
                newest = day;
            }
            return newest;
        }

        private static void RemoveMovementOn(DateTime localDate, MetricID movement, MetricUnit unit, double amount)
        {
            PlayHistoryManager manager = Singleton<PlayHistoryManager>.Instance;
            if (manager == null)
            {
                return;
            }

            double toRemove = amount;
            foreach (HomeResult played in ResultsOn(manager, localDate)
                         .Where(r => r.Metrics != null && r.GetMetricByID(movement) != null)
                         .OrderByDescending(r => r.StartTime))
            {
                if (toRemove <= 0)
                {
                    break;
                }

                // Read as a float, so an IntMetric is compared in the same units as a
                // DistanceMetric.
                float had = played.GetMetricByID(movement).GetValueAsFloat();
                if (had <= 0)
                {
                    continue;
                }

                // Example: taking 300 from plays holding 200 then 150, newest first, deletes the
                // 200 one and leaves the other at 50.
                double removedHere = Math.Min(had, toRemove);
                toRemove -= removedHere;

                // The whole play is deleted once its movement reaches zero, its time and other
                // metrics with it.
                if (had - removedHere <= 0)
                {
                    manager.Delete(played);
                }
                else
                {
                    // The rewrite keeps the play's time, so removing movement never shortens the
                    // play itself.
                    Rewrite(manager, played, MovementMetric(movement, unit, had - removedHere));
                }
            }
        }

        // ---------------------------------------------------------------------------------
        // Reading and saving
        // ---------------------------------------------------------------------------------

        /// <summary>
        /// The plays already held for a local day. Compared on the date alone, so the local
        /// offset the plays were saved under cannot exclude one of them.
        /// </summary>
        private static List<HomeResult> ResultsOn(IPlayHistoryManager manager, DateTime localDate)
        {
            DateTime date = localDate.Date;
            return manager.GetResults()
                .Where(r => r.LocalResultDate == date)
                .ToList();
        }

        /// <summary>
        /// Writes a play as a finished HomeResult: through Record when it goes to the portal too,
        /// otherwise into the local history only.
        ///
        /// settings gives a rewrite the session's own difficulty and configs back.
        /// </summary>
        private static void Save(PlayHistoryManager manager, DateTime localStart, TimeSpan length,
                                 ModuleType moduleType, IEnumerable<IMetric> extras, List<BadgeProgress> earned,
                                 bool toPortal = true, HomeResult settings = null)
        {
            // The offset is worked out for the start's own date, so a day on the far side of a
            // daylight saving change gets that day's offset.
            DateTimeOffset start = ToOffset(localStart);

            List<IMetric> metrics = new() {
                new TimeMetric(MetricID.timeToSuccess) { ValueAsTimeSpan = length }
            };
            if (extras != null)
            {
                metrics.AddRange(extras);
            }

            HomeResult result = new() {
                StartTime = start,
                EndTime = start + length,
                IsFinished = true,
                ModuleType = moduleType,
                Difficulty = settings?.Difficulty ?? CheatLevel,
                Configs = settings?.Configs ?? global::Activity.Configs.ConfigProvider.AtLevel(moduleType, CheatLevel, length),
                ScoreVersion = 2,
                BadgeProgress = earned ?? new List<BadgeProgress>(),
                Metrics = metrics
            };

            // Rewrites skip the portal, so only new plays are queued with it.
            if (toPortal) { Record(manager, result); }
            else { manager.Save(result, result.EndTime); }

            Debug.Log($"[DebugPlayHistory] Added {length.TotalMinutes:0} min of {moduleType} on " +
                      $"{localStart.Date:yyyy-MM-dd}.");
        }

        /// <summary>
        /// Writes a play's result to the local history, and queues it with the portal service when
        /// there is one.
        /// </summary>
        public static void Record(PlayHistoryManager manager, HomeResult result)
        {
            manager.Save(result, result.EndTime);
            // Portal may be replaced, or may return null outside play mode; either way the local
            // save above has already happened.
            Portal?.Invoke()?.QueueResult(result);
        }

        /// <summary>
        /// The non-time metrics a play carried, so a rewrite does not lose what it was measured by.
        /// </summary>
        private static IEnumerable<IMetric> Extras(HomeResult result)
        {
            if (result.Metrics == null) return Array.Empty<IMetric>();
            return result.Metrics
                .Where(m => m != null && m.Name != MetricID.timeToSuccess)
                .ToList();
        }

        /// <summary>
        /// The badge progress a part of a play accrued, taken out in the same proportion as the time,
        /// so a partial removal leaves the rest of the day standing without having lost its badges.
        /// </summary>
        private static List<BadgeProgress> Scaled(List<BadgeProgress> earned, TimeSpan kept, TimeSpan was)
        {
            if (earned == null || earned.Count == 0 || was <= TimeSpan.Zero)
            {
                return null;
            }

            // Above zero because the was ≤ 0 case returned earlier; kept is smaller than was here,
            // so the fraction stays under one.
            double fraction = kept.TotalSeconds / was.TotalSeconds;
            return earned
                .Where(progress => progress != null)
                .Select(progress => new BadgeProgress {
                    Category = progress.Category,
                    TimeEarned = TimeSpan.FromSeconds(progress.TimeEarned.TotalSeconds * fraction)
                })
                .ToList();
        }

        /// <summary>
        /// A play with one movement value changed, saved under the same dating, so the rewrite
        /// replaces the play rather than adding one.
        /// </summary>
        private static void Rewrite(PlayHistoryManager manager, HomeResult result, IMetric movement)
        {
            List<IMetric> metrics = new();
            foreach (IMetric metric in result.Metrics)
            {
                // Matched by metric name, so every metric of that ID is replaced and the order of
                // metrics is kept.
                metrics.Add(metric != null && metric.Name == movement.Name ? movement : metric);
            }

            HomeResult rewritten = new() {
                StartTime = result.StartTime,
                EndTime = result.EndTime,
                IsFinished = result.IsFinished,
                ModuleType = result.ModuleType,
                ScoreVersion = result.ScoreVersion,
                Difficulty = result.Difficulty,
                RPE = result.RPE,
                Configs = result.Configs,
                BadgeProgress = result.BadgeProgress,
                Metrics = metrics
            };

            // Delete comes before save so the old play and the rewrite are never both in the
            // history.
            manager.Delete(result);
            manager.Save(rewritten, rewritten.EndTime);
        }

        /// <summary>
        /// A metric for an amount, in the unit the quantity is recorded by - a distance or a
        /// whole number - so it reads back as one.
        /// </summary>
        private static IMetric MovementMetric(MetricID movement, MetricUnit unit, double amount)
        {
            if (unit == MetricUnit.Meters)
            {
                return new DistanceMetric(movement) { ValueTyped = (float)amount };
            }

            // Amounts in any unit but meters are stored as whole numbers, rounded half away from
            // zero: 2.5 is stored as 3.
            return new IntMetric(movement) { ValueTyped = (int)Math.Round(amount, MidpointRounding.AwayFromZero) };
        }

        /// <summary>
        /// A local calendar position as an offset time, at the local zone's offset on that date.
        /// </summary>
        public static DateTimeOffset ToOffset(DateTime local)
        {
            // Unspecified kind so the offset is worked out from the calendar time as given,
            // whatever kind the caller passed.
            DateTime kind = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
            return new DateTimeOffset(kind, TimeZoneInfo.Local.GetUtcOffset(kind));
        }

        /// <summary>
        /// Where plays are sent. Null when the game is not running.
        /// </summary>
        public static Func<WCF.IPortalServiceValvotix> Portal = () =>
            Application.isPlaying ? Singleton<WCF.PortalService>.Instance : null;
    }
}

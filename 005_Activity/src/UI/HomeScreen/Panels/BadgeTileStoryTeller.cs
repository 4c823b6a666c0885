using System;
using System.Collections.Generic;
using System.Linq;
using General;
using TimeProvider = General.TimeProvider;
using General.Badges;
using Jaltador.Serializable;
using UnityEngine;

namespace UI.HomeScreen.Panels
{
    /// <summary>
    /// Tells the badge tile's story for one panel, and remembers what it has already announced.
    /// </summary>
    public class BadgeTileStoryTeller : PanelStoryTeller<BadgeTileStory>
    {
        readonly HomePanelId _panel;
        private readonly HomeStoryDiary _diary;
        readonly int _user;

        // The highest tier already announced. The first one seen is taken as announced.
        BadgeType _announced = BadgeType.New;
        bool _hasSeenBadge;

        // The amount already announced for each milestone term.
        readonly Dictionary<string, double> _announcedMilestones = new Dictionary<string, double>();

        public BadgeTileStoryTeller(HomePanelId panel, HomeStoryDiary diary = null, int user = 0)
        {
            _panel = panel;
            _diary = diary ?? new HomeStoryDiary();
            _user = user;
        }

        public override HomePanelId Panel => _panel;

        public const string AboveAverageEntry = "BadgeAboveAverage/";

        /// <summary>
        /// What to put on the tile just now. Pass <paramref name="spendNews"/> false for a look
        /// that is not for the player, because telling a story is what marks its news as done.
        /// </summary>
        public BadgeTileStory Tell(BadgeInfoContainer badge, bool spendNews = true, BadgeStoryFacts facts = default)
        {
            // This runs before the candidates are built, so on the very first call nothing counts
            // as earned.
            Sync(badge.BadgeType);

            var milestone = Unannounced(facts.Milestones);
            var clock = TimeProvider.LocalNow;
            var told = Choose(BadgeTileStory.Candidates(_panel, badge, _announced, facts, milestone,
                aboveAverageSaidToday: AboveAverageSaidToday(facts, clock), news: Unsaid(facts.MovementNews, clock)));

            if (spendNews)
            {
                // The announced tier is recorded whenever news is spent, whichever story won. A
                // badge earned while another story scores higher is not told as earned later.
                _announced = badge.BadgeType;

                // Every known milestone is recorded here, so one that lost to a higher-scoring
                // story will not come back.
                foreach (var item in facts.Milestones)
                {
                    if (item.IsKnown)
                    {
                        _announcedMilestones[item.Term] = item.Amount;
                    }
                }

                if (told.Type == BadgeStoryType.AboveAverage)
                {
                    // The entry key holds the term, so each activity keeps its own once-a-day
                    // record.
                    _diary.MarkTold(_user, AboveAverageEntry + told.MovementTerm, clock);
                }

                if (told.Type == BadgeStoryType.MovementNews)
                {
                    _diary.MarkTold(_user, told.News.DiaryEntry, clock);
                }
            }

            return Told(told, spendNews);
        }

        /// <summary>The dated news this tile has not mentioned recently.</summary>
        List<MovementNews> Unsaid(IReadOnlyList<MovementNews> news, DateTime today)
        {
            var unsaid = new List<MovementNews>();
            // A null list would throw here, unlike Unannounced, which accepts null.
            foreach (var item in news)
            {
                if (item.HasValue && !_diary.WasToldWithin(_user, item.DiaryEntry, today, item.QuietDays))
                {
                    unsaid.Add(item);
                }
            }

            // The movement just done first, then the rest by how long ago they were last told,
            // then by how recently the movement was done.
            return unsaid
                .Where(item => item.IsAfterActivity)
                .Concat(unsaid
                    .Where(item => !item.IsAfterActivity)
                    .OrderBy(item => _diary.LastTold(_user, item.DiaryEntry))
                    .ThenByDescending(item => item.LastDone))
                .ToList();
        }

        bool AboveAverageSaidToday(BadgeStoryFacts facts, DateTime today)
        {
            return !string.IsNullOrEmpty(facts.AboveAverageTerm)
                && _diary.WasToldToday(_user, AboveAverageEntry + facts.AboveAverageTerm, today);
        }

        /// <summary>
        /// The furthest milestone that has grown since it was last announced.<br/>
        /// A term seen for the first time is only recorded, not announced.
        /// </summary>
        MovementMilestoneReached Unannounced(IReadOnlyList<MovementMilestoneReached> milestones)
        {
            var fresh = default(MovementMilestoneReached);
            if (milestones == null)
            {
                return fresh;
            }

            foreach (var item in milestones)
            {
                if (!item.IsKnown)
                {
                    continue;
                }

                // The first sighting only sets the mark. This way a term that is already large on
                // first load is not announced.
                if (!_announcedMilestones.TryGetValue(item.Term, out var announced))
                {
                    _announcedMilestones[item.Term] = item.Amount;
                    continue;
                }

                // The amount has to be strictly greater. An equal or lower amount is never told
                // again.
                if (item.Amount <= announced)
                {
                    continue;
                }

                if (!fresh.HasValue || item.Amount > fresh.Amount)
                {
                    fresh = item;
                }
            }

            return fresh;
        }

        void Sync(BadgeType current)
        {
            // The first call, and any drop in tier such as a monthly reset, takes the current tier
            // as already announced. That tier is then never told as earned.
            if (_hasSeenBadge && current >= _announced)
            {
                return;
            }

            _announced = current;
            _hasSeenBadge = true;
        }
    }
}

using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using General;
using General.Badges;
using General.Configuration;
using General.Debugging;
using General.Globals;
using General.Utilities;
using UnityEngine;
using Xunit;
using Range = General.Globals.Range;

namespace Activity.Tests
{
    /// <summary>
    /// Tests that drive the engine stand-in's one shared world run one at a time, apart from the rest.
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>
    /// The game's core: singletons, game time, pooling, names and the shared rules under them.
    /// </summary>
    [Collection("Engine")]
    public class CoreTests : IDisposable
    {
        public CoreTests()
        {
            EngineLoop.Reset();
            Singleton<GameTimeHelper>.OneTimeSetupForTest();
            Time.timeScale = 1f;
        }

        public void Dispose()
        {
            EngineLoop.Reset();
            Time.timeScale = 1f;
        }

        [Fact]
        public void A_singleton_is_created_once_when_missing()
        {
            GameTimeHelper first = Singleton<GameTimeHelper>.Instance;

            Assert.NotNull(first);
            Assert.Equal("(Singleton) GameTimeHelper", first.gameObject.name);
            Assert.Equal("Singleton", first.gameObject.tag);
            Assert.Same(first, Singleton<GameTimeHelper>.Instance);
            Assert.Single(UnityEngine.Object.FindObjectsByType<GameTimeHelper>(FindObjectsSortMode.None));
        }

        [Fact]
        public void A_singleton_already_in_the_scene_is_used_and_not_made_again()
        {
            var placed = new GameObject("placed").AddComponent<GameTimeHelper>();

            Assert.Same(placed, Singleton<GameTimeHelper>.Instance);
            Assert.Equal("placed", placed.gameObject.name);
        }

        [Fact]
        public void Time_stays_paused_until_every_source_has_resumed()
        {
            GameTimeHelper time = Singleton<GameTimeHelper>.Instance;
            int pauses = 0, resumes = 0;
            time.OnPause += () => pauses++;
            time.OnResume += () => resumes++;

            time.Pause("menu");
            time.Pause("popup");
            time.Pause("menu");
            time.GameTimeScale = 0.5f;
            Assert.True(time.Paused);
            Assert.Equal(0f, Time.timeScale);

            time.Resume("menu");
            Assert.True(time.Paused);
            Assert.True(time.GetPausedByOtherSource("menu"));

            time.Resume("popup");
            Assert.False(time.Paused);
            Assert.Equal(0.5f, Time.timeScale);
            Assert.Equal((1, 1), (pauses, resumes));
        }

        [Fact]
        public void Waiting_real_seconds_runs_on_while_time_is_paused()
        {
            GameTimeHelper time = Singleton<GameTimeHelper>.Instance;
            time.Pause("menu");
            bool done = false;
            time.StartCoroutine(Wait());

            Assert.True(EngineLoop.RunUntil(() => done, maxFrames: 200, deltaTime: 0.1f));
            Assert.True(time.Paused);

            System.Collections.IEnumerator Wait()
            {
                yield return time.WaitForRealSeconds(1f);
                done = true;
            }
        }

        [Fact]
        public void A_pool_hands_back_returned_objects_and_reuses_the_oldest_when_it_may_not_grow()
        {
            var prefab = new GameObject("coin");
            ObjectPool pool = prefab.GetPool(StartCount: 2);
            pool.Grow = false;

            PooledObject a = prefab.GetPooledObject();
            PooledObject b = prefab.GetPooledObject();
            Assert.True(a.gameObject.activeSelf);
            Assert.NotSame(a, b);

            PooledObject c = prefab.GetPooledObject();
            Assert.Same(a, c);
            Assert.Equal(2, pool.AllObjects.Count);

            b.gameObject.DestroyPooled();
            Assert.False(b.gameObject.activeSelf);
            Assert.Same(pool.transform, b.transform.parent);
            Assert.Same(b, prefab.GetPooledObject());
            ObjectPool.AllObjectPools.Clear();
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void A_surname_is_two_or_three_syllables_capitalised_with_an_affix_only_in_front(int seed)
        {
            UnityEngine.Random.InitState(seed);
            var go = new GameObject("names");
            go.SetActive(false);
            var names = go.AddComponent<NameGenerator>();
            SetField(names, "_firstNameDatabase", new TextAsset("anna\nanna\n"));
            SetField(names, "_lastNameSyllableDatabase", new TextAsset("ka"));
            SetField(names, "_affixDatabase", new TextAsset("van "));
            go.SetActive(true);

            for (int i = 0; i < 40; i++)
            {
                Assert.Matches(new Regex("^(van )?Ka(ka){1,2}$"), names.GetRandomLastName());
            }
        }

        [Fact]
        public void The_stable_hash_of_a_string_does_not_change_and_stops_at_a_null_character()
        {
            Assert.Equal("player-one".GetStableHashCode(), "player-one".GetStableHashCode());
            Assert.NotEqual("player-one".GetStableHashCode(), "player-two".GetStableHashCode());
            Assert.Equal("abc".GetStableHashCode(), "abc\0def".GetStableHashCode());
            Assert.Equal(unchecked(5381 + 5381 * 1566083941), "".GetStableHashCode());
        }

        [Fact]
        public void Ranges_count_as_covering_a_span_once_touching_ones_are_merged()
        {
            var ranges = new[] { Range.Create(0, 5), Range.Create(5, 10), Range.Create(12, 20) };

            Assert.True(ranges.Contains(2, 8));
            Assert.False(ranges.Contains(8, 13));
            Assert.True(ranges.Contains(12));
            Assert.False(ranges.Contains(20));
            Assert.Equal(new[] { (0, 10), (12, 20) }, ranges.Coalesce().Select(r => (r.LowerBound, r.UpperBound)));
        }

        [Fact]
        public void A_range_array_covers_one_index_per_value_and_is_found_with_its_values()
        {
            var arrays = new[] { Range.Create(3, new[] { "a", "b" }), Range.Create(Range.Create(10, 13), new[] { "x", "y", "z" }) };

            Assert.True(arrays.Contains(4));
            Assert.False(arrays.Contains(5));
            RangeArray<string> found = arrays.FindFirst(r => r.Contains(11));
            Assert.Equal(new[] { "x", "y", "z" }, found.Values);
            Assert.Null(arrays.FindFirst(r => r.Contains(7)));
        }

        [Fact]
        public void Sides_and_stances_map_to_the_portal_both_ways_and_refuse_other_values()
        {
            foreach (Side side in Enum.GetValues(typeof(Side)))
            {
                Assert.Equal(side, side.ToWcf().ToUnity());
            }

            Assert.True(Side.Both.IncludesLeft());
            Assert.False(Side.Right.IncludesLeft());
            Assert.Throws<ArgumentOutOfRangeException>(() => Side.Both.AssertIsLeftOrRight("side"));
            Assert.Equal(SimpleStance.Standing, SimpleStance.Sitting.Other());
            Assert.Equal(SimpleStance.Sitting, SimpleStance.Sitting.ToWcf().ToUnity());
            Assert.Throws<ArgumentOutOfRangeException>(() => ((SimpleStance)7).ToWcf());
        }

        [Theory]
        [InlineData(ModuleType.Slalom, SimpleStance.Standing, BadgeCategory.Legs)]
        [InlineData(ModuleType.Slalom, SimpleStance.Sitting, BadgeCategory.Core)]
        [InlineData(ModuleType.Cycling, SimpleStance.Sitting, BadgeCategory.Legs)]
        [InlineData(ModuleType.Rafting, SimpleStance.Standing, BadgeCategory.Arms)]
        public void A_module_earns_badge_time_in_its_primary_category_by_stance(ModuleType module, SimpleStance stance, BadgeCategory expected)
        {
            Assert.Equal(expected, BadgeVariables.GetPrimaryCategoryForModule(module, stance));
        }

        [Fact]
        public void Pickleball_variants_share_the_main_module()
        {
            Assert.Equal(ModuleType.Pickleball, ModuleType.Pickleball_Leaderboard.GetMainModuleType());
            Assert.Equal(ModuleType.Pickleball, ModuleType.Pickleball_Volley.GetMainModuleType());
            Assert.Equal(ModuleType.Temple, ModuleType.Temple.GetMainModuleType());
        }

        [Fact]
        public void Repeats_of_a_log_line_are_sent_once_with_a_warning_then_held_back_and_summed_up()
        {
            var filter = new DuplicateMessageFilter();
            LogMessage Line(string text) => new LogMessage
            {
                Message = text, Type = LogType.Error, Context = { [LogMessage.StackTraceKey] = "at A" }
            };

            Assert.Equal(FilterVerdict.Send, filter.Submit(Line("x")).Verdict);
            Assert.Equal(FilterVerdict.SendWithDupWarning, filter.Submit(Line("x")).Verdict);
            Assert.Equal(FilterVerdict.Suppress, filter.Submit(Line("x")).Verdict);
            FilterResult next = filter.Submit(Line("y"));
            Assert.Equal(FilterVerdict.Send, next.Verdict);
            Assert.Equal("x", next.SuppressedMessage.Message);

            var noTrace = new LogMessage { Message = "y", Type = LogType.Error };
            Assert.Equal(FilterVerdict.Send, filter.Submit(noTrace).Verdict);
        }

        [Theory]
        [InlineData("FaLSE", false)]
        [InlineData("0", false)]
        [InlineData("TrUE", true)]
        [InlineData("", true)]
        [InlineData(null, true)]
        [InlineData("asdf", true)]
        public void Text_reads_as_true_unless_it_says_false_or_zero(string text, bool expected)
        {
            Assert.Equal(expected, ConvertNoThrow.StringToBoolean(text));
        }

        [Fact]
        public void Unreadable_numbers_and_names_give_the_backup_value()
        {
            Assert.Equal(-1000, ConvertNoThrow.ToInt32("(1,000)", 5));
            Assert.Equal(5, ConvertNoThrow.ToInt32("five", 5));
            Assert.Equal(1.5f, ConvertNoThrow.ToSingle("1.5", 0f));
            Assert.Equal(ModuleType.Temple, ConvertNoThrow.ToEnum("temple", ModuleType.None));
            Assert.Equal(ModuleType.None, ConvertNoThrow.ToEnum("Chess", ModuleType.None));
            Assert.Equal("https://host/a/b", UrlUtils.Combine("https://host/a/", "/b"));
        }

        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }
}

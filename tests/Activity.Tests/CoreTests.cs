/*
 * Exercises the game's core helpers in an engine world that all these tests share, so each test
 * resets the loop and the time scale before and after it runs. The tests cover singleton creation
 * and reuse, pausing by named sources, real-time waits while paused, pool reuse without growth,
 * filtering of repeated log lines, lenient boolean parsing, and that a base behaviour's Awake
 * returns.
 */
using System;
using General;
using General.Debugging;
using General.Globals;
using General.Utilities;
using UnityEngine;
using Xunit;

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
    /// The game's core: singletons, game time, pooling and the shared rules under them.
    /// </summary>
    [Collection("Engine")]
    public class CoreTests : IDisposable
    {
        public CoreTests()
        {
            // The reset comes first so the singleton setup below starts from an empty world. The
            // scale is set to 1 because the pause test reads Time.timeScale directly.
            EngineLoop.Reset();
            Singleton<GameTimeHelper>.OneTimeSetupForTest();
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Runs after every test, even a failing one, so a scale of 0 left by a pause cannot reach
        /// the next test in the shared world.
        /// </summary>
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
            // The name and tag are what the singleton gives an object it creates itself. The next
            // test shows that an object found in the scene keeps its own name.
            Assert.Equal("(Singleton) GameTimeHelper", first.gameObject.name);
            Assert.Equal("Singleton", first.gameObject.tag);
            Assert.Same(first, Singleton<GameTimeHelper>.Instance);
            // This counts every GameTimeHelper in the world, so it fails if the second Instance
            // read built another object.
            Assert.Single(UnityEngine.Object.FindObjectsByType<GameTimeHelper>(FindObjectsSortMode.None));
        }

        [Fact]
        public void A_singleton_already_in_the_scene_is_used_and_not_made_again()
        {
            // The helper is added before Instance is first read, so the lookup finds this one
            // instead of creating another.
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

            // Pausing "menu" twice counts as one source. After menu, popup, menu the helper holds
            // two sources, so resuming menu alone leaves popup holding the pause. The 0.5 scale
            // set while paused keeps Time.timeScale at 0 until the last resume.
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
            // Each event fires once: OnPause on the first pause and OnResume on the last resume,
            // not once per source.
            Assert.Equal((1, 1), (pauses, resumes));
        }

        [Fact]
        public void Waiting_real_seconds_runs_on_while_time_is_paused()
        {
            GameTimeHelper time = Singleton<GameTimeHelper>.Instance;
            time.Pause("menu");
            bool done = false;
            time.StartCoroutine(Wait());

            // At 0.1 seconds a frame, one real second takes about ten frames, and the 200-frame
            // cap only stops a hang. The scale is 0 throughout, so the test passes only if the
            // wait counts unscaled time.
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
            // StartCount 2 fills the pool with two objects. With Grow off, a third request takes
            // back an object already in use instead of making a new one.
            ObjectPool pool = prefab.GetPool(StartCount: 2);
            pool.Grow = false;

            PooledObject a = prefab.GetPooledObject();
            PooledObject b = prefab.GetPooledObject();
            Assert.True(a.gameObject.activeSelf);
            Assert.NotSame(a, b);

            PooledObject c = prefab.GetPooledObject();
            // Both objects are out, so the third request returns a, the oldest one handed out, and
            // the pool still holds two.
            Assert.Same(a, c);
            Assert.Equal(2, pool.AllObjects.Count);

            // DestroyPooled deactivates b and puts it back under the pool instead of destroying
            // it, so the next request gets b.
            b.gameObject.DestroyPooled();
            Assert.False(b.gameObject.activeSelf);
            Assert.Same(pool.transform, b.transform.parent);
            Assert.Same(b, prefab.GetPooledObject());
            // AllObjectPools is reached through the type, so every test shares it. Clearing it
            // keeps this prefab's pool out of later tests.
            ObjectPool.AllObjectPools.Clear();
        }

        [Fact]
        public void Repeats_of_a_log_line_are_sent_once_with_a_warning_then_held_back_and_summed_up()
        {
            var filter = new DuplicateMessageFilter();
            // Every line carries the same stack trace, so repeats match on both text and trace.
            LogMessage Line(string text) => new LogMessage
            {
                Message = text, Type = LogType.Error, Context = { [LogMessage.StackTraceKey] = "at A" }
            };

            // The first x is sent, the second is sent with a duplicate warning, and the third is
            // held back. A different line, y, is then sent and carries the held x as
            // SuppressedMessage for the summary.
            Assert.Equal(FilterVerdict.Send, filter.Submit(Line("x")).Verdict);
            Assert.Equal(FilterVerdict.SendWithDupWarning, filter.Submit(Line("x")).Verdict);
            Assert.Equal(FilterVerdict.Suppress, filter.Submit(Line("x")).Verdict);
            FilterResult next = filter.Submit(Line("y"));
            Assert.Equal(FilterVerdict.Send, next.Verdict);
            Assert.Equal("x", next.SuppressedMessage.Message);

            var noTrace = new LogMessage { Message = "y", Type = LogType.Error };
            // A line without the stack-trace key is sent even though its text repeats the y just
            // before it.
            Assert.Equal(FilterVerdict.Send, filter.Submit(noTrace).Verdict);
        }

        [Theory]
        [InlineData("FaLSE", false)]
        [InlineData("0", false)]
        [InlineData(null, true)]
        public void Text_reads_as_true_unless_it_says_false_or_zero(string text, bool expected)
        {
            // Only "false" in any letter case, or "0", reads as false. A null string falls back to
            // true.
            Assert.Equal(expected, ConvertNoThrow.StringToBoolean(text));
        }

        [Fact]
        public void A_plain_base_behaviour_wakes_without_hanging()
        {
            var host = new GameObject("plain");

            // AddComponent runs Awake. Running it on a task lets an Awake that hangs fail the test
            // after five seconds instead of blocking the run.
            var woke = System.Threading.Tasks.Task.Run(() => host.AddComponent<ValvotixMonoBehaviour>());

            Assert.True(woke.Wait(5000), "Awake never returned");
        }
    }
}

/*
 * Checks the behaviour of UI components and the plain rules behind the home screen's figures. It
 * runs on an engine loop whose frames the tests step by hand. Component tests build a GameObject,
 * wire its private serialized fields by reflection through SetField, then step frames with
 * EngineLoop.RunFrames or RunUntil and check visible state. The pure-rule tests call static
 * helpers directly, with worked inputs in Theory rows. The engine loop, the time scale and the
 * notification queue are static and shared, so each test starts and ends by resetting them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using OBTENEX.Portal.Lib;
using TMPro;
using UI.Form;
using UI.General;
using UI.General.Modal;
using UI.HomeScreen.Panels;
using UI.Login;
using UI.PositionHelperUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The screens: countdowns, progress bars, form fields, modals, the position helper and the
    /// home screen's figures and story scores. Run on the engine stand-in, so logic and state only.
    /// </summary>
    [Collection("Engine")]
    public class UITests : IDisposable
    {
        /// <summary>
        /// Resets the shared static state before each test, so that frames, unscaled time and
        /// queued notifications left by an earlier test in the same collection cannot leak in. The
        /// time scale is forced back to 1 because fades and timers may depend on it.
        /// </summary>
        public UITests()
        {
            EngineLoop.Reset();
            Time.timeScale = 1f;
            ProfileChangeNotificationQueue.Clear();
        }

        /// <summary>
        /// Clears the shared loop and queue again afterwards, so that a failed test cannot leave
        /// stray state for the next one.
        /// </summary>
        public void Dispose()
        {
            EngineLoop.Reset();
            ProfileChangeNotificationQueue.Clear();
        }

        // ---- jobs ----

        [Fact]
        public void A_countdown_shows_whole_seconds_and_ends_once()
        {
            // The countdown gets its text, ring and canvas group by reflection, because no public
            // setters are used here.
            var go = new GameObject("Countdown");
            go.AddComponent<CanvasGroup>();
            var countdown = go.AddComponent<CountdownTimerDisplay>();
            var text = new GameObject("Time").AddComponent<TextMeshProUGUI>();
            var ring = new GameObject("Ring").AddComponent<Image>();
            SetField(countdown, "_timeDisplay", text);
            SetField(countdown, "_ringImage", ring);
            SetField(countdown, "_canvasGroupController", go.GetComponent<CanvasGroup>());
            int completed = 0;
            countdown.OnCountdownComplete += () => completed++;

            // After three quarter-second frames, 0.75 s of the 2 s has passed and 1.25 s remain.
            // The display shows "2", so whole seconds are rounded up rather than truncated.
            countdown.StartCountdown(2f);
            EngineLoop.RunFrames(3, 0.25f);

            Assert.Equal("2", text.text);
            Assert.Equal(0, completed);

            // The budget is 20 frames of 0.25 s, or 5 s, which is ample for a 2 s countdown.
            Assert.True(EngineLoop.RunUntil(() => completed > 0, maxFrames: 20, deltaTime: 0.25f));
            // Four more frames after the end show that OnCountdownComplete fires once, not on
            // every later frame. They also show that the display rests at "0" with the group fully
            // hidden.
            EngineLoop.RunFrames(4, 0.25f);

            Assert.Equal(1, completed);
            Assert.False(countdown.CountdownActive);
            Assert.Equal("0", text.text);
            Assert.Equal(0f, go.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void A_progress_bar_fills_its_image_at_once_or_over_time()
        {
            var bar = new GameObject("Bar").AddComponent<ImageFillProgressBar>();
            var fill = new GameObject("Fill").AddComponent<Image>();
            SetField(bar, "_fillImage", fill);

            // With no duration, the fill and Progress change in the same call.
            bar.SetProgress(0.25f);
            Assert.Equal(0.25f, fill.fillAmount);
            Assert.Equal(0.25f, bar.Progress);

            // Right after a timed call, Progress still reads the old 0.25. The fill then reaches 1
            // within 60 frames of 0.05 s, against a 0.5 s duration.
            bar.SetProgress(1f, 0.5f);
            Assert.Equal(0.25f, bar.Progress);
            Assert.True(EngineLoop.RunUntil(() => Mathf.Approximately(fill.fillAmount, 1f), maxFrames: 60, deltaTime: 0.05f));
        }

        [Fact]
        public void A_star_fill_cut_off_by_hiding_the_stars_lets_the_next_timed_fill_run()
        {
            var go = new GameObject("Stars");
            var display = go.AddComponent<UI.InGameUI.FiveStarScoreDisplay>();
            var stars = new List<UI.InGameUI.SingleStar>();
            var fills = new List<Image>();
            // Each of the five stars gets its icon, fill and back images wired privately. The fill
            // images are kept so their amounts can be checked at the end.
            for (var i = 0; i < 5; i++)
            {
                var star = new GameObject("Star").AddComponent<UI.InGameUI.SingleStar>();
                var fill = new GameObject("Fill").AddComponent<Image>();
                SetField(star, "_star", new GameObject("Icon").AddComponent<Image>());
                SetField(star, "_starFill", fill);
                SetField(star, "_starBack", new GameObject("Back").AddComponent<Image>());
                stars.Add(star);
                fills.Add(fill);
            }
            SetField(display, "_stars", stars);

            // The first fill is set to last 5 s, but it is cut off after 0.2 s by deactivating and
            // reactivating the object.
            display.SetStarDisplay(5f, 5f);
            EngineLoop.RunFrames(2, 0.1f);
            go.SetActive(false);
            go.SetActive(true);

            // The second fill, of 0.5 s, must still start and finish despite the interrupted one.
            // Afterwards FillInProgress must clear and every star's fill must read 1.
            display.SetStarDisplay(5f, 0.5f);
            Assert.True(EngineLoop.RunUntil(() => !display.FillInProgress, maxFrames: 60, deltaTime: 0.1f));
            EngineLoop.RunFrames(5, 0.1f);
            Assert.All(fills, fill => Assert.Equal(1f, fill.fillAmount));
        }

        [Fact]
        public void A_form_field_shows_the_first_server_message_and_clears_it_on_a_valid_change()
        {
            var go = new GameObject("Field");
            var toggle = go.AddComponent<Toggle>();
            var field = go.AddComponent<CheckboxFormField>();
            var validator = new GameObject("Validator").AddComponent<TextMeshProUGUI>();
            SetField(field, "_toggle", toggle);
            SetField(field, "Validator", validator);
            EngineLoop.Tick();

            // Two server messages are given, and only the first is shown in the validator text.
            field.ShowValidationErrors(new[] { FormValidationErrorCodes.FieldRequired }, new[] { "first", "second" });
            Assert.Equal("first", validator.text);

            int changes = 0;
            field.OnValueChanged += () => changes++;
            // Flipping the toggle counts as a valid change. It clears the message, raises
            // OnValueChanged exactly once, and leaves Value mirroring the toggle.
            toggle.isOn = !toggle.isOn;

            Assert.Equal("", validator.text);
            Assert.Equal(1, changes);
            Assert.Equal(toggle.isOn, field.Value);
        }

        [Fact]
        public void A_modal_opens_faded_in_and_closes_then_runs_what_waits_on_it()
        {
            var go = new GameObject("Modal");
            var group = go.AddComponent<CanvasGroup>();
            // The modal starts inactive, so Open is what must switch it on.
            go.SetActive(false);
            var modal = go.AddComponent<Modal>();
            SetField(modal, "_canvasGroup", group);
            int opened = 0, closed = 0, after = 0;
            modal.OnOpen += () => opened++;
            modal.OnClose += () => closed++;

            modal.Open();
            Assert.True(go.activeSelf);
            Assert.Equal(1, opened);
            Assert.True(EngineLoop.RunUntil(() => Mathf.Approximately(group.alpha, 1f), maxFrames: 60));

            // A second Open while the modal is already open does not raise OnOpen again.
            modal.Open();
            Assert.Equal(1, opened);

            // Closing raises OnClose at once, but the object stays active until the fade-out ends.
            // Only then is it deactivated and the waiting callback run.
            modal.CloseAndThen(() => after++);
            Assert.Equal(1, closed);
            Assert.True(go.activeSelf);
            Assert.True(EngineLoop.RunUntil(() => !go.activeSelf, maxFrames: 60));
            Assert.Equal(1, after);

            // Closing a modal that is already closed runs the callback straight away and does not
            // raise OnClose a second time.
            modal.CloseAndThen(() => after++);
            Assert.Equal(2, after);
            Assert.Equal(1, closed);
        }

        [Fact]
        public void The_position_helper_calls_a_still_player_stable_and_a_moving_one_not()
        {
            var checker = new StabilityChecker();
            // Ten samples drift by 0.001 each, a spread of only 0.009 in shoulder x, and this
            // counts as stable. One jump of 0.3 to 0.80 makes the player unstable.
            for (int i = 0; i < 10; i++)
                Sample(checker, 0.50f + 0.001f * i);
            Assert.True(checker.IsPlayerStable());

            Sample(checker, 0.80f);
            Assert.False(checker.IsPlayerStable());
        }

        [Fact]
        public void Profile_change_messages_are_shown_in_the_order_they_came()
        {
            // A bare key is queued with a default MinDisplayTime of 0.5. The second entry sets its
            // own time of 2.
            ProfileChangeNotificationQueue.Enqueue("first");
            ProfileChangeNotificationQueue.Enqueue(new global::General.ProfileChangeNotification("second", 2f));

            // Peek leaves the head in place, and Dequeue on an empty queue returns null rather
            // than throwing.
            Assert.Equal("first", ProfileChangeNotificationQueue.Peek().LocalizationKey);
            Assert.Equal(0.5f, ProfileChangeNotificationQueue.Dequeue().MinDisplayTime);
            Assert.Equal("second", ProfileChangeNotificationQueue.Dequeue().LocalizationKey);
            Assert.Null(ProfileChangeNotificationQueue.Dequeue());
        }

        [Fact]
        public void A_panel_faded_back_in_while_fading_out_stays_in_place_and_takes_clicks()
        {
            var go = new GameObject("Panel", typeof(RectTransform));
            var group = go.AddComponent<CanvasGroup>();
            var panel = go.AddComponent<UI.CanvasGroupController>();
            var rect = (RectTransform)go.transform;
            var position = rect.anchoredPosition;

            // The fade-out is reversed after six frames of 0.05 s, 0.3 s into a 0.5 s fade. Thirty
            // more frames give 1.5 s to settle. The panel must end opaque, must block raycasts
            // again, and must keep its anchored position.
            panel.FadeTo(0f, 0.5f);
            EngineLoop.RunFrames(6, 0.05f);
            panel.FadeTo(1f, 0.5f);
            EngineLoop.RunFrames(30, 0.05f);

            Assert.Equal((1f, true, position), (group.alpha, group.blocksRaycasts, rect.anchoredPosition));
        }

        [Fact]
        public void A_speed_stepper_given_a_shorter_list_than_its_saved_choice_takes_a_press_without_failing()
        {
            // Builds a speed option whose display name is just its value.
            VariableAdjustmentInfo Speed(float value) => new VariableAdjustmentInfo { DisplayName = value.ToString(), Value = value };
            var first = UIRig.Build<SavedVariableAdjustment>();
            // The first stepper, for BikerBarrierSpeed, is given 3 as its final argument over four
            // speeds. It is then destroyed, which leaves that choice behind for the same variable
            // type.
            first.Configure(SavedVariableAdjustment.UniqueVariableType.BikerBarrierSpeed, new List<VariableAdjustmentInfo> { Speed(1), Speed(2), Speed(3), Speed(4) }, 3);
            UnityEngine.Object.DestroyImmediate(first.gameObject);

            var next = UIRig.Build<SavedVariableAdjustment>();
            // The next stepper has only two speeds, so the choice left behind points past the end
            // of its list. Both buttons must be pressable without an exception, and the stepper
            // ends with HasIndex false.
            next.Configure(SavedVariableAdjustment.UniqueVariableType.BikerBarrierSpeed, new List<VariableAdjustmentInfo> { Speed(1), Speed(2) }, 0);
            UIRig.Get<Button>(next, "_increaseButton").onClick.Invoke();
            UIRig.Get<Button>(next, "_decreaseButton").onClick.Invoke();
            Assert.False(next.HasIndex);
        }

        [Fact]
        public void A_toggle_filled_with_the_orange_gradient_draws_it_in_orange_off_and_on()
        {
            var go = new GameObject("Toggle");
            // The object is kept inactive while the component is added and its fill colour set.
            // The gradient setting is therefore in place before the object is switched on.
            go.SetActive(false);
            var toggle = go.AddComponent<TelmeViaToggle>();
            SetField(toggle, "_fillColor", UIColors.UIColor.OrangeGradient);
            Placeholder.Fill(toggle);
            go.SetActive(true);
            // The border colour is read in the off state and the background after switching on.
            // Both must be DarkOrange, because GetColorForUI throws for the gradient value.
            var border = UIRig.Get<Graphic>(toggle, "_border").color;

            toggle.isOn = true;
            Assert.Equal((UIColors.DarkOrange, UIColors.DarkOrange), (border, UIRig.Get<Graphic>(toggle, "_background").color));
        }

        // ---- rules the jobs rest on ----

        [Fact]
        public void The_position_helper_forgets_samples_older_than_a_second()
        {
            var checker = new StabilityChecker();
            // Samples at 0.2 and 0.8 are far apart, so the player is unstable.
            Sample(checker, 0.2f);
            Sample(checker, 0.8f);
            Assert.False(checker.IsPlayerStable());

            // After a further second plus one sample interval, both earlier samples are more than
            // a second old. Only the fresh 0.8 sample counts, and the player reads as stable.
            EngineLoop.Tick(1f);
            Sample(checker, 0.8f);
            Assert.True(checker.IsPlayerStable());
        }

        [Theory]
        [InlineData(0, "Today", null)]
        [InlineData(-3, "Today", null)]
        [InlineData(1, "Yesterday", null)]
        [InlineData(6, "DaysAgo", 6)]
        [InlineData(13, "WeekAgo", null)]
        [InlineData(27, "WeeksAgo", 3)]
        [InlineData(28, "MonthAgo", null)]
        [InlineData(364, "MonthsAgo", 11)]
        [InlineData(365, "YearAgo", null)]
        [InlineData(800, "YearsAgo", 2)]
        public void Last_played_reads_in_days_weeks_months_then_years(int daysAgo, string term, int? number)
        {
            var today = new DateTime(2024, 6, 15);
            // Adding 23 hours makes "one day ago" only an hour before today begins. It still reads
            // as Yesterday, so days are counted by calendar date, not by 24-hour spans. Rows with
            // 0 or a future time, such as -3, read as Today. The rows also fix the boundaries: 13
            // days is WeekAgo, 27 is WeeksAgo 3, 28 is MonthAgo, 364 is MonthsAgo 11, 365 is
            // YearAgo and 800 is YearsAgo 2.
            LastPlayedFigure figure = LastPlayedFigure.For(today.AddDays(-daysAgo).AddHours(23), today);

            Assert.Equal("HomeScreen/ActivityStage/LastPlayed/" + term, figure.Term);
            Assert.Equal(number == null ? Array.Empty<object>() : new object[] { number.Value }, figure.Args);
        }

        [Fact]
        public void Last_played_groups_collapse_years_and_join_equal_neighbours()
        {
            var today = new DateTime(2024, 6, 15);
            Assert.EndsWith("Never", LastPlayedFigure.For(null, today).Term);
            // For groups, anything three years back collapses into MoreThanAYear instead of a year
            // count.
            Assert.EndsWith("MoreThanAYear", LastPlayedFigure.ForGroup(today.AddYears(-3), today).Term);

            var whens = new List<LastPlayedFigure>
            {
                LastPlayedFigure.For(today, today),
                LastPlayedFigure.For(today, today),
                LastPlayedFigure.For(today.AddDays(-3), today),
                LastPlayedFigure.For(today, today),
            };
            // Only equal neighbours merge. The two leading Today entries join, with 5 + 10 = 15
            // minutes, starting at index 0. The three-days-ago entry stands alone with 7 minutes.
            // The last Today is not next to the first pair, so it forms its own group at index 3
            // with 1 minute.
            List<TimeMarkerGroup> groups = TimeMarkerGroup.From(whens, new[] { 5, 10, 7, 1 });

            Assert.Equal(3, groups.Count);
            Assert.Equal((0, 2, 15), (groups[0].First, groups[0].Exercises, groups[0].Minutes));
            Assert.Equal((2, 1, 7), (groups[1].First, groups[1].Exercises, groups[1].Minutes));
            Assert.Equal((3, 1, 1), (groups[2].First, groups[2].Exercises, groups[2].Minutes));
        }

        [Theory]
        [InlineData(0, null, 0, 0)]
        [InlineData(59, "Minutes", 0, 59)]
        [InlineData(120, "Hours", 2, 0)]
        [InlineData(135, "HoursMinutes", 2, 15)]
        public void A_duration_reads_in_minutes_under_an_hour_and_hours_above(int minutes, string term, int hours, int rest)
        {
            // Zero minutes gives no term and HasValue false. Under an hour, 59 gives Minutes. A
            // whole 120 gives Hours with 2 and 0, and 135 gives HoursMinutes with 2 and 15.
            DurationFigure figure = DurationFigure.Of(minutes);

            Assert.Equal(term == null ? null : DurationFigure.TermRoot + term, figure.Term);
            Assert.Equal(term != null, figure.HasValue);
            Assert.Equal((hours, rest), (figure.Hours, figure.Minutes));
        }

        [Theory]
        [InlineData(-5, 25)]
        [InlineData(0, 25)]
        [InlineData(6, 19)]
        [InlineData(15, 10)]
        [InlineData(40, 10)]
        public void A_reminded_exercise_scores_higher_the_nearer_it_is(int minutes, int score)
        {
            // The rows fit 25 minus the minutes held between 10 and 25. Negative and zero both
            // give 25, 6 gives 19, and 15 or more gives 10.
            Assert.Equal(score, CountdownScore.For(minutes));
        }

        [Theory]
        [InlineData(37, 50, 25)]
        [InlineData(3, 10, 5)]
        [InlineData(100, 100, 50)]
        [InlineData(101, 200, 100)]
        public void The_bar_scale_tops_out_at_the_next_one_two_or_five(double max, double top, double mid)
        {
            // Mid is half of Top in every row, and 101 jumps the top to 200. FractionOf is capped
            // at 1 for twice the top and is linear below it.
            StatsBarAxis axis = StatsBarAxis.For(max);

            Assert.True(axis.HasValues);
            Assert.Equal((top, mid), (axis.Top, axis.Mid));
            Assert.Equal(1d, axis.FractionOf(top * 2));
            Assert.Equal(0.5d, axis.FractionOf(top / 2));
        }

        [Fact]
        public void An_empty_bar_scale_draws_nothing()
        {
            // A zero or NaN maximum yields no scale. A negative one gives a fraction of 0 for any
            // value, not a negative or infinite one.
            Assert.False(StatsBarAxis.For(0).HasValues);
            Assert.False(StatsBarAxis.For(double.NaN).HasValues);
            Assert.Equal(0d, StatsBarAxis.For(-1).FractionOf(5));
        }

        [Fact]
        public void The_voice_introduction_runs_once_and_closes_by_what_the_player_can_say()
        {
            // The intro runs only when the agent is active and it has not yet been spent. The
            // closing line depends on the single flag passed.
            Assert.True(SignUpVoiceIntroPolicy.ShouldRunIntro(agentIsActive: true, introAlreadySpent: false));
            Assert.False(SignUpVoiceIntroPolicy.ShouldRunIntro(agentIsActive: true, introAlreadySpent: true));
            Assert.False(SignUpVoiceIntroPolicy.ShouldRunIntro(agentIsActive: false, introAlreadySpent: false));
            Assert.Equal(SignUpVoiceIntroPolicy.AcceptedKey, SignUpVoiceIntroPolicy.SelectClosingLine(true));
            Assert.Equal(SignUpVoiceIntroPolicy.AcceptedNoWakeWordKey, SignUpVoiceIntroPolicy.SelectClosingLine(false));
            // The display key is built from a key containing a slash. A key without one gives
            // null.
            Assert.Equal("AIAgent/VoiceTutorial/Opening", SignUpVoiceIntroPolicy.DisplayKeyFor(SignUpVoiceIntroPolicy.OpeningKey));
            Assert.Null(SignUpVoiceIntroPolicy.DisplayKeyFor("NoSlash"));
        }

        [Fact]
        public void A_colour_left_at_its_default_draws_nothing_and_dark_fills_get_white_text()
        {
            // Transparent is the enum's zero value, so an unset colour field draws fully clear.
            // Dark fills get white text and light fills black. The gradient has no flat colour and
            // throws.
            Assert.Equal(UIColors.UIColor.Transparent, default(UIColors.UIColor));
            Assert.Equal(new Color(0f, 0f, 0f, 0f), UIColors.GetColorForUI(UIColors.UIColor.Transparent));
            Assert.Equal(Color.white, UIColors.GetTextColor(UIColors.UIColor.VividBlue));
            Assert.Equal(Color.black, UIColors.GetTextColor(UIColors.UIColor.White));
            Assert.Throws<NotImplementedException>(() => UIColors.GetColorForUI(UIColors.UIColor.OrangeGradient));
        }

        // One shoulder sample a camera frame (15 a second), stamped with the engine's clock.
        private static void Sample(StabilityChecker checker, float shoulderX)
        {
            // The clock is advanced before stamping, so consecutive samples are exactly one
            // fifteenth of a second apart.
            EngineLoop.Tick(1f / 15f);
            checker.Update(new Vector2(shoulderX, 0.5f), 0.5f, Time.unscaledTime);
        }

        private static void SetField(object target, string name, object value)
        {
            // DeclaredOnly together with the walk up BaseType finds private fields declared on a
            // base class, which GetField on the derived type does not return.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }

            // A renamed or missing field fails the test loudly, instead of leaving the component
            // silently unwired.
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}

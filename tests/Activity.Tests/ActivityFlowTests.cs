using System;
using System.Reflection;
using Activity.BallMaze;
using Activity.General;
using Activity.General.EndOfGameUI;
using General;
using General.Activity;
using General.Configuration;
using General.Globals;
using General.Mountains;
using General.ProgramLoader;
using GlobalBehaviours;
using UI;
using UI.Activity;
using UI.GestureIndicator;
using UI.InGameUI;
using UI.Pause;
using UI.PositionHelperUI;
using UI.SkeletonDisplay;
using UnityEngine;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The round flow every game's controller runs, here BallMaze's scene on the frame loop: fade in, load the
    /// round, intro (tutorial, then the position helper), countdown, play, and the round's end.
    /// </summary>
    [Collection("Engine")]
    public class ActivityFlowTests : IDisposable
    {
        private readonly BallMazeActivityController _game;

        public ActivityFlowTests()
        {
            UIRig.Reset();
            UIRig.StartGlobals();
            var earlier = typeof(Singleton<GlobalButtonSet>).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static);
            if (earlier.GetValue(null) is GlobalButtonSet stale && stale) UnityEngine.Object.DestroyImmediate(stale.gameObject);
            earlier.SetValue(null, null);
            UIRig.Prefab<GlobalButtonSet>(ResourceList.Prefab.Prefabs_UI_GlobalButtons_GlobalButtonSet);
            ProgramManager.Instance.LoadData(new global::General.Configuration.Module(ModuleType.BallMaze, "BallMaze", SimpleStance.Standing));

            // The scene's prefabs (kept under an inactive shelf, as assets are out of the scene): the position
            // helper with its continue button, and the countdown's item.
            var shelf = new GameObject("Prefabs");
            shelf.SetActive(false);
            var helper = new GameObject("PositionHelper", typeof(RectTransform));
            helper.transform.SetParent(shelf.transform);
            var next = new GameObject("Continue", typeof(RectTransform)).AddComponent<ContinueButton>();
            next.transform.SetParent(helper.transform);
            UIRig.Fill(next, 3);
            next.onButtonPressedAction = new UnityEngine.Events.UnityEvent();
            UIRig.Fill(helper.AddComponent<PositionHelper>(), 3);
            var item = new GameObject("CountdownItem", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(AudioSource),
                typeof(UnityEngine.UI.Image), typeof(CountdownItemController));
            item.transform.SetParent(shelf.transform);

            // The scene's objects the controller finds, then the controller.
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var owner = UIRig.Build<SkeletonOverlayPosHelperOwner>(go =>
            {
                go.transform.SetParent(canvas.transform);
                go.AddComponent<SkeletonOverlay>();
                new GameObject("Mask").AddComponent<UnityEngine.UI.Mask>().transform.SetParent(go.transform);
            });
            UIRig.Set(owner, "_positionHelperPrefab", helper.GetComponent<PositionHelper>());
            UIRig.Build<CountdownManager>().CountdownItemPrefab = item;
            UIRig.Build<BallMazeEnvironmentSoundManager>(go => go.AddComponent<AudioSource>());
            UIRig.Build<BallMazeSphere>(go => go.AddComponent<Rigidbody>());
            UIRig.Build<InGameMessageSystem>();
            UIRig.Build<ScoreAndTimeDisplay>();
            UIRig.Build<TutorialVideoUI>();
            UIRig.Build<PauseScreenController>();
            UIRig.Build<OptionsMenuUI>();
            UIRig.Build<TransitionScreenController>();
            UIRig.Build<MoveNetUI>();
            UIRig.Build<BallMazeInput>();
            UIRig.Build<BallMazeFinishLineManager>();
            UIRig.Build<EndOfGameUI>();
            _game = UIRig.Build<BallMazeActivityController>();
        }

        public void Dispose()
        {
            UIRig.Reset();
        }

        private object State => _game.StateMachine?.CurrentState;

        [Fact]
        public void A_round_plays_once_the_tutorial_helper_and_countdown_are_over_and_the_exit_button_ends_it_as_partial()
        {
            Assert.True(EngineLoop.RunUntil(() => State != null && State == _game.StateMachine.IntroState, 300), $"still in {State}");
            Assert.True(_game.ParametersLoaded);

            // Closing the tutorial opens the position helper, which holds the round (paused) until it is closed.
            _game.TutorialVideoDisplay.ContinueButton.onClick.Invoke();
            Assert.True(_game.SkeletonOverlayPosHelper.IsPositionHelperVisible());
            EngineLoop.RunFrames(120);
            Assert.Same(_game.StateMachine.IntroState, State);
            Assert.True(Singleton<GameTimeHelper>.Instance.Paused);

            UIRig.Get<ContinueButton>(_game.SkeletonOverlayPosHelper, "_continueButton").onButtonPressedAction.Invoke();
            Assert.True(EngineLoop.RunUntil(() => State == _game.StateMachine.CountdownState, 300), $"still in {State}");
            Assert.False(_game.CanAcceptControlInput && _game.IsInGame);

            // Ready, Go: then play, where the round's time runs with the frames.
            Assert.True(EngineLoop.RunUntil(() => _game.IsInGame, 600), $"still in {State}");
            Assert.Equal(TimeSpan.Zero, _game.MetricManager.TimeElapsed);
            EngineLoop.RunFrames(180);
            Assert.InRange(_game.MetricManager.TimeElapsed.TotalSeconds, 2.95, 3.05);
            Assert.False(_game.Finished);

            // The exit button ends the round early: a partial round goes to the effort rating (skipped, and nothing
            // saved to the play history, for so short a round), then to its end; its time is climbed on the lowest mountain.
            Singleton<GlobalButtonSet>.Instance.HomeAndExitButton.Button.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => State == _game.StateMachine.RoundCompleteState, 300), $"still in {State}");
            Assert.Equal(Metrics.ResultType.IsPartial, _game.ResultType);
            var climb = Global.SyncedUserSaveData.Data.Mountains.CurrentState;
            Assert.Equal(MountainID.MtWashington, climb.MountainID);
            Assert.InRange(climb.FractionComplete, 2.95f / 3600, 3.05f / 3600);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Activity.BallMaze;
using Activity.General.EndOfGameUI;
using General;
using General.Attributes;
using General.ChallengeLevel;
using General.Configuration;
using General.Globals;
using General.ProgramLoader;
using General.PlayHistory;
using General.Badges;
using General.Avatars;
using General.Avatars.Options;
using Activity.Configs;
using Jaltador.Serializable;
using Metrics;
using GlobalBehaviours;
using InputValvotix;
using InputValvotix.MoveNet;
using UI;
using UI.Activity;
using UI.PerformanceScreen;
using UI.GestureIndicator;
using UI.PositionHelperUI;
using UI.SkeletonDisplay;
using UnityEngine;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// Each game's round, from its controller as its scene starts it, fed webcam poses, to its saved result.
    /// </summary>
    [Collection("Engine")]
    public class ActivityPlayTests : IDisposable
    {
        private PoseCamera _camera;
        /// <summary>What the scene holds beside the blank objects (set before the scene starts).</summary>
        private Action<Dictionary<Type, Component>> _holds;
        private bool _noEndOfGameScreen;
        private static int _users = 100;

        public ActivityPlayTests()
        {
            PoseCamera.ResetWorld();
            UIRig.Reset();
        }

        public void Dispose()
        {
            UIRig.Reset();
        }

        /// <summary>The scene of a controller named by its type, as <see cref="Scene{T}"/> makes it.</summary>
        private BaseActivityController Scene(Type controller, string name, ModuleType module) =>
            (BaseActivityController)typeof(ActivityPlayTests).GetMethod(nameof(Scene), 1, BindingFlags.NonPublic | BindingFlags.Instance,
                    null, new[] { typeof(string), typeof(ModuleType), typeof(SimpleStance), typeof(Type[]) }, null)
                .MakeGenericMethod(controller).Invoke(this, new object[] { name, module, SimpleStance.Standing, new Type[0] });

        /// <summary>
        /// The game's scene as the loading screen hands it over: the globals, the chosen module at challenge level 3,
        /// every object that the controller (and what it finds) looks up in the scene, then the controller.
        /// </summary>
        private T Scene<T>(string name, ModuleType module, SimpleStance stance = SimpleStance.Standing, params Type[] more) where T : BaseActivityController
        {
            UIRig.StartGlobals();
            // A user of its own for each round, so that what the round saves is all that the user has.
            Global.UserSettings.SetLoggedInUser(new User { ID = ++_users, Type = UserType.Patient });
            Global.UserSettings.SetPlayingUserToBeSameAsLoggedInUser();
            // A subscriber, for whom every activity's tile is open: the round starts behind the tiles' lock.
            AppSettings.Instance.SubscriptionDetails = new InAppPurchase.SubscriptionDetails
                { Type = OBTENEX.Portal.Lib.ActiveSubscriptionType.Paid, Store = OBTENEX.Portal.Lib.PaidSubscriptionStore.Stripe };
            SingletonC<ChallengeLevelManager>.Instance.SetLevelAndMax(module, 3, Global.UserSettings.LoggedInUser.Type);
            ProgramManager.Instance.LoadData(new global::General.Configuration.Module(module, module.ToString(), stance), TimeSpan.FromMinutes(1));
            _camera = new PoseCamera();

            var built = new Dictionary<Type, Component>();
            EngineLoop.RegisterScene(name, () =>
            {
                var shelf = new GameObject("Prefabs");
                shelf.SetActive(false);
                var helper = new GameObject("PositionHelper", typeof(RectTransform));
                helper.transform.SetParent(shelf.transform);
                var next = new GameObject("Continue", typeof(RectTransform)).AddComponent<ContinueButton>();
                next.transform.SetParent(helper.transform);
                Placeholder.Fill(next);
                next.onButtonPressedAction = new UnityEngine.Events.UnityEvent();
                Placeholder.Fill(helper.AddComponent<PositionHelper>());
                var item = new GameObject("CountdownItem", typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(AudioSource),
                    typeof(UnityEngine.UI.Image), typeof(CountdownItemController));
                item.transform.SetParent(shelf.transform);
                var scene = new GameObject("Scene", typeof(RectTransform), typeof(Canvas));
                scene.SetActive(false);
                foreach (var type in new[] { typeof(T), typeof(EndOfGameUI), typeof(RPEQuiz) }.Where(t => !_noEndOfGameScreen || t != typeof(EndOfGameUI)).Concat(more)) Add(type, scene.transform, built);
                UIRig.Set(built[typeof(SkeletonOverlayPosHelperOwner)], "_positionHelperPrefab", helper.GetComponent<PositionHelper>());
                ((CountdownManager)built[typeof(CountdownManager)]).CountdownItemPrefab = item;
                // The summary's list of metrics to show is an asset of its own: an empty one shows none.
                if (!_noEndOfGameScreen)
                    UIRig.Set(UIRig.Get<ExerciseSummary>(built[typeof(EndOfGameUI)], "_summary"), "_metricData", ScriptableObject.CreateInstance<PerformanceMetricDataList>());
                OnePerScene(scene, built);
                _holds?.Invoke(built);
                scene.SetActive(true);
            });
            UnityEngine.SceneManagement.SceneManager.LoadScene(name);
            EngineLoop.Tick();
            return (T)built[typeof(T)];
        }

        /// <summary>What a scene object carries beside its behaviour.</summary>
        private static readonly Dictionary<Type, Type[]> Carries = new Dictionary<Type, Type[]>
        {
            { typeof(BallMazeEnvironmentSoundManager), new[] { typeof(AudioSource) } },
            { typeof(BallMazeSphere), new[] { typeof(Rigidbody), typeof(SphereCollider) } },
        };

        private static void Add(Type type, Transform scene, Dictionary<Type, Component> built)
        {
            if (built.ContainsKey(type) || type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) return;
            var go = new GameObject(type.Name, typeof(RectTransform));
            go.transform.SetParent(scene);
            if (type == typeof(SkeletonOverlayPosHelperOwner))
            {
                go.AddComponent<SkeletonOverlay>();
                new GameObject("Mask").AddComponent<UnityEngine.UI.Mask>().transform.SetParent(go.transform);
            }
            foreach (var carried in Carries.GetValueOrDefault(type, Type.EmptyTypes)) go.AddComponent(carried);
            var component = go.AddComponent(type);
            built[type] = component;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    var find = field.GetCustomAttribute<FindInSceneAttribute>();
                    var element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    if (find != null && find.Mode == FindInSceneAttributeMode.Required) Add(element, scene, built);
                    if (field.GetCustomAttribute<GetComponentAttribute>() != null && !element.IsAbstract && go.GetComponent(element) == null)
                        Placeholder.Fill(go.AddComponent(element));
                    if (field.GetCustomAttribute<GetComponentAttribute>() != null && element == typeof(Collider) && go.GetComponent<Collider>() == null)
                        go.AddComponent<SphereCollider>();
                }
            Placeholder.Fill(component);
        }

        /// <summary>A blank prefab that the scene refers to, off the scene as prefabs are.</summary>
        private static T Prefab<T>() where T : Component
        {
            var shelf = new GameObject("Prefabs");
            shelf.SetActive(false);
            var prefab = new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent<T>();
            prefab.transform.SetParent(shelf.transform);
            Placeholder.Fill(prefab);
            return prefab;
        }

        /// <summary>
        /// A script that the game finds in the scene ([FindInScene]) is there once: references to the blanks made for it
        /// elsewhere lead to that one, and those blanks go.
        /// </summary>
        private static void OnePerScene(GameObject scene, Dictionary<Type, Component> built)
        {
            var all = scene.GetComponentsInChildren<Component>(true);
            var fields = all.Select(c => c.GetType()).Distinct().SelectMany(t => Fields(t)).ToList();
            var single = fields.Where(f => f.GetCustomAttribute<FindInSceneAttribute>() != null && typeof(Component).IsAssignableFrom(f.FieldType))
                .Select(f => f.FieldType).ToHashSet();
            var keep = new Dictionary<Type, Component>();
            foreach (var c in all.Where(c => single.Contains(c.GetType())))
                if (!keep.ContainsKey(c.GetType())) keep[c.GetType()] = built.GetValueOrDefault(c.GetType(), c);
            foreach (var c in all)
                foreach (var f in Fields(c.GetType()).Where(f => keep.ContainsKey(f.FieldType)))
                    if (f.GetValue(c) is Component other && other != keep[f.FieldType])
                    {
                        if (other) UnityEngine.Object.DestroyImmediate(other);
                        f.SetValue(c, keep[f.FieldType]);
                    }
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t.Assembly != typeof(Component).Assembly; t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    yield return field;
        }

        private object State(BaseActivityController game) => game.StateMachine?.CurrentState;

        private void Hold(Dictionary<BodyPart, Vector2> pose, int frames)
        {
            for (int i = 0; i < frames; i++) _camera.Frame(pose);
        }

        private bool HoldUntil(Func<bool> done, int frames, Dictionary<BodyPart, Vector2> pose = null)
        {
            for (int i = 0; i < frames && !done(); i++) _camera.Frame(pose ?? PoseCamera.Body());
            return done();
        }

        /// <summary>The player in view: the tutorial and the position helper closed with their buttons, then the countdown.</summary>
        private void Begin(BaseActivityController game)
        {
            Assert.True(HoldUntil(() => State(game) == game.StateMachine.IntroState, 300), $"still in {State(game)}");
            Assert.True(game.ParametersLoaded);
            Assert.Equal(3, game.ActivityLevel?.GetDifficultyLevel() ?? 3);
            game.TutorialVideoDisplay.ContinueButton.onClick.Invoke();
            Hold(PoseCamera.Body(), 30);
            UIRig.Get<ContinueButton>(game.SkeletonOverlayPosHelper, "_continueButton").onButtonPressedAction.Invoke();
            Assert.True(HoldUntil(() => game.IsInGame, 600), $"still in {State(game)}");
        }

        /// <summary>The end of a round: the score screens (a finished round), the effort rating, and the saved result.</summary>
        private HomeResult End(BaseActivityController game, ResultType result)
        {
            var history = Singleton<PlayHistoryManager>.Instance.NumResults;
            EngineLoop.RunUntil(() => State(game) == game.StateMachine.RPEQuizState, 1200);
            if (State(game) == game.StateMachine.FinalScoreState)
            {
                // After the score and the summary, the climb's screen shows the mountain's model, engine content
                // that is not here: the exit button moves on to the effort rating, as it does from any score screen.
                Assert.True(UIRig.Get<ExerciseSummary>(game.EndOfGameScreen, "_summary").enabled);
                Singleton<GlobalButtonSet>.Instance.HomeAndExitButton.Button.onClick.Invoke();
            }
            Assert.True(EngineLoop.RunUntil(() => State(game) == game.StateMachine.RPEQuizState, 60), $"still in {State(game)}");
            Assert.Equal(result, game.ResultType);
            game.RPEQuiz.SelectRPE(RPEValue.JustRight);
            Assert.True(EngineLoop.RunUntil(() => State(game) == game.StateMachine.RoundCompleteState, 600), $"still in {State(game)}");
            // The result, the badge time, the challenge level (kept at "just right") and the climb, as the game reads them
            // back, the user's data loaded again from what the round's end saved.
            EngineLoop.Tick();
            Global.SyncedUserSaveData.LoadLocalUserSaveData(false, Global.UserSettings.PlayingUser);
            Assert.Equal(history + 1, Singleton<PlayHistoryManager>.Instance.NumResults);
            var saved = Singleton<PlayHistoryManager>.Instance.GetResults().Last();
            Assert.Equal((result == ResultType.IsFinished, RPEValue.JustRight), (saved.IsFinished, saved.RPE));
            Assert.Equal(game.MetricManager.TimeElapsed.TotalSeconds, BadgeManager.Instance.GetSnapshotOfAllBadges().Max(b => b.TotalTime.TotalSeconds), 0.5);
            var module = ProgramManager.Instance.CurrentModule.Type;
            Assert.Equal(3, SingletonC<ChallengeLevelManager>.Instance.GetChallengeLevelForModule(module).GetSelectedDifficulty(UserType.Patient));
            Assert.True(Global.SyncedUserSaveData.Data.Mountains.CurrentState.FractionComplete > 0);
            return saved;
        }

        private static Dictionary<BodyPart, Vector2> Lean(float by)
        {
            var body = PoseCamera.Body();
            foreach (var part in new[] { BodyPart.Nose, BodyPart.EyeLeft, BodyPart.EyeRight, BodyPart.EarLeft, BodyPart.EarRight })
                body[part] += new Vector2(by, -Math.Abs(by) / 2);
            body[BodyPart.ShoulderLeft] += new Vector2(by / 2, -by / 2);
            body[BodyPart.ShoulderRight] += new Vector2(by / 2, by / 2);
            return body;
        }

        [Fact]
        public void BallMaze_counts_each_trunk_bend_and_saves_a_round_ended_with_the_exit_button()
        {
            var game = Scene<BallMazeActivityController>(SceneList.BallMazeScene, ModuleType.BallMaze);
            Begin(game);

            for (int i = 0; i < 3; i++)
            {
                Hold(Lean(0.3f), 20);
                Hold(PoseCamera.Body(), 20);
                Hold(Lean(-0.3f), 20);
                Hold(PoseCamera.Body(), 20);
            }
            Hold(PoseCamera.Body(), 1600);
            Assert.Equal(6, game.BallMazeMetricManager.GetAllMetrics().Single(m => m.Name == MetricID.numTrunkFlexions).GetValueAsInt());

            Singleton<GlobalButtonSet>.Instance.HomeAndExitButton.Button.onClick.Invoke();
            var result = End(game, ResultType.IsPartial);
            Assert.Equal("6", result.Metrics.Single(m => m.Name == MetricID.numTrunkFlexions).Value);
        }
    
        [Fact]
        public void A_round_in_a_scene_without_the_end_of_game_screen_is_finished_and_saved()
        {
            // The end-of-game screen is optional in a scene; the round's finish still climbs and saves.
            _noEndOfGameScreen = true;
            var game = Scene<BallMazeActivityController>(SceneList.BallMazeScene, ModuleType.BallMaze);
            Assert.Null(game.EndOfGameScreen);
            Begin(game);
            Hold(PoseCamera.Body(), 400);

            var history = Singleton<PlayHistoryManager>.Instance.NumResults;
            Singleton<GlobalButtonSet>.Instance.HomeAndExitButton.Button.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => State(game) == game.StateMachine.RoundCompleteState, 600), $"still in {State(game)}");
            EngineLoop.Tick();
            Global.SyncedUserSaveData.LoadLocalUserSaveData(false, Global.UserSettings.PlayingUser);
            Assert.Equal(history + 1, Singleton<PlayHistoryManager>.Instance.NumResults);
            Assert.True(Global.SyncedUserSaveData.Data.Mountains.CurrentState.FractionComplete > 0);
        }

        [Fact]
        public void A_position_helper_whose_countdown_ends_slides_out_and_closes_once()
        {
            var game = Scene<BallMazeActivityController>(SceneList.BallMazeScene, ModuleType.BallMaze);
            Assert.True(HoldUntil(() => State(game) == game.StateMachine.IntroState, 300), $"still in {State(game)}");
            game.TutorialVideoDisplay.ContinueButton.onClick.Invoke();
            Hold(PoseCamera.Body(), 30);
            var owner = game.SkeletonOverlayPosHelper;
            Assert.True(owner.IsPositionHelperVisible());
            int hiding = 0, closed = 0;
            owner.OnPosHelperVisibleHasStartedChangingTo += visible => { if (!visible) hiding++; };
            owner.OnPosHelperVisibleChangeTo += visible => { if (!visible) closed++; };

            // The helper's countdown ends, as when the player has held the position.
            var helper = UIRig.Get<PositionHelper>(owner, "_positionHelper");
            typeof(PositionHelper).GetMethod("SetFinished", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(helper, null);
            Hold(PoseCamera.Body(), 120);

            Assert.Equal((1, 1, false), (hiding, closed, owner.IsPositionHelperVisible()));
        }

        [Theory]
        [InlineData(typeof(Pickleball.PickleballController), ModuleType.Pickleball_Volley, "PickleballScene")]
        [InlineData(typeof(RockClimbing.Controllers.RockClimbActivityController), ModuleType.RockClimb, "RockClimbingScene")]
        public void A_round_ended_with_the_exit_button_goes_through_the_effort_rating_and_is_saved(Type controller, ModuleType module, string name)
        {
            var game = Scene(controller, name, module);
            Begin(game);
            Hold(PoseCamera.Body(), 1900);

            Singleton<GlobalButtonSet>.Instance.HomeAndExitButton.Button.onClick.Invoke();
            Assert.Equal(module, End(game, ResultType.IsPartial).ModuleType);
        }

        [Theory]
        [InlineData(typeof(SlalomNew.SlalomGameControl), ModuleType.Slalom, "SlalomEasyScene")]
        [InlineData(typeof(Pickleball.PickleballController), ModuleType.Pickleball_Leaderboard, "PickleballScene")]
        public void A_round_with_no_history_to_report_ends_with_the_exit_button_and_saves_none(Type controller, ModuleType module, string name)
        {
            // The new Slalom has no metrics; the Pickleball leaderboard records its plays to the competition instead.
            var game = Scene(controller, name, module);
            Begin(game);
            Hold(PoseCamera.Body(), 60);

            Singleton<GlobalButtonSet>.Instance.HomeAndExitButton.Button.onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => State(game) == game.StateMachine.RoundCompleteState, 60), $"still in {State(game)}");
            Assert.Equal(0, Singleton<PlayHistoryManager>.Instance.NumResults);
        }

        [Fact]
        public void Cycling_counts_knee_raises_and_lane_changes_ends_by_its_time_goal_and_saves_the_round()
        {
            // The scene's starter chunk (a blank prefab: its road and terrain are engine content) gives the rider lanes.
            _holds = built => UIRig.Set(built[typeof(Cycling.CyclingLevelGenerator)], "_starterChunks", new List<Cycling.CyclingLevelChunk> { Prefab<Cycling.CyclingLevelChunk>() });
            var game = Scene<Cycling.Controllers.CyclingActivityController>(SceneList.CyclingScene, ModuleType.Cycling);
            Begin(game);
            var up = PoseCamera.Body();
            up[BodyPart.KneeLeft] = new Vector2(-0.15f, -0.34f);
            var armOut = PoseCamera.Body();
            (armOut[BodyPart.ElbowLeft], armOut[BodyPart.WristLeft]) = (new Vector2(-0.45f, 0.3f), new Vector2(-0.7f, 0.3f));
            for (int i = 0; i < 10; i++)
            {
                Hold(up, 15);
                Hold(PoseCamera.Body(), 15);
            }
            for (int i = 0; i < 3; i++)
            {
                Hold(armOut, 30);
                Hold(PoseCamera.Body(), 30);
            }
            Assert.True(HoldUntil(() => game.Finished, 4000));
            // Pedalling counts a quarter knee raise a second when still, more as the knees rise.
            var metrics = game.MetricManager.GetAllMetrics();
            Assert.True(metrics.Single(m => m.Name == MetricID.numKneeRaises).GetValueAsInt() > Math.Ceiling(game.MetricManager.TimeElapsed.TotalSeconds / 4));
            Assert.Equal(3, metrics.Single(m => m.Name == MetricID.numArmLateralExtensions).GetValueAsInt());
            End(game, ResultType.IsFinished);
        }
    
        [Fact]
        public void SlalomEasy_ends_by_its_time_goal_on_its_start_spline_and_saves_the_round()
        {
            // The scene's start spline (blank: the track is engine content), ridden by the player's spline controller.
            _holds = built =>
            {
                UIRig.Set(built[typeof(SlalomEasy.StartPointManager)], "_startSplines", new[] { new GameObject("Start").AddComponent<FluffyUnderware.Curvy.CurvySpline>() });
                UIRig.Set(built[typeof(SlalomEasy.SplineKnower)], "_playerSplineController", UIRig.Get<FluffyUnderware.Curvy.Controllers.SplineController>(built[typeof(SlalomEasy.SplineFollower)], "_controller"));
            };
            var game = Scene<SlalomEasy.SlalomEasyGameControl>(SceneList.SlalomEasyScene, ModuleType.Slalom, SimpleStance.Standing, typeof(SlalomEasy.SlalomInitialCamera));
            Begin(game);
            Assert.True(HoldUntil(() => game.Finished, 8000));
            End(game, ResultType.IsFinished);
        }

        [Fact]
        public void SlalomEasy_a_star_caught_by_the_sweep_at_speed_leaves_the_next_flag_hit_counted()
        {
            _holds = built =>
            {
                UIRig.Set(built[typeof(SlalomEasy.StartPointManager)], "_startSplines", new[] { new GameObject("Start").AddComponent<FluffyUnderware.Curvy.CurvySpline>() });
                UIRig.Set(built[typeof(SlalomEasy.SplineKnower)], "_playerSplineController", UIRig.Get<FluffyUnderware.Curvy.Controllers.SplineController>(built[typeof(SlalomEasy.SplineFollower)], "_controller"));
            };
            Begin(Scene<SlalomEasy.SlalomEasyGameControl>(SceneList.SlalomEasyScene, ModuleType.Slalom, SimpleStance.Standing, typeof(SlalomEasy.SlalomInitialCamera)));
            var collisions = UnityEngine.Object.FindAnyObjectByType<SlalomEasy.PlayerCollisionManager>();
            // The score's stars (art that is not here): none, so a collected star adds to a score shown with none.
            UIRig.Set(UnityEngine.Object.FindAnyObjectByType<UI.InGameUI.FiveStarScoreDisplay>(), "_stars", new List<UI.InGameUI.SingleStar>());
            // Hits counted in place of the player's reaction to them (its sounds are art that is not here).
            int hits = 0;
            collisions.OnCollidedWithObstacle = () => hits++;

            // The star's trigger is passed between two frames, so no enter or exit comes: the sweep along the path
            // collects it (the engine stand-in's ray finds nothing, so the sweep's call is made here).
            var star = new GameObject("Star").AddComponent<SlalomEasy.Reward>();
            typeof(SlalomEasy.PlayerCollisionManager).GetMethod("CheckReward", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(collisions, new object[] { star });
            var flag = new GameObject("Flag", typeof(BoxCollider)).AddComponent<SlalomEasy.Obstacle>();
            typeof(SlalomEasy.PlayerCollisionManager).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(collisions, new object[] { flag.GetComponent<BoxCollider>() });

            Assert.Equal((1, true), (hits, star.HasBeenCollected));
        }

        [Fact]
        public void Rafting_ends_by_its_time_goal_on_a_river_block_and_saves_the_round()
        {
            // The scene's river block (a blank prefab: its spline and items are engine content).
            _holds = built => UIRig.Set(built[typeof(Rafting.WorldBlockManager)], "_worldBlockPrefabs", new List<Rafting.WorldBlock> { Prefab<Rafting.WorldBlock>() });
            var game = Scene<Rafting.RaftingActivityController>(SceneList.RaftingScene, ModuleType.Rafting);
            Begin(game);
            Assert.True(HoldUntil(() => game.Finished, 8000));
            End(game, ResultType.IsFinished);
        }

        [Fact]
        public void Rafting_two_hand_hanging_item_with_one_side_short_of_full_reach_comes_as_a_one_hand_item_on_its_side()
        {
            // Both sides in play, the left one at limited range: its reach stays below what a two-hand item needs.
            _holds = built =>
            {
                Global.UserSettings.PlayingUser.SavedPlayingSide = Side.Both;
                Global.UserSettings.PlayingUser.SavedRoM = new RangeOfMotionContainer { Left = RangeOfMotion.Limited };
                UIRig.Set(built[typeof(Rafting.CollectibleObjectManager)], "_hangingItem", Prefab<Rafting.Interactable.HangingCollectible>());
                UIRig.Set(built[typeof(Rafting.CollectibleObjectManager)], "_hangingTwoHandItem", Prefab<Rafting.Interactable.Hanging2HandItem>());
            };
            var game = Scene<Rafting.RaftingActivityController>(SceneList.RaftingScene, ModuleType.Rafting);
            var objects = UIRig.Get<Rafting.CollectibleObjectManager>(game, "_objectManager");
            var spawner = new GameObject("Hanging").AddComponent<Rafting.Interactable.HangingItemSpawner>();
            UIRig.Set(spawner, "_isTwoHand", true);
            EngineLoop.Tick();
            spawner.SetSpline(new GameObject("River").AddComponent<FluffyUnderware.Curvy.CurvySpline>());

            // As the river block prepares a two-hand spawner, and as the object manager spawns it in low-range mode.
            var info = new Rafting.WorldBlock.SpawnInfo { IsArmRaise = true, Side = Side.Both, ArcPos = 1 };
            spawner.PrepareItems(objects.GetHangingItem(Rafting.CollectibleObjectType.TwoHand), new List<Rafting.WorldBlock.SpawnInfo> { info });
            spawner.SpawnCollectibles(objects);

            var item = spawner.SpawnedItems.Single();
            Assert.Equal((false, spawner.Side, spawner.Side), (item is Rafting.Interactable.DoubleCollectible, item.Side, item.HandSide));
            Assert.NotEqual(Side.Both, spawner.Side);
        }

        [Fact]
        public void Previewing_the_avatar_again_replaces_the_one_shown()
        {
            var avatars = new GameObject("Avatars").AddComponent<PlayerAvatarManager>();
            OneAvatar(avatars);

            avatars.ForceInitialize();
            avatars.ForceInitialize();
            EngineLoop.RunFrames(1);

            Assert.Same(avatars.Avatar, avatars.GetComponentsInChildren<PlayerAvatar>(true).Single());
        }

        // The player's avatar, art that is not here: the default body type, one skin tone, a blank model.
        private static PlayerAvatar OneAvatar(PlayerAvatarManager avatars)
        {
            var body = ScriptableObject.CreateInstance<BodyTypeOption>();
            body.SkinTones = new List<SkinToneOption> { ScriptableObject.CreateInstance<SkinToneOption>() };
            var options = ScriptableObject.CreateInstance<AvatarOptions>();
            var model = Prefab<PlayerAvatar>();
            (body.BodyType, options.BodyTypes) = (AvatarBodyType.Female, new List<BodyTypeOption> { body });
            UIRig.Set(model, "_bodyType", AvatarBodyType.Female);
            UIRig.Set(avatars, "_avatarOptions", options);
            UIRig.Set(avatars, "_avatarPrefabs", new[] { model });
            return model;
        }

        [Fact]
        public void Temple_ends_by_its_fail_safe_after_the_time_goal_and_saves_the_round()
        {
            _holds = built =>
            {
                var avatars = UIRig.Get<PlayerAvatarManager>(built[typeof(Temple.TemplePlayerController)], "_avatarManager");
                OneAvatar(avatars).gameObject.AddComponent<Animator>();
            };
            var game = Scene<Temple.TempleActivityController>(SceneList.TempleScene, ModuleType.Temple);
            Begin(game);
            // With no level (its chunks are engine content) no puzzle comes; the round ends a minute after its time goal.
            Assert.True(HoldUntil(() => game.Finished, 12000));
            End(game, ResultType.IsFinished);
        }
    }
}

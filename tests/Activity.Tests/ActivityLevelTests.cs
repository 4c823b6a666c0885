/*
 * Builds Temple, BallMaze, RockClimb, Diving and Slalom objects directly in the test process,
 * wires their serialized fields through UIRig.Set, and checks what they generate. Temple tests
 * share small factories: Clues supplies twelve clues in three categories, Controller and Build
 * make puzzles from it, and Sign turns a clue into an answer object. Randomness is pinned with
 * Random.InitState, either once or over a range of seeds, so each assertion must hold for every
 * seed tried. Engine state is reset before and after each test, and the shared collection keeps
 * these tests from running in parallel with others in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Activity.BallMaze;
using Activity.Diving;
using Activity.SlalomEasy;
using Activity.Temple;
using Assets.Scripts.General.Utilities;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Activity.Tests
{
    /// <summary>
    /// What each game builds before the player meets it: Temple puzzles and how their answers are
    /// judged, the difficulty step the puzzles feed back, BallMaze sections picked by difficulty,
    /// RockClimb chunk order, Diving points of interest and Slalom obstacle kinds.
    /// </summary>
    [Collection("Engine")]
    public class ActivityLevelTests : IDisposable
    {
        public ActivityLevelTests()
        {
            // Resetting in both the constructor and Dispose means a test neither inherits objects
            // or frames from the previous one nor leaves its own behind.
            EngineLoop.Reset();
        }

        public void Dispose()
        {
            EngineLoop.Reset();
        }

        private static ClueList ListOf(IEnumerable<Clue> clues)
        {
            // Wraps any clue sequence in a fresh ClueList asset, so the same clue objects can
            // appear in the full list and in a category.
            var list = ScriptableObject.CreateInstance<ClueList>();
            list.Clues = clues.ToList();
            return list;
        }

        /// <summary>Twelve clues in three categories of four, as the clue database asset holds them.</summary>
        private static ClueDatabase Clues()
        {
            // Clues are named clue0 to clue11, and each has its own 1×1 sprite carrying the same
            // name.
            var clues = Enumerable.Range(0, 12).Select(i =>
            {
                var clue = ScriptableObject.CreateInstance<Clue>();
                clue.name = "clue" + i;
                clue.Sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
                clue.Sprite.name = clue.name;
                return clue;
            }).ToList();
            var database = ScriptableObject.CreateInstance<ClueDatabase>();
            database.AllClues = ListOf(clues);
            // Slices of four give categories {0–3}, {4–7} and {8–11}, so a clue's category is its
            // index divided by four; for example, clue7 is in category 1.
            for (var i = 0; i < 12; i += 4)
            {
                database.Categories.Add(ListOf(clues.Skip(i).Take(4)));
            }
            return database;
        }

        /// <summary>The puzzle controller as the Temple scene holds it; left inactive, since its UI is not wired.</summary>
        private static PuzzleController Controller(int difficulty)
        {
            var go = new GameObject("puzzles");
            // The object is deactivated before the component is added, so the component's Unity
            // lifecycle callbacks do not run on it.
            go.SetActive(false);
            var controller = go.AddComponent<PuzzleController>();
            UIRig.Set(controller, "_clueDatabase", Clues());
            controller.SetDifficulty(difficulty);
            return controller;
        }

        /// <summary>One answer sign, wired with what its prefab holds.</summary>
        private static ClueSolutionImage Sign(Clue clue)
        {
            var go = new GameObject(clue.name);
            // While the object is inactive, Awake waits, so the fields below are already set when
            // activation on the next lines runs the component's startup.
            go.SetActive(false);
            var sign = go.AddComponent<ClueSolutionImage>();
            UIRig.Set(sign, "_decal", new GameObject().AddComponent<DecalProjector>());
            UIRig.Set(sign, "_correctChoiceText", new GameObject().AddComponent<TextMeshProUGUI>());
            foreach (var image in new[] { "_correctChoiceImage", "_incorrectChoiceImage", "_fillableHighlight" })
            {
                UIRig.Set(sign, image, new GameObject(image).AddComponent<Image>());
            }
            go.SetActive(true);
            // The answer callback is a no-op, because the tests call Puzzle.OnAnswer themselves
            // and read its result.
            sign.SetClue(clue, _ => { });
            return sign;
        }

        private static Puzzle Build(PuzzleType type, int difficulty)
        {
            // Four choices is the cap the theory asserts against. Each call gets its own clue
            // database, so puzzles never share clue objects.
            var config = new PuzzleConfig { Difficulty = difficulty, MaxPuzzleChoices = 4, ClueDatabase = Clues() };
            // Any value other than the three named types, Pattern included, builds a
            // PatternPuzzle.
            return type switch
            {
                PuzzleType.Sequence => new SequencePuzzle(config),
                PuzzleType.OddOneOut => new OddOneOutPuzzle(config),
                PuzzleType.Position => new PositionPuzzle(config),
                _ => new PatternPuzzle(config),
            };
        }

        [Fact]
        public void Temple_makes_pattern_puzzles_only_from_their_minimum_difficulty()
        {
            var easy = new HashSet<Type>();
            var hard = new HashSet<Type>();
            // Forty seeds give each allowed type many chances to appear. Just below the minimum,
            // the set must be exactly the other three; at the minimum, all four must turn up.
            for (var seed = 0; seed < 40; seed++)
            {
                Random.InitState(seed);
                easy.Add(Controller(PatternPuzzle.MinDifficulty - 1).CreatePuzzle().GetType());
                hard.Add(Controller(PatternPuzzle.MinDifficulty).CreatePuzzle().GetType());
            }

            Assert.Equal(new[] { typeof(OddOneOutPuzzle), typeof(PositionPuzzle), typeof(SequencePuzzle) }, easy.OrderBy(t => t.Name));
            Assert.Equal(4, hard.Count);
            Assert.Contains(typeof(PatternPuzzle), hard);
        }

        [Theory]
        [InlineData(PuzzleType.Sequence, 1, 2, 3)]
        [InlineData(PuzzleType.Sequence, 10, 4, 3)] // four steps still fit the four signs
        [InlineData(PuzzleType.OddOneOut, 1, 2, 2)] // two shown clues and the answer: two tries
        [InlineData(PuzzleType.OddOneOut, 9, 5, 3)]
        [InlineData(PuzzleType.Position, 1, 2, 3)] // topped up to a full row of signs
        [InlineData(PuzzleType.Position, 9, 5, 3)]
        [InlineData(PuzzleType.Pattern, 4, 3, 3)] // a category of four shows three
        [InlineData(PuzzleType.Pattern, 8, 3, 2)]
        [InlineData(PuzzleType.Pattern, 10, 3, 1)]
        public void A_temple_puzzle_offers_its_answer_among_distinct_signs_with_tries_by_difficulty(PuzzleType type, int difficulty, int shown, int tries)
        {
            // Every seed must satisfy the whole row. The counts therefore depend on difficulty and
            // type only, never on which clues are drawn.
            for (var seed = 0; seed < 10; seed++)
            {
                Random.InitState(seed);
                Puzzle puzzle = Build(type, difficulty);

                Assert.Equal(shown, puzzle.Clues.Count);
                Assert.Equal(tries, puzzle.AttemptsRemaining);
                Assert.True(puzzle.PuzzleChoices.Count <= 4);
                // Choices must be distinct, and every clue of the solution must be among them.
                Assert.Equal(puzzle.PuzzleChoices.Count, puzzle.PuzzleChoices.Distinct().Count());
                Assert.All(puzzle.Solution, answer => Assert.Contains(answer, puzzle.PuzzleChoices));
                switch (type)
                {
                    case PuzzleType.Sequence:
                        // A sequence's clues are its answer in order.
                        Assert.Equal(puzzle.Solution, puzzle.Clues);
                        break;
                    case PuzzleType.OddOneOut:
                        // The odd one out is never among the clues shown.
                        Assert.DoesNotContain(puzzle.Solution[0], puzzle.Clues);
                        break;
                    case PuzzleType.Position:
                        // The spoken position is one-based.
                        Assert.Equal($"Audio/Temple/PuzzleInstructions/Position{puzzle.Clues.IndexOf(puzzle.Solution[0]) + 1}Audio", puzzle.InstructionsAudioKey);
                        break;
                    case PuzzleType.Pattern:
                        // The clues and the answer share a category; no other sign is from it.
                        int category = int.Parse(puzzle.Solution[0].name.Substring(4)) / 4;
                        Assert.All(puzzle.Clues, c => Assert.Equal(category, int.Parse(c.name.Substring(4)) / 4));
                        // Exactly one choice, the answer, comes from the clues' category; the
                        // other choices are from other categories.
                        Assert.Single(puzzle.PuzzleChoices, c => int.Parse(c.name.Substring(4)) / 4 == category);
                        break;
                }
            }
        }

        [Fact]
        public void A_sequence_is_judged_step_by_step_and_a_wrong_sign_costs_a_try()
        {
            Random.InitState(3);
            // Seed 3 fixes the sequence of draws. The loop keeps creating puzzles at difficulty 6
            // until a SequencePuzzle appears. The test indexes Solution[2], so it relies on that
            // puzzle having at least three steps.
            Puzzle puzzle = Controller(6).CreatePuzzle();
            while (!(puzzle is SequencePuzzle))
            {
                puzzle = Controller(6).CreatePuzzle();
            }
            Dictionary<Clue, ClueSolutionImage> signs = puzzle.PuzzleChoices.ToDictionary(c => c, Sign);
            // The wrong sign is any choice that is not part of the solution.
            ClueSolutionImage wrong = signs[puzzle.PuzzleChoices.Except(puzzle.Solution).First()];

            Assert.Equal(AnswerResult.Incorrect, puzzle.OnAnswer(wrong));
            // Tries start at three here; each wrong answer removes one.
            Assert.Equal(2, puzzle.AttemptsRemaining);
            Assert.Equal(AnswerResult.Correct, puzzle.OnAnswer(signs[puzzle.Solution[0]]));
            // Reads the private text field by reflection to check that a correct step labels its
            // sign with its one-based order.
            Assert.Equal("1", ((TMP_Text)typeof(ClueSolutionImage).GetField("_correctChoiceText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(signs[puzzle.Solution[0]])).text);
            // Out of order counts as wrong.
            Assert.Equal(AnswerResult.Incorrect, puzzle.OnAnswer(signs[puzzle.Solution[2]]));
            Assert.Equal(AnswerResult.Correct, puzzle.OnAnswer(signs[puzzle.Solution[1]]));
            Assert.Equal(AnswerResult.Solved, puzzle.OnAnswer(signs[puzzle.Solution[2]]));
            // Two wrong answers (the stray sign and the out-of-order step) left one of the three
            // tries.
            Assert.Equal(1, puzzle.AttemptsRemaining);
        }

        [Fact]
        public void A_puzzle_fails_when_its_tries_run_out()
        {
            Random.InitState(1);
            // An OddOneOut puzzle at difficulty 1 has two tries, so the second wrong answer ends
            // it.
            Puzzle puzzle = Build(PuzzleType.OddOneOut, 1);
            // The same wrong sign is answered twice; the puzzle judges each answer, not whether
            // the sign was already used.
            ClueSolutionImage wrong = Sign(puzzle.PuzzleChoices.First(c => c != puzzle.Solution[0]));

            Assert.Equal(AnswerResult.Incorrect, puzzle.OnAnswer(wrong));
            Assert.Equal(AnswerResult.Failed, puzzle.OnAnswer(wrong));
        }

        [Theory]
        [InlineData(AnswerResult.Correct, true, false)]
        [InlineData(AnswerResult.Incorrect, false, false)]
        [InlineData(AnswerResult.Failed, false, true)]
        [InlineData(AnswerResult.Solved, true, true)]
        public void An_answer_counts_as_right_and_ends_the_puzzle_by_its_result(AnswerResult result, bool right, bool ends)
        {
            // Correct and Solved count as right; Failed and Solved end the puzzle.
            Assert.Equal(right, result.IsCorrect());
            Assert.Equal(ends, result.IsFinished());
        }

        [Fact]
        public void Temple_steps_its_difficulty_by_the_average_accuracy_of_its_puzzles()
        {
            PuzzleController controller = Controller(5);
            var tracker = new PuzzleResultTracker(controller);
            // With no results recorded, the step is zero.
            Assert.Equal(0, tracker.ResultsToDifficultyChange());

            controller.OnStarted();
            controller.OnAnswer(false);
            controller.OnAnswer(true);
            controller.OnAnswer(true); // two thirds right: +0.83
            controller.OnStarted();
            controller.OnAnswer(true); // all right: +2.5
            // The average of 0.83 and 2.5 is about 1.67, and the tracker reports a step of 2.
            Assert.Equal(2, tracker.ResultsToDifficultyChange());

            // Reset clears the earlier results, so the next step comes from the following puzzle
            // alone.
            tracker.Reset();
            controller.OnStarted();
            foreach (bool right in new[] { false, false, false, true })
            {
                controller.OnAnswer(right);
            }
            // One right answer out of four is expected to lower the difficulty by one step.
            Assert.Equal(-1, tracker.ResultsToDifficultyChange());
        }

        [Fact]
        public void A_temple_puzzle_left_unanswered_leaves_the_difficulty_step_to_the_answered_ones()
        {
            PuzzleController controller = Controller(5);
            var tracker = new PuzzleResultTracker(controller);

            controller.OnStarted();
            controller.OnAnswer(true); // all right: +2.5
            controller.OnStarted(); // the round ends before this puzzle gets an answer

            // The asserted step matches the first puzzle's +2.5 alone. The puzzle started without
            // an answer does not pull the result down.
            Assert.Equal(2, tracker.ResultsToDifficultyChange());
        }

        [Fact]
        public void BallMaze_spawns_sections_no_harder_than_the_path_and_none_twice_until_all_were_used()
        {
            var database = new GameObject("database").AddComponent<BallMazeSpawnDatabase>();
            // Sections of difficulty 1, 6 and 11. A spawn at ratio 0.5 is expected to allow only
            // the first two.
            var sections = new[] { 1, 6, 11 }.Select(difficulty =>
            {
                var section = new GameObject("section" + difficulty).AddComponent<BallMazeAdvancedSection>();
                UIRig.Set(section, "_difficulty", difficulty);
                return section;
            }).ToList();
            UIRig.Set(database, "_smallSections", sections);

            // A new spawner is used for each spawn. The repeated call checks that a spawner
            // already holding a section adds no second one.
            Random.InitState(0);
            var spawned = new List<string>();
            for (var i = 0; i < 6; i++)
            {
                var spawner = new GameObject("spawner").AddComponent<BallMazeAdvancedSectionSpawner>();
                spawner.SpawnSection(0.5f);
                spawner.SpawnSection(0.5f); // a spawner fills once
                // Instantiated copies carry Unity's "(Clone)" suffix, which is why the names below
                // include it.
                spawned.Add(Assert.Single(spawner.GetComponentsInChildren<BallMazeAdvancedSection>()).name);
            }

            // Each pair of spawns uses up the two sections easy enough, then the pool refills.
            for (var i = 0; i < 6; i += 2)
            {
                // Each consecutive pair, sorted, must be section1 and section6. Neither may repeat
                // within a pair, and section11 is never picked.
                Assert.Equal(new[] { "section1(Clone)", "section6(Clone)" }, spawned.Skip(i).Take(2).OrderBy(n => n));
            }
        }

        [Theory]
        [InlineData(0f, -1f)] // no holes at the easiest
        [InlineData(0.5f, 2.5f)]
        [InlineData(1f, 1f)] // a hole every segment at the hardest
        public void BallMaze_opens_wall_holes_more_often_as_difficulty_rises(float ratio, float segmentsPerHole)
        {
            // Compared to three decimal places, since the value is computed as a float.
            Assert.Equal(segmentsPerHole, BallMazeWallManager.GetRemovalIterator(ratio), 3);
        }

        [Theory]
        [InlineData(0f, new[] { 0.5f })] // 160 units: two 70-unit segments
        [InlineData(1f, new[] { 0.25f, 0.5f, 0.75f })] // four 40-unit segments
        public void BallMaze_sets_checkpoints_closer_together_on_harder_paths(float ratio, float[] positions)
        {
            // The checkpoint prefab is wired with the renderers and text it needs. The database
            // copies it along the path.
            var checkpoint = new GameObject("checkpoint").AddComponent<BallMazeConnectorCheckpoint>();
            foreach (var renderer in new[] { "_connector", "_ring", "_finishLineRenderer" })
            {
                UIRig.Set(checkpoint, renderer, new GameObject(renderer).AddComponent<MeshRenderer>());
            }
            UIRig.Set(checkpoint, "_checkpointText", new GameObject().AddComponent<TextMeshPro>());
            var database = new GameObject("database").AddComponent<BallMazeSpawnDatabase>();
            UIRig.Set(database, "_connectorCheckpointPrefab", checkpoint);
            var path = new GameObject("path").AddComponent<BallMazePathCreator>();
            var spline = new GameObject("spline").AddComponent<CurvySpline>();
            // A straight spline 160 units long along z, so relative positions are fractions of
            // 160.
            spline.Add(Vector3.zero, new Vector3(0f, 0f, 160f));
            UIRig.Set(path, "_spline", spline);

            database.GenerateCheckpointsOnPath(path, ratio);

            var placed = path.GetComponentsInChildren<BallMazeConnectorCheckpoint>();
            // Checkpoints sit where segments meet, and the path's ends get none. Four 40-unit
            // segments meet at 40, 80 and 120, which is 0.25, 0.5 and 0.75. Rounding to three
            // places absorbs float error.
            Assert.Equal(positions, placed.Select(c => (float)Math.Round(c.GetComponent<SplineController>().RelativePosition, 3)));
        }

        [Fact]
        public void RockClimb_chunks_come_once_each_a_round_and_never_twice_in_a_row()
        {
            for (var seed = 0; seed < 20; seed++)
            {
                Random.InitState(seed);
                var chunks = new InfiniteRandomNonRepeatingList<string>(new[] { "a", "b", "c", "d" });

                // The first four draws must be a permutation of the four chunks.
                var round = Enumerable.Range(0, 4).Select(_ => chunks.GetObject()).ToList();

                Assert.Equal(new[] { "a", "b", "c", "d" }, round.OrderBy(c => c));
                // The first draw of the next round must differ from the last draw of this one.
                Assert.NotEqual(round[3], chunks.GetObject());
            }
        }

        [Fact]
        public void Diving_scatters_its_points_of_interest_on_the_terrain()
        {
            var terrain = new GameObject("terrain").AddComponent<Terrain>();
            terrain.terrainData = new TerrainData { size = new Vector3(50f, 10f, 50f) };
            var centre = new GameObject("centre").transform;
            // The centre sits 10 units from the terrain's far corner, so points scattered around
            // it could fall outside unless they are kept within the 50×50 area.
            centre.position = new Vector3(40f, 0f, 40f);
            var prefab = new GameObject("poi");
            var generator = new GameObject("generator").AddComponent<POIGenerator>();
            UIRig.Set(generator, "terrain", terrain);
            UIRig.Set(generator, "_generationCenter", centre);
            UIRig.Set(generator, "_pointsOfInterest", new[] { prefab });

            // One engine frame is run; ten points are expected to exist after it.
            EngineLoop.RunFrames(1);

            // Finds the copies of the prefab by their clone name.
            var points = Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.name == "poi(Clone)").ToList();
            Assert.Equal(10, points.Count);
            Assert.All(points, p => Assert.InRange(p.position.x, 0f, 50f));
            Assert.All(points, p => Assert.InRange(p.position.z, 0f, 50f));
        }

        [Theory]
        [InlineData(0f, DodgeObstacleType.Rock)]
        [InlineData(1f, DodgeObstacleType.Tree)]
        public void Slalom_obstacle_kind_follows_a_sure_tree_chance_and_stays_once_picked(float treeChance, DodgeObstacleType kind)
        {
            var obstacle = new GameObject("obstacle").AddComponent<DodgeObstacleRandomizer>();
            // A chance of 0 or 1 makes the pick certain, so the expected kind does not depend on a
            // seed.
            UIRig.Set(obstacle, "_treesChance", treeChance);

            Assert.Equal(kind, obstacle.Type);
            // Flipping the chance after the first read must not change Type, because the kind is
            // fixed once it has been read.
            UIRig.Set(obstacle, "_treesChance", 1f - treeChance);
            Assert.Equal(kind, obstacle.Type);
            // The tree scale's height must lie between 0.5 and 1.
            Assert.InRange(obstacle.GetTreeScale().y, 0.5f, 1f);
        }
    }
}

/*
 * Builds one level of the temple track as a chain of chunks, and keeps active only the chunks near
 * the player. Initialize is the entry point. It takes the starting heading from the previous
 * level, then CreateChunks adds straight chunks, turn chunks and a final puzzle chunk far below
 * the track. While doing so it counts clue slots against the clues of generated puzzles and
 * records each puzzle object with its puzzle in Puzzles. Once every chunk's spline reports
 * initialized, SetUpChunks lowers the chunks into place, joins their splines end to start, fills
 * clue objects from the recorded puzzles in order, and stores the closing heading for the next
 * level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using General.Extensions;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Activity.Temple
{
    public class TempleLevel : MonoBehaviour
    {
        /// <summary>
        /// Chunks in creation order, which is also track order; the enabled window and the
        /// end-to-start chaining in SetUpChunks both rely on this order.
        /// </summary>
        public List<TempleChunk> Chunks { get; } = new();
        /// <summary>
        /// Each puzzle object paired with the puzzle whose clues lead to it; consecutive entries
        /// share one puzzle when the final puzzle chunk holds several objects.
        /// </summary>
        public List<(TemplePuzzleObject, Puzzle)> Puzzles { get; } = new();

        /// <summary>
        /// Accumulated heading in degrees at the level's first chunk, copied from the previous
        /// level's final heading or picked at random.
        /// </summary>
        private int _startingTurnAngle;
        /// <summary>
        /// Heading after the last chunk, including the puzzle chunk; the next level starts from it.
        /// </summary>
        private int _finalTurnAngle;

        /// <summary>
        /// Chooses active chunks from where the player's spline sits relative to this level; the
        /// generator calls this for every spawned level whenever the spline changes.
        /// </summary>
        public void UpdateEnabledChunks(CurvySpline currentSpline)
        {
            var currentChunkIndex = Chunks.FindIndex(chunk => chunk.NavSpline == currentSpline);

            if (currentChunkIndex != -1)
            {
                for (var i = 0; i < Chunks.Count; i++)
                {
                    // Window from one chunk behind to two ahead: with the player on index 3, only
                    // chunks 2, 3, 4 and 5 stay active.
                    var chunkEnabled = (i - currentChunkIndex) is >= -1 and <= 2;

                    Chunks[i].gameObject.SetActive(chunkEnabled);
                }
            }
            else
            {
                // we're in the in between sections
                foreach (var chunk in Chunks)
                {
                    // The spline belongs to no chunk here, so middle chunks are hidden and the
                    // first or last chunk is kept only if it is joined to the player's spline.
                    if (chunk != Chunks.First() && chunk != Chunks.Last())
                    {
                        chunk.gameObject.SetActive(false);
                    }
                    else
                    {
                        var isConnected = false;
                        // Only the first and last control points of the current spline are
                        // checked, since ConnectChunks joins splines at those ends; points without
                        // a connection are skipped.
                        foreach (var controlPoint in new[]
                                 {
                                     currentSpline.ControlPointsList.First(),
                                     currentSpline.ControlPointsList.Last()
                                 })
                        {
                            if (controlPoint.Connection == null)
                            {
                                continue;
                            }

                            foreach (var connectedControlPoint in controlPoint.Connection.ControlPointsList)
                            {
                                if (chunk.NavSpline == connectedControlPoint.Spline)
                                {
                                    isConnected = true;

                                    break;
                                }
                            }

                            if (isConnected)
                            {
                                break;
                            }
                        }

                        chunk.gameObject.SetActive(isConnected);
                    }
                }
            }
        }

        public IEnumerator Initialize(
            TempleLevel lastLevel,
            List<TempleChunk> chunkPrefabs,
            IEnumerable<TempleChunk> puzzleChunkPrefabs,
            PuzzleController puzzleController,
            bool withDelays
        )
        {
            // A level is built only once; a second call logs an error and leaves the chunks
            // untouched.
            if (Chunks.Any())
            {
                Debug.LogError("Chunks already created for this level");

                yield break;
            }

            // Continuing from the previous level's final heading keeps direction continuous across
            // the joint that SpawnNextLevel creates between levels.
            _startingTurnAngle = lastLevel ? lastLevel._finalTurnAngle : RandomStartingAngle();

            yield return CreateChunks(chunkPrefabs, puzzleChunkPrefabs, puzzleController, withDelays);

            // SetUpChunks reads the chunks' spline end points to connect them, so it waits until
            // every spline has initialized.
            yield return new WaitUntil(() => Chunks.All(chunk => chunk.NavSpline.IsInitialized));

            yield return SetUpChunks(withDelays, puzzleController);
        }

        /// <summary>
        /// Returns 90 or -90, each with roughly a one-in-three chance, and 0 otherwise.
        /// </summary>
        private int RandomStartingAngle()
        {
            var rando = Random.value;

            if (rando < .33f)
            {
                return 90;
            }

            if (rando < .66f)
            {
                return -90;
            }

            return 0;
        }

        private IEnumerator CreateChunks(
            IReadOnlyCollection<TempleChunk> chunkPrefabs,
            IEnumerable<TempleChunk> puzzleChunkPrefabs,
            PuzzleController puzzleController,
            bool withDelays
        )
        {
            // Clue slots in straight chunks are counted down against this puzzle's clue count, and
            // straight chunks keep being added until enough slots exist.
            var puzzle = puzzleController.CreatePuzzle();

            var remainingClueCount = puzzle.Clues.Count;
            var puzzleDifficulty = puzzleController.PuzzleDifficulty;

            // Turn prefabs are split by direction so the next turn can be picked from the current
            // heading.
            var leftChunks = chunkPrefabs.Where(chunk => chunk.TurnDirection == TurnDirection.Left).ToList();
            var rightChunks = chunkPrefabs.Where(chunk => chunk.TurnDirection == TurnDirection.Right).ToList();
            var turnChunks = leftChunks.Concat(rightChunks).ToList();

            var currentTurnAngle = _startingTurnAngle;

            // A straight chunk with its own puzzle objects is used at most once per level; after
            // one is placed, only plain straight chunks are offered.
            var allowMultiPuzzleChunk = true;

            while (remainingClueCount > 0)
            {
                var straightChunkPrefab = RandomStraightChunkPrefab(chunkPrefabs, currentTurnAngle, allowMultiPuzzleChunk);
                var chunk = CreateAndHideChunk(straightChunkPrefab);

                yield return FlipOrRotateChunkIfNeeded(chunk, currentTurnAngle);

                currentTurnAngle += chunk.TurnAngle;

                // A plain straight chunk contributes only the clue objects of its first section.
                if (!straightChunkPrefab.PuzzleObjects.Any())
                {
                    remainingClueCount -= chunk.GetEnabledClueObjects(1, puzzleDifficulty).Count;
                }
                else
                {
                    // In a chunk with puzzle objects, sections are consumed in order. While the
                    // puzzle still needs clues, the next puzzle object is removed and counting
                    // moves on; once it is covered, that object is paired and a new puzzle starts.
                    // Example: 4 clues, sections of 2 and 3, leave 2 after section 1, so object 0
                    // is removed; section 2 gives -1, and the former object 1, now at index 0, is
                    // paired.
                    allowMultiPuzzleChunk = false;

                    var puzzleObjIndex = 0;
                    var section = 1;

                    while (true)
                    {
                        while (chunk.ClueSectionNonEmpty(section, puzzleDifficulty))
                        {
                            remainingClueCount -= chunk.GetEnabledClueObjects(section, puzzleDifficulty).Count;

                            // Stops at a covered puzzle, or when no puzzle object is left to
                            // remove.
                            if (remainingClueCount <= 0 || puzzleObjIndex >= chunk.PuzzleObjects.Count)
                            {
                                break;
                            }

                            chunk.RemovePuzzleObjectAt(puzzleObjIndex);

                            section++;
                        }

                        // Leaves the chunk if its sections ran out first, carrying the remaining
                        // count on to later chunks, or if no object is left to pair.
                        if (remainingClueCount > 0 || puzzleObjIndex >= chunk.PuzzleObjects.Count)
                        {
                            break;
                        }

                        // The paired object takes a section number, so counting for the new puzzle
                        // resumes one section further on.
                        Puzzles.Add((chunk.PuzzleObjects[puzzleObjIndex], puzzle));

                        puzzleObjIndex++;
                        section++;

                        puzzle = puzzleController.CreatePuzzle();
                        remainingClueCount = puzzle.Clues.Count;
                    }
                }

                if (withDelays)
                {
                    yield return null;
                }

                // this check comes after the last chunk for the level has been placed
                if (remainingClueCount <= 0 && Random.value < .5f)
                {
                    // Half the time a covered level ends after this straight chunk. Otherwise one
                    // more turn chunk is added and the loop condition then ends it, so a finished
                    // level closes on either chunk type.
                    break;
                }

                // At heading 0 any turn may be picked; a positive heading always gets a left turn
                // and a negative one a right turn.
                var turnChunkPrefab = currentTurnAngle switch
                {
                    0 => turnChunks.Random(),
                    < 0 => rightChunks.Random(),
                    > 0 => leftChunks.Random()
                };

                var turnChunk = CreateAndHideChunk(turnChunkPrefab);

                yield return FlipOrRotateChunkIfNeeded(turnChunk, currentTurnAngle);

                currentTurnAngle += turnChunk.TurnAngle;

                if (withDelays)
                {
                    yield return null;
                }
            }

            // The closing chunk is chosen by heading (0 gives Z, positive gives X, negative gives
            // NegativeX), and all its objects share the last created puzzle.
            var puzzleChunkPrefab = RandomPuzzleChunk(puzzleChunkPrefabs, currentTurnAngle);
            var puzzleChunk = CreateAndHideChunk(puzzleChunkPrefab);

            yield return FlipOrRotateChunkIfNeeded(puzzleChunk, currentTurnAngle);

            foreach (var puzzleObject in puzzleChunk.PuzzleObjects)
            {
                Puzzles.Add((puzzleObject, puzzle));
            }
        }

        private TempleChunk RandomStraightChunkPrefab(
            IEnumerable<TempleChunk> chunkPrefabs,
            int currentTurnAngle,
            bool allowMultiPuzzleChunk
        )
        {
            // At heading 0 only Any prefabs qualify, otherwise only X prefabs, which
            // FlipOrRotateChunkIfNeeded mirrors for negative headings.
            var turnDirection = currentTurnAngle == 0 ? TurnDirection.Any : TurnDirection.X;

            var prefabs = chunkPrefabs.Where(chunk =>
                {
                    if (chunk.TurnDirection != turnDirection)
                    {
                        return false;
                    }

                    if (!allowMultiPuzzleChunk && chunk.PuzzleObjects.Any())
                    {
                        return false;
                    }

                    return true;
                }).ToList();

            return prefabs.Random();
        }

        private TempleChunk RandomPuzzleChunk(IEnumerable<TempleChunk> puzzleChunkPrefabs, int currentTurnAngle)
        {
            var turnDirection = currentTurnAngle switch
            {
                0 => TurnDirection.Z,
                > 0 => TurnDirection.X,
                < 0 => TurnDirection.NegativeX
            };

            var prefabs = puzzleChunkPrefabs.Where(chunk => chunk.TurnDirection == turnDirection).ToList();

            return prefabs.Random();
        }

        private IEnumerator SetUpChunks(bool withDelays, PuzzleController puzzleController)
        {
            // Replays Puzzles in recorded order; the first Dequeue needs at least one entry or
            // Queue throws.
            var puzzles = new Queue<(TemplePuzzleObject, Puzzle)>(Puzzles);
            TempleChunk prevChunk = null;
            var currentTurnAngle = _startingTurnAngle;

            var puzzle = puzzles.Dequeue().Item2;
            var clues = new Queue<Clue>(puzzle.Clues);

            foreach (var chunk in Chunks)
            {
                // Y is reset before ConnectChunks shifts the chunk, because resetting it
                // afterwards would overwrite the connection offset.
                RestoreChunkPosition(chunk);

                if (chunk.Flipped)
                {
                    chunk.SetGeneratorEnabled(false);
                }

                // The first chunk stays put here; SpawnNextLevel moves the whole level to join it
                // to the previous level.
                if (prevChunk)
                {
                    ConnectChunks(prevChunk, chunk, chunk.transform);
                }

                currentTurnAngle += chunk.TurnAngle;

                chunk.DeleteTooEasyClues(puzzleController.PuzzleDifficulty);

                var section = 1;
                // Clues go out section by section, in the order CreateChunks counted them; objects
                // left after the queue empties are deactivated.
                while (clues.Any() && chunk.ClueSectionNonEmpty(section, puzzleController.PuzzleDifficulty))
                {
                    var clueObjs = chunk.GetEnabledClueObjects(section, puzzleController.PuzzleDifficulty);
                    foreach (var clueObj in clueObjs)
                    {
                        if (clues.TryDequeue(out var clue))
                        {
                            clueObj.SetClue(clue);
                        }
                        else
                        {
                            clueObj.gameObject.SetActive(false);
                        }
                    }

                    section++;

                    // When the current puzzle's clues run out in a chunk with puzzle objects, the
                    // next recorded puzzle takes over. Repeated entries for the same puzzle, as
                    // from the final puzzle chunk, do not reload its clues.
                    if (!clues.Any() && chunk.PuzzleObjects.Any() && puzzles.Any() && !Equals(puzzles.Peek().Item2, puzzle))
                    {
                        puzzle = puzzles.Dequeue().Item2;
                        clues = new Queue<Clue>(puzzle.Clues);
                    }
                }

                if (withDelays)
                {
                    yield return null;
                }

                LogChunkClueObjects(chunk);

                prevChunk = chunk;
            }

            _finalTurnAngle = currentTurnAngle;
        }

        private TempleChunk CreateAndHideChunk(TempleChunk chunkPrefab)
        {
            var chunk = CreateChunk(chunkPrefab);
            // Keeps the chunk far from the track until SetUpChunks restores Y to 0.
            chunk.transform.SetLocalPositionY(-10000);

            return chunk;
        }

        private IEnumerator FlipOrRotateChunkIfNeeded(TempleChunk chunk, int currentTurnAngle)
        {
            // X chunks are mirrored for negative headings, and Any, Left and Right chunks are
            // rotated to the heading; other directions stay unchanged. Each change is applied one
            // frame after the call.
            if (ShouldFlipChunk(chunk, currentTurnAngle))
            {
                yield return null;

                chunk.Flip();
            }
            else if (chunk.TurnDirection is TurnDirection.Any or TurnDirection.Left or TurnDirection.Right)
            {
                yield return null;

                chunk.Rotate(currentTurnAngle);
            }
        }

        private bool ShouldFlipChunk(TempleChunk chunk, int currentTurnAngle)
        {
            return chunk.TurnDirection == TurnDirection.X && currentTurnAngle < 0;
        }

        private void RestoreChunkPosition(Component chunk)
        {
            chunk.transform.SetLocalPositionY(0);
        }

        private TempleChunk CreateChunk(TempleChunk chunkPrefab)
        {
            // Placed under the level at world origin; ConnectChunks later shifts it into place.
            var instance = Instantiate(chunkPrefab, transform);
            instance.transform.position = Vector3.zero;

            Chunks.Add(instance);

            return instance;
        }

        /// <summary>
        /// Moves transformToMove by the world-space gap between prevChunk's last spline point and
        /// nextChunk's first, so the two points coincide, then joins them in a CurvyConnection.
        /// Each point gets the other as follow-up only if it has none yet, so existing follow-ups
        /// are kept.
        /// </summary>
        public void ConnectChunks(TempleChunk prevChunk, TempleChunk nextChunk, Transform transformToMove)
        {
            var prevSectionEnd = prevChunk.LastSplinePoint;
            var nextSectionStart = nextChunk.FirstSplinePoint;

            prevSectionEnd.ConnectionSyncPosition = true;
            nextSectionStart.ConnectionSyncPosition = true;

            var delta = prevSectionEnd.transform.position - nextSectionStart.transform.position;
            transformToMove.localPosition += delta;

            CurvyConnection.Create(new[]
                {
                    prevSectionEnd,
                    nextSectionStart
                }
            );

            if (prevSectionEnd.FollowUp == null)
            {
                prevSectionEnd.SetFollowUp(nextSectionStart, ConnectionHeadingEnum.Auto);
            }

            if (nextSectionStart.FollowUp == null)
            {
                nextSectionStart.SetFollowUp(prevSectionEnd, ConnectionHeadingEnum.Auto);
            }
        }

        private void LogChunkClueObjects(Component chunk)
        {
            // GetComponentsInChildren skips inactive objects by default, so clue objects
            // deactivated during setup are left out of the log.
            var getting = chunk.GetComponentsInChildren<ClueObject>();
            if (getting.Any())
            {
                Debug.Log("Chunk set up with puzzle clue objects: " + string.Join(", ", getting.Select(clue => clue.Image.sprite.name)));
            }
        }
    }
}

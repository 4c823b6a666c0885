/*
 * Decides where and when the round ends. After the controller's timer calls SetCanPlaceFinishLine,
 * each Update casts a ray down from the ball to see what it is over. It then either ends the round
 * at once on a checkpoint, or turns a nearby upcoming checkpoint into the finish line, or spawns a
 * finish-line piece 25 units ahead on the ball's last spline. After the finish line exists, a
 * fallback ends the round if the ball passes it by more than a buffer. The finish line is placed
 * only once, because both steps check _spawnedFinishLine.
 */
using FluffyUnderware.Curvy.Controllers;
using DG.Tweening;
using General;
using UnityEngine;
using General.Attributes;

namespace Activity.BallMaze
{
    public class BallMazeFinishLineManager : ValvotixMonoBehaviour
    {
        [FindInScene]
        private BallMazeActivityController _gameController;

        [FindInScene]
        private BallMazeSphere _player;

        [FindInScene]
        private BallMazeWorldBlockManager _worldBlockManager;

        [SerializeField]
        private BallMazeConnectorCheckpoint _finishLinePrefab;

        private bool _canPlaceFinishLine;
        private BallMazeConnectorCheckpoint _spawnedFinishLine;

        /// <summary>
        /// A short delay of Update frames after the finish line exists before the fallback starts
        /// comparing positions.
        /// </summary>
        private int _framesBeforeCheckFallback = 5;

        /// <summary>
        /// An upcoming checkpoint closer than this to the ball becomes the finish line instead of a
        /// new piece.
        /// </summary>
        private const float MaxDistToNextCheckpoint = 50f;

        private const float FinishLineFallbackBuffer = 10f;

        public void SetCanPlaceFinishLine()
        {
            _canPlaceFinishLine = true;
        }

        private void Update()
        {
            // The fallback runs before the placement check, so it only sees a finish line from an
            // earlier frame.
            FinishLineFallback();

            CheckForCreateFinishLine();
        }

        private enum SurfaceType
        {
            None,
            SplineMesh,
            AdvancedSection,
            Checkpoint,
        }
        
        private SurfaceType CheckForSurface()
        {
            Ray ray = new Ray(_player.transform.position, Vector3.down);
            // Looks up to 100 units straight below the ball. Advanced sections are checked first,
            // then spline meshes, then checkpoints, so a hit with several of these parents takes
            // the first match.
            if (Physics.Raycast(ray, out RaycastHit hit, 100f))
            {
                if (hit.transform.GetComponentInParent<BallMazeAdvancedSection>() != null)
                {
                    return SurfaceType.AdvancedSection;
                }

                if (hit.transform.GetComponentInParent<BallMazePathCreator>() != null)
                {
                    return SurfaceType.SplineMesh;
                }

                if (hit.transform.GetComponentInParent<BallMazeConnectorCheckpoint>() != null)
                {
                    return SurfaceType.Checkpoint;
                }
            }

            return SurfaceType.None;
        }

        public void CheckForCreateFinishLine()
        {
            if (!_canPlaceFinishLine)
            {
                return;
            }
            
            // exists already
            if (_spawnedFinishLine != null)
            {
                return;
            }

            SurfaceType surfaceType = CheckForSurface();
            Debug.Log(surfaceType);
            // Over a gap (None), nothing happens and the check repeats on the next frame.
            switch (surfaceType)
            {
                case SurfaceType.None:
                    break;
                
                case SurfaceType.SplineMesh:
                case SurfaceType.AdvancedSection:
                    CreateNewFinishLine();
                    break;

                case SurfaceType.Checkpoint:
                    // A ball already on a checkpoint when placement is allowed ends the round
                    // straight away.
                    _gameController.FinishActivity();
                    break;
                
            }
        }

        private void CreateNewFinishLine()
        {
            BallMazeRespawner respawner = FindAnyObjectByType<BallMazeRespawner>();
            // Looks for the checkpoint after the respawner's last one.
            BallMazeConnectorCheckpoint checkpoint = _worldBlockManager.GetNextCheckpoint(respawner.LastCheckpoint);
            if (checkpoint != null)
            {
                // On an advanced section, that checkpoint is used however far away it is;
                // elsewhere it must lie within 50 units.
                if (CheckForSurface() == SurfaceType.AdvancedSection || Vector3.Distance(_player.transform.position, checkpoint.transform.position) < MaxDistToNextCheckpoint)
                {
                    checkpoint.SetState(BallMazeConnectorCheckpoint.ConnectorState.FinishLine);
                    _spawnedFinishLine = checkpoint;
                    return;
                }
            }

            // With no spline to place on, nothing is spawned, and the next Update tries again.
            if (_player.LastSpline == null) return;
            
            // create a finish line connector
            _spawnedFinishLine = Instantiate(_finishLinePrefab, transform);
            SplineController splineController = _spawnedFinishLine.gameObject.AddComponent<SplineController>();
            splineController.Spline = _player.LastSpline;
            float relativePosAlongSpline = _player.LastSpline.GetNearestPointTF(_player.transform.position);
            // Converts 25 world units into the spline's 0–1 position. On a 500-unit spline this is
            // 0.05, added to the ball's own position.
            float relPos = 25 / _player.LastSpline.Length;
            splineController.RelativePosition = relativePosAlongSpline + relPos;
            _spawnedFinishLine.SetState(BallMazeConnectorCheckpoint.ConnectorState.FinishLine);
            // The spawned piece starts at zero scale and grows to full size over 0.3 seconds.
            _spawnedFinishLine.transform.localScale = Vector3.zero;
            _spawnedFinishLine.transform.DOScale(1, 0.3f).SetEase(Ease.OutSine);
        }

        /// <summary>
        /// Gets called to prevent cases where the player won't hit a checkpoint, and there's an infinite spawn
        /// </summary>
        private void FinishLineFallback()
        {
            if (_spawnedFinishLine == null) return;

            // The fallback does nothing outside active play.
            if (!_gameController.IsInGame) return;

            _framesBeforeCheckFallback--;
            if (_framesBeforeCheckFallback > 0) return;
            
            // Compares world z only, so the course is taken to advance along +z. The ball must be
            // more than 10 units beyond the finish line.
            if (_player.transform.position.z > _spawnedFinishLine.transform.position.z + FinishLineFallbackBuffer)
            {
                _gameController.FinishActivity();
            }
        }
    }
}

/*
 * Watches the player ball for falls and kill-plane contact, tweens it back to a respawn point, and
 * records checkpoint progress. A respawn starts when the ball drops below y = -30 or stays in
 * contact with something under a KillPlane. _isRespawning blocks new triggers until the scale-up
 * tween completes. Reaching an unactivated checkpoint stores it as LastCheckpoint, reports
 * challenge counts and resets the fail count. After three respawns without reaching a checkpoint,
 * the next checkpoint is granted without a reward.
 */
using Activity.BallMaze;
using DG.Tweening;
using General;
using General.Attributes;
using UnityEngine;
using UnityEngine.Assertions;

public class BallMazeRespawner : ValvotixMonoBehaviour
{
    [FindInScene] private BallMazeWorldBlockManager _worldManager;
    [GetComponent] private BallMazeSphere _playerSphere;
    [FindInScene] private BallMazeActivityController _gameController;
    [FindInScene] private BallMazeObstacleSounds _obstacleSounds;

    public BallMazeConnectorCheckpoint LastCheckpoint { get; private set; }
    private const float RespawnY = -30f;
    /// <summary>
    /// Taken from the ball's position in Start and used until any checkpoint is reached.
    /// </summary>
    private Vector3 _defaultRespawnPoint;

    // at this point, respawn to the next checkpoint we have not reached
    private const int NumFailsBeforeSkip = 3;
    /// <summary>
    /// Respawns since the last checkpoint was reached. A value of zero when a checkpoint is reached
    /// counts its challenges as perfect.
    /// </summary>
    private int _numFails;
    private bool _isRespawning;
    private const float RespawnHeight = 2f;

    protected override void Start()
    {
        base.Start();
        _defaultRespawnPoint = _playerSphere.transform.position;
    }

    private void Update()
    {
        CheckForRespawn();
    }

    private void Respawn()
    {
        _isRespawning = true;
        _numFails++;

        DisableMovement();

        // Once time has run out, the activity finishes instead. _isRespawning stays true, so the
        // ball stays shrunk and cannot move.
        if (_gameController.ActivityTimer.RemainingTime.TotalSeconds <= 0)
        {
            _gameController.FinishActivity();
            return;
        }
        
        Vector3 respawnPoint = GetRespawnPoint();
        
        // The ball shrinks over 0.25 s, then after a 0.25 s delay moves to the point over 0.75 s,
        // and FinishRespawn then scales it back up.
        _playerSphere.Rigidbody.DOMove(respawnPoint, 0.75f).SetDelay(0.25f).OnComplete(FinishRespawn);
        _gameController.MessageManager.ReportRespawn();
    }
    
    void DisableMovement()
    {
        _playerSphere.SetCanMove(false);
        _playerSphere.transform.DOScale(Vector3.zero, 0.25f);
    }

    private void FinishRespawn()
    {
        _playerSphere.transform.DOScale(_playerSphere.BallSize, 0.5f).SetDelay(0.1f).OnComplete(() =>
        {
            _playerSphere.SetCanMove(true);
            // Cleared only after the scale-up finishes, so falls, contacts and checkpoints are
            // ignored for the whole sequence.
            _isRespawning = false;
        });
    }

    void CheckForRespawn()
    {
        if (_isRespawning)
        {
            return;
        }

        if (_playerSphere.transform.position.y < RespawnY)
        {
            Respawn();
        }
    }

    private void OnCollisionStay(Collision coll)
    {
        if (_isRespawning)
        {
            return;
        }

        KillPlane killPlane = coll.gameObject.GetComponentInParent<KillPlane>();

        if (killPlane == null)
        {
            return;
        }
        
        CheckColliderPlaySfx(coll);
        Respawn();
    }

    void CheckColliderPlaySfx(Collision coll)
    {
        Collider col = coll.collider;

        // Terrain colliders play the sound with false and mesh colliders with true. Other collider
        // types play nothing.
        if (col is TerrainCollider)
        {
            _obstacleSounds.PlayEnvironmentCollisionSfx(false);
        }
        else if (col is MeshCollider)
        {
            _obstacleSounds.PlayEnvironmentCollisionSfx(true);
        }
    }

    private void OnTriggerEnter(Collider coll)
    {
        if (_isRespawning)
        {
            return;
        }

        BallMazeConnectorCheckpoint checkpoint = coll.GetComponentInParent<BallMazeConnectorCheckpoint>();

        if (checkpoint == null)
        {
            return;
        }
        
        if (!checkpoint.IsCheckpoint)
        {
            return;
        }

        if (checkpoint.Activated)
        {
            return;
        }

        ReportCheckpointReached(checkpoint, true);
    }

    void ReportCheckpointReached(BallMazeConnectorCheckpoint checkpoint, bool giveReward)
    {
        LastCheckpoint = checkpoint;

        checkpoint.ActivateCheckpoint(giveReward);
        
        // Every challenge area entered since the previous checkpoint counts as completed, and also
        // as perfect when there were no fails.
        int difference = _playerSphere.ChallengeAreasSinceLastCheckpoint.Count;
        _gameController.MessageManager.RegisterChallengesCompleted(difference);

        if (_numFails == 0)
        {
            _gameController.MessageManager.RegisterPerfectChallenges(difference);
        }
        
        _playerSphere.ClearChallengeAreasSinceCheckpoint();
        _numFails = 0;

        if (checkpoint.IsFinishLine)
        {
            _gameController.FinishActivity();
        }
    }

    public Vector3 GetRespawnPoint()
    {
        if (LastCheckpoint == null)
        {
            return _defaultRespawnPoint;
        }
        
        // _numFails is incremented in Respawn before this runs, so the third respawn since the
        // last checkpoint advances. ReportCheckpointReached replaces LastCheckpoint and resets
        // _numFails, so the position returned is the new checkpoint's, and a finish-line
        // checkpoint ends the activity.
        if (_numFails >= NumFailsBeforeSkip)
        {
            BallMazeConnectorCheckpoint nextCheckpointInLine = _worldManager.GetNextCheckpoint(LastCheckpoint);

            if (nextCheckpointInLine != null)
            {
                ReportCheckpointReached(nextCheckpointInLine, false);
            }
        }

        // Respawns 2 units above the checkpoint's origin.
        return LastCheckpoint.transform.position + Vector3.up * RespawnHeight;
    }
}

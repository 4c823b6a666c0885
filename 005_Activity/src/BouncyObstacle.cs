/*
 * Scales a serialized bounciness by difficulty. Bounciness reads 0 until SetDifficulty has run.
 */
using System;
using Activity.BallMaze;
using UnityEngine;

public class BouncyObstacle : Obstacle
{
    [SerializeField] private float _bounciness = 1f;
    private const float MinBouncinessMultiplier = 0.5f;
    private const float MaxBouncinessMultiplier = 1f;
    
    public float Bounciness => _adjustedBounciness;
    private float _adjustedBounciness;

    public Action OnBounce;

    public override void SetDifficulty(float difficultyRatio)
    {
        // Mathf.Lerp clamps the ratio to [0, 1]. So a bounciness of 2 becomes 1.5 at ratio 0.5,
        // and 2 for any ratio of 1 or more.
        _adjustedBounciness = _bounciness * Mathf.Lerp(MinBouncinessMultiplier, MaxBouncinessMultiplier, difficultyRatio);
    }
}

/*
 * Base class for obstacles that act directly on the ball through TerrainEffect.
 */
using Activity.BallMaze;
using UnityEngine;

public abstract class BallReactTerrain : Obstacle
{
    public abstract void TerrainEffect(BallMazeSphere ball);
}

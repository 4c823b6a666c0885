/*
 * Marker component: BallMazeRespawner respawns the ball on contact with any collider under an
 * object that has it.
 */
using Activity.BallMaze;
using UnityEngine;

public class KillPlane : MonoBehaviour
{
    
}

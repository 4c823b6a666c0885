/*
 * Builds a maze path at runtime from a difficulty ratio and keeps the start and end path creators
 * that mark its endpoints. InitialActivation runs at most once per instance and starts a coroutine
 * that works through the children in stages, mostly yielding a frame between items. The stages
 * enable each CurvyGenerator, spawn each advanced section and set its obstacles' difficulty, and
 * run wall removal on each wall manager in turn. They then generate checkpoints on each path
 * creator and hand every child checkpoint to the scene's world block manager. SetStartPath and
 * SetEndPath are edit-time wiring called by BallMazePathCreator.
 */
using System.Collections;
using Activity.BallMaze;
using FluffyUnderware.Curvy.Generator;
using UnityEngine;

public class BallMazePath : MonoBehaviour
{
    [SerializeField] private BallMazePathCreator _startPath;
    [SerializeField] private BallMazePathCreator _endPath;

    public BallMazePathCreator StartPath => _startPath;
    public BallMazePathCreator EndPath => _endPath;

    /// <summary>
    /// Set before the coroutine starts, so later calls to InitialActivation, including those made
    /// through SetDifficulty, never start a second build.
    /// </summary>
    private bool _activated;

    public void InitialActivation(float difficultyRatio)
    {
        if (_activated)
        {
            return;
        }

        // A negative ratio returns without setting _activated, so a later call with a valid ratio
        // can still activate the path.
        if (difficultyRatio < 0)
        {
            return;
        }
        
        _activated = true;
        StartCoroutine(ActivateCoroutine(difficultyRatio));
    }

    private IEnumerator ActivateCoroutine(float difficultyRatio)
    {
        CurvyGenerator[] pathsInChildren = GetComponentsInChildren<CurvyGenerator>();
        foreach (CurvyGenerator pathRoadGenerator in pathsInChildren)
        {
            pathRoadGenerator.enabled = true;
            // Enables one generator per frame instead of all at once.
            yield return null;
        }
        
        BallMazeAdvancedSectionSpawner[] advancedSpawnersInChildren = GetComponentsInChildren<BallMazeAdvancedSectionSpawner>();
        foreach (BallMazeAdvancedSectionSpawner advancedSectionSpawner in advancedSpawnersInChildren)
        {
            advancedSectionSpawner.SpawnSection(difficultyRatio);
            
            Obstacle[] obstacles = advancedSectionSpawner.GetComponentsInChildren<Obstacle>();
            foreach (Obstacle obstacle in obstacles)
            {
                obstacle.SetDifficulty(difficultyRatio);
            }

            yield return null;
        }

        float removalIterator = BallMazeWallManager.GetRemovalIterator(difficultyRatio);
        // Picks a random offset in [0, removalIterator) when the iterator is positive, otherwise
        // 0. Each wall manager returns its ending offset through the out parameter, and that
        // becomes the next manager's start, so the removal pattern carries on across managers in
        // child order.
        float iteratorStart = (removalIterator > 0) ? Random.Range(0,removalIterator) : 0;
        foreach (BallMazeWallManager wallManager in GetComponentsInChildren<BallMazeWallManager>())
        {
            wallManager.RemoveWallsIterator(difficultyRatio, removalIterator, iteratorStart, out iteratorStart);
            // Waits until this manager reports setup done before starting the next one.
            while (!wallManager.FinishedSetup)
            {
                yield return null;
            }
        }
        
        BallMazeSpawnDatabase checkpointGen = FindAnyObjectByType<BallMazeSpawnDatabase>();
        BallMazePathCreator[] creators = GetComponentsInChildren<BallMazePathCreator>();
        foreach (BallMazePathCreator creator in creators)
        {
            checkpointGen.GenerateCheckpointsOnPath(creator, difficultyRatio);
            yield return null;
        }

        BallMazeConnectorCheckpoint[] checkpoints = GetComponentsInChildren<BallMazeConnectorCheckpoint>();
        // Collected only after the spawn database has processed every path creator, and the lookup
        // is scoped to this path's children.
        FindAnyObjectByType<BallMazeWorldBlockManager>().AddCheckpointsToList(checkpoints);
    }
    
    public void SetDifficulty(float difficultyRatio)
    {
        Obstacle[] childObstacles = GetComponentsInChildren<Obstacle>();
        foreach (Obstacle childObstacle in childObstacles)
        {
            childObstacle.SetDifficulty(difficultyRatio);
        }
        
        // Obstacles get the ratio here at once. InitialActivation then returns early if the path
        // is already activated or the ratio is negative.
        InitialActivation(difficultyRatio);
    }
    
    public void SetStartPath(BallMazePathCreator startPath)
    {
        _startPath = startPath;
    }

    public float GetMaxSplineZ()
    {
        // The spline limit is 300 units ahead of this object's world z. BallMazePathCreator clamps
        // new points to this value and treats reaching it as the path's end.
        return transform.position.z + 300f;
    }

    public void SetEndPath(BallMazePathCreator endPath)
    {
        // Works in edit mode only, and the first creator to reach the limit keeps the end path
        // slot.
        if (Application.isPlaying)
        {
            return;
        }

        if (_endPath != null)
        {
            return;
        }
        
        _endPath = endPath;
        var endPoint = _endPath.GetSplineLastPoint();

        if (endPoint == null)
        {
            return;
        }

        var newPos = endPoint.transform.position;
        // Flattens the end point onto y = 0 while keeping its x and z.
        newPos.y = 0f;
        endPoint.transform.position = newPos;
    }
    
    public Vector3 GetStartPosition()
    {
        var point = _startPath.GetSplineFirstPoint();
        // Falls back to Vector3.zero when the start spline has no points. _startPath itself must
        // be assigned because it is dereferenced.
        return (point != null) ? point.transform.position : Vector3.zero;
    }
    
    public Vector3 GetEndPosition()
    {
        var point = _endPath.GetSplineLastPoint();
        return (point != null) ? point.transform.position : Vector3.zero;
    }
}

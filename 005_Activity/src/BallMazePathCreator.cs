/*
 * Edit-time helper that builds a CurvySpline path out of straight steps of BaseSectionLength units
 * and connects it to the path mesh generator. Prepare creates the spline if it is missing and pins
 * a first point at the local origin with a fixed forward handle. It adds one forward section when
 * there is only one point and assigns the spline to InputSplinePath modules, returning every
 * object it changed. CreateSplineInDirection appends a point offset from the last one, and
 * CheckForNewEndPath clamps that point to the parent BallMazePath's z limit and registers this
 * creator as the end path. While the game is playing, Prepare and CreateSplineInDirection return
 * without making changes.
 */
using System.Collections.Generic;
using System.Linq;
using Activity.BallMaze;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using JetBrains.Annotations;
using UnityEngine;

public class BallMazePathCreator : MonoBehaviour
{
    public enum PathDirection
    {
        Forward,
        Left,
        Right,
        ForwardLeft,
        ForwardRight
    }

    /// <summary>
    /// BaseSectionLength is the size of one step per axis and also sets the handle length of 5 at
    /// the path's start and end.
    /// </summary>
    public const float BaseSectionLength = 10f;
    public const float BaseSectionWidth = 7f;

    /// <summary>
    /// Within this class it only scales the gizmo preview line.
    /// </summary>
    [Range(1,3)] public int SectionLength = 1;
    public BallMazeAdvancedSection.Size AdvancedSectionSizeToCreate = BallMazeAdvancedSection.Size.Small;

    /// <summary>
    /// Hidden in the inspector because Prepare creates and assigns it.
    /// </summary>
    [SerializeField, HideInInspector] private CurvySpline _spline;
    
    public PathDirection PathDirectionToCreate;

    public CurvySpline Spline => _spline;

    [SerializeField] public CurvyGenerator PathMeshGenerator;

    /// <summary>
    /// Cached by Prepare. Until Prepare has run it is null and CheckForNewEndPath does nothing.
    /// </summary>
    BallMazePath _pathParent;

    private void OnDrawGizmos()
    {
        var lastSegment = GetSplineLastPoint();
        if (lastSegment == null)
        {
            return;
        }

        var direction = GetPathDirection(PathDirectionToCreate);
        var pos = lastSegment.transform.position;
        
        Gizmos.color = new Color(1f, 0f, 1f, 1f);
        // Previews the next step from the last point. For example, ForwardLeft with SectionLength
        // 2 draws to an offset of (-20, 0, 20).
        Gizmos.DrawLine(pos, pos + (direction * SectionLength));
    }

    /// <summary>
    /// The same object can be added more than once, for example the spline object for each step
    /// that changed it.
    /// </summary>
    public void Prepare(out List<GameObject> preparedItems)
    {
        preparedItems = new List<GameObject>();
        if (Application.isPlaying)
        {
            return;
        }

        _pathParent = GetComponentInParent<BallMazePath>();

        // First spline segment magic
        if (_spline == null)
        {
            GameObject splineGameObject = new GameObject("Spline");
            splineGameObject.transform.parent = transform;
            splineGameObject.transform.localPosition = Vector3.zero;
            _spline = splineGameObject.AddComponent<CurvySpline>();
            preparedItems.Add(_spline.gameObject);
        }

        if (_spline.ControlPointCount == 0)
        {
            // The first control point sits at the spline object's origin.
            _spline.Add(new[] { Vector3.zero });
            preparedItems.Add(_spline.gameObject);
        }

        var start = _spline.ControlPointsList[0];
        // Forces a manual out handle of 5 units along +z, so the path always leaves its start
        // heading straight forward.
        if (start.AutoHandles ||
            start.HandleOut != new Vector3(0f, 0f, BaseSectionLength / 2f))
        {
            start.AutoHandles = false;
            start.HandleOut = new Vector3(0f, 0f, BaseSectionLength / 2f);
            
            preparedItems.Add(start.gameObject);
        }

        if (_spline.ControlPointCount == 1)
        {
            // With only the start point, this appends a point at local (0, 0, 10).
            CreateSplineInDirection(PathDirection.Forward, 1);
            preparedItems.Add(_spline.gameObject);
        }

        // Spline mesh generator magic
        if (PathMeshGenerator == null)
        {
            return;
        }

        // Assumes the generator has an InputSplinePath child. That main input gets this spline
        // only when it has none.
        InputSplinePath splinePath = PathMeshGenerator.GetComponentInChildren<InputSplinePath>();
        
        if (splinePath.Spline == null)
        {
            splinePath.Spline = _spline;
            preparedItems.Add(splinePath.gameObject);
        }
        
        // Other InputSplinePath modules under this creator, excluding the main one.
        InputSplinePath[] paths = GetComponentsInChildren<InputSplinePath>()
                                  .Where(g => g != splinePath).ToArray();

        if (paths.Length == 0)
        {
            return;
        }

        // If every one already has a spline, none are touched. If any is missing, all of them are
        // overwritten with this spline.
        bool allPathsAreSetup = paths.All(g => g.Spline != null);

        if (allPathsAreSetup)
        {
            return;
        }
        
        
        foreach (InputSplinePath path in paths)
        {
            path.Spline = _spline;
            preparedItems.Add(path.gameObject);
        }
    }

    /// <summary>
    /// Diagonal steps move 10 units on both x and z, so they are longer than straight steps, about
    /// 14.1 units. Forward is also the fallback for any value not listed.
    /// </summary>
    public Vector3 GetPathDirection(PathDirection direction)
    {
        switch (direction)
        {
            case PathDirection.Left:
                return new Vector3(-BaseSectionLength, 0f, 0f);
            case PathDirection.Right:
                return new Vector3(BaseSectionLength, 0f, 0f);
            case PathDirection.ForwardLeft:
                return new Vector3(-BaseSectionLength, 0f, BaseSectionLength);
            case PathDirection.ForwardRight:
                return new Vector3(BaseSectionLength, 0f, BaseSectionLength);
            default:
                return new Vector3(0f, 0f, BaseSectionLength);
        }
    }

    public void CreateSplineInDirection(PathDirection direction, float sectionLength)
    {
        if (Application.isPlaying)
        {
            return;
        }

        Vector3 dir = GetPathDirection(direction);

        // Ignore the previous points and instead create from the last one
        CurvySplineSegment lastSegment = GetSplineLastPoint();

        if (lastSegment == null)
        {
            return;
        }

        // The new point is placed in local space from the last point's local position, while the
        // bounds check below uses the world position.
        Vector3 newPos = lastSegment.transform.localPosition + (dir * sectionLength);

        // newPos is passed by reference because its z may be pulled back to the terrain limit.
        CheckForNewEndPath((lastSegment.transform.position + (dir * sectionLength)), ref newPos);
        
        _spline.Add(new [] { newPos });
    }

    void CheckForNewEndPath(Vector3 worldSpacePos, ref Vector3 localPos)
    {
        if (_pathParent == null)
        {
            return;
        }

        float splineMaxZ = _pathParent.GetMaxSplineZ();
        // An exact hit on the limit only marks the end path and leaves the point where it is.
        if (Mathf.Approximately(worldSpacePos.z, splineMaxZ))
        {
            _pathParent.SetEndPath(this);
        }
        else if (worldSpacePos.z > splineMaxZ)
        {
            Debug.LogWarning("Can't create the spline point because it would go beyond the bounds of the terrain!");

            // Fix local position so that we don't go past the end of the terrain
            float overflow = worldSpacePos.z - splineMaxZ;
            localPos.z -= overflow;
            _pathParent.SetEndPath(this);
        }
    }

    [CanBeNull]
    public CurvySplineSegment GetSplineLastPoint()
    {
        if (_spline == null)
        {
            return null;
        }

        if (_spline.ControlPointCount == 0)
        {
            return null;
        }

        return _spline.ControlPointsList[_spline.ControlPointCount - 1];
    }
    
    [CanBeNull]
    public CurvySplineSegment GetSplineFirstPoint()
    {
        if (_spline == null)
        {
            return null;
        }

        if (_spline.ControlPointCount == 0)
        {
            return null;
        }

        return _spline.ControlPointsList[0];
    }
    
    /// <summary>
    /// Mirrors the start handle: the last point gets a manual in handle 5 units back along -z, so
    /// the path arrives straight along z.
    /// </summary>
    public void EndPath()
    {
        CurvySplineSegment segment = GetSplineLastPoint();

        if (segment == null)
        {
            return;
        }
        
        segment.AutoHandles = false;
        segment.HandleIn = new Vector3(0f, 0f, -BaseSectionLength / 2f);
    }
}

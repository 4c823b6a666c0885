/*
 * Keeps a two-point line stretched between the start and end transforms, in the editor as well,
 * updating in LateUpdate after other movement; if either transform is unset, the line is left as
 * it is.
 */
using General;
using General.Attributes;
using UnityEngine;

namespace Activity.General
{
[RequireComponent(typeof(LineRenderer))]
[ExecuteInEditMode]
public class LineRendererConnector : ValvotixMonoBehaviour 
{
    [Header("Set transforms to automatically update the line in world-space")]
    [SerializeField] private Transform _start;
    [SerializeField] private Transform _end;

    [GetComponent] private LineRenderer _lineRenderer;

    private void LateUpdate()
    {
        if (_start != null && _end != null)
        {
            _lineRenderer.SetPosition(0, _start.position);
            _lineRenderer.SetPosition(1, _end.position);
        }
    }
}
}

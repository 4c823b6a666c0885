using General;
using General.Attributes;
using UnityEngine;

namespace Activity.RockClimb
{
    /// <summary>
    /// Alter the tiling scale offset of a Line Renderer based on the distance between
    /// the start point and end point of the line.
    /// </summary>
    public class LineTiler : ValvotixMonoBehaviour
    {
        [SerializeField] private float _tilingScalePerDistance = 1;
        [GetComponent]
        private LineRenderer _lineRenderer;

        /// <summary>
        /// Runs in LateUpdate so the tiling uses the line's positions after this frame's updates
        /// have moved them.
        /// </summary>
        private void LateUpdate()
        {
            // Set the texture tiling of the first (only) material of the line renderer according
            // to the distance between the start and end point of the line
            float distance = (_lineRenderer.GetPosition(0) - _lineRenderer.GetPosition(1)).magnitude;
            // Reading the material property makes a per-renderer instance, so the tiling doesn't
            // affect other lines. With a scale of 1, a line 4 units long tiles 4 times.
            _lineRenderer.material.mainTextureScale = new Vector2(
                distance * _tilingScalePerDistance,
                1);
        }
    }
}

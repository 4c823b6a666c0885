using General.Attributes;
using UnityEngine;

/// <summary>
/// Sets the floor texture tiling on start from the floor's size (TextureScale tiles per world unit).
/// Attach to the BallMaze_PUZZLE_FLOOR (or any object with the floor Renderer).
/// </summary>
public class BallMazeFloorTextureScaler : General.ValvotixMonoBehaviour
{
    [GetComponent]
    private Renderer _floorRenderer;

    // Tiles per world unit of floor size
    private const float TextureScale = 0.15f;

    protected override void Start()
    {
        base.Start();

        // Reading .material makes a per-renderer copy, so other renderers keep the shared
        // material.
        var material = _floorRenderer.material; // instanced, won't affect other renderers
        // World-space bounds, so the floor's scale and rotation are included; e.g. a 20 by 10
        // floor gives tiling (3, 1.5).
        var size = _floorRenderer.bounds.size;

        // x = span along X axis, z = span along Z axis (floor plane)
        material.mainTextureScale = new Vector2(size.x, size.z) * TextureScale;
        _floorRenderer.material = material;
    }
}

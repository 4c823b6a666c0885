/*
 * Turns child terrains on and off each frame by their horizontal distance from the first active
 * camera among those found in Awake. A terrain stays enabled while its center lies within 1.3
 * times the first terrain's width of that camera.
 */
using UnityEngine;
using System.Linq;

public class TerrainVisibilityController : MonoBehaviour
{
    private Terrain[] _terrains;
    private Camera[] _cameras;
    
    private float _terrainWidth;
    private const float CutoffFactor = 1.3f;

    private void Awake()
    {
        _terrains = GetComponentsInChildren<Terrain>(true);
        _cameras = FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        if (_terrains.Length != 0)
        {
            // Every terrain is treated as having the first terrain's width, on both x and z.
            _terrainWidth = _terrains[0].terrainData.size.x;
        }
    }

    private Camera ActiveCamera => _cameras.FirstOrDefault(c => c.isActiveAndEnabled);

    private void LateUpdate()
    {
        UpdateTerrains();
    }

    private void UpdateTerrains()
    {
        var activeCamera = ActiveCamera;
        
        // Y is set to zero on the camera and on each terrain center, so only ground distance
        // counts; with a width of 1000 the cutoff is 1300.
        var playerPosition = new Vector3(activeCamera.transform.position.x, 0, activeCamera.transform.position.z);
        
        var cutoffDistance = _terrainWidth * CutoffFactor;

        foreach (var terrain in _terrains)
        {
            // Calculate the center of the terrain
            var terrainCenter = new Vector3(terrain.transform.position.x + _terrainWidth / 2,
                0,
                terrain.transform.position.z + _terrainWidth / 2);

            // Calculate the distance between the player and the terrain center
            var distanceToPlayer = Vector3.Distance(terrainCenter, playerPosition);

            // Enable or disable the terrain based on the cutoff distance
            terrain.enabled = distanceToPlayer < cutoffDistance;
        }
    }
}

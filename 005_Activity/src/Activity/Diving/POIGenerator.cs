/*
 * Spawns a set number of randomly chosen prefabs at random points on a terrain. Start first caches
 * the terrain's xz bounds, which are needed to clamp each point, and only then generates.
 */
using UnityEngine;
using General.Attributes;
namespace Activity.Diving {
public class POIGenerator : global::General.ValvotixMonoBehaviour {

	[SerializeField]
	private float _generationMaxDistance = 200f;
	[SerializeField]
	private Transform _generationCenter;
	[SerializeField]
	private int _amountToGenerate = 10;

	[SerializeField]
	private GameObject[] _pointsOfInterest;

	private Vector2 minTerrainBounds = Vector2.zero;
	private Vector2 maxTerrainBounds = Vector2.zero;

	[SerializeField]
	private Terrain terrain;

	protected override void Start() {
		base.Start();
		minTerrainBounds = new Vector2(terrain.transform.position.x, terrain.transform.position.z);
		maxTerrainBounds = new Vector2(terrain.transform.position.x + terrain.terrainData.size.x, terrain.transform.position.z + terrain.terrainData.size.z);
		Generate();
	}
	private void Generate() {
		for(int i = 0; i < _amountToGenerate; i++) {
			GeneratePointOfInterest();
		}
	}
	private GameObject GeneratePointOfInterest() {
		GameObject go = Instantiate(_pointsOfInterest[Random.Range(0, _pointsOfInterest.Length)]);
		go.transform.position = GetRandomPointOnTerrain();
		return go;
	}
	private Vector3 GetRandomPointOnTerrain() {
		Vector3 randPos;
		// The offsets span a square whose side equals the max distance, centred on the generation
		// center. With 200, each axis ranges from -100 to 100, and the value named offY is applied
		// to z.
		float offX = Random.Range(-_generationMaxDistance / 2f, _generationMaxDistance / 2f);
		float offY = Random.Range(-_generationMaxDistance / 2f, _generationMaxDistance / 2f);
		randPos = _generationCenter.position + new Vector3(offX, 0f, offY);
		randPos.y = 0f;
		randPos.x = Mathf.Clamp(randPos.x, minTerrainBounds.x, maxTerrainBounds.x);
		randPos.z = Mathf.Clamp(randPos.z, minTerrainBounds.y, maxTerrainBounds.y);
		
		// Height is sampled only after clamping, so the point lies within the terrain's footprint.
		randPos.y = terrain.SampleHeight(randPos);

		return randPos;
	}
}
}

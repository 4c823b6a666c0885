/*
 * A collectible that registers with the tracker on start. When a collider on a collector layer
 * touches it, it plays its particles, destroys itself and reports the collection with a random
 * fact.
 */
using UnityEngine;
using General.Extensions;
namespace Activity.Diving {
public class Treasure : global::General.ValvotixMonoBehaviour {

    [SerializeField]
    private ParticleSystem _collectParticles;

    [SerializeField]
    private LayerMask _collectorMask;

    protected override void Start() {
        base.Start();
        TreasureTracker.Instance.TrackTreasure(this);
    }
    private void OnTriggerEnter(Collider other) {
        if(_collectorMask.Contains(other.gameObject.layer)) {
            Collect();
        }
    }
    private void Collect() {
        // Unparenting keeps the particles alive after this object is destroyed; they are removed
        // ten seconds later.
        _collectParticles.transform.SetParent(null);
        _collectParticles.Play();
        Destroy(_collectParticles.gameObject, 10f);
        
        Destroy(gameObject);

        TreasureTracker.Instance.CollectTreasure(this, 7f, InterestingFacts.GetRandomFact());
    }
}
}

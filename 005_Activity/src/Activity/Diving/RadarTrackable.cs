/*
 * Registers its object with the radar instance on start and unregisters it on destroy, which
 * relies on that instance having been set.
 */
using UnityEngine;
using General.Attributes;
namespace Activity.Diving {
public class RadarTrackable : global::General.ValvotixMonoBehaviour {
    protected override void Start() {
        base.Start();
        Radar.Instance.AddTrackedObject(this);
    }
    private void OnDestroy() {
        Radar.Instance.RemoveTrackedObject(this);
    }
}
}

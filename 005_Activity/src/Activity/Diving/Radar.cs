/*
 * Draws a top-down radar in which each registered trackable gets a UI node placed by its position
 * relative to a center reference. A static instance, set in Awake, lets trackables add and remove
 * themselves. Each frame every node is repositioned, and then the whole radar is spun opposite to
 * the reference's yaw so that its forward stays up.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Activity.Diving {
public class Radar : MonoBehaviour
{
    [SerializeField]
    private RectTransform _radarRect;

    [SerializeField]
    private float _maxTrackingDistance = 100f;

    [SerializeField]
    private RadarNode _radarTrackerPrefab;

    [SerializeField]
    private Transform _centerReference;

    private readonly Dictionary<RadarTrackable, RadarNode> _trackedObjects = new Dictionary<RadarTrackable, RadarNode>();

    private static Radar _instance;
    public static Radar Instance { get { return _instance; } }

    private void Awake() {
        _instance = this; // Hack for simplicity to prevent lots of registering etc
    }

    private void Update() {
        TrackObjects();
        RotateCompass();
    }
    private void RotateCompass() {
        // HACK: We're rotating everything as we thought the 'center node' which trackers would be parented off 
        // Couldn't work, but as long as everything is parented to Radar it's all fine
        transform.rotation = Quaternion.Euler(0f, 0f, -_centerReference.rotation.eulerAngles.y);
    }

    public void AddTrackedObject(RadarTrackable trackable) {
        // Dictionary Add throws if the same trackable registers twice.
        _trackedObjects.Add(trackable, GenerateNewTracker());
    }
    private RadarNode GenerateNewTracker() {
        RadarNode trackableNode = Instantiate(_radarTrackerPrefab, _radarRect);
        trackableNode.transform.localPosition = Vector3.zero;
        trackableNode.transform.localRotation = Quaternion.identity;
        trackableNode.transform.localScale = Vector3.one;
        return trackableNode;
    }
    public void RemoveTrackedObject(RadarTrackable trackable) {
        if(_trackedObjects.TryGetValue(trackable, out RadarNode node) && node != null) {
            Destroy(node.gameObject);
            _trackedObjects.Remove(trackable);
        }
    }
    private void TrackObjects() {
        foreach(var obj in _trackedObjects) {
            // Converts the position to the reference's local space, then maps local x and z onto
            // the radar's x and y and drops the height.
            Vector3 posDif = _centerReference.InverseTransformPoint(obj.Key.transform.position);
            posDif.y = 0f;
            posDif.y = posDif.z;
            posDif.z = 0f;

            posDif = posDif / _maxTrackingDistance; // Normalize the position difference between -1 & 1 (assuming that tracked objects won't exceed max distance)
            Vector2 radarSize = new Vector2(_radarRect.rect.width / 2, _radarRect.rect.height / 2);
            posDif.x *= radarSize.x;
            posDif.y *= radarSize.y;

			float edgePadding = 140f;
            // Nodes beyond the circle shrunk by the padding are pulled to its edge and drawn as
            // arrows. A 400 by 400 rect gives a half-size of 200,200, so 80000 minus 19600 leaves
            // 60400, a radius of about 246.
            float rSizeSqr = radarSize.sqrMagnitude;
			rSizeSqr -= edgePadding * edgePadding;
            float posDifSqr = posDif.sqrMagnitude;
            if(posDifSqr > rSizeSqr) {
                posDif = posDif.normalized * Mathf.Sqrt(rSizeSqr);
            }
            // Uses the squared length saved before clamping, because after clamping the node sits
            // exactly on the edge.
            if(posDifSqr > rSizeSqr) {
                obj.Value.SetArrowMode(true);
            } else {
                obj.Value.SetArrowMode(false);
            }

            obj.Value.transform.localPosition = posDif;
        }
    }
}
}

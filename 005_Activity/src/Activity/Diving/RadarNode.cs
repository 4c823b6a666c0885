/*
 * Shows a marker as a dot or an arrow and turns it each frame to face away from the radar center.
 */
using UnityEngine;
using UnityEngine.UI;
using General.Attributes;
namespace Activity.Diving {
public class RadarNode : global::General.ValvotixMonoBehaviour {

    [SerializeField]
    private Image _nodeImg;

    [SerializeField]
    private Image _arrowImg;
    private bool _arrowMode;

    protected override void Awake() {
        base.Awake();
        SetArrowMode(false);
    }

    public void SetArrowMode(bool state) {
        if(state) {
            _arrowImg.enabled = true;
            _nodeImg.enabled = false;
        } else {
            _arrowImg.enabled = false;
            _nodeImg.enabled = true;
        }
        _arrowMode = state;
    }
    private void Update() {
        // Atan2 gives the angle from the x axis; subtracting 90 degrees turns the image's up side
        // outward.
        transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(transform.localPosition.y, transform.localPosition.x) * Mathf.Rad2Deg - 90f);
    }
}
}

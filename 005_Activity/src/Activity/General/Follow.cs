/*
 * Each frame, moves this object toward its target's position plus the offset it had from the
 * target at Awake, per axis as set by the follow and offset flags, and can turn it to face the
 * target. Both movement and turning run on unscaled time, so they continue while the game's time
 * scale is zero.
 */
using UnityEngine;

namespace Activity.General
{
public class Follow : MonoBehaviour
{
    public Transform FollowTarget;
    public bool LookAtPlayer;

    [SerializeField] private bool _followX = true;
    [SerializeField] private bool _followY = true;
    [SerializeField] private bool _followZ = true;

    [SerializeField] private bool _offsetX = true;
    [SerializeField] private bool _offsetY = true;
    [SerializeField] private bool _offsetZ = true;

    [SerializeField] private float _lerpSpeed = 7;

    private Vector3 _offset;

    private void Awake()
    {
        _offset = transform.position - FollowTarget.transform.position;
    }

    // Update is called once per frame
    private void Update()
    {
        // An axis keeps its Awake offset only when its follow flag and its offset flag are both
        // set; otherwise the offset on that axis is zero.
        var offset = _offset;
        offset.x = _offsetX && _followX ? offset.x : 0;
        offset.y = _offsetY && _followY ? offset.y : 0;
        offset.z = _offsetZ && _followZ ? offset.z : 0;

        var newPos = FollowTarget.transform.position;
        // Unfollowed axes keep this object's own position, and no offset is added to them.
        newPos.x = _followX ? newPos.x : transform.position.x;
        newPos.y = _followY ? newPos.y : transform.position.y;
        newPos.z = _followZ ? newPos.z : transform.position.z;

        newPos += offset;

        // A lerp speed of zero snaps to the goal; otherwise each frame closes a fraction of the
        // gap, e.g. speed 7 at 60 fps covers about 12% of it.
        if (Mathf.Approximately(_lerpSpeed, 0))
        {
            transform.position = newPos;
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, newPos, Time.unscaledDeltaTime * _lerpSpeed);
        }

        if (LookAtPlayer)
        {
            // Turning reuses _lerpSpeed as its slerp factor, so with a speed of zero the rotation
            // stays as it is.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(FollowTarget.transform.position - transform.position, Vector3.up), Time.unscaledDeltaTime * _lerpSpeed);
        }
    }
}
}

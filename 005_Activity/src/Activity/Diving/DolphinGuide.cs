/*
 * Moves a guide along a spline path while the diver is inside its follow trigger, and turns it
 * toward the diver otherwise. The trigger callbacks set the guiding flag. Update reads that flag
 * each frame to advance a distance counter along the path, place the transform and smooth the
 * visual's rotation. When the sampled path position reaches the end, the arrived flag latches and
 * the arrival event fires once. After that, entering the trigger no longer resumes guiding.
 */
using System;
using Cinemachine;
using UnityEngine;
using General.Attributes;
namespace Activity.Diving {
public class DolphinGuide : global::General.ValvotixMonoBehaviour {

	[SerializeField]
	private float _moveSpeed = 6f;
	[SerializeField]
	private float _speedVariability = 2f;
	[SerializeField]
	private float _dolphinLerpRotateSmoothing = 5f;
	[SerializeField]
	private float _timeTillNotifyToFollow = 4f;

	[SerializeField]
	private CinemachineSmoothPath _dolphinPath;
	[SerializeField]
	private Transform _dolphinVisual;

	[SerializeField]
	private SphereCollider _followTrigger;

	[FindInScene]
	private DiverController _diver;

	public Action DolphinArrivedEvent = () => {};

	[SerializeField]
	private Sprite _dolphinIcon;

	[GetComponent(Mode = GetComponentMode.IncludeChildren)]
	private Animator _animator;

	private bool _guidePlayer;
	private float _timePlayerExited;
	private bool _arrived;
	private float _travelDistance;

	protected override void Awake() {
		base.Awake();
        // Pins the path's first waypoint to the dolphin's placed position, converted into the
        // path's local space, so guiding starts from where it stands.
        _dolphinPath.m_Waypoints[0].position = _dolphinPath.transform.InverseTransformPoint(transform.position);
	}

	protected override void Start() {
		base.Start();

		Activity.General.ScreenSpaceTracker.TrackNotification(_dolphinIcon, transform, 0f);
	}

	private void OnTriggerEnter(Collider c) {
		if(c.gameObject.GetComponentInParent<DiverController>() != null && !_arrived) {
			_guidePlayer = true;
		}
	}
	private void OnTriggerExit(Collider c) {
		if(c.gameObject.GetComponentInParent<DiverController>() != null) {
			_guidePlayer = false;
			_timePlayerExited = Time.time;
		}
	}

	private void Update() {
        Quaternion tRot;
		if(_guidePlayer && !_arrived) {
            float ms = _moveSpeed;
            Vector3 diverDir = transform.position - _diver.transform.position;
            diverDir.y = 0f;
            float hDist = diverDir.magnitude;
            // Distance is scaled by half the trigger's x world scale. With a scale of 20, a diver
            // 5 units away gives 0.5, and with variability 2 the offset is Lerp(-2, 2, 0.5) = 0. A
            // diver at 0 units gives +2, so a closer diver makes the dolphin faster.
            float distNormalized = hDist / (_followTrigger.transform.lossyScale.x / 2f);
            float s = Mathf.Lerp(-_speedVariability, _speedVariability, 1f - Mathf.Clamp(distNormalized, 0f, 1f));
            ms += s;

            float evalPos = _travelDistance / _dolphinPath.PathLength * _dolphinPath.MaxPos;
			Vector3 targetPos = _dolphinPath.EvaluatePosition(evalPos);
            Debug.DrawLine(transform.position, targetPos, Color.red);
			_travelDistance += Time.deltaTime * ms;

			tRot = _dolphinPath.EvaluateOrientation(evalPos);
			
			transform.position = targetPos;
			
			if(evalPos >= _dolphinPath.MaxPos) {
				_arrived = true;
				DolphinArrivedEvent();
			}
		} else {					
			if(Time.time - _timePlayerExited > _timeTillNotifyToFollow) {
				_timePlayerExited = Time.time;
			}
			tRot = Quaternion.LookRotation(_diver.transform.position - _dolphinVisual.transform.position, Vector3.up);
		}

		_dolphinVisual.transform.rotation = Quaternion.Slerp(_dolphinVisual.rotation, tRot, Time.deltaTime * _dolphinLerpRotateSmoothing);


		_animator.SetFloat("Forward", Mathf.Clamp(_moveSpeed * ((_guidePlayer && !_arrived) ? 1f : 0f), 0f, 1f));
	}
}
}

/*
 * Drives an underwater scooter from outside input. Rotation tilts and turns the scooter transform.
 * Forward movement goes through a NavMeshAgent when one is found, and otherwise through a
 * rigidbody force with a speed cap. Each frame the body is kept at least a set height above the
 * terrain, and IsClamped reports when that happened. In physics steps the body can also be pushed
 * up near the terrain.
 */
using UnityEngine;
using UnityEngine.AI;
using General.Attributes;
namespace Activity.Diving {
[RequireComponent(typeof(Rigidbody))]
public class SeaScooterController : global::General.ValvotixMonoBehaviour {
	[SerializeField]
	private float _maxRotationHorizontal = 45f;
	[SerializeField]
	private float _maxRotationVertical = 80f;
	[SerializeField]
	private float _maxRotationRoll = 50f;

	[SerializeField]
	private float _maxSpeed = 3f;
	[SerializeField]
	private float _heightAboveTerrain = 1f;

	[SerializeField]
	private float _bouyantForce = 10f;
	[SerializeField]
	private float _bouyantHeight = 5f;

	[SerializeField]
	private bool _clampToTerrain;
	[SerializeField]
	private bool _enableBuoyancy;

	[SerializeField]
	private Transform _scooter;

	[SerializeField]
	private Terrain _terrain;

	[GetComponent]
	private NavMeshAgent _navAgent;

	private bool _isClamped;

	private Animator _scooterAnimator;
	private Rigidbody _rigid;
	private float _originalMaxSpeed;

    public bool IsClamped => _isClamped;
	public bool ClampToTerrain { get { return _clampToTerrain; } set { _clampToTerrain = value; } }
	public bool EnableBuoyancy { get { return _enableBuoyancy; } set { _enableBuoyancy = value; } }

    protected override void Awake() {
		base.Awake();
		_originalMaxSpeed = _maxSpeed;
		_rigid = GetComponent<Rigidbody>();
		_scooterAnimator = _scooter.GetComponentInChildren<Animator>();
	}
	public void MoveForward(float speedMod) {
		if(_navAgent != null) {
			_navAgent.Move(_scooter.transform.forward * _maxSpeed * Time.deltaTime * speedMod);
			return;
		}
		_rigid.AddForce(_scooter.transform.forward * _maxSpeed * speedMod);
		// Caps speed by comparing squared values. With a max speed of 3, any velocity whose
		// squared length exceeds 9 is rescaled to length 3.
		if(_rigid.linearVelocity.sqrMagnitude > _maxSpeed * _maxSpeed) {
			_rigid.linearVelocity = _rigid.linearVelocity.normalized * _maxSpeed;
		}
	}
	public void IncreaseMaxSpeed(float amount, float percent) {
		// Always rebuilds from the speed captured in Awake, so repeated calls don't stack. Amount
		// 2 at percent 0.5 on a base of 3 gives 4.
		_maxSpeed = _originalMaxSpeed + (amount * percent);
	}
	private void Update() {
        // Divided by the original speed, so the animation value reads above 1 while boosted.
        float speedCalc = _rigid.linearVelocity.magnitude / _originalMaxSpeed;
		if(_navAgent != null){
			speedCalc = _navAgent.velocity.magnitude / _originalMaxSpeed;
		}
        _scooterAnimator.SetFloat("TurbineSpeed", speedCalc);

		float terrainY = _terrain.SampleHeight(_scooter.transform.position);
		float currentY = transform.position.y;
		// Snaps to the clearance height either when clamping is forced or when the body has sunk
		// below that height.
		if(ClampToTerrain || currentY < terrainY + _heightAboveTerrain) {
			Vector3 p = _scooter.transform.position;
			p.y = terrainY + _heightAboveTerrain;
			_rigid.MovePosition(p);
			_isClamped = true;
		} else {
			_isClamped = false;
		}
	}
	private void FixedUpdate() {
		// Force is applied once per physics step while below the band.
		if(EnableBuoyancy && transform.position.y < _terrain.SampleHeight(_scooter.transform.position) + _bouyantHeight) {
			_rigid.AddForce(Vector3.up * _bouyantForce);
		}
	}
	public void Rotate(float amountHorizontal, float amountVertical) {
		amountHorizontal = Mathf.Clamp(amountHorizontal, -1f, 1f);
		amountVertical = Mathf.Clamp(amountVertical, -1f, 1f);
		// Pitch is set outright from input, while yaw accumulates at up to the horizontal max in
		// degrees per second. Roll is then added in local space as a lean into the turn.
		Quaternion targetRot = Quaternion.Euler(amountVertical * _maxRotationVertical, _scooter.localRotation.eulerAngles.y + (amountHorizontal * _maxRotationHorizontal * Time.deltaTime), 0f);
		_scooter.localRotation = targetRot;
		_scooter.Rotate(new Vector3(0f, 0f, -amountHorizontal * _maxRotationRoll), Space.Self);
	}
}
}

/*
 * Chains hoops in a tutorial. Each hoop's collider is enabled only while the hoop is active. When
 * the diver passes an active hoop, it completes once, shrinks away and disables itself, fires its
 * event and activates the next hoop.
 */
using UnityEngine;
using DG.Tweening;
using General.Attributes;
namespace Activity.Diving {
public class TutorialHoop : global::General.ValvotixMonoBehaviour {

	[SerializeField]
	private bool _activeHoop;

	[SerializeField]
	private Color _activeColor = Color.yellow;
	[SerializeField]
	private Color _inActiveColor = Color.white;

	[SerializeField]
	private TutorialHoop _nextHoop;

	[SerializeField]
	private MeshRenderer _meshRenderer;
	[SerializeField]
	private BoxCollider _hoopCollider;

	private bool _hoopCompleted;

	public System.Action<TutorialHoop> HoopCompletedEvent = (x) => {};

	protected override void Awake() {
		base.Awake();
		SetHoopActiveState(_activeHoop);
	}

	private void OnTriggerEnter(Collider c) {
		if(c.GetComponentInParent<DiverController>() && !_hoopCompleted) {
			_hoopCompleted = true;
			SetHoopActiveState(false);
			transform.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InQuint).OnComplete(() => {
				gameObject.SetActive(false);
			});
			HoopCompletedEvent(this);
			if(_nextHoop != null) {
				_nextHoop.SetHoopActiveState(true);
			}
		}
	}

	public void SetHoopActiveState(bool state) {
		if(state) {
			// Disabling the collider on inactive hoops means they cannot be triggered until the
			// previous hoop activates them.
			_meshRenderer.material.color = _activeColor;
			_hoopCollider.enabled = true;
		} else {
			_meshRenderer.material.color = _inActiveColor;
			_hoopCollider.enabled = false;
		}
		_activeHoop = state;
	}
}
}

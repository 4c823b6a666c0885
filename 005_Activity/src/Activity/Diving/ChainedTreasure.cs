/*
 * On start, lifts the assigned chest straight up in its parent's local space to a random height
 * between the minimum and maximum settings.
 */
using UnityEngine;
using General.Attributes;
namespace Activity.Diving {
public class ChainedTreasure : global::General.ValvotixMonoBehaviour {

	[SerializeField]
	private float _minHeight = 2f;
	[SerializeField]
	private float _maxHeight = 6f;
	[SerializeField]
	private Transform _treasureChest;


	protected override void Start() {
		base.Start();
		_treasureChest.transform.localPosition = Vector3.up * Mathf.Lerp(_minHeight, _maxHeight, Random.value);
	}
}
}

/*
 * Detaches the beam and stretches its z scale from the former parent's height up to a fixed
 * ceiling. A parent at y 40 with a ceiling of 100 gives a scale of 60.
 */
using UnityEngine;
using General.Attributes;
namespace Activity.Diving {
public class LightBeam : global::General.ValvotixMonoBehaviour {

	[SerializeField]
	private float _ceilingHeight = 100f;

	protected override void Start() {
		base.Start();
		Transform p = transform.parent;
		transform.parent = null;
		Vector3 targetPos = transform.position;
		targetPos.y = _ceilingHeight;
		Vector3 targetScale = transform.localScale;
		targetScale.z = _ceilingHeight - p.transform.position.y;
		transform.position = targetPos;
		transform.localScale = targetScale;
	}
}
}

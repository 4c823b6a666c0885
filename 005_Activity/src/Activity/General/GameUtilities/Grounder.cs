/*
 * Snaps this object onto the ground found by a downward raycast against a layer mask. The ray is
 * cast under a reference point, or under the object itself if no point is set, and this runs every
 * frame or only when Ground is called.
 */
using General;
using UnityEngine;

namespace Activity.General.GameUtilities
{
	public class Grounder : ValvotixMonoBehaviour
	{
		[SerializeField] private Transform _RefPoint;
		[SerializeField] private LayerMask _groundMask;
		[SerializeField] private float _groundOffset = 0.5f;
		[SerializeField] private bool _groundOnUpdate;


		private void Update()
		{
			if (_groundOnUpdate)
			{
				Ground();
			}
		}
		

		public void Ground()
		{
			Vector3 position = _RefPoint != null ? _RefPoint.position : transform.position;
			position = GetGroundedPoint(position);
			transform.position = position;
		}
		
		public Vector3 GetGroundedPoint(Vector3 point)
		{
			// The ray starts 50 units above the point and reaches 500, and a hit also tilts the
			// object's up axis to the surface normal; a miss returns the point unchanged.
			if (Physics.Raycast(point + Vector3.up * 50, Vector3.down, out RaycastHit hit, 500, _groundMask))
			{
				point = hit.point + hit.normal * _groundOffset;
				transform.up = hit.normal;
			}

			return point;
		}
	}
}

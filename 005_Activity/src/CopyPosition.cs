/*
 * Follows a target's position plus a world offset each LateUpdate, either snapping to it or easing
 * toward it.
 */
using UnityEngine;

public class CopyPosition : MonoBehaviour
{
	public Transform copyTarget;
	public Vector3 displacement = Vector3.zero;
	public float Smoothing;

	private void LateUpdate()
	{
		var target = copyTarget.position + displacement;

		if (Smoothing > 0)
		{
			// Smoothing 10 at 60 fps moves a sixth of the remaining gap per frame.
			transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * Smoothing);
		}
		else
		{
			//set it to match the target position
			transform.position = target;
		}
	}
}

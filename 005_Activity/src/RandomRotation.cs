/*
 * Sets a random rotation at Start, with each Euler axis drawn independently between its minimum
 * and maximum, in local or world space.
 */
using UnityEngine;

public class RandomRotation : MonoBehaviour
{
	[SerializeField] Vector3 _minimumRot = new Vector3(0, 0, 0);
	[SerializeField] Vector3 _maximumRot = new Vector3(0, 0, 0);
	[SerializeField] bool _localRotation = true;

	void Start()
	{
		// With y ranging from 0 to 360 and a random value of 0.25, y is 90.
		Vector3 randRot = new Vector3(Mathf.Lerp(_minimumRot.x, _maximumRot.x, Random.value),
			Mathf.Lerp(_minimumRot.y, _maximumRot.y, Random.value),
			Mathf.Lerp(_minimumRot.z, _maximumRot.z, Random.value));
		if(_localRotation)
		transform.localRotation = Quaternion.Euler(randRot);
		else
			transform.rotation = Quaternion.Euler(randRot);
	}
}

using UnityEngine;

/// <summary>
/// Copies the chosen Euler axes of the parent's rotation and sets the others to 0. Smoothing above
/// 0 slerps toward that target.
/// </summary>
public class CopyRotation : MonoBehaviour
{
	public Transform parent;
	public float Smoothing;
	public bool CopyX = true;
	public bool CopyY = true;
	public bool CopyZ = true;
	
	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	private void LateUpdate()
	{
		// Axes are read from Euler angles, so masking axes can give unexpected results near gimbal
		// angles.
		var target = Quaternion.Euler(CopyX? parent.transform.rotation.eulerAngles.x:0f,
			CopyY? parent.transform.rotation.eulerAngles.y:0f,
			CopyZ? parent.transform.rotation.eulerAngles.z:0f);
		
		if (Smoothing > 0)
		{
			transform.rotation = Quaternion.Slerp(transform.rotation, target, Time.deltaTime * Smoothing);
		}
		else
		{
			//set it to match the target rotation
			transform.rotation = target;
		}
	}
}

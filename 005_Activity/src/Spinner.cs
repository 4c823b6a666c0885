/*
 * Spins its transform around the Z axis by a fixed angle each frame.
 */
using UnityEngine;

public class Spinner : MonoBehaviour
{
	Transform m_Transform;

	void Start()
	{
		m_Transform = gameObject.transform;
	}

	void Update()
	{
		// The 25-degree step is per frame, so the spin speed follows the frame rate.
		m_Transform.Rotate(new Vector3(0, 0, 25));
	}
}

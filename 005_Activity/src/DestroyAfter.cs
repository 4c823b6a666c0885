/*
 * Destroys its object DestroyTime seconds after Start; Invoke finds DestroySelf by its name
 * string.
 */
using UnityEngine;

public class DestroyAfter : MonoBehaviour
{
	[SerializeField] float DestroyTime = 5f;
	
	private void Start()
	{
		Invoke("DestroySelf", DestroyTime);
	}

	private void DestroySelf()
	{
		Destroy(gameObject);
	}
}

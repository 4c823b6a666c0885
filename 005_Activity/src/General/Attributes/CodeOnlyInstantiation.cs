using UnityEngine;

namespace General.Attributes
{
	[ExecuteInEditMode]
	public class CodeOnlyInstantiation : MonoBehaviour
	{
		#if UNITY_EDITOR
		private void OnEnable()
		{
			if (Application.isPlaying)
				return;
			Debug.LogError("You should not be using this object in scene; this instance will self-destruct. "
				+ "Use code to Instantiate this object by itself (not in a prefab). "
				+ "Use ExecuteOrder to ensure that code will run after all those Awake() functions which read from this object.",
				this
			);
			DestroyImmediate(gameObject);
		}
		#endif
	}
}

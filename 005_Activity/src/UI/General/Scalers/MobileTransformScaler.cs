/*
 * On mobile, sets the transform's local scale uniformly to a fixed factor once, replacing any
 * authored scale.
 */
using General;
using UnityEngine;

namespace UI.General.Scalers
{
	public class MobileTransformScaler : MobileScaler
	{
		[SerializeField] private float _mobileScale = 1f;

		protected override void Scale()
		{
			transform.localScale = UnityEngine.Vector3.one * _mobileScale;
		}
	}
}

/*
 * On mobile, replaces a RectTransform's anchors, pivot and size with the values from a serialized
 * RectTransformSettings, once.
 */
using General.Attributes;
using UnityEngine;

namespace UI.General.Scalers
{
	public class MobileRectTransformScaler : MobileScaler
	{
		[GetComponent] private RectTransform _myRect;
		[SerializeField] private RectTransformSettings _mobileRectSettings;

		protected override void Scale()
		{
			_myRect.anchorMin = _mobileRectSettings.AnchorMin;
			_myRect.anchorMax = _mobileRectSettings.AnchorMax;
			_myRect.pivot = _mobileRectSettings.Pivot;
			// sizeDelta is assigned, not added, so the authored size is discarded on mobile.
			_myRect.sizeDelta = _mobileRectSettings.RectScale;
		}
	}
}

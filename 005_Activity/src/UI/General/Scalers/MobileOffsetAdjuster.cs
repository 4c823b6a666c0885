/*
 * On mobile, shifts a RectTransform's offsetMin and offsetMax once by fixed amounts, which moves
 * its edges relative to the anchors.
 */
using General.Attributes;
using UnityEngine;

namespace UI.General.Scalers
{
    public class MobileOffsetAdjuster : MobileScaler
	{
		[GetComponent] private RectTransform _rectTransform;
		[SerializeField] private Vector2 _offsetMinChange = Vector2.zero;
		[SerializeField] private Vector2 _offsetMaxChange = Vector2.zero;

		public Vector2 OffsetMinChange => _offsetMinChange;

		public Vector2 OffsetMaxChange => _offsetMaxChange;

		protected override void Scale()
		{
			// For example, an offsetMin change of (10, 0) moves the left edge 10 units right, and
			// an offsetMax change of (0, -10) moves the top edge 10 units down.
			_rectTransform.offsetMin += _offsetMinChange;
			_rectTransform.offsetMax += _offsetMaxChange;
		}
	}
}

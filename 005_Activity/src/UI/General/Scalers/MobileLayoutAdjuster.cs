/*
 * On mobile, adds fixed deltas once to a LayoutElement's minimum, preferred and flexible width and
 * height. Public getters expose the configured deltas.
 */
using General.Attributes;
using UnityEngine;
using UnityEngine.UI;

namespace UI.General.Scalers
{
	[RequireComponent(typeof(LayoutElement))]
	public class MobileLayoutAdjuster : MobileScaler
	{
		[GetComponent] private LayoutElement _layoutElement;

		// General properties
		[SerializeField] private float _minWidthChange;
		[SerializeField] private float _minHeightChange;

		[SerializeField] private float _preferredWidthChange;
		[SerializeField] private float _preferredHeightChange;

		[SerializeField] private float _flexWidthChange;
		[SerializeField] private float _flexHeightChange;

		public float MinWidthChange => _minWidthChange;
		public float MinHeightChange => _minHeightChange;
		public float PreferredWidthChange => _preferredWidthChange;
		public float PreferredHeightChange => _preferredHeightChange;
		public float FlexWidthChange => _flexWidthChange;
		public float FlexHeightChange => _flexHeightChange;

		/// <summary>
		/// The deltas are added, not assigned. A LayoutElement value left at -1 (unset) becomes -1
		/// plus the delta; for example, -1 plus 50 gives 49, which turns that setting on.
		/// </summary>
		protected override void Scale()
		{
			_layoutElement.minWidth += _minWidthChange;
			_layoutElement.minHeight += _minHeightChange;
			_layoutElement.preferredWidth += _preferredWidthChange;
			_layoutElement.preferredHeight += _preferredHeightChange;
			_layoutElement.flexibleWidth += _flexWidthChange;
			_layoutElement.flexibleHeight += _flexHeightChange;
		}
	}
}

/*
 * Vertical layout group that can resize its own rect, per axis, to the preferred width or height
 * it computes for its children, as chosen by two inspector flags.
 */
using UnityEngine;

namespace General.UI
{
	[AddComponentMenu("Layout/Self Sizing Vertical Layout Group", 151)]
	public class SelfSizingVerticalLayoutGroup : UnityEngine.UI.VerticalLayoutGroup
	{
		[Tooltip("Size this rect to the width of its content.")]
		[SerializeField]
		private bool _selfSizeWidth = false;
		[Tooltip("Size this rect to the height of its content.")]
		[SerializeField]
		private bool _selfSizeHeight = false;

		public override void CalculateLayoutInputHorizontal()
		{
			// The base call has to run first, because it fills preferredWidth, which is then
			// passed to SelfSizingLayout.Apply.
			base.CalculateLayoutInputHorizontal();
			if (_selfSizeWidth)
			{
				SelfSizingLayout.Apply(rectTransform, RectTransform.Axis.Horizontal, preferredWidth);
			}
		}

		public override void CalculateLayoutInputVertical()
		{
			base.CalculateLayoutInputVertical();
			if (_selfSizeHeight)
			{
				SelfSizingLayout.Apply(rectTransform, RectTransform.Axis.Vertical, preferredHeight);
			}
		}
	}
}

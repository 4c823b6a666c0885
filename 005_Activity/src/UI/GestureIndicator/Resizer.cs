/*
 * Switches the main area's RectTransform between two layouts. Both anchor it across the bottom
 * edge of its parent. The default layout also sets a centered pivot, a 230 height, a y of 115 and
 * zero side insets. The position-indicator layout changes only the pivot, moving it to the bottom.
 */
using General;
using UnityEngine;

namespace UI.GestureIndicator
{
	public class Resizer : ValvotixMonoBehaviour
	{
		private const float MainAreaFullHeight = 230f;
		[SerializeField]
		private RectTransform _mainArea;

		public void SetSizeForDefault ()
		{
			_mainArea.anchorMax = new Vector2 (1, 0);
			_mainArea.anchorMin = new Vector2 (0, 0);
			_mainArea.pivot = new Vector2 (0.5f, 0.5f);
			
			SetHeight (_mainArea, MainAreaFullHeight);
			// 115 is half of the 230 height, so with the centered pivot the area's bottom edge
			// sits on the parent's bottom.
			SetPosY (_mainArea, 115f);
			SetLeft (_mainArea, 0f);
			SetRight (_mainArea, 0f);
		}
		
		public void SetSizeForPositionIndicator ()
		{
			_mainArea.anchorMax = new Vector2 (1, 0);
			_mainArea.anchorMin = new Vector2 (0, 0);
			
			// Size and position keep their previous values, so moving the pivot alone shifts where
			// the rect sits around its anchored position.
			_mainArea.pivot = new Vector2 (0.5f, 0);
		}

		private void SetPosY (RectTransform rectTransform, float y)
		{
			rectTransform.anchoredPosition = new Vector2 (rectTransform.anchoredPosition.x, y);
		}
		
		private void SetHeight (RectTransform rectTransform, float height)
		{
			rectTransform.sizeDelta = new Vector2 (rectTransform.sizeDelta.x, height);
		}
		
		private void SetLeft (RectTransform rectTransform, float left)
		{
			rectTransform.offsetMin = new Vector2 (left, rectTransform.offsetMin.y);
		}
		
		private void SetRight (RectTransform rectTransform, float right)
		{
			// offsetMax is measured from the top-right anchor, so a right inset of 10 is stored as
			// -10.
			rectTransform.offsetMax = new Vector2 (-right, rectTransform.offsetMax.y);
		}
	}
}

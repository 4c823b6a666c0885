/*
 * Wraps a button that has an icon and an optional spacer. Visibility toggles both together, and
 * disabling interaction also dims the icon to half alpha and turns off any MouseOverCursor on the
 * same object.
 */
using General.Extensions;
using UI.General;
using UnityEngine;
using UnityEngine.UI;

namespace GlobalBehaviours
{
	[RequireComponent(typeof(Button))]
	public class GlobalButton : General.ValvotixMonoBehaviour
	{
		[SerializeField] private Button _button;
		[SerializeField] private Image _icon;
		[SerializeField] private Image _spacer;
		
		public Button Button => _button;
		
		public void SetButtonVisible(bool visible)
		{
			gameObject.SetActive(visible);
			
			if (_spacer == null)
				return;
			
			_spacer.gameObject.SetActive(visible);
		}
		
		public void SetInteractable(bool interactable)
		{
			_button.interactable = interactable;
			_icon.SetAlpha(interactable ? 1f : 0.5f);
			
			var cursor = GetComponent<MouseOverCursor>();
			if (cursor)
				cursor.enabled = interactable;
		}
	}
}

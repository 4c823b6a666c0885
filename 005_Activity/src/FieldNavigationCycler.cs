/*
 * Moves keyboard UI focus through a serialized list of selectables. Each frame it tracks Shift. On
 * Tab, or when nothing is selected, it steps forward, or backward with Shift, through the entries
 * active in the hierarchy, wrapping at both ends. With nothing selected it picks the first active
 * entry, but only on Windows.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FieldNavigationCycler : General.ValvotixMonoBehaviour
{
	[SerializeField]
	private Selectable[] _selectablesToCycleThrough;
	private bool _isShiftDown;

	protected override void Awake()
	{
		base.Awake();

		foreach (var selectable in _selectablesToCycleThrough)
		{
			Assert.IsNotNull(selectable);
		}
	}

	private void Update()
	{
		// Shift is a flag set and cleared on press and release edges, not read with GetKey each
		// frame.
		if (Input.GetKeyDown(KeyCode.LeftShift) ||
		    Input.GetKeyDown(KeyCode.RightShift))
		{
			_isShiftDown = true;
		}
		else if (Input.GetKeyUp(KeyCode.LeftShift) ||
		    Input.GetKeyUp(KeyCode.RightShift))
		{
			_isShiftDown = false;
		}
		
		if (Input.GetKeyDown(KeyCode.Tab) ||
		    EventSystem.current.currentSelectedGameObject == null)
		{
			// Indices below refer to this filtered list of active controls, not to the serialized
			// array.
			var controls = _selectablesToCycleThrough
				.ToList()
				.Where(i => i.gameObject.activeInHierarchy)
				.ToList();

			if (EventSystem.current.currentSelectedGameObject == null)
			{
				if (General.ApplicationValvotix.IsWindows)
				{
					var firstSelectable = controls.FirstOrDefault();

					if (firstSelectable != null)
					{
						EventSystem.current.SetSelectedGameObject(firstSelectable.gameObject, new BaseEventData(EventSystem.current));
					}

					return;
				}
			}
			else
			{
				// IndexOf gives -1 if the selected object isn't an active listed Selectable;
				// nextIndex then stays 0, so focus goes to the first active control even with
				// Shift held.
				var currentIndex = controls.IndexOf(EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>());

				Debug.Log("Current Obj: " + EventSystem.current.currentSelectedGameObject, EventSystem.current.currentSelectedGameObject);
				Debug.Log("Selected: " + currentIndex);

				int nextIndex = 0;
				if (currentIndex >= 0)
				{
					nextIndex = (_isShiftDown) ? currentIndex - 1 : currentIndex + 1;
				}

				// With three controls, Shift+Tab from 0 gives -1 and wraps to 2; Tab from 2 gives
				// 3 and wraps to 0.
				if (nextIndex >= controls.Count)
				{
					nextIndex = 0;
				}
				else if (nextIndex < 0)
				{
					nextIndex = controls.Count - 1;
				}

				var nextSelectable = controls[nextIndex];

				Debug.Log("Next Index: " + nextIndex, nextSelectable);

				if (nextSelectable != null)
				{
					EventSystem.current.SetSelectedGameObject(nextSelectable.gameObject, new BaseEventData(EventSystem.current));
				}
			}
		}
	}
}

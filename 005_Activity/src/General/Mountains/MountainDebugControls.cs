/*
 * Debug buttons, wired once in Awake, that drive the MountainManager singleton. Climb advances by
 * the minutes typed in the field with automatic progression on. Next climbs a fixed large amount
 * with it off and then advances explicitly. Reset clears progress.
 */
using General.Globals;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace General.Mountains
{
	public class MountainDebugControls : MonoBehaviour
	{
		[SerializeField] TMP_InputField _climbInput;
		[SerializeField] Button _climbButton;
		[SerializeField] Button _nextButton;
		[SerializeField] Button _resetButton;

		const int DefaultClimbMinutes = 10;

		void Awake()
		{
			_climbButton.onClick.AddListener(Climb);
			_nextButton.onClick.AddListener(Next);
			_resetButton.onClick.AddListener(Reset);
		}

		void Climb()
		{
			SingletonC<MountainManager>.Instance.GetCurrentMountain();
			TimeSpan accumulatedTime;
			SingletonC<MountainManager>.Instance.ClimbMountain(
				TimeSpan.FromMinutes(ClimbMinutes),
				progressAutomatically: true,
				out accumulatedTime);
			SingletonC<MountainManager>.Instance.GetCurrentMountain();
		}

		void Next()
		{
			// Climbs far enough to finish the current mountain, then moves on to the next one.
			SingletonC<MountainManager>.Instance.GetCurrentMountain();
			TimeSpan accumulatedTime;
			SingletonC<MountainManager>.Instance.ClimbMountain(
				TimeSpan.FromMinutes(999),
				progressAutomatically: false,
				out accumulatedTime);
			// This call is needed because the climb above ran with automatic progression turned
			// off.
			SingletonC<MountainManager>.Instance.ProgressToNextMountain();
		}

		void Reset()
		{
			SingletonC<MountainManager>.Instance.ResetProgress();
		}

		int ClimbMinutes
		{
			get
			{
				// Empty or non-integer text falls back to DefaultClimbMinutes (10), while a
				// negative integer parses and is passed through unchanged.
				if (!int.TryParse(_climbInput.text, out int minutes))
				{
					return DefaultClimbMinutes;
				}
				return minutes;
			}
		}
	}
}

/*
 * Lets debug users deliberately crash the app with one of four forced-crash categories, either
 * through buttons registered on the debug UI at Start or through a keyboard chord polled each
 * frame while info mode is on. Both routes end in CommitSuicide, which logs a warning and then
 * calls Utils.ForceCrash.
 */
using System.Collections.Generic;
using GlobalBehaviours.Debugging;
using UnityEngine;
using UnityEngine.Diagnostics;
using General;
using General.Globals;

namespace GlobalBehaviours
{
    public class CrashSimulator : ValvotixMonoBehaviour
	{
		protected override void Start()
		{
			base.Start();
			CreateDebugButtons();
		}

		private void CreateDebugButtons()
		{
			var buttons = new List<DebugButtonConfig>
			{
				new DebugButtonConfig("Crash: Abort", () => CommitSuicide(ForcedCrashCategory.Abort)),
				new DebugButtonConfig("Crash: Access Violation", () => CommitSuicide(ForcedCrashCategory.AccessViolation)),
				new DebugButtonConfig("Crash: Fatal Error", () => CommitSuicide(ForcedCrashCategory.FatalError)),
				new DebugButtonConfig("Crash: Pure Virtual", () => CommitSuicide(ForcedCrashCategory.PureVirtualFunction))
			};

			GlobalBehaviour.Instance.DebugHelper.DebugUI.AddCrashButtons(buttons);
		}

		private void Update()
		{
			if (!GlobalBehaviour.Instance.DebugHelper.EnableInfoMode) return;

			bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
			bool c = Input.GetKey(KeyCode.C);
			bool r = Input.GetKey(KeyCode.R);
			// Left or right Alt, C and R must all be held before any digit is checked.
			if (!alt || !c || !r) return;
			
			// The digit must go down this frame, so holding the keys fires only once; the digit
			// order differs from the button order.
			if(Input.GetKeyDown(KeyCode.Alpha0))
				CommitSuicide(ForcedCrashCategory.AccessViolation);

			else if (Input.GetKeyDown(KeyCode.Alpha1)) 
				CommitSuicide(ForcedCrashCategory.FatalError);

			else if (Input.GetKeyDown(KeyCode.Alpha2)) 
				CommitSuicide(ForcedCrashCategory.Abort);

			else if (Input.GetKeyDown(KeyCode.Alpha3)) 
				CommitSuicide(ForcedCrashCategory.PureVirtualFunction);
		}
		
		private static void CommitSuicide(ForcedCrashCategory category)
		{
			Debug.LogWarningFormat("Forcing crash: {0}", category);
			Utils.ForceCrash(category);
		}
	} 
}

/*
 * On the first Update after entry, returns to the activity select home screen and saves user data.
 * The flag is reset in In, and it stops this from repeating on later frames.
 */
using GlobalBehaviours;
using General.Globals;
using SceneControllers;
using UI.ActivitySelection;

namespace Activity.BaseActivityControllerStates
{
	public class RoundCompleteState : BaseActivityState
	{
		private bool _exitTriggered;

		public RoundCompleteState(BaseActivityController context) : base(context)
		{
		}

		public override void In()
		{
			base.In();
			_exitTriggered = false;
			Context.RoundCompleteState_InHook();
		}

		public override void Update()
		{
			base.Update();

			if (_exitTriggered)
			{
				return;
			}

			_exitTriggered = true;
						
			Singleton<SceneFlowManager>.Instance.GoToActivitySelectScreen(ActivitySelectMenuState.HomeScreen);
			Global.SyncedUserSaveData.SaveUserSaveData();			
		}
	}
}

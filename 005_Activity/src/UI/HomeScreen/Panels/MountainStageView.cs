/*
 * Runs the home-screen mountain panel. It shows either the current climb or one of the completed
 * mountains, and fills the heading, the climb-time rows, the climbed styling and the previous/next
 * buttons from save data and the mountain manager. When the panel is shown or progress changes, it
 * resets to the current climb and re-renders once the manager has loaded. A successful remote sync
 * re-renders from the manager's current mountain. The buttons move an index through
 * CompletedMountains, and a coroutine spawns the mountain visual before the text is updated. Each
 * render stores a description card for Describe. Contribute builds its own card for the current
 * climb, whatever is on screen.
 */
using System;
using General.Localization;
using UnityEngine;
using UnityEngine.UI;
using General.Mountains;
using General.Save;
using GlobalBehaviours;
using System.Collections;
using System.Globalization;
using System.Linq;
using I2.Loc;
using TMPro;

namespace UI.HomeScreen.Panels
{
	public class MountainStageView : HomeScreenStageView
	{
		[Header("Mountain")]
		[SerializeField]
		private MountainDisplayManager _mountainDisplay;

		[Header("Heading")]
		[SerializeField]
		private Localize _mountainName;

		[SerializeField]
		private Localize _mountainLocation;

		[SerializeField]
		private TMP_Text _mountainHeight;

		[Header("Climbed state")]
		[SerializeField]
		private GameObject _climbedOutline;

		[SerializeField]
		private GameObject _climbedIndicator;

		[SerializeField]
		private Image _infoBackground;

		[SerializeField]
		private Color _climbedBackgroundColor = Color.white;

		[SerializeField]
		private Color _inProgressBackgroundColor = Color.white;

		[Header("Rows")]
		[SerializeField]
		private InfoRow _climbed = new InfoRow();

		[SerializeField]
		private InfoRow _started = new InfoRow();

		[SerializeField]
		private InfoRow _finished = new InfoRow();

		[SerializeField]
		private InfoRow _nextCamp = new InfoRow();

		[SerializeField]
		private InfoRow _summit = new InfoRow();

		[Header("Navigation")]
		[SerializeField]
		private Button _previousButton;

		[SerializeField]
		private Button _nextButton;

		private const string PeakNumberKey = "HomeScreen/MountainTile/PeakNumber";

		private const string FeetKey = "HomeScreen/MountainTile/UnitFeet";

		private const string MinutesKey = "HomeScreen/MountainTile/UnitMinutes";

		private const string DateFormat = "d MMM yyyy";

		[Serializable]
		private class InfoRow
		{
			public GameObject Root;

			public TMP_Text Value;

			/// <summary>
			/// Writes the text only when the row is visible, so a hidden row keeps whatever text it
			/// last had.
			/// </summary>
			public void Set(bool visible, string value)
			{
				if (visible)
				{
					Value.text = value;
				}
				Root.SetActive(visible);
			}
		}

		/// <summary>
		/// Index into SaveData.CompletedMountains of the browsed mountain. It is -1 whenever the
		/// current climb is shown, and it is always read together with _activeMountainIsCurrent.
		/// </summary>
		private int _activeMountainIdx = -1;

		private bool _activeMountainIsCurrent = true;

		/// <summary>
		/// Set by every RefreshUi call and returned by Describe. Until the first render it holds
		/// the default card.
		/// </summary>
		private MountainStageDescription.Card _drawnCard;

		private static UserSaveData.MountainSaveData SaveData => GlobalBehaviours.Global.SyncedUserSaveData.Data.Mountains;

		private static CultureInfo Culture => LanguageSaveData.CultureInfoFromLanguage;

		protected override void Awake()
		{
			base.Awake();
			_previousButton.onClick.AddListener(ShowPreviousMountain);
			_nextButton.onClick.AddListener(ShowNextMountain);
		}

		protected override void OnShown()
		{
			// Showing the panel always returns to the current climb. The read waits for LoadAsync,
			// and RefreshFromCurrentState rechecks IsShown in case the panel was hidden before the
			// load finished.
			_activeMountainIsCurrent = true;
			_activeMountainIdx = -1;
			SingletonC<MountainManager>.Instance.LoadAsync(RefreshFromCurrentState);
		}

		private void OnEnable()
		{
			SingletonC<MountainManager>.Instance.ProgressChanged += HandleProgressChanged;
			GlobalBehaviours.Global.SyncedUserSaveData.OnRemoteDataSyncing += HandleRemoteDataSyncing;
		}

		private void OnDisable()
		{
			SingletonC<MountainManager>.Instance.ProgressChanged -= HandleProgressChanged;
			// The sync event is unsubscribed only while Global.HasUserSettings is true.
			if (GlobalBehaviours.Global.HasUserSettings)
			{
				GlobalBehaviours.Global.SyncedUserSaveData.OnRemoteDataSyncing -= HandleRemoteDataSyncing;
			}
		}

		private void HandleProgressChanged()
		{
			if (IsShown)
			{
				_activeMountainIsCurrent = true;
				_activeMountainIdx = -1;
				// Respawns the current mountain's visual before the text is re-rendered for it.
				_mountainDisplay.RefreshCurrentMountain();
				RefreshFromCurrentState();
			}
		}

		private void HandleRemoteDataSyncing(SyncStatus status)
		{
			if (status == SyncStatus.Succeeded && IsShown)
			{
				RefreshFromCurrentState();
			}
		}

		private void RefreshFromCurrentState()
		{
			if (!IsShown)
			{
				return;
			}
			var (getMountainResult, mountainStateAndData) = SingletonC<MountainManager>.Instance.GetCurrentMountain();
			// Any result other than Success leaves the panel showing its previous content.
			if (getMountainResult == MountainManager.GetMountainResult.Success)
			{
				RefreshUi(mountainStateAndData);
			}
		}

		private void ShowPreviousMountain()
		{
			// From the current climb, Previous jumps to the last completed mountain; otherwise it
			// steps back one. With 3 completed mountains: current, then index 2, then 1, then 0.
			// At 0 the candidate is -1, so nothing happens.
			int num = (_activeMountainIsCurrent ? (SaveData.CompletedMountains.Count - 1) : (_activeMountainIdx - 1));
			if (num >= 0)
			{
				_activeMountainIdx = num;
				_activeMountainIsCurrent = false;
				StartCoroutine(ShowActiveMountain());
			}
		}

		private void ShowNextMountain()
		{
			int num = _activeMountainIdx + 1;
			// Stepping past the last completed index returns to the current climb. With 3
			// completed, index 2 plus 1 gives 3, which is at least 3, so the flag becomes true and
			// the index goes back to -1.
			_activeMountainIsCurrent = num >= SaveData.CompletedMountains.Count;
			_activeMountainIdx = (_activeMountainIsCurrent ? (-1) : num);
			StartCoroutine(ShowActiveMountain());
		}

		private IEnumerator ShowActiveMountain()
		{
			MountainState mountainState = (_activeMountainIsCurrent ? SaveData.CurrentState : SaveData.CompletedMountains[_activeMountainIdx]);
			Mountain mountain = SingletonC<MountainManager>.Instance.GetMountainById(mountainState.MountainID);
			MountainStateAndData stateAndData = new MountainStateAndData
			{
				Mountain = mountain,
				CurrentState = mountainState
			};
			// Waits until the visual has spawned at the mountain's fraction complete, so the text
			// switches only after the new mountain is drawn.
			yield return _mountainDisplay.SpawnMountainVisual(stateAndData, stateAndData.CurrentState.FractionComplete, reveal: true);
			RefreshUi(stateAndData);
			new MountainAnalytics().ReportHomeScreenMountainViewed(mountain.ID, mountainState.FractionComplete, mountainState.IsComplete);
		}

		private void RefreshUi(MountainStateAndData stateAndData)
		{
			Mountain mountain = stateAndData.Mountain;
			MountainState mySaveData = stateAndData.CurrentState;
			bool isComplete = mySaveData.IsComplete;
			CultureInfo culture = Culture;
			// The minutes unit is translated once and reused by all three minute rows below.
			string translation = LocalizationManager.GetTranslation("HomeScreen/MountainTile/UnitMinutes");
			_mountainName.TermPrefix = PeakNumber(mountain, culture);
			_mountainName.Term = mountain.NameKey;
			_mountainLocation.Term = mountain.LocationKey;
			_mountainHeight.text = mountain.Elevation.ToString("N0", culture) + " " + LocalizationManager.GetTranslation("HomeScreen/MountainTile/UnitFeet");
			// Minutes climbed are ClimbingTime times the fraction clamped to 0–1, then rounded.
			// For example, 300 × 0.42 gives 126.
			int num = Mathf.RoundToInt(mountain.ClimbingTime * Mathf.Clamp01(mySaveData.FractionComplete));
			// Takes the first camp position beyond current progress. FirstOrDefault gives 0 when
			// no camp is ahead, which the num2 > 0 test below relies on. With camps 0.25, 0.5 and
			// 0.75 and a fraction of 0.42, this picks 0.5, and the next-camp row shows round(0.08
			// × 300) = 24.
			float num2 = mountain.CampPositionsFractional.FirstOrDefault((float fraction) => fraction > mySaveData.FractionComplete);
			bool flag = !isComplete && num2 > 0f;
			_climbed.Set(visible: true, Minutes(num, translation, culture));
			// The Started row is hidden while StartTime still equals DateTime.MinValue.
			_started.Set(mySaveData.StartTime > DateTime.MinValue, Date(mySaveData.StartTime, culture));
			_finished.Set(isComplete, Date(mySaveData.EndTime, culture));
			_nextCamp.Set(flag, Minutes(Mathf.RoundToInt((num2 - mySaveData.FractionComplete) * mountain.ClimbingTime), translation, culture));
			// Summit minutes are ClimbingTime minus the minutes climbed, for example 300 − 126 =
			// 174. This row is hidden once the climb is complete.
			_summit.Set(!isComplete, Minutes(mountain.ClimbingTime - num, translation, culture));
			// The card mirrors the rows just set. Its next-camp minutes are null when the climb is
			// complete or no camp lies ahead, and its final argument records whether the live
			// climb or a completed mountain is shown.
			_drawnCard = new MountainStageDescription.Card(LocalizationManager.GetTranslation(mountain.NameKey), LocalizationManager.GetTranslation(mountain.LocationKey), SingletonC<MountainManager>.Instance.GetMountainNumber(mountain), SingletonC<MountainManager>.Instance.PeakCount, num, Mathf.RoundToInt(mountain.ClimbingTime), flag ? new int?(Mathf.RoundToInt((num2 - mySaveData.FractionComplete) * mountain.ClimbingTime)) : null, isComplete, _activeMountainIsCurrent);
			_climbedOutline.SetActive(isComplete);
			_climbedIndicator.SetActive(isComplete);
			_infoBackground.color = (isComplete ? _climbedBackgroundColor : _inProgressBackgroundColor);
			// Runs last, because button visibility depends on the browsing state set by the
			// caller.
			RefreshNavigation();
		}

		public override string Describe(HomeSubPageId page)
		{
			// The page argument is ignored; the description always comes from the last rendered
			// card.
			return MountainStageDescription.Panel(_drawnCard);
		}

		/// <summary>
		/// Does nothing unless the gathering wants the Mountain topic and the manager returns the
		/// current mountain successfully. It repeats RefreshUi's arithmetic for the current climb
		/// only and marks the card as the current climb.
		/// </summary>
		public override void Contribute(HomeProgressGathering gathering)
		{
			if (!gathering.Wants(HomeProgressReport.Topic.Mountain))
			{
				return;
			}
			MountainManager mountainManager = SingletonC<MountainManager>.Instance;
			if (mountainManager == null)
			{
				return;
			}
			var (getMountainResult, mountainStateAndData) = mountainManager.GetCurrentMountain();
			if (getMountainResult != MountainManager.GetMountainResult.Success)
			{
				return;
			}
			Mountain mountain = mountainStateAndData.Mountain;
			MountainState state = mountainStateAndData.CurrentState;
			int num = Mathf.RoundToInt(mountain.ClimbingTime * Mathf.Clamp01(state.FractionComplete));
			float num2 = mountain.CampPositionsFractional.FirstOrDefault((float fraction) => fraction > state.FractionComplete);
			bool flag = !state.IsComplete && num2 > 0f;
			gathering.Climb = new MountainStageDescription.Card(LocalizationManager.GetTranslation(mountain.NameKey), LocalizationManager.GetTranslation(mountain.LocationKey), mountainManager.GetMountainNumber(mountain), mountainManager.PeakCount, num, Mathf.RoundToInt(mountain.ClimbingTime), flag ? new int?(Mathf.RoundToInt((num2 - state.FractionComplete) * mountain.ClimbingTime)) : null, state.IsComplete, isCurrentClimb: true);
			gathering.CompletedPeaks = mountainManager.CompletedMountainCount;
		}

		private void RefreshNavigation()
		{
			bool flag = SaveData.CompletedMountains.Any();
			// Previous is visible when an earlier completed mountain exists, or when the current
			// climb is shown and at least one mountain is completed. Next is visible only while a
			// completed mountain is being browsed.
			_previousButton.gameObject.SetActive(_activeMountainIdx > 0 || (_activeMountainIsCurrent && flag));
			_nextButton.gameObject.SetActive(!_activeMountainIsCurrent);
		}

		private static string PeakNumber(Mountain mountain, CultureInfo culture)
		{
			int mountainNumber = SingletonC<MountainManager>.Instance.GetMountainNumber(mountain);
			// A mountain number of zero or below gives no prefix. Otherwise the localized format
			// is filled with the number, and a trailing space separates it from the name term.
			if (mountainNumber <= 0)
			{
				return string.Empty;
			}
			return string.Format(culture, LocalizationManager.GetTranslation("HomeScreen/MountainTile/PeakNumber"), mountainNumber) + " ";
		}

		private static string Minutes(int value, string unit, CultureInfo culture)
		{
			return value.ToString(culture) + " " + unit;
		}

		private static string Date(DateTime date, CultureInfo culture)
		{
			// The month abbreviation and digits follow the culture taken from the saved language.
			return date.ToString("d MMM yyyy", culture);
		}
	}
}

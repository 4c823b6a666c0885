/*
 * A two-hand pickup worth 3 points that can be collected only while both hand triggers are on,
 * tinting each hand and the outline to show alignment. If no double has been scored yet this
 * round, becoming the upcoming item also spawns a tutorial object above it. Scoring or missing
 * tells the message manager the doubles result.
 */
using DG.Tweening;
using General.Globals;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.Rafting.Interactable
{
	public class DoubleCollectible : CollectibleItem
	{
		private static readonly int OutlineColor2 = Shader.PropertyToID("_OutlineColor2");
		[SerializeField] private Vector2 _tutorialItemPosition = new Vector2(0, 2f);
		[SerializeField] private GameObject _tutorialItemPrefab;
		private GameObject _tutorialItem;
		private const float DisappearTime = 1f;
		private float _disappearTimer = DisappearTime;

		/// <summary>
		/// Static, so every double shares it; it is set on the first score and not reset here.
		/// </summary>
		public static bool HasCompletedOnceThisRound;

		private bool _leftHandAligned;
		private bool _rightHandAligned;

		protected override int PointValue => 3;
		public override float InRangeDistance => 1.75f;
		protected override int NumArms => 2;

		protected override void Awake()
		{
			base.Awake();
			SetTargetHand(Globals.Side.Both);
		}

		private void SpawnTutorialItem()
		{
			_tutorialItem = Instantiate(_tutorialItemPrefab, transform);
			_tutorialItem.transform.localPosition = _tutorialItemPosition;
		}

		public override void UpdateHands(bool leftHandTrigger, bool rightHandTrigger)
		{
			_leftHandAligned = leftHandTrigger;
			_rightHandAligned = rightHandTrigger;

			// Example: left on and right off gives CanCollect false, a tinted left hand and a
			// white outline.
			CanCollect = leftHandTrigger && rightHandTrigger;

			UpdateTutorial();

			LeftHand.color = leftHandTrigger ? CorrectColor : Color.white;
			RightHand.color = rightHandTrigger ? CorrectColor : Color.white;

			foreach (var h in HighlightRenderers) {
				h.material.SetColor(OutlineColor2, CanCollect ? CorrectColor : Color.white);
			}
		}

		private void UpdateTutorial()
		{
			if (_tutorialItem == null) return;
			if (CanCollect) {
				// Counts down while both hands stay aligned. After DisappearTime of steady
				// alignment the tutorial hides, and any break resets the timer and shows it again.
				// It subtracts frame time on each call, so it measures seconds only if UpdateHands
				// runs once per frame.
				_disappearTimer -= Time.deltaTime;
				if (_disappearTimer <= 0 && _tutorialItem.activeSelf) {
					_tutorialItem.SetActive(false);
				}
			} else {
				_disappearTimer = DisappearTime;
				if (!_tutorialItem.activeSelf) {
					_tutorialItem.SetActive(true);
				}
			}
		}

		public override void ReportIsUpcomingCollectible()
		{
			base.ReportIsUpcomingCollectible();
			if (!HasCompletedOnceThisRound)
				SpawnTutorialItem();
		}

		protected override void ScoreCollectible(Vector3 particleSpawnPoint)
		{
			base.ScoreCollectible(particleSpawnPoint);
			HasCompletedOnceThisRound = true;
			FindAnyObjectByType<RaftingActivityController>().MessageManager.RegisterDoublesResult(true);
		}

		public override void OnCollectibleMissed()
		{
			base.OnCollectibleMissed();
			FindAnyObjectByType<RaftingActivityController>().MessageManager.RegisterDoublesResult(false);
		}

		protected override int GetNumSuccess()
		{
			// Uses the last UpdateHands state, so a missed double can still report 0, 1 or 2
			// aligned hands.
			var result = 0;
			if (_leftHandAligned)
				result += 1;
			if (_rightHandAligned)
				result += 1;

			return result;
		}
	}
}

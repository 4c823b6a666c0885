/*
 * Keeps round state and turns weight shift, dodge and squat results into metrics, messages and
 * score. StartNewRound hooks the metric manager's handlers and marks the round active. EndRound
 * acts once per active round and, unless forced, finishes the activity.
 */
using System;
using General;
using General.Attributes;

namespace Activity.SlalomEasy
{
	public class RoundController : ValvotixMonoBehaviour
	{
		[FindInScene]
		private SlalomEasyGameControl _gameControl;

		public bool RoundActive { get; private set; }
		
		private Action<bool> _onWeightShift;
		private Action<bool> _onDodge;
		private Action<bool> _onSquat;

		/// <summary>
		/// The cast throws if the game control's metric manager is not a SlalomMetricManager.
		/// </summary>
		private SlalomMetricManager MetricManager => (SlalomMetricManager)_gameControl.MetricManager;

		/// <summary>
		/// A successful squat scores 3 points, against 1 for a weight shift or a dodge.
		/// </summary>
		private const int SquatMultiplier = 3;

		public void StartNewRound()
		{
			_onWeightShift += MetricManager.ReportWeightShift;
			_onDodge += MetricManager.ReportWeightShift;
			_onSquat += MetricManager.ReportSquat;

			SetRoundActive();
		}

		public void EndRound(bool forceGameEnd = false)
		{
			if (!RoundActive) return;
			
			RoundActive = false;

			if (!forceGameEnd)
			{
				_gameControl.FinishActivity();
			}
		}

		private void SetRoundActive()
		{
			RoundActive = true;
		}

		public void ReportWeightShiftResult(bool success)
		{
			_onWeightShift?.Invoke(success);
			_gameControl.MessageManager.RegisterWeightShiftResult(success);

			if (success)
			{
				_gameControl.ScoreManager.IncreaseScore(1);
			}
		}

		public void ReportDodgeResult(bool success)
		{
			_onDodge?.Invoke(success);
			_gameControl.MessageManager.RegisterDodgeResult(success);

			if (success)
			{
				_gameControl.ScoreManager.IncreaseScore(1);
			}
		}

		public void ReportSquatResult(bool success)
		{
			_onSquat?.Invoke(success);
			_gameControl.MessageManager.RegisterSquatResult(success);

			if (success)
			{
				_gameControl.ScoreManager.IncreaseScore(SquatMultiplier);
			}
		}
	}
}

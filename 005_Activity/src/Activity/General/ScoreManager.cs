/*
 * Tracks a session score against a target built from whichever is higher, a default per-minute
 * rate or the player's best recent rate for the module, and turns the score into a fractional star
 * count. Each increase recomputes the stars, calls OnScoreIncreased, and queues a localized
 * message the first time five stars are reached.
 */
using System;
using General;
using General.Configuration;
using General.Extensions;
using General.PlayHistory;
using UI.InGameUI;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.General
{
  public class ScoreManager
  {
    private const float TargetScoreMultiplier = 1f;
    private const int NumTotalStars = 5;

    public const int ScoreVersion = 2;
    private const int ScoreDayCutoff = 60;

    private readonly bool _hasPersonalBest;
    public System.Action<ScoreManager> OnScoreIncreased;
    private readonly InGameMessageSystem _messageSystem;

    public int TargetScore { get; }
    public int CurrentScore { get; private set; }

    public float FiveStarScore { get; private set; }

    private const string FiveStarsKey = "InGameMessages/FiveStars";

    private readonly AnimationCurve
      _starProgressCurve = new(new Keyframe(0, 0, 0, 0.6f),
        new Keyframe(1, 1, 1.4f, 0));

    public ScoreManager(ModuleType moduleType, TimeSpan duration, int defaultScorePerMin,
      InGameMessageSystem messageSystem)
    {
      _messageSystem = messageSystem;
      CurrentScore = 0;

      var data = new PlayHistoryData(Globals.Singleton<PlayHistoryManager>.Instance);
      var bestScore = data.GetBestScore(moduleType, ScoreDayCutoff);
      // The best rate is the score divided by its recorded minutes; with no best score it is 0, so
      // the default rate wins. For example, a default of 10/min, a best of 12/min and a 3-minute
      // duration give a target of 36.
      float bestScorePerMin = bestScore != null
        ? bestScore.Score / (float)bestScore.TimeToSuccess.TotalMinutes
        : 0f;
      bestScorePerMin *= TargetScoreMultiplier;
      _hasPersonalBest = bestScorePerMin > defaultScorePerMin;

      float scorePerMin = Mathf.Max(defaultScorePerMin, bestScorePerMin);
      TargetScore = Mathf.RoundToInt(scorePerMin * (float)duration.TotalMinutes);
    }

    public void IncreaseScore(int added = 1)
    {
      CurrentScore += added;

      FiveStarScore = GetAdjustedNumStars(CurrentScore, TargetScore);
      // OnScoreIncreased has no default handler, so something must subscribe before the first
      // increase, or invoking it throws.
      OnScoreIncreased(this);

      if (!_fiveStarsReached && FiveStarScore >= NumTotalStars)
      {
        _fiveStarsReached = true;
        OnFiveStarsReached();
      }
    }

    /// <summary>
    /// Splits the curve's input into five equal steps. Star i fills linearly as the raw score moves
    /// between the curve values at i/5 and (i+1)/5, each multiplied by the target. The curve starts
    /// with slope 0.6 and ends with slope 1.4, so early stars need a smaller share of the target
    /// than later ones, and a score equal to the target fills all five.
    /// </summary>
    private float GetAdjustedNumStars(int rawScore, int targetRawScore)
    {
      float segmentSize = 1f / NumTotalStars;
      float numStars = 0;
      for (int i = 0; i < NumTotalStars; i++)
      {
        float minRawScore = _starProgressCurve.Evaluate(segmentSize * i) * targetRawScore;
        float maxRawScore = _starProgressCurve.Evaluate(segmentSize * (i + 1)) * targetRawScore;

        float initValue = (rawScore - minRawScore) / (maxRawScore - minRawScore);
        initValue = Mathf.Clamp01(initValue);
        numStars += initValue;
      }

      return numStars;
    }

    private bool _fiveStarsReached;

    private void OnFiveStarsReached()
    {
      _messageSystem.AddMessageToQueue(
        new InGameMessage(FiveStarsKey.GetLocalizedText(), skippable: true, displayTime: 8f));
    }
  }
}

/*
 * Moves a value up after each success and down after each failure, clamped between 0 and MaxValue.
 * The step is the larger of AdjustAmount and half the gap between the values at the last success
 * and the last failure, and it shrinks as results keep alternating.
 */
namespace Activity.General
{
  public abstract class ValueCalibrator
  {
    private int _resultStreak;
    private int _numResultSwaps;

    private float _lastSuccess;
    private float _lastFailure;

    public float Value { get; private set; }

    protected virtual int MaxNumResultSwaps => 5;
    protected virtual float NumResultsMinModifier => 0.15f;

    protected virtual float AdjustAmount => 0.2f;

    protected virtual float MaxValue => 1f;

    protected ValueCalibrator(float startValue)
    {
      Value = startValue;
    }

    /// <summary>
    /// The streak is updated before calibrating, so a result that flips the streak already shrinks
    /// its own step.
    /// </summary>
    public void ReportResult(bool success)
    {
      if (success)
      {
        ReportSuccessForStreak();
      }
      else
      {
        ReportFailureForStreak();
      }

      Calibrate(success);
    }

    private void Calibrate(bool success)
    {
      float adjustAmount = AdjustAmount;
      if (success)
      {
        _lastSuccess = Value;
        float dif = UnityEngine.Mathf.Abs(_lastFailure - _lastSuccess);
        if (dif / 2f > adjustAmount)
        {
          adjustAmount = dif / 2f;
        }
      }
      else
      {
        _lastFailure = Value;
        float dif = UnityEngine.Mathf.Abs(_lastFailure - _lastSuccess);
        if (dif / 2f > adjustAmount)
        {
          adjustAmount = dif / 2f;
        }

        adjustAmount *= -1;
      }

      Value += adjustAmount * GetNumResultsModifier();
      Value = UnityEngine.Mathf.Clamp(Value, 0f, MaxValue);
    }

    private void ReportSuccessForStreak()
    {
      if (_resultStreak < 0)
      {
        _resultStreak = 0;
        if (_numResultSwaps < MaxNumResultSwaps)
        {
          _numResultSwaps++;
        }
      }

      _resultStreak++;
    }

    private void ReportFailureForStreak()
    {
      if (_resultStreak > 0)
      {
        _resultStreak = 0;
        if (_numResultSwaps < MaxNumResultSwaps)
        {
          _numResultSwaps++;
        }
      }

      _resultStreak--;
    }

    /// <summary>
    /// Each swap removes a fifth of the step, down to a floor of 0.15. Example: from 0.5, a success
    /// with no failure yet steps by 0.25 (half of 0.5 minus 0) to 0.75. A following failure is the
    /// first swap, so its 0.2 step is scaled by 0.8, giving 0.59.
    /// </summary>
    private float GetNumResultsModifier()
    {
      return UnityEngine.Mathf.Clamp(
        1f - _numResultSwaps / (float)MaxNumResultSwaps,
        NumResultsMinModifier,
        1f);
    }
  }
}

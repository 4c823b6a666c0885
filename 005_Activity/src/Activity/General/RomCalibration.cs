/*
 * Holds one side's range-of-motion calibration: four zone calibrators for the lower, middle, upper
 * and cross parts of the arc, plus an arc calibrator for how far along the arc targets may go.
 * Starting values come from the saved data, pulled in by a fixed inset. Each reported result goes
 * to the zone its arc position falls in and to the arc, and OnCalibrationChanged then reports how
 * far the arc and that zone's value moved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Activity.General.Rom;
using General;
using static General.Save.UserSaveData;
using UnityEngine;
using Globals = General.Globals;

namespace Activity.General
{
  public class RomCalibration
  {
    public Globals.RangeOfMotion RangeOfMotion { get; }

    private List<RomValueCalibrator> ROMInfo { get; }
    public ArcValueCalibrator Arc { get; }

    public const float LowerBound = 0.33f;
    public const float MiddleBound = 0.66f;
    public const float UpperBound = 1f;
    /// <summary>
    /// Arc positions run from 0 up to CrossBound; any position above UpperBound falls in the Cross
    /// zone.
    /// </summary>
    public const float CrossBound = 1.25f;

    /// <summary>
    /// Saved values are lowered by this amount at load and clamped to 0..1, e.g. a saved middle
    /// value of 0.5 starts at 0.35, and a saved 0.1 starts at 0.
    /// </summary>
    private const float InitialInset = 0.15f;

    public Action<float /*arcChange*/, RomLocation /*location*/, float /*romChange*/> OnCalibrationChanged
      = (_, _, _) => { };

    public RomCalibration(RomSaveData saveData, Globals.Side side)
    {
      RangeOfMotion = saveData.GetRomType(side);

      float lower = Mathf.Clamp01(saveData.GetCalibrationValue(side, RomLocation.Lower) - InitialInset);
      float middle = Mathf.Clamp01(saveData.GetCalibrationValue(side, RomLocation.Middle) - InitialInset);
      float upper = Mathf.Clamp01(saveData.GetCalibrationValue(side, RomLocation.Upper) - InitialInset);
      float cross = Mathf.Clamp01(saveData.GetCalibrationValue(side, RomLocation.Cross) - InitialInset);

      ROMInfo = new List<RomValueCalibrator>
      {
        new(RomLocation.Lower, lower),
        new(RomLocation.Middle, middle),
        new(RomLocation.Upper, upper),
        new(RomLocation.Cross, cross),
      };

      // Full range ignores the saved arc and starts at CrossBound. Limited starts from the saved
      // arc minus the inset, never below 0, so 0.9 becomes 0.75. Any other type uses the saved arc
      // unchanged.
      float startingArcValue = RangeOfMotion == Globals.RangeOfMotion.Full
        ? CrossBound
        : saveData.GetArcValue(side);
      if (RangeOfMotion == Globals.RangeOfMotion.Limited)
      {
        startingArcValue = Mathf.Clamp(startingArcValue - InitialInset, 0, float.PositiveInfinity);
      }

      Arc = new ArcValueCalibrator(startingArcValue, RangeOfMotion == Globals.RangeOfMotion.Limited);
    }

    /// <summary>
    /// Old values are read before either calibrator updates so the event can carry deltas; the zone
    /// comes from the target position, not from the arc's current value.
    /// </summary>
    public void ReportResult(float targetArcPos, bool success)
    {
      float oldArcValue = Arc.Value;
      RomLocation romLocation = GetRomLocationForArcValue(targetArcPos);
      float oldRomValue = GetRomValue(romLocation);

      RomValueCalibrator calibrationInfo = GetInfoForArcPos(targetArcPos);
      calibrationInfo.ReportResult(success);
      Arc.CalibrateValue(success, targetArcPos);

      float newArcValue = Arc.Value;
      float newRomValue = GetRomValue(romLocation);

      OnCalibrationChanged(newArcValue - oldArcValue, romLocation, newRomValue - oldRomValue);
    }

    private static RomLocation GetRomLocationForArcValue(float arcValue)
    {
      // Each bound is an inclusive upper limit: 0.33 is Lower, 0.5 is Middle, 1.0 is Upper, and
      // anything above 1.0 is Cross.
      return (arcValue) switch
      {
        <= LowerBound => RomLocation.Lower,
        <= MiddleBound => RomLocation.Middle,
        <= UpperBound => RomLocation.Upper,
        _ => RomLocation.Cross
      };
    }

    private RomValueCalibrator GetInfoForArcPos(float arcValue)
    {
      RomLocation location = GetRomLocationForArcValue(arcValue);
      // This always finds a match, because the zone switch returns only the four locations the
      // constructor adds to ROMInfo.
      return ROMInfo.First(l => l.Location == location);
    }

    public float GetDistanceForArcPosition(float arcPos)
    {
      RomValueCalibrator info = GetInfoForArcPos(arcPos);
      return info.Value;
    }

    public float GetRomValue(RomLocation romLocation)
    {
      return ROMInfo.First(r => r.Location == romLocation).Value;
    }

    public static float GetArcBoundForRomLocation(RomLocation romLocation)
    {
      return romLocation switch
      {
        RomLocation.Lower => LowerBound,
        RomLocation.Middle => MiddleBound,
        RomLocation.Upper => UpperBound,
        RomLocation.Cross => CrossBound,
        _ => throw new ArgumentOutOfRangeException(nameof(romLocation), romLocation, null)
      };
    }
  }
}

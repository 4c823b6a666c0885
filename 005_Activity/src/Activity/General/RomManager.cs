/*
 * Owns one RomCalibration per side, both built over a shared RomSaveData, and sends each
 * side-specific query or result to the matching calibration. Reset replaces the stored record for
 * one side and range type and rebuilds that side's calibration. SaveRoM copies both sides' current
 * arc and zone values back into the stored records. Any side other than Left or Right throws.
 */
using System;
using General;
using UserSaveData = General.Save.UserSaveData;
using Globals = General.Globals;

namespace Activity.General
{
  public class RomManager
  {
    private readonly RomSaveData _saveData;

    public RomCalibration LeftRom { get; private set; }

    public RomCalibration RightRom { get; private set; }

    public RomManager()
    {
      _saveData = new RomSaveData();

      LeftRom = new RomCalibration(_saveData, Globals.Side.Left);
      RightRom = new RomCalibration(_saveData, Globals.Side.Right);
    }

    /// <summary>
    /// Returns the side's current arc calibrator value as its maximum arc position.
    /// </summary>
    public float GetMaxArcPosForSide(Globals.Side side)
    {
      switch (side)
      {
        case Globals.Side.Left:
          return LeftRom.Arc.Value;

        case Globals.Side.Right:
          return RightRom.Arc.Value;
        default:
          throw new Exception("Must specify a side to get arc value");
      }
    }

    /// <summary>
    /// Returns the calibrated value of the zone the arc point falls in, e.g. 0.5 on the left side
    /// gives LeftRom's Middle value.
    /// </summary>
    public float GetTargetDistanceForArcPoint(Globals.Side side, float arcPoint)
    {
      switch (side)
      {
        case Globals.Side.Left:
          return LeftRom.GetDistanceForArcPosition(arcPoint);

        case Globals.Side.Right:
          return RightRom.GetDistanceForArcPosition(arcPoint);
        default:
          throw new Exception("Must specify a side to get distance value");
      }
    }

    public void ReportResult(bool success, float targetArcPos, Globals.Side side)
    {
      switch (side)
      {
        case Globals.Side.Left:
          LeftRom.ReportResult(targetArcPos, success);
          break;

        case Globals.Side.Right:
          RightRom.ReportResult(targetArcPos, success);
          break;
        default:
          throw new Exception("Must specify a side to report result");
      }
    }

    /// <summary>
    /// The rangeOfMotion argument chooses which record is replaced, but the rebuilt RomCalibration
    /// reads through RomSaveData, which picks the record by the side's current range-of-motion
    /// setting; the two match only when that setting equals the argument.
    /// </summary>
    public void Reset(Globals.Side side, Globals.RangeOfMotion rangeOfMotion)
    {
      switch (side)
      {
        case Globals.Side.Left:
          if (rangeOfMotion == Globals.RangeOfMotion.Full)
          {
            GlobalBehaviours.Global.UserSettings.SyncedUserSaveData.Data.RomData.LeftRomFull = new UserSaveData.RomSaveData(Globals.RangeOfMotion.Full);
          }
          else
          {
            GlobalBehaviours.Global.UserSettings.SyncedUserSaveData.Data.RomData.LeftRomLimited = new UserSaveData.RomSaveData(Globals.RangeOfMotion.Limited);
          }

          // A new instance replaces the old one, so handlers attached to the old calibration's
          // OnCalibrationChanged are no longer raised.
          LeftRom = new RomCalibration(_saveData, Globals.Side.Left);
          UnityEngine.Debug.Log("Reset Left RoM");
          break;
        case Globals.Side.Right:
          if (rangeOfMotion == Globals.RangeOfMotion.Full)
          {
            GlobalBehaviours.Global.UserSettings.SyncedUserSaveData.Data.RomData.RightRomFull = new UserSaveData.RomSaveData(Globals.RangeOfMotion.Full);
          }
          else
          {
            GlobalBehaviours.Global.UserSettings.SyncedUserSaveData.Data.RomData.RightRomLimited = new UserSaveData.RomSaveData(Globals.RangeOfMotion.Limited);
          }

          RightRom = new RomCalibration(_saveData, Globals.Side.Right);
          UnityEngine.Debug.Log("Reset Right RoM");
          break;
        default:
          throw new Exception("Need to specify a side to reset");
      }
    }

    public void SaveRoM()
    {
      // The written values are the live calibrated ones, which include the load-time inset and
      // every adjustment made since.
      _saveData.SetCalibrationValues(Globals.Side.Left,
        LeftRom.Arc.Value,
        LeftRom.GetRomValue(Rom.RomLocation.Lower),
        LeftRom.GetRomValue(Rom.RomLocation.Middle),
        LeftRom.GetRomValue(Rom.RomLocation.Upper),
        LeftRom.GetRomValue(Rom.RomLocation.Cross));
      _saveData.SetCalibrationValues(Globals.Side.Right,
        RightRom.Arc.Value,
        RightRom.GetRomValue(Rom.RomLocation.Lower),
        RightRom.GetRomValue(Rom.RomLocation.Middle),
        RightRom.GetRomValue(Rom.RomLocation.Upper),
        RightRom.GetRomValue(Rom.RomLocation.Cross));
    }
  }
}

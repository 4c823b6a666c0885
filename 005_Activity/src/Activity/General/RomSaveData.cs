/*
 * Reads and writes one side's stored range-of-motion record through the global user settings. Each
 * access looks the record up again from the synced save data by side and by that side's currently
 * selected range-of-motion type, so changing that setting between calls changes which record is
 * read or written.
 */
using System;
using General;
using GlobalBehaviours;
using UnityEngine;
using UserSaveData = General.Save.UserSaveData;
using Globals = General.Globals;

namespace Activity.General
{
  public class RomSaveData
  {
    private UserSaveData.RomSaveData DataLeft =>
      Global.UserSettings.SyncedUserSaveData.Data.RomData.GetRomData(Globals.Side.Left, Global.UserSettings.RangeOfMotion.Left);

    private UserSaveData.RomSaveData DataRight =>
      Global.UserSettings.SyncedUserSaveData.Data.RomData.GetRomData(Globals.Side.Right, Global.UserSettings.RangeOfMotion.Right);

    public Globals.RangeOfMotion GetRomType(Globals.Side side)
    {
      return (side == Globals.Side.Left ? DataLeft : DataRight).RangeOfMotion;
    }

    public float GetCalibrationValue(Globals.Side side, Rom.RomLocation romLocation)
    {
      var romData = side == Globals.Side.Left ? DataLeft : DataRight;
      // A location outside the four zones throws.
      return romLocation switch
      {
        Rom.RomLocation.Lower => romData.LowerValue,
        Rom.RomLocation.Middle => romData.MiddleValue,
        Rom.RomLocation.Upper => romData.UpperValue,
        Rom.RomLocation.Cross => romData.CrossValue,
        _ => throw new Exception("Invalid rom location")
      };
    }

    public float GetArcValue(Globals.Side side)
    {
      return side == Globals.Side.Left ? DataLeft.Arc : DataRight.Arc;
    }

    public void SetCalibrationValues(Globals.Side side, float arc, float lowerValue, float middleValue,
      float upperValue, float crossValue)
    {
      // The record is looked up once here, so all five fields are written to the same record.
      var romData = side == Globals.Side.Left ? DataLeft : DataRight;
      romData.Arc = arc;
      romData.LowerValue = lowerValue;
      romData.MiddleValue = middleValue;
      romData.UpperValue = upperValue;
      romData.CrossValue = crossValue;
    }
  }
}

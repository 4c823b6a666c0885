/*
 * Reads and writes the slalom part of the synced user save data. GetAllUsedPaths clears the used
 * paths and sets a new expiry date from WeekInfo once the stored expiry date has passed.
 */
using System;
using System.Collections.Generic;
using General;
using static General.Save.UserSaveData;
using static GlobalBehaviours.Global;

namespace Activity.SlalomEasy
{
    public class SlalomSaveManager
    {
        private SlalomSaveData Data => SyncedUserSaveData.Data.Slalom;

        public List<int> GetUsedStartPaths()
        {
            // Returns the saved list itself, so changes made by a caller change the save data.
            return Data.UsedStartPaths;
        }

        public void SaveUsedStartPaths(List<int> usedPaths)
        {
            Data.UsedStartPaths = usedPaths;
        }

        public List<string> GetAllUsedPaths()
        {
            var expiryDate = Data.PathExpiryDate;

            // The stored expiry is read as UTC and compared with the start of today.
            if (new DateTimeOffset(expiryDate, TimeSpan.Zero) < DateTime.Today)
            {
                Data.AllUsedPaths = new List<string>();
                Data.PathExpiryDate = WeekInfo.GetExpiryDate().UtcDateTime;

                // After an expiry the caller gets a new list, not the one stored in the save data,
                // so adding to it does not change the save.
                return new List<string>();
            }

            return Data.AllUsedPaths;
        }
    }
}

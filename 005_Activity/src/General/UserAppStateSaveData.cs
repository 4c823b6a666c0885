/*
 * Reads and writes app-state fields in the globally synced user save data, treating a default
 * DateTime as not yet set. The two date getters store a default on first read, so later reads
 * return the same value.
 */
using System;
using GlobalBehaviours;
using static General.Save.UserSaveData;

namespace General
{
    public class UserAppStateSaveData
    {
        /// <summary>
        /// Fetched anew on each access, so the getters follow whatever save data the global holder
        /// currently has.
        /// </summary>
        private UserAppStateData Data => Global.SyncedUserSaveData.Data.UserAppState;

        public DateTime GetFirstLoginDate()
        {
            return Data.FirstLoginDate == default
                       ? SaveFirstLoginDate()
                       : Data.FirstLoginDate;
        }

        // Save only if it has not been saved yet
        private DateTime SaveFirstLoginDate()
        {
            var time = DateTime.Now;
            Data.FirstLoginDate = time;
            return time;
        }

        public bool MaybeLeftReview()
        {
            return Data.MaybeWroteReview;
        }

        public void SetMaybeLeftReview(bool value)
        {
            Data.MaybeWroteReview = value;
        }

        public DateTime GetNextSpecialOfferPopupDate()
        {
            return Data.NextSpecialOfferPopupDate == default
                       ? SaveDefaultNextSpecialOfferPopupDate()
                       : Data.NextSpecialOfferPopupDate;
        }

        public DateTime SaveNextSpecialOfferPopupDate(DateTime date)
        {
            Data.NextSpecialOfferPopupDate = date;
            return date;
        }

        /// <summary>
        /// Example: a first read at 14:30 on any day stores and returns 00:00 of the following day,
        /// local time.
        /// </summary>
        private DateTime SaveDefaultNextSpecialOfferPopupDate()
        {
            return SaveNextSpecialOfferPopupDate(Tomorrow());
        }

        private DateTime Tomorrow()
        {
            return DateTime.Today + TimeSpan.FromDays(1);
        }
    }
}

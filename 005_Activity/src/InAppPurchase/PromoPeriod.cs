/*
 * Decides whether a free-trial user is in a promotional period near the end of the trial, and
 * which reminder popup is due. DeterminePeriod depends only on its input and the time passed in.
 * PromoPeriodController gathers that input from the subscription details and saved user data, then
 * calls DeterminePeriod with the local time. When the result changes the period, the controller
 * writes it back into the synced save data and resets the popup counter. Under the shown rules a
 * result is either None or SecondPeriod.
 */
using System;
using General.Globals;
using General.Save;
using GlobalBehaviours;
using OBTENEX.Portal.Lib;

namespace InAppPurchase
{
    public static class PromoPeriod
    {
        public enum Period
        {
            None,
            FirstPeriod,
            SecondPeriod
        }
        
        public class Output
        {
            public readonly Period Period;
            public readonly DateTime StartDate;
            public readonly TimeSpan TimeLeft;
            public readonly bool ShouldShowPopup;
            /// <summary>
            /// Not readonly because DeterminePeriod raises it after construction; -1 means no
            /// popup.
            /// </summary>
            public int PopupIndex;
            
            public Output(Period period, DateTime startDate, TimeSpan timeLeft, bool shouldShowPopup, int popupIndex)
            {
                Period = period;
                StartDate = startDate;
                TimeLeft = timeLeft;
                ShouldShowPopup = shouldShowPopup;
                PopupIndex = popupIndex;
            }

            /// <summary>
            /// Returns a new instance on every access, so changing PopupIndex on it affects no
            /// other caller.
            /// </summary>
            public static Output NoActivePeriod => new Output(Period.None, default, default, false, -1);
        }
        
        public class Input
        {
            public bool IsFreeTrial;
            public DateTime TrialExpiry;
            public bool UsedPromoCode;
            public DateTime UserSignUpDate;
            public UserSaveData.PromoPeriodData SaveData;
        }

        /// <summary>
        /// Whole days after sign-up from which a user without a saved period enters the second
        /// period.
        /// </summary>
        private const int SecondPeriodStartDay = 20;

        public static Output DeterminePeriod(Input input, DateTime now)
        {
            // Paid users, users with an expired or invalid trial, and promo-code users never get a
            // promo period.
            if (!input.IsFreeTrial || input.UsedPromoCode)
                return Output.NoActivePeriod;
            // A saved period wins over recomputation and keeps its stored start date and popup
            // progress.
            if (input.SaveData.CurrentPeriod != Period.None)
                return ExistingPromoPeriod(input.SaveData, input.TrialExpiry, now);

            Output newPeriod = NoPromoPeriod(input, now);
            if (newPeriod.Period != Period.None)
            {
                // For a newly entered period, this works out which popup would be due with none
                // shown yet, then keeps the higher index. For example, a user first seen past the
                // halfway point gets index 1 rather than 0.
                Output existingPeriod = ExistingPromoPeriod(
                    new UserSaveData.PromoPeriodData
                    {
                        CurrentPeriod = newPeriod.Period,
                        CurrentPeriodStartDate = newPeriod.StartDate,
                        MaxPopupIndexShown = -1
                    }, input.TrialExpiry, now);
                // In case user is over 20 days in, we aren't supposed to show Popup 1 again (even though it hasn't been marked as seen)
                newPeriod.PopupIndex = Math.Max(newPeriod.PopupIndex, existingPeriod.PopupIndex);
            }
            return newPeriod;
        }

        private static Output NoPromoPeriod(Input input, DateTime now)
        {
            // Only whole days count: 19 days and 23 hours is 19, which is still below the
            // threshold.
            int daysSinceSignUp = (now - input.UserSignUpDate).Days;

            if (daysSinceSignUp >= SecondPeriodStartDay)
                return new Output(Period.SecondPeriod, input.TrialExpiry - TimeSpan.FromDays(10), input.TrialExpiry - now, true, 0);
            return Output.NoActivePeriod;
        }

        private static Output ExistingPromoPeriod(UserSaveData.PromoPeriodData saveData, DateTime trialExpiry, DateTime now)
        {
            // Only a saved second period produces output; any other saved value gives no active
            // period.
            if (saveData.CurrentPeriod == Period.SecondPeriod)
                return CurrentPeriodOutput(saveData, trialExpiry, now);
            return Output.NoActivePeriod;
        }

        private static Output CurrentPeriodOutput(UserSaveData.PromoPeriodData saveData, DateTime endTimestamp, DateTime now)
        {
            // The period lasts through the whole calendar day of expiry. For example, an expiry at
            // day 30 15:00 gives an end of day 31 00:00.
            DateTime endDate = endTimestamp.Date + TimeSpan.FromDays(1);
            if (now > endDate)
                return Output.NoActivePeriod;

            TimeSpan timeLeft = endDate - now;
            TimeSpan duration = endTimestamp - saveData.CurrentPeriodStartDate;
            // For a start at day 20 15:00 and an expiry at day 30 15:00, the duration is 10 days
            // and the halfway point is day 25 15:00. Popup 1 is due from then on unless index 1 or
            // higher was already shown.
            DateTime half = saveData.CurrentPeriodStartDate + duration / 2;
            bool showFirstPopup = saveData.MaxPopupIndexShown < 1 && now >= half;
            
            // Popup 2 becomes due once a day or less is left before the end date, from day 30
            // 00:00 in the example. It takes precedence over popup 1 when both are due.
            bool showSecondPopup = saveData.MaxPopupIndexShown < 2 && timeLeft.TotalDays <= 1;
            bool showPopup = showFirstPopup || showSecondPopup;
            int popupIndex = showSecondPopup ? 2 : showFirstPopup ? 1 : -1;
            return new Output(saveData.CurrentPeriod, saveData.CurrentPeriodStartDate, timeLeft, showPopup, popupIndex);
        }
    }
    
    public static class PromoPeriodController
    {
        public static PromoPeriod.Output CheckPromoPeriod()
        {
            SubscriptionDetails subscriptionDetails = Singleton<GlobalBehaviour>.Instance.IAPManager.SubscriptionDetails;
            PromoPeriod.Input input = new PromoPeriod.Input
            {
                IsFreeTrial = subscriptionDetails.ValidTrialExpiry && subscriptionDetails.IsActiveTrial,
                TrialExpiry = subscriptionDetails.TrialExpiry,
                UsedPromoCode = Global.UserSettings.PlayingUser.AppliedDiscountCode == DiscountCode.PromoCode10 ||
                                Global.UserSettings.PlayingUser.AppliedDiscountCode == DiscountCode.PromoCode12,
                UserSignUpDate = Global.UserSettings.PlayingUser.StartDate,
                SaveData = Global.SyncedUserSaveData.Data.PromoPeriod
            };
            // Local time is used here, as in the trial checks of SubscriptionDetails.
            PromoPeriod.Output output = PromoPeriod.DeterminePeriod(input, DateTime.Now);
            // A changed period resets the saved start date and popup counter, so popups shown in
            // an earlier period don't suppress those of the next. Leaving the period stores None
            // with a default start date.
            if (Global.SyncedUserSaveData.Data.PromoPeriod.CurrentPeriod != output.Period)
            {
                Global.SyncedUserSaveData.Data.PromoPeriod.CurrentPeriod = output.Period;
                Global.SyncedUserSaveData.Data.PromoPeriod.CurrentPeriodStartDate = output.StartDate;
                Global.SyncedUserSaveData.Data.PromoPeriod.MaxPopupIndexShown = -1;
            }
            return output;
        }
    }
}

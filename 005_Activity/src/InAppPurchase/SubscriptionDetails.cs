/*
 * Serializable snapshot of a user's subscription: type, plan, store, status, renewal and trial
 * dates. Each date is paired with a flag saying whether it holds a real value. Derived properties
 * answer what the purchase code asks: whether the user is subscribed, in an active trial, premium,
 * or on the store that fits the current OS. Equality compares the stored fields one by one.
 */
using System;
using General;
using OBTENEX.Portal.Lib;
using UnityEngine;
using static OBTENEX.Portal.Lib.PaidSubscriptionRenewalStatus;

namespace InAppPurchase
{
    [Serializable]
    public class SubscriptionDetails : IEquatable<SubscriptionDetails>
    {
        public ActiveSubscriptionType Type;
        public PaidSubscriptionPlan Plan;
        public PaidSubscriptionStore Store;
        public PaidSubscriptionStatus Status;
        public PaidSubscriptionRenewalStatus RenewalStatus;

        public bool ValidRenewal;
        public DateTime Renewal;
        
        public bool ValidTrialExpiry;
        public DateTime TrialExpiry;
        
        public bool IsSubscribed => Type is ActiveSubscriptionType.Paid or ActiveSubscriptionType.Unlimited;
        
        /// <summary>
        /// A free trial without a valid expiry counts as active indefinitely; otherwise it ends at
        /// TrialExpiry, compared in local time.
        /// </summary>
        public bool IsActiveTrial => Type == ActiveSubscriptionType.FreeTrial && (!ValidTrialExpiry || DateTime.Now < TrialExpiry);
        
        public bool IsPremium => IsSubscribed || IsActiveTrial;
        
        /// <summary>
        /// Unsubscribed users always match. A subscriber matches on Windows when the store is
        /// PaidSubscriptionStore.Stripe, and elsewhere when it is any other store.
        /// </summary>
        public bool SubscriptionMatchesOs => !IsSubscribed || ApplicationValvotix.IsWindows == (Store == PaidSubscriptionStore.Stripe);
        
        public override string ToString()
        {
            return $"Type:{Type} | " +
                   $"Plan:{Plan} | " +
                   $"Store:{Store} | " +
                   $"Status:{Status} | " +
                   $"RenewalStatus:{RenewalStatus} " +
                   $"ValidRenewal:{ValidRenewal} | " +
                   $"Renewal:{Renewal} | " +
                   $"ValidTrialExpiry:{ValidTrialExpiry} | " +
                   $"TrialExpiry:{TrialExpiry}";
        }
        
        /// <summary>
        /// Rounds the remaining days up and clamps at zero: 1.2 days left gives 2, and an expiry
        /// already passed gives 0.
        /// </summary>
        public int DaysLeftInTrial => Mathf.Max(Mathf.CeilToInt((float)(TrialExpiry.ToUniversalTime() - DateTime.UtcNow).TotalDays), 0);

        /// <summary>
        /// Compares all nine stored fields, since the derived properties follow from them.
        /// </summary>
        public bool Equals(SubscriptionDetails other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Type == other.Type &&
                   Plan == other.Plan &&
                   Store == other.Store &&
                   Status == other.Status &&
                   RenewalStatus == other.RenewalStatus &&
                   ValidRenewal == other.ValidRenewal &&
                   Renewal.Equals(other.Renewal) &&
                   ValidTrialExpiry == other.ValidTrialExpiry &&
                   TrialExpiry.Equals(other.TrialExpiry);
        }

        /// <summary>
        /// A new object on every access, so callers can change it without affecting anyone else;
        /// both dates keep their default values.
        /// </summary>
        public static SubscriptionDetails UnlimitedSubscription => new SubscriptionDetails
        {
            Type = ActiveSubscriptionType.Unlimited,
            Plan = PaidSubscriptionPlan.None,
            Store = PaidSubscriptionStore.None,
            Status = PaidSubscriptionStatus.None,
            RenewalStatus = None,
            ValidRenewal = false,
            ValidTrialExpiry = false
        };
    }
}

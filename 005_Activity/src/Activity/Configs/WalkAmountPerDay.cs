/*
 * Serializable answer for how many hours a day the user walks.
 */
using UnityEngine;

namespace Activity.Configs
{
    [System.Serializable]
    public enum WalkAmountPerDay
    {
        LessThanOneHour,
        OneToTwoHours,
        TwoToFourHours,
        MoreThanFourHours,
    }
}

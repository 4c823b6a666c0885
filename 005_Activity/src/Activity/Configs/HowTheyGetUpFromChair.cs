/*
 * Serializable answer for how the user rises from a chair, from assisted to independent.
 */
using System;

namespace Activity.Configs
{
    [Serializable]
    public enum HowTheyGetUpFromChair
    {
        WithHelpFromAnotherPerson,
        WithMyHands,
        WithoutHandsButWithSeveralTries,
        IndependentWithoutHands
    }
}

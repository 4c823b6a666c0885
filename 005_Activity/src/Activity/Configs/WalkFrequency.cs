/*
 * Serializable answer for how often the user walks, from never to often.
 */
using System;

namespace Activity.Configs
{
    [Serializable]
    public enum WalkFrequency
    {
        Never,
        Seldom,
        Sometimes,
        Often,
    }
}

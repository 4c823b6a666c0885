/*
 * Visual states of a challenge level entry, from normal to disabled.
 */
namespace General.ChallengeLevel.UI
{
    public enum LevelDisplayState
    {
        Normal,
        Selected,
        NewlyUnlocked,
        Locked,
        Disabled
    }
}

/*
 * Chooses whether a pickleball shot is aimed at the player or the opponent.
 */
namespace Activity.Pickleball
{
    public enum BallTargeting
    {
        Player,
        Opponent
    }
}

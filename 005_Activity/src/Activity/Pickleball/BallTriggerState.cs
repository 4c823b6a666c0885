/*
 * States of the ball against a hit zone, with one-update Entering and Leaving transitions.
 */
namespace Activity.Pickleball
{
    public enum BallTriggerState
    {
        Outside,
        Inside,
        Entering,
        Leaving
    }
}

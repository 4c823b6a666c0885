/*
 * Grades a pickleball hit as normal, good or super.
 */
namespace Activity.Pickleball
{
    public enum HitType
    {
        Normal,
        Good,
        Super
    }
}

/*
 * Badge tiers, declared from New through Bronze up to Diamond.
 */
namespace General.Badges
{
    public enum BadgeType
    {
        New,
        Bronze,
        Silver,
        Gold,
        Platinum,
        Diamond
    }
}

/*
 * Kinds of temple spawnable: standard, falling or collectible.
 */
namespace Activity.Temple
{
    public enum TempleSpawnableType
    {
        Standard,
        Falling,
        Collectible
    }
}

/*
 * Graphics quality setting: high, low or off.
 */
namespace General.Performance
{
    public enum GraphicsMode
    {
        High,
        Low,
        Off
    }
}

/*
 * Languages the localization layer offers: English and French.
 */
namespace General.Localization
{
    public enum Language
    {
        English,
        French
    }
}

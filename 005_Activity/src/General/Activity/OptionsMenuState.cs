/*
 * Which options menu page is open: main or sound.
 */
namespace General.Activity
{
    public enum OptionsMenuState
    {
        MainMenu,
        SoundMenu
    }
}

/*
 * Window controls: bring to front, minimize, and force landscape.
 */
namespace GlobalBehaviours.WindowManager
{
    public interface IWindowManager
    {
        void BringToForeground();
        void MinimizeWindow();
        void ForceLandscape();
    }
}

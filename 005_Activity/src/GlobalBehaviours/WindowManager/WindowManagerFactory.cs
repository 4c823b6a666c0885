/*
 * Adds the window manager that matches a runtime platform to a given GameObject and returns it as
 * IWindowManager.
 */
using UnityEngine;

namespace GlobalBehaviours.WindowManager
{
    public static class WindowManagerFactory
    {
        public static IWindowManager AddComponentToGameObject(GameObject gameObject, RuntimePlatform platform)
        {
            // Only the Windows player gets real window handling. The macOS editor and player, iOS,
            // Android and the Windows editor get the no-op manager. Any other platform, such as a
            // WebGL or Linux player, throws ArgumentOutOfRangeException, and no component is
            // added.
            switch (platform)
            {
                case RuntimePlatform.WindowsPlayer:
                    return gameObject.AddComponent<WindowsWindowManager>();
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.IPhonePlayer:
                    return gameObject.AddComponent<DoNothingWindowManager>();
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.Android:
                    return gameObject.AddComponent<DoNothingWindowManager>();
                case RuntimePlatform.WindowsEditor:
                    return gameObject.AddComponent<DoNothingWindowManager>();
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(platform), platform, null);
            }
        }
    }
}

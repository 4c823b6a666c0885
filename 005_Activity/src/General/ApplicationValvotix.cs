/*
 * Classifies the running platform into OS families and form factors from Unity's
 * Application.platform. Each Is* property calls a matching static predicate that takes a
 * RuntimePlatform, so the same checks can run on any platform value. The editor counts as its host
 * OS. Platform turns the checks into the ValvotixPlatform enum and logs an error for anything
 * outside Windows, macOS, iOS and Android.
 */
using OBTENEX.Portal.Lib;
using UnityEngine;

namespace General
{
    public static class ApplicationValvotix
    {
        public static bool IsWindows => IsWindowsPlatform(Application.platform);

        public static bool IsWindowsPlatform(RuntimePlatform platform)
        {
            return platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.WindowsPlayer;
        }

        public static bool IsMacOS => IsMacOSPlatform(Application.platform);

        public static bool IsMacOSPlatform(RuntimePlatform platform)
        {
            return platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.OSXPlayer;
        }

        public static bool IsIOS => IsIOSPlatform(Application.platform);

        public static bool IsIOSPlatform(RuntimePlatform platform)
        {
            return platform == RuntimePlatform.IPhonePlayer;
        }

        public static bool IsAndroid => IsAndroidPlatform(Application.platform);

        public static bool IsAndroidPlatform(RuntimePlatform platform)
        {
            return platform == RuntimePlatform.Android;
        }

        public static bool IsApple => IsApplePlatform(Application.platform);

        public static bool IsApplePlatform(RuntimePlatform platform)
        {
            return IsMacOSPlatform(platform) || IsIOSPlatform(platform);
        }

        public static bool IsMobile
        {
            get
            {
                if (!IsIOS && !IsAndroid)
                {
                    return false;
                }

                // Uses the ratio of the longer side to the shorter, so orientation does not
                // matter.
                var biggestDimension = Mathf.Max(Screen.width, Screen.height);
                var smallestDimension = Mathf.Min(Screen.width, Screen.height);

                // For example, 2340x1080 gives 2.17, which is mobile, and 2048x1536 gives 1.33,
                // which is not. A zero-length side makes the float division infinite, which passes
                // the check.
                return (float) biggestDimension / smallestDimension >= 1.7f;
            }
        }

        public static bool IsLaptop => IsLaptopPlatform(Application.platform);

        public static bool IsLaptopPlatform(RuntimePlatform platform)
        {
            return IsWindowsPlatform(platform) || IsMacOSPlatform(platform);
        }

        /// <summary>
        /// Any platform that is not Windows or macOS counts here, including Android phones and iOS
        /// devices that IsMobile also reports.
        /// </summary>
        public static bool IsTablet => !IsLaptop;

        public static ValvotixPlatform Platform
        {
            get
            {
                // Checked in this order, so a Windows editor reports Windows. Only Windows, macOS,
                // iOS and Android are mapped.
                if (IsWindows)
                    return ValvotixPlatform.Windows;
                if (IsMacOS)
                    return ValvotixPlatform.Mac;
                if (IsIOS)
                    return ValvotixPlatform.IPad;
                if (IsAndroid)
                    return ValvotixPlatform.Android;

                Debug.LogError("Undefined platform");
                return ValvotixPlatform.Undefined;
            }
        }
    }
}

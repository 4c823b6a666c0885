/*
 * Gives static, typed access to an ApplicationSettingsBase that Initialize supplies. Each getter
 * casts the stored value, and on any exception it logs and returns a fallback: false, null, or the
 * property's own default. This includes calls made before Initialize, while _settings is still
 * null. Each setter assigns the value and calls Save at once, and it logs failures instead of
 * throwing them.
 */
using log4net;
using System;
using System.Configuration;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    public class AppSettings
    {
        // App identifiers
        public const string TelmeViaAppName = "TelmeVia";
        public const string JaltadorAppName = "JaltadorForWindows";
        
        static readonly ILog Log = LogManager.GetLogger(typeof(AppSettings));

        /// <summary>
        /// Shared by every getter and setter; stays null until Initialize is called.
        /// </summary>
        static ApplicationSettingsBase _settings;

        /// <summary>
        /// Missing or unreadable settings give "", so IsTelmeVia is false.
        /// </summary>
        public static string Application => GetAppSettingAsString("Application") ?? "";
        /// <summary>
        /// A failed read makes Application return "", so the comparison is false rather than
        /// throwing.
        /// </summary>
        public static bool IsTelmeVia => Application == TelmeViaAppName;

        public static string Version
        {
            get => GetAppSettingAsString("Version") ?? "";
            set => SetAppSettingAsString("Version", value);
        }

        public static bool DisableQuit
        {
            get => GetAppSettingAsBool("disableQuit");
            set => SetAppSettingAsBool("disableQuit", value);
        }

        public static string PortalUrl
        {
            get
            {
                string url = GetAppSettingAsString("PortalUrl") ?? "https://portal.jaltador.com/";

                if (url.Length > 0 && !url.EndsWith("/"))
                {
                    url += "/";
                }

                return url;
            }
        }

        public static string NeverRemember
        {
            get => GetAppSettingAsString("NeverRemember") ?? "";
            set => SetAppSettingAsString("NeverRemember", value);
        }

        public static string Culture
        {
            get => GetAppSettingAsString("Culture") ?? "en";
            set => SetAppSettingAsString("Culture", value);
        }

        /// <summary>
        /// Stores saved users as strings with the following format:
        /// "username,remember_token" (base 64 encoded)
        /// </summary>
        public static string[] SavedUsers
        {
            // Returns null, not an empty array, when the read or cast fails, so callers must check
            // for null.
            get => GetAppSettingAsStringArray("SavedUsers");
            set => SetAppSettingAsStringArray("SavedUsers", value);
        }

        /// <summary>
        /// Stores saved users as strings with the following format:
        /// "username,remember_token" (base 64 encoded)
        /// </summary>
        public static string[] SavedUsersV2
        {
            get => GetAppSettingAsStringArray("SavedUsersV2");
            set => SetAppSettingAsStringArray("SavedUsersV2", value);
        }

        /// <summary>
        /// Held in memory only and never passed to Save, so it resets to false on each run.
        /// </summary>
        public static bool IsAutomated { get; set; } = false;

        /// <summary>
        /// Held in memory only; null means no port is set.
        /// </summary>
        public static int? RemoteDebuggingPort { get; set; } = null;

        #region Private Functions

        private static bool GetAppSettingAsBool(string key)
        {
            try
            {
                // A null stored value throws on the unboxing cast, and a non-bool value throws
                // InvalidCastException. Both end in the catch, which gives false.
                return (bool)_settings[key];
            }
            catch (Exception e)
            {
                Log.Error("Error reading configuration setting", e);
                return false;
            }
        }

        private static void SetAppSettingAsBool(string key, bool value)
        {
            try
            {
                _settings[key] = value;
                _settings.Save();
            }
            catch (Exception e)
            {
                Log.Error("Error setting configuration setting", e);
            }
        }

        private static string GetAppSettingAsString(string key)
        {
            try
            {
                // The cast accepts null, so a stored null returns null without logging. A
                // non-string value throws and also returns null.
                return (string)_settings[key];
            }
            catch (Exception e)
            {
                Log.Error("Error reading configuration setting", e);
                return null;
            }
        }

        private static void SetAppSettingAsString(string key, string value)
        {
            try
            {
                _settings[key] = value;
                _settings.Save();
            }
            catch (Exception e)
            {
                Log.Error("Error setting configuration setting", e);
            }
        }

        private static string[] GetAppSettingAsStringArray(string key)
        {
            try
            {
                return (string[])_settings[key];
            }
            catch (Exception e)
            {
                Log.Error("Error setting configuration setting", e);
                return null;
            }
        }

        private static void SetAppSettingAsStringArray(string key, string[] value)
        {
            try
            {
                _settings[key] = value;
                _settings.Save();
            }
            catch (Exception e)
            {
                Log.Error("Error saving configuration setting", e);
            }
        }

        /// <summary>
        /// Must run before any property access. Otherwise every read logs an error and returns its
        /// fallback, and every write is lost.
        /// </summary>
        public static void Initialize(ApplicationSettingsBase settings)
        {
            _settings = settings;
        }

        #endregion
    }
}

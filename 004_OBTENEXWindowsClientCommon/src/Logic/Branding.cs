/*
 * Picks a brand once, when the class is first used, from the application setting, and builds
 * relative image paths for that brand. Each image method puts the brand name into a path template.
 * If this assembly's compiled resource set has no entry for that path, the method falls back to
 * the Jaltador path. The resource keys are read into a cache on the first existence check and
 * reused after that. LoadImage finds a path in the same resource set and turns its stream into a
 * WPF bitmap through a GDI bitmap handle.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media.Imaging;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    public static class Branding
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Branding));

        public enum Brands {Jaltador, TelmeVia, BraleRix}

        #region Fields
        /// <summary>
        /// Stays Jaltador unless InitializeBranding, run from the static constructor, sets
        /// TelmeVia; nothing here ever selects BraleRix.
        /// </summary>
        private static Brands _brand = Brands.Jaltador;
        /// <summary>
        /// The {0} receives the enum name, so Brands.TelmeVia gives
        /// "Images/Branding/TelmeVia/splash.png".
        /// </summary>
        private const string SPLASH_PATH = @"Images/Branding/{0}/splash.png";
        private const string ICON_PATH = @"Images/Branding/{0}/icon_40.png";
        private const string SPINNER_PATH = @"Images/Branding/{0}/portal_spinner_50.gif";

        /// <summary>
        /// Null until the first CheckExistance call. After that it holds the keys for the culture
        /// that was current at that moment, and it is not refreshed.
        /// </summary>
        private static List<string> _resourceFileNamesCache;
        #endregion

        #region Constructors
        static Branding()
        {
            InitializeBranding();
        }
        #endregion

        #region Properties
        #endregion

        #region Methods
        public static Brands GetBrand ()
        {
            return _brand;
        }

        private static void InitializeBranding()
        {
            // Only the TelmeVia application gets its own brand; every other value keeps Jaltador.
            if (AppSettings.Application == "TelmeVia")
            { _brand = Brands.TelmeVia; }
        }

        public static string SplashImg ()
        {
            string val = string.Format(SPLASH_PATH, _brand);
            // The fallback Jaltador path is returned without checking that it exists.
            if (!CheckExistance(val))
            {
                val = string.Format(SPLASH_PATH, Brands.Jaltador); //no splash image for brand, so use the default
            }

            return val;
        }

        public static string Icon()
        {
            string val = string.Format(ICON_PATH, _brand);
            if (!CheckExistance(val))
            {
                val = string.Format(ICON_PATH, Brands.Jaltador); //no icon image for brand, so use the default
            }

            return val;
        }

        public static string Spinner()
        {
            string val = string.Format(SPINNER_PATH, _brand);
            if (!CheckExistance(val))
            {
                val = string.Format(SPINNER_PATH, Brands.Jaltador); //no spinner image for brand, so use the default
            }

            return val;
        }

        private static bool CheckExistance (string path)
        {
            CultureInfo currentCultureInfo = Thread.CurrentThread.CurrentCulture;
            // Compiled resources of the assembly are read from its "<assembly name>.g" resource
            // set, using the current thread culture with parent-culture fallback.
            ResourceManager resourceManager = new ResourceManager(Assembly.GetExecutingAssembly().GetName().Name + ".g", Assembly.GetExecutingAssembly());

            if (_resourceFileNamesCache == null)
            {
                try
                {
                    _resourceFileNamesCache = resourceManager.GetResourceSet(currentCultureInfo, true, true).Cast<object>().Cast<System.Collections.DictionaryEntry>().Select(resource => resource.Key).Cast<string>().ToList();
                }
                finally
                {
                    // Runs even when the enumeration throws. In that case the cache stays null and
                    // the next call tries again.
                    resourceManager.ReleaseAllResources();
                }
            }

            // Resource keys in the .g set are stored in lower case, so the path is lowered before
            // comparing; for example "Images/Branding/TelmeVia/splash.png" matches
            // "images/branding/telmevia/splash.png".
            return _resourceFileNamesCache.Contains(path.ToLower());
        }

        /// <summary>
        /// Returns null when no key equals the lowered path. The comparison is an exact string
        /// match on the lowered text, so only lower-case keys can match.
        /// </summary>
        public static BitmapSource LoadImage (string path)
        {
            CultureInfo currentCultureInfo = Thread.CurrentThread.CurrentCulture;
            ResourceManager resourceManager = new ResourceManager(Assembly.GetExecutingAssembly().GetName().Name + ".g", Assembly.GetExecutingAssembly());
            try
            {
                foreach (System.Collections.DictionaryEntry resource in resourceManager.GetResourceSet(currentCultureInfo, true, true))
                {
                    if ((string)resource.Key == path.ToLower())
                    {
                        using (System.IO.Stream stream = (System.IO.Stream)resource.Value)
                        using (var bitmap = new System.Drawing.Bitmap(stream))
                        {
                            // GetHbitmap creates a GDI object that the garbage collector does not
                            // free, so the finally block deletes it even if the conversion throws.
                            IntPtr hBitmap = bitmap.GetHbitmap();
                            try
                            {
                                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                            }
                            finally
                            {
                                DeleteObject(hBitmap);
                            }
                        }
                    }
                }
            }
            finally
            {
                resourceManager.ReleaseAllResources();
            }
            return null;
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
        #endregion
    }
}

/*
 * Central static source of build, brand and environment facts, plus small logging helpers. Brand
 * is fixed, and brand-keyed switches map it to portal URLs, URI scheme, app name, bundle
 * identifier and Apple app ID; each switch throws ArgumentOutOfRangeException for a brand it does
 * not list. PortalUrl drives the environment: Environment compares it against the current brand's
 * QA and live portal URLs. The environment string and label are computed once at type
 * initialization and feed the remote logging context. CensorLog and CensorApiToken mask the API
 * token inside log text, and the XML helper turns a serializable object into a string for logging.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml.Serialization;
using BrowserApp;
using General.Globals;
using General.Utilities;
using SceneControllers;
using UnityEngine;

namespace General.Debugging
{
    public static class DebugUtils
    {
        public enum EnvironmentType
        {
            NotSet,
            QA,
            Live,
        }
        
        private const string DefaultInstallationParentDirectoryName = "Jaltador";
        private const string JenkinsBuildParentDirectoryPrefix = "jaltador_qa_Unity--";
        private const string PortalQaUrlDefault = "https://qa.portal.example/";
        private const string PortalLiveUrlDefault = "https://web.portal.example/";
        private const string PortalQaUrlSyrivio = "https://qa.brand2.example/";
        private const string PortalLiveUrlSyrivio = "https://brand2.example/";
        private const string SyrivioUrlProd = "https://prod.partner.example/";
        private const string SyrivioUrlDev = "https://qa.partner.example/";
        
        private const string DefaultUriScheme = "com.jaltador.telmevia";
        private const string SyrivioUriScheme = "rctbalance";
        private const string DefaultBundleIdentifier = "com.jaltador.homeLive";
        private const string SyrivioBundleIdentifier = "com.bralerix.rctfit";
        private const string AndroidBundleIdentifier = "com.jalrazo.telmevia";

        /// <summary>
        /// Static field initializers run in textual order. GetEnvironmentLabel reads
        /// BuildTimestamp, EnvironmentString and AppParentDirectory, so the build config, parent
        /// directory and environment string must stay above EnvironmentLabel; moving one of them
        /// below it would leave that value null when the label is built.
        /// </summary>
        private static readonly Configuration.BuildConfig BuildConfigJson = Configuration.BuildConfig.GetConfig();
        private static readonly string AppParentDirectory = GetAppParentDirectory();
        /// <summary>
        /// The physical address of the first network interface, computed once at type
        /// initialization; see GetUid.
        /// </summary>
        public static readonly string ClientInterfaceAppUid = GetUid();
        public static readonly string EnvironmentString = GetEnvironmentString();
        public static readonly string EnvironmentLabel = GetEnvironmentLabel();
        
        public static string PortalQaUrl =>
            Brand switch
            {
                Branding.Brand.Default => PortalQaUrlDefault,
                Branding.Brand.BraleRix => PortalQaUrlSyrivio,
                _ => throw new ArgumentOutOfRangeException()
            };
        
        private static string PortalLiveUrl =>
            Brand switch
            {
                Branding.Brand.Default => PortalLiveUrlDefault,
                Branding.Brand.BraleRix => PortalLiveUrlSyrivio,
                _ => throw new ArgumentOutOfRangeException()
            };

        public static string AppleAppId =>
            Brand switch
            {
                Branding.Brand.Default => "YOUR_APPLE_APP_ID",
                Branding.Brand.BraleRix => "YOUR_BRAND2_APPLE_APP_ID",
                _ => throw new ArgumentOutOfRangeException()
            };

        public static string BuildTimestamp => BuildConfigJson.buildTimeStamp;
        
        public static int BuildNumber => BuildConfigJson.buildNumber;
        
        public static string AppVersion => Application.version;
        
        /// <summary>
        /// Brand is fixed at Default, so the BraleRix arms below are reachable only through the
        /// methods that take a brand argument.
        /// </summary>
        public static Branding.Brand Brand => Branding.Brand.Default;
  
        /// <summary>
        /// True only for the default brand on a non-Android platform; with Brand fixed, this
        /// reduces to "not Android".
        /// </summary>
        public static bool IAPSupported => Brand == Branding.Brand.Default && !ApplicationValvotix.IsAndroid;
        
        public static bool LowRomEnabled => false;

        public static string PortalUrl
        {
            get
            {
                // On Windows the portal URL comes from the startup arguments parsed by
                // BrowserAppCommunicator. Every other platform gets the current brand's QA URL,
                // which makes Environment report QA there.
                if (ApplicationValvotix.IsWindows)
                {
                    return BrowserAppCommunicator.StartupArgsParser.PortalEnvironmentURL;
                }
         
                return PortalQaUrl;
            }
        }
        
        /// <summary>
        /// Runs before the first scene loads and reads PortalUrl once, discarding the value, so the
        /// lookup, including the Windows startup-argument path, happens before any scene code asks
        /// for it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void PreWarm()
        {
            _ = PortalUrl;
        }
        
        /// <summary>
        /// Built from whatever PortalUrl returns, so on Windows it follows the portal passed at
        /// startup.
        /// </summary>
        public static string PrivacyPolicyUrl =>
            UrlUtils.Combine(PortalUrl, "About/PrivacyNotice");

        public static EnvironmentType Environment
        {
            get
            {
                // The QA URL is checked first, then the live URL, using exact string equality; a
                // Windows startup URL that differs only by case or a trailing slash yields NotSet.
                if (PortalUrl == PortalQaUrl)
                {
                    return EnvironmentType.QA;
                }

                if (PortalUrl == PortalLiveUrl)
                {
                    return EnvironmentType.Live;
                }

                return EnvironmentType.NotSet;
            }
        }
        
        /// <summary>
        /// Live maps to the production URL; QA and NotSet both map to the development URL.
        /// </summary>
        public static string SyrivioUrl => Environment == EnvironmentType.Live ? SyrivioUrlProd : SyrivioUrlDev;
        
        public static string GetUriScheme(Branding.Brand brand) =>
            brand switch
            {
                Branding.Brand.Default => DefaultUriScheme,
                Branding.Brand.BraleRix => SyrivioUriScheme,
                _ => throw new ArgumentOutOfRangeException()
            };
        
        public static string UriScheme => GetUriScheme(Brand);

        public static string GetAppName(Branding.Brand brand) => 
            brand switch
            {
                Branding.Brand.Default => "TelmeVia",
                Branding.Brand.BraleRix => "SYRIVIO Balance",
                _ => throw new ArgumentOutOfRangeException(nameof(brand), brand, null)
            };

        /// <summary>
        /// In the editor the name comes from the brand table; built players use the product name
        /// set in the build.
        /// </summary>
        public static string AppName => Application.isEditor ? GetAppName(Brand) : Application.productName;

        public static string GetBundleIdentifier(Branding.Brand brand, bool isAndroid)
        {
            // Android builds share one identifier whatever the brand; the brand switch applies
            // only on other platforms.
            if (isAndroid)
            {
                return AndroidBundleIdentifier;
            }

            return brand switch
            {
                Branding.Brand.Default => DefaultBundleIdentifier,
                Branding.Brand.BraleRix => SyrivioBundleIdentifier,
                _ => throw new ArgumentOutOfRangeException(nameof(brand), brand, null)
            };
        }
        
        /// <summary>
        /// Assertion style: a warning is logged only when the condition is false.
        /// </summary>
        public static void LogWarningIfFail(bool condition, string message)
        {
            if (condition)
            {
                return;
            }

            Debug.LogWarning(message);
        }

        public static void LogErrorIfFail(bool condition, string message)
        {
            if (condition)
            {
                return;
            }

            Debug.LogError(message);
        }

        public static void LogUnlessEditor(string message)
        {
            Debug.Log(message);
        }

        public static void LogErrorUnlessEditor(string message)
        {
            Debug.LogError(message);
        }

        public static void LogWarningUnlessEditor(string message)
        {
            Debug.LogWarning(message);
        }

        public static string CensorLog(string logLine, string apiToken = null)
        {
            // With no token passed, the token held by AppSettings is used. If there is no
            // AppSettings instance, or it reports no valid token, the line is returned unchanged.
            if (string.IsNullOrEmpty(apiToken))
            {
                if (AppSettings.Instance == null || !AppSettings.Instance.HasValidApiToken)
                {
                    return logLine;
                }

                apiToken = AppSettings.Instance.ApiToken;
            }

            // The search and replace are ordinal, and every occurrence is masked. For the token
            // "abcd1234wxyz", the line "token=abcd1234wxyz" becomes "token=abcd...wxyz".
            if (logLine.IndexOf(apiToken, StringComparison.Ordinal) != -1)
            {
                return logLine.Replace(apiToken, CensorApiToken(apiToken));
            }

            return logLine;
        }

        public static string CensorApiToken(string apiToken)
        {
            if (string.IsNullOrEmpty(apiToken))
            {
                return apiToken;
            }

            // Keeps the first four and last four characters around three dots; null or empty input
            // is returned as it is.
            var firstPart = apiToken.Substring(0, 4);
            var lastPart = apiToken[^4..];
            return $"{firstPart}...{lastPart}";
        }

        private static string GetEnvironmentLabel()
        {
            // Builds "[env.timestamp.platform.dir]" and leaves out the directory segment when it
            // is empty. For example, EnvironmentString "QA", platform WindowsPlayer and parent
            // directory "123" give "[QA.<timestamp>.WindowsPlayer.123]".
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("[");
            stringBuilder.Append(EnvironmentString);
            stringBuilder.Append(".");
            stringBuilder.Append(BuildTimestamp);
            stringBuilder.Append(".");
            stringBuilder.Append(Application.platform);
            if (!string.IsNullOrEmpty(AppParentDirectory))
            {
                stringBuilder.Append(".");
                stringBuilder.Append(AppParentDirectory);
            }

            stringBuilder.Append("]");
            return stringBuilder.ToString();
        }
        
        private static string GetEnvironmentString()
        {
            // Upper-cases the enum name, so Live becomes "LIVE"; a non-default brand would add "_"
            // and the brand name.
            var environmentString = Environment.ToString().ToUpper() ?? "";
            if (Brand != Branding.Brand.Default)
            {
                environmentString += "_" + Brand;
            }
            return environmentString; 
        }

        /// <summary>
        /// On a Windows player this takes the name of the folder two levels above the data folder.
        /// The default install folder yields empty, and CI build folders lose their prefix, for
        /// example "jaltador_qa_Unity--123" gives "123".
        /// </summary>
        private static string GetAppParentDirectory()
        {
            // The editor gets a fixed marker, and non-Windows players get
            // AppSettings.VersionForPortal instead of a folder name.
            if (Application.isEditor)
            {
                return "NoBuildVersion-Editor";
            }
            
            if (Application.platform != RuntimePlatform.WindowsPlayer)
            {
                return AppSettings.VersionForPortal;
            }
            
            var appDirectory = new DirectoryInfo(Application.dataPath).Parent;
            if (appDirectory == null)
            {
                // The "?" and "??" returns show which step of the folder walk found no parent.
                return "?";
            }

            var parentDirectory = appDirectory.Parent;
            if (parentDirectory == null)
            {
                return "??";
            }
            
            var parentDirectoryName = parentDirectory.Name;
            if (parentDirectoryName == DefaultInstallationParentDirectoryName)
            {
                return string.Empty;
            }

            // Removes the build-folder prefix wherever it appears in the name; any other name is
            // returned unchanged.
            return parentDirectoryName.Replace(JenkinsBuildParentDirectoryPrefix, string.Empty);
        }
        
        private static string GetUid()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            string address = "MISSING NIC!";

            // Takes the first interface in the order GetAllNetworkInterfaces returns them, so the
            // value follows that order. With no interfaces, the fixed missing marker is returned.
            NetworkInterface nic = nics.FirstOrDefault();
            if (nic != null)
            {
                address = nic.GetPhysicalAddress().ToString();
            }

            return address;
        }
        
        public static string GetSerializableClassAsXml_sensitive<T>(T wcfClass)
        {
            try
            {
                // Serializes with XmlSerializer for the static type T. An
                // InvalidOperationException is logged as a warning and turned into an empty
                // string; other exception types propagate to the caller.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                using StringWriter textWriter = new StringWriter();
                // The XmlWriter is disposed before the StringWriter is read, so its buffered
                // output is flushed into the text first.
                using (var writer = System.Xml.XmlWriter.Create(textWriter))
                {
                    serializer.Serialize(writer, wcfClass);
                }
                return textWriter.ToString();
            }
            catch (InvalidOperationException e)
            {
                Debug.LogWarningFormat("Failed to log serializable class{0}{1}", System.Environment.NewLine, e);
            }

            return string.Empty;
        }
    }
}

/*
 * Prepares the process at startup: sets the working directory to the entry assembly's folder,
 * loads settings, sets up logging, installs exception handling, checks the config file and logs
 * the arguments. The directory is set first so relative paths resolve next to the executable, and
 * the first log line comes after Logger.Setup.
 */
using log4net;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    public static class StartupHelper
    {
        public static string AssemblyDirectory => Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

        public static string ClientInterfaceAppFilePath => AssemblyDirectory + "\\OBTENEX.Windows.Client.exe";

        private static readonly ILog Log = LogManager.GetLogger(typeof(StartupHelper));
        
        public static void Initialize(ApplicationSettingsBase settings, string[] args)
        {
            Directory.SetCurrentDirectory(AssemblyDirectory);
            AppSettings.Initialize(settings);
            Logger.Setup();
            Log.Info($"[Startup] Initializing...");

            ExceptionHandler.SetupExceptionHandling(ClientInterfaceAppFilePath);

            ConfigFileValidator.ValidateAndHandleCorruption(ClientInterfaceAppFilePath);
            CommandLineArgsHelper.LogArguments(args);
        }
    }
}

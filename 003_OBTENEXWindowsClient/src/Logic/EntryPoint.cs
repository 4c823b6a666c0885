using System;
using OBTENEX.Windows.Client.Properties;
using OBTENEX.Windows.ClientCommon.Logic;
using log4net;

namespace OBTENEX.Windows.Client.Logic
{
    public static class EntryPoint
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EntryPoint));

        [STAThread]
        public static void Main(string[] args)
        {
            // Settings and arguments must be handed to StartupHelper before anything reads
            // StartupHelper.ClientInterfaceAppFilePath.
            StartupHelper.Initialize(Settings.Default, args);

            // This flag throws before the manager exists, so it exercises crash handling at the
            // earliest point.
            if (CommandLineArgsHelper.HasForceCrashOnStartup(args))
                throw new Exception("--force-crash-on-startup flag was passed");

            StartAppManager(args);
        }

        private static void StartAppManager(string[] args)
        {
            // single instance is disabled for automated test launches
            var isSingleInstance = !CommandLineArgsHelper.IsAutomatedTestLaunch(args);

            Log.InfoFormat("[Startup] Creating AppManager (isSingleInstance={0})", isSingleInstance);
            // With single instance off, every launch runs its own copy instead of forwarding
            // arguments.
            var appManager = new AppManager(isSingleInstance);

            Log.Info("[Startup] Calling AppManager.Run");
            // start the application manager - starts the WPF app or hands the args to the running instance
            appManager.Run(args);

            Log.Info("[Shutdown] AppManager.Run returned");
        }
    }
}

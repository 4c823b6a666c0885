using System;
using System.Linq;
using OBTENEX.Windows.ClientCommon.Logic;
using log4net;
using Microsoft.VisualBasic.ApplicationServices;
using UnhandledExceptionEventArgs = Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs;

namespace OBTENEX.Windows.Client.Logic
{
    /// <summary>
    ///     Application Manager to allow only one instance
    /// </summary>
    public class AppManager : WindowsFormsApplicationBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(AppManager));
        /// <summary>
        /// The WPF App is created inside this manager so its resources load on the thread that runs
        /// the single-instance logic.
        /// </summary>
        private App _app; // create WPF application so that we can load the resource

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="isSingleInstance">should we restrict to single instance</param>
        public AppManager(bool isSingleInstance = true)
        {
            IsSingleInstance = isSingleInstance;

            Log.InfoFormat("[Startup] AppManager constructed (IsSingleInstance={0})", isSingleInstance);
        }

        /// <summary>
        ///     Starting centerpiece for application
        /// </summary>
        /// <param name="e"></param>
        /// <returns>should always be false</returns>
        protected override bool OnStartup(StartupEventArgs e)
        {
            Log.Info("[Startup] AppManager.OnStartup - first instance, creating App");
            try
            {
                // App.Run blocks until the WPF application shuts down, so this method returns only
                // when the launcher is closing.
                _app = new App();
                Log.Info("[Startup] AppManager.OnStartup - calling App.Run");
                _app.Run();
                Log.Info("[Shutdown] AppManager.OnStartup - App.Run returned");
            }
            catch (Exception ex)
            {
                Log.Error("Unhandled exception in App.Run", ex);
            }

            // Returning false tells the base class not to start its own Windows Forms message
            // loop, since WPF already ran one.
            return false;
        }

        /// <summary>
        ///     Handle any other instances - called when another instance tries to spawn - make sure the window is in the foreground
        /// </summary>
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            try
            {
                Log.Info("[Startup] AppManager.OnStartupNextInstance - subsequent app launch detected");
                base.OnStartupNextInstance(eventArgs);
                // _app is null until the first instance has created it, so a launch arriving
                // earlier is only logged.
                if (_app != null)
                {
                    // Only the first argument of the later launch is passed on; with no arguments
                    // the game is just brought forward.
                    var arg = eventArgs.CommandLine.Any() ? eventArgs.CommandLine[0] : null;
                    _app.Activate(arg);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Problem activating other running instance", ex);
            }
        }

        /// <summary>
        ///     Handle shutdown of the Application Manager
        /// </summary>
        protected override void OnShutdown()
        {
            Log.Info("[Shutdown] AppManager.OnShutdown");
            base.OnShutdown();
            Log.Info("[Shutdown] AppManager.OnShutdown complete");
        }

        /// <summary>
        ///     Handle crash of application
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        protected override bool OnUnhandledException(UnhandledExceptionEventArgs e)
        {
            Log.Error("AppManager::OnUnhandledException", e.Exception);
            // The base class decides whether the exception is treated as handled; this override
            // only logs it.
            return base.OnUnhandledException(e);
        }
    }
}

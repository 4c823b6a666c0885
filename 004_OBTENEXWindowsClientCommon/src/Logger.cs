using System;
using System.IO;
using OBTENEX.Windows.ClientCommon;
using OBTENEX.Windows.ClientCommon.Loggly;
using OBTENEX.Windows.ClientCommon.Logic;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;

namespace OBTENEX.Windows.ClientCommon
{
    /// <summary>
    /// Configures log4net in code; call Setup once at startup, because every call adds another full
    /// set of appenders to the root logger.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Warn the user (once) via a Windows Application Event when the log file can't be opened
        /// for writing because another process (e.g. an elevated session on a multi-user box)
        /// owns the locked file.  The in-app log IS that file, so once it's locked the app can
        /// no longer say anything about it — this out-of-band signal is the only way support
        /// finds out.  Fires only when the file appender's once-only error handler trips.
        /// </summary>
        private static void ReportUnusableLogFile(RollingFileAppender roller)
        {
            // A check is possible only once ActivateOptions has tried to open the file; an enabled
            // handler means no error was raised, so nothing is reported.
            if (!(roller.ErrorHandler is log4net.Util.OnlyOnceErrorHandler errorHandler) || errorHandler.IsEnabled)
            {
                return;
            }

            WindowsEventLog.Warn(
                "Jaltador cannot write its log file " + roller.File + " for Windows account " +
                System.Environment.UserName + ". " + errorHandler.ErrorMessage +
                " " + errorHandler.Exception?.Message);
        }

        public static void Setup()
        {
            Hierarchy hierarchy = (Hierarchy) LogManager.GetRepository();

            log4net.Layout.PatternLayout patternLayout = new log4net.Layout.PatternLayout();
            patternLayout.ConversionPattern = "%utcdate{yyyy-MM-dd HH:mm:ss} UTC: %-5level – %message%newline";
            patternLayout.ActivateOptions();

            RollingFileAppender roller = new RollingFileAppender();
            // Relative path, so it resolves against the current directory; the user name keeps
            // each Windows account on its own file.
            roller.File = "logs\\log-" + System.Environment.UserName + ".txt";
            roller.AppendToFile = true;
            roller.RollingStyle = RollingFileAppender.RollingMode.Date;
            roller.DatePattern = "yyyyMMdd";
            roller.Layout = patternLayout;
            roller.MaxSizeRollBackups = 10;
            // With date rolling, a new file starts each day; the size limit and the 10 backups
            // have no effect in this mode.
            roller.MaximumFileSize = "1GB";
            roller.ActivateOptions();
            ReportUnusableLogFile(roller);

            hierarchy.Root.AddAppender(roller);

            ConsoleAppender console = new ConsoleAppender();
            console.Layout = patternLayout;
            console.ActivateOptions();
            hierarchy.Root.AddAppender(console);

            // Default endpoint; it is replaced when a portal URL can be read, so logs go through
            // the portal proxy instead.
            string rootUrl = "https://logs-01.loggly.com/";

            try
            {
                // Settings may not be initialised yet, which can throw; the default endpoint is
                // then kept.
                string portalUrl = AppSettings.PortalUrl;
                if (!string.IsNullOrEmpty(portalUrl))
                {
                    rootUrl = portalUrl + "logglyproxy/";
                }
            }
            catch (Exception)
            {
                // Fall back to the default URL
            }

            ValvotixLogglyAppender loggly = new ValvotixLogglyAppender
            {
                RootUrl = rootUrl,
                InputKey = "YOUR_LOGGLY_INPUT_KEY",
                Tag = "browserapp"
            };
            loggly.ActivateOptions();
            hierarchy.Root.AddAppender(loggly);

            // Debug is the lowest level used here, so every appender receives Debug, Info, Warn
            // and Error events.
            hierarchy.Root.Level = log4net.Core.Level.Debug;
            hierarchy.Configured = true;
        }
    }
}

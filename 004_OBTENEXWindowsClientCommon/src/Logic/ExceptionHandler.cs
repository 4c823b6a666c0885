/*
 * Sends three kinds of unhandled exceptions down one path: AppDomain, TaskScheduler unobserved and
 * WPF dispatcher. That path logs the exception and then runs one blocking update check per
 * process. The flag is set only after the check returns, so if the check throws, a later exception
 * tries again. The UpdateManager it creates is disposed at once, which stops its timer. Both setup
 * methods write the same shared path field, so the last call decides which app path a later update
 * uses.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using OBTENEX.Windows.ClientCommon.Updater;
using log4net;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    public static class ExceptionHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExceptionHandler));

        private static string _clientInterfaceAppFilePath;
        private static bool _hasCheckedForUpdatesDuringUnhandledException;

        public static void SetupExceptionHandling(string clientInterfaceAppFilePath)
        {
            _clientInterfaceAppFilePath = clientInterfaceAppFilePath;

            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledExceptionHandler;
            TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;
        }

        public static void SetupExceptionHandlingForDispatcher(Dispatcher dispatcher, Application application, string clientInterfaceAppFilePath)
        {
            _clientInterfaceAppFilePath = clientInterfaceAppFilePath;

            // Invoke runs the subscription on the dispatcher's thread and blocks the caller until
            // it is done.
            dispatcher.Invoke(() =>
            {
                application.DispatcherUnhandledException += DispatcherUnhandledExceptionHandler;
            });
        }

        private static void AppDomainUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception exception = (Exception)args.ExceptionObject;

            string source = $"Application error [IsTerminating: {args.IsTerminating}]";
            ProcessUnhandledException(source, exception);
        }

        private static void DispatcherUnhandledExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            string source = "Dispatcher exception: " + args.Exception.Message;
            ProcessUnhandledException(source, args.Exception);
        }

        private static void TaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
        {
            string source = "TaskScheduler exception: " + args.Exception.Message;
            ProcessUnhandledException(source, args.Exception);
        }

        private static void ProcessUnhandledException(string message, Exception exception)
        {
            Log.Error(message, exception);

            // Notify / try to update
            try
            {
                if (!_hasCheckedForUpdatesDuringUnhandledException)
                {
                    // If an update is found, this call goes on to run the update steps and shut
                    // the app down before the UpdateManager is disposed.
                    UpdateManager.CreateUpdaterAndCheckForUpdate_blocking(Application.Current, _clientInterfaceAppFilePath).Dispose();
                    // Set after the call so that only a completed check stops later exceptions
                    // from checking again.
                    _hasCheckedForUpdatesDuringUnhandledException = true;
                }
            }
            catch (Exception updaterException)
            {
                Log.Error(message, updaterException);
            }
        }
    }
}

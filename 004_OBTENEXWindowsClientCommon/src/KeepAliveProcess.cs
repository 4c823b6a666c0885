/*
 * Compiles an embedded C# program into an executable beside the app and runs it as a watchdog that
 * relaunches the client interface app. The watchdog relaunches only when neither the client
 * process nor the updater process has been seen on two checks in a row. Start first runs End,
 * which kills any running watchdog and deletes the executable. It then recompiles the source text
 * and launches the new executable with four quoted arguments. ClientInterfaceAppFilePath must be
 * set before Start, because StartProcess puts it into the first argument.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using OBTENEX.Windows.ClientCommon.Logic;
using OBTENEX.Windows.ClientCommon.Updater;
using log4net;
using Microsoft.CSharp;

namespace OBTENEX.Windows.ClientCommon
{
    public static class KeepAliveProcess
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(KeepAliveProcess));

        private const string ProcessName = "Jaltador-KeepAlive";

        /// <summary>
        /// One path serves as the compile output, the file that is launched and the file that End
        /// deletes. The running copy is found by the bare ProcessName, because GetProcessesByName
        /// matches names without the ".exe" extension.
        /// </summary>
        private static string AssemblyPath => AppDomain.CurrentDomain.BaseDirectory + "\\" + ProcessName + ".exe";

        /// <summary>
        /// Passed to CSharpCodeProvider as its "CompilerVersion" option, which selects the .NET 4
        /// compiler used for the generated source.
        /// </summary>
        private const string CompilerVersion = "v4.0";

        /// <summary>
        /// If this is null when StartProcess runs, interpolation turns the first argument into an
        /// empty quoted string. The watchdog still receives four arguments, but its Process.Start
        /// on an empty path throws, and it only logs the failure on each cycle.
        /// </summary>
        public static string ClientInterfaceAppFilePath { get; set; }

        public static void Start()
        {
            // Always restart the keep-alive process, so that any changes to the executable are applied
            End();

            // Compiling after End means a running watchdog no longer holds the output file.
            // Compile errors are only logged and StartProcess still runs; its launch failure is
            // caught and logged too.
            CreateAssembly();
            StartProcess();
        }

        public static void End()
        {
            // GetProcessesByName looks at the whole local machine, so copies running in other
            // Windows sessions count here, and EndProcess kills them as well.
            if (IsProcessRunning())
            {
                EndProcess();
            }
            else
            {
                Log.Info("No KeepAlive process to end");
            }

            // After exiting and causing a partial delay (e.g., by writing to the log or similar),
            // it is occasionally possible that the KeepAlive.exe process won't cover an intermittent
            // gap in processes while wyUpdate runs, because it can't be restarted due to a still-in-use error;
            // therefore, delete the file (if possible)  (should eventually get deleted anyway)
            FileHelper.SafeFileDelete(AssemblyPath);
        }

        #region Private Functions

        private static bool IsProcessRunning()
        {
            Process[] processes = Process.GetProcessesByName(ProcessName);
            return processes.Length > 0;
        }

        private static void CreateAssembly()
        {
            // A new provider and compiler run on every Start, so each restart writes a fresh
            // executable from the text in GetKeepAliveProgramAsText.
            CSharpCodeProvider csc = new CSharpCodeProvider(new Dictionary<string, string>
            {
                { "CompilerVersion", CompilerVersion }
            });

            // System.dll is referenced because the generated program uses Process and EventLog
            // from it; the other two references cover the core types it needs.
            var parameters = new System.CodeDom.Compiler.CompilerParameters(
                new[]
                {
                    "mscorlib.dll",
                    "System.Core.dll",
                    "System.dll" // For Process
                }) // For EventLog
            {
                GenerateExecutable = true, OutputAssembly = AssemblyPath
            };
            var results = csc.CompileAssemblyFromSource(parameters, GetKeepAliveProgramAsText());

            // Warnings are also reported in Errors, so any entry at all makes this path log each
            // message text. The method does not throw, and the caller cannot tell that compilation
            // failed.
            if (results.Errors.Count > 0)
            {
                Log.Error("Error compiling KeepAliveProcess assembly");

                results.Errors.Cast<System.CodeDom.Compiler.CompilerError>()
                    .ToList()
                    .ForEach(error => Log.Error(error.ErrorText));
            }
        }

        /// <summary>
        /// The generated Main wants exactly four arguments, in this order: app path, client process
        /// name, updater process name, and the argument passed back to the relaunched app. It loops
        /// forever: it sleeps 3 s, and if neither process is running it sleeps 5 s and checks
        /// again. Only a second miss, so at least 8 s without either process, leads to a relaunch.
        /// It writes to the Windows Application event log with ID 9999. Only killing the process
        /// ends it.
        /// </summary>
        private static string GetKeepAliveProgramAsText()
        {
            var text = 
                @"
using System;
using System.Diagnostics;
using System.Threading;

namespace OBTENEX.Windows.Client.Logic
{
    public static class KeepAliveGeneratedAssembly
    {
        private static string _clientInterfaceAppPath;
        private static string _clientInterfaceProcessName;
        private static string _wyUpdateProcessName;
        private static string _keepAliveArgument;

        private const int InitialCheckTimeInterval_ms = 3000;
        private const int SecondaryCheckTimeInterval_ms = 5000;

        /// <remarks>
        ///     Use existing source so we don't have to create a new source (which requires administrative privileges
        ///     (However, this makes it harder to look through the Windows Event Viewer)
        /// </remarks>
        private const string EventLogSource = ""Application"";

        private const int EventID = 9999;

        public static void Main(string[] args)
        {
            string concatenatedArg = string.Join("" | "", args);
            LogInfo(""Starting Jaltador KeepAlive with arguments: "" + concatenatedArg);

            if (args.Length != 4)
            {
                LogError(""Incorrect number of command line arguments. Exiting.."");
                return;
            }

            // Parse starting arguments
            _clientInterfaceAppPath = args[0];
            _clientInterfaceProcessName = args[1];
            _wyUpdateProcessName = args[2];
            _keepAliveArgument = args[3];

            // Ensure the app is always running
            while (true)
            {
                Thread.Sleep(InitialCheckTimeInterval_ms);

                if (AreAnyJaltadorProcessesRunning()) continue;

                // Wait a little bit and check again,
                // just in case we're in the middle of switching between Jaltador app and wyUpdate processes
                Thread.Sleep(SecondaryCheckTimeInterval_ms);

                if (AreAnyJaltadorProcessesRunning()) continue;

                // No Jaltador processes have been detected for a while -- assume app has crashed and re-launch the app
                try
                {
                    Process.Start(_clientInterfaceAppPath, _keepAliveArgument);
                }
                catch (Exception e)
                {
                    string message = string.Format(""Failed to start process. Filename: {0} | Args: {1} | Exception: {2}"", _clientInterfaceAppPath, _keepAliveArgument, e);
                    LogError(message);
                }
            }
        }

        private static void LogInfo(string message)
        {
            EventLog.WriteEntry(EventLogSource, message, EventLogEntryType.Information, EventID);
        }

        private static void LogError(string message)
        {
            EventLog.WriteEntry(EventLogSource, message, EventLogEntryType.Error, EventID);
        }

        private static bool AreAnyJaltadorProcessesRunning()
        {
            return IsProcessRunning(_clientInterfaceProcessName) || IsProcessRunning(_wyUpdateProcessName);
        }

        private static bool IsProcessRunning(string process)
        {
            Process[] processes = Process.GetProcessesByName(process);
            return processes.Length != 0;
        }
    }
}
            ";

            return text;
        }

        private static void StartProcess()
        {
            // The order here must match args[0]..args[3] in the generated Main. Each value is
            // quoted so that a path with spaces stays one argument.
            string arguments =
                $"\"{ClientInterfaceAppFilePath}\"" +
                " \"OBTENEX.Windows.Client\"" +
                $" \"{WyUpdate.ProcessName}\"" +
                " \"StartedByKeepAlive\"";

            var startInfo = new ProcessStartInfo
            {
                Arguments = arguments,
                CreateNoWindow = true,
                FileName = AssemblyPath,
                UseShellExecute = false,
            };

            // Disposing the Process object only releases this side's handle; the started watchdog
            // keeps running after the using block.
            using (var keepAliveProcess = new Process() { StartInfo = startInfo })
            {
                try
                {
                    Log.Info("Starting KeepAlive process");
                    keepAliveProcess.Start();
                }
                catch (Exception e)
                {
                    Log.Error("Failed to start KeepAlive process", e);
                }
            }
        }

        private static void EndProcess()
        {
            var processes = Process.GetProcessesByName(ProcessName);

            foreach (var process in processes)
            {
                try
                {
                    Log.InfoFormat("Ending KeepAlive process {0} in Windows session {1}", process.Id, process.SessionId);

                    // Kill is asynchronous, so WaitForExit(3000) waits up to 3 s for the process
                    // to actually exit. A timeout is only logged, and End's later file delete may
                    // then fail because the file is still in use.
                    process.Kill();

                    if (process.WaitForExit(3000))
                    {
                        Log.InfoFormat("KeepAlive process {0} ended", process.Id);
                    }
                    else
                    {
                        Log.ErrorFormat("KeepAlive process {0} did not end within 3 s", process.Id);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Failed to end KeepAlive process", e);
                }
            }
        }
        #endregion
    }
}

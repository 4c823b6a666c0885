/*
 * Answers questions about the command-line arguments. Flags must match a whole argument, ignoring
 * case, while valued options of the form "--name=value" are found by prefix and split on '='. The
 * Get methods call the matching Has method first; when the option is absent they log an error and
 * return an empty string (or null for the port).
 */
using System;
using System.Linq;
using log4net;

namespace OBTENEX.Windows.ClientCommon.Logic
{
    public static class CommandLineArgsHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CommandLineArgsHelper));

        public static void LogArguments(string[] args)
        {
            foreach (string arg in args)
            {
                Log.InfoFormat("Command line arg: {0}", arg);
            }
        }


        public static bool HasForceCrashOnStartup(string[] args)
        {
            // Matches the whole argument after lowering, so "--Force-Crash-On-Startup" counts but
            // "--force-crash-on-startup=1" does not.
            return args.Any(a => a.ToLower() == "--force-crash-on-startup");
        }


        public static bool IsAutomatedTestLaunch(string[] args)
        {
            return args.Any(a => a.ToLower() == "--automated");
        }


        public static bool HasClearUsersFlag(string[] args)
        {
            return args.Any(a => a.ToLower() == "--clearusers");
        }


        public static bool HasIgnoreUserSwitchFlag(string[] args)
        {
            return args.Any(a => a.ToLower() == "--ignoreuserswitch");
        }


        public static bool HasDownloadPath(string[] args)
        {
            // A prefix match, so any argument that starts with this text counts, whether or not it
            // carries a value.
            return args.Any(a => a.ToLower().StartsWith("--downloadpath"));
        }

        public static string GetDownloadPath(string[] args)
        {
            if (!HasDownloadPath(args))
            {
                Log.Error("No download path argument specified");
                return string.Empty;
            }

            // Uses the first matching argument and takes the text between the first '=' and any
            // second '='; for example "--downloadpath=C:\dl" gives "C:\dl".
            return args.First(a => a.ToLower().StartsWith("--downloadpath")).Split('=')[1];
        }


        public static bool HasVersion(string[] args)
        {
            return args.Any(a => a.ToLower().StartsWith("--version"));
        }

        public static string GetVersion(string[] args)
        {
            if (!HasVersion(args))
            {
                Log.Error("No version argument specified");
                return string.Empty;
            }

            return args.First(a => a.ToLower().StartsWith("--version")).Split('=')[1];
        }


        public static bool HasRemoteDebuggingPort(string[] args)
        {
            return args.Any(IsRemoteDebuggingPortArg);
        }

        /// <summary>
        /// Returns null when the option is absent, has no '=', or has a value that is not a
        /// positive integer. For example "--remote-debugging-port=9222" gives 9222, while "=0" or
        /// "=abc" gives null.
        /// </summary>
        public static int? GetRemoteDebuggingPort(string[] args)
        {
            string debuggingPortArg = args.FirstOrDefault(IsRemoteDebuggingPortArg);
            if (string.IsNullOrWhiteSpace(debuggingPortArg))
            {
                return null;
            }

            string[] argParts = debuggingPortArg.Split('=');
            if (argParts.Length < 2)
            {
                Log.ErrorFormat("Invalid remote-debugging-port argument format: {0}", debuggingPortArg);
                return null;
            }

            if (!int.TryParse(argParts[1], out int debuggingPort) || debuggingPort <= 0)
            {
                Log.ErrorFormat("Invalid remote-debugging-port value: {0}", argParts[1]);
                return null;
            }

            return debuggingPort;
        }

        private static bool IsRemoteDebuggingPortArg(string arg)
        {
            // Leading dashes are trimmed, so "--remote-debugging-port", "-remote-debugging-port"
            // and "remote-debugging-port" all match; null or blank entries are skipped.
            return !string.IsNullOrWhiteSpace(arg)
                   && arg.TrimStart('-').ToLower().StartsWith("remote-debugging-port");
        }
    }
}

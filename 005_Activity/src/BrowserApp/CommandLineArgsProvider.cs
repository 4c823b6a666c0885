/*
 * Collects the process command line, or a made-up three-entry set in the editor. It stores the
 * entries, a joined copy for logging and their count. Validation only logs an error when there are
 * fewer than three entries.
 */
using System;
using System.Linq;
using General.Debugging;
using UnityEngine;

namespace BrowserApp
{
    public class CommandLineArgsProvider
    {
        private const int MinNumCommandLineArguments = 3;
        
        public int NumArgs { get; private set; }
        public string[] Args { get; }
        public string ArgsAsOneString { get; }

        public CommandLineArgsProvider()
        {
            Args = GetCommandLineArgs();
            ArgsAsOneString = GetCommandLineArgsAsOneString(Args);
            NumArgs = GetNumArgs(Args);
            
            ValidateArgs();
        }
        
        private string[] GetCommandLineArgs()
        {
            if (!Application.isEditor)
            {
                return Environment.GetCommandLineArgs();
            }
            return GetCommandLineArgsInEditor();
        }

        private string[] GetCommandLineArgsInEditor()
        {
            // Mirrors a launched build: the first entry stands where the executable path would be,
            // followed by the portal and version switches that the parser looks for.
            string arg1 = "UnusedAppExePathInEditor";
            string arg2 = $"-portalurl={DebugUtils.PortalQaUrl}";
            string arg3 = $"-version={Application.version}";
            return new string[]{arg1, arg2, arg3};
        }

        private string GetCommandLineArgsAsOneString(string[] args)
        {
            // Each entry gets " | " appended, so entries a and b become "a | b | ".
            return args.Aggregate(string.Empty, (current, arg) => current + arg + " | ");
        }

        private int GetNumArgs(string[] args)
        {
            return args.Length;
        }

        private void ValidateArgs()
        {
            if (NumArgs == 0)
            {
                Debug.LogError("Missing command line arguments. Was the Unity application exe launched directly?");
            }
            else if (NumArgs < MinNumCommandLineArguments)
            {
                Debug.LogErrorFormat("Unexpected command line argument length: {0}", NumArgs);
            }
        }
    }
}

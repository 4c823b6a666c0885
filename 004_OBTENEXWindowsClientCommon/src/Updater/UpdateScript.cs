/*
 * Writes a batch file beside the app and starts it in a hidden window. The batch file runs the
 * updater and waits for it, then relaunches the client interface app. Start stores the app path in
 * a static property that Create reads afterwards, so Start must set it before calling Create.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using OBTENEX.Windows.ClientCommon.Logic;
using log4net;

namespace OBTENEX.Windows.ClientCommon.Updater
{
    /// <summary>
    /// Class to create .bat script for updating
    /// </summary>
    internal class UpdateScript
    {
        static readonly ILog Log = LogManager.GetLogger(typeof(UpdateScript));

        /// <summary>
        /// This fixed path is the one DeleteScript removes; other startup code also calls
        /// DeleteScript so that an old script does not linger.
        /// </summary>
        private static string UpdateScriptPath => 
            AppDomain.CurrentDomain.BaseDirectory + "\\checkUpdatesAndLaunch.bat";
        
        private static string ClientInterfaceAppFilePath { get; set; }

        public static void DeleteScript()
        {
            FileHelper.SafeFileDelete(UpdateScriptPath);
        }

        public void Start(string clientInterfaceAppFilePath)
        {
            ClientInterfaceAppFilePath = clientInterfaceAppFilePath;

            // Removes any earlier script first, so the file is rebuilt from scratch with the
            // current app path.
            DeleteScript();
            Create(UpdateScriptPath);

            Process process = new Process()
            {
                StartInfo =
                {
                    FileName = UpdateScriptPath,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            // A failed launch is only logged and not rethrown, so the caller goes on as though the
            // update had started.
            try
            {
                Log.Info("Starting update script process");
                process.Start();
            }
            catch (Exception e)
            {
                Log.Error("Error starting update script", e);
            }
        }

        private static void Create(string path)
        {
            try
            {
                // Create an empty text file using Create, then properly dispose the filestream using the "using" clause.
                // If we don't properly dispose of the file-stream then the next line that tries to
                // write to the file will throw an exception
                using (File.Create(UpdateScriptPath)) { }

                // The text is built in memory first, so it can be written to the debug log and to
                // the file in one go.
                StringBuilder sb = new StringBuilder();

                using (TextWriter writer = new StringWriter(sb))
                {
                    // In START, the first quoted value is the window title. /WAIT holds the script
                    // until the updater exits, so the relaunch on the next line happens only after
                    // the update has finished.
                    writer.WriteLine($"START \"wyUpdate\" /WAIT \"{WyUpdate.ExeFilePath}\" /skipInfo");
                    // There is no /WAIT here, so the script starts the app and reaches its end
                    // without waiting for the app.
                    writer.WriteLine($"START \"Jaltador-CmdWindowTitle\" \"{ClientInterfaceAppFilePath}\"");
                    writer.WriteLine(":End");
                }

                string scriptText = sb.ToString();

                // StreamWriter overwrites the file that File.Create just left empty.
                using (StreamWriter outputWriter = new StreamWriter(path))
                {
                    Log.DebugFormat("Creating update script [{0}]:{1}{2}", path, Environment.NewLine, scriptText);
                    outputWriter.Write(scriptText);
                }
            }
            catch (Exception e)
            {
                Log.Error("Error - problem creating update script", e);
            }
        }
    }
}

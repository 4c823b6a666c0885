/*
 * Tests WyUpdate's blocking check and UpdateScript against files in the test assembly's folder,
 * where both look for them. The check tests place a shell script named after wyUpdate's executable
 * and mark it executable, so the process's exit code alone decides the ReturnCode; with no such
 * file, the result is Error. The script test leaves stale text in place, checks that Start
 * rewrites the batch file as three lines, and then checks that DeleteScript removes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using OBTENEX.Windows.ClientCommon.Updater;
using Xunit;

namespace Launcher.Tests
{
    // The update check through wyUpdate's exit code, and the script that updates and starts the
    // launcher again. Both sit beside the program, here the test assembly's folder.
    public class UpdaterTests
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;

        [Theory]
        [InlineData(0, (int)WyUpdate.ReturnCode.NoUpdate)]
        [InlineData(2, (int)WyUpdate.ReturnCode.UpdateAvailable)]
        [InlineData(5, (int)WyUpdate.ReturnCode.Error)]
        public void TheCheckReadsWyUpdatesExitCode(int exitCode, int expected)
        {
            // A wyUpdate that answers with the exit code alone.
            string fake = Path.Combine(Folder, WyUpdate.ProcessName + ".exe");
            File.WriteAllText(fake, "#!/bin/sh\necho 2.6.3\nexit " + exitCode + "\n");
            // chmod makes the fake runnable, so this case needs a Unix-like host.
            Process.Start("chmod", "+x \"" + fake + "\"").WaitForExit();

            try
            {
                // Exit codes 0, 2 and 5 map to NoUpdate, UpdateAvailable and Error in the cases
                // above.
                Assert.Equal((WyUpdate.ReturnCode)expected, new WyUpdate().CheckForUpdates_blocking("/quickcheck /justcheck /noerr /outputInfo"));
            }
            finally
            {
                File.Delete(fake);
            }
        }

        [Fact]
        public void WithoutWyUpdateTheCheckIsAnError()
        {
            Assert.Equal(WyUpdate.ReturnCode.Error, new WyUpdate().CheckForUpdates_blocking("/quickcheck"));
        }

        [Fact]
        public void TheScriptWaitsForWyUpdateThenStartsTheLauncher()
        {
            string script = Path.Combine(Folder, "checkUpdatesAndLaunch.bat");
            // Stale content must be replaced, not appended to, for the three-line count below to
            // hold.
            File.WriteAllText(script, "left from an earlier update");

            try
            {
                // The script cannot run here; Start logs that and goes on.
                new UpdateScript().Start("C:\\Program Files\\App\\OBTENEX.Windows.Client.exe");

                string[] lines = File.ReadAllLines(script);
                Assert.Equal(3, lines.Length);
                // The /WAIT switch makes the launcher line run only after wyUpdate has exited.
                Assert.StartsWith("START \"wyUpdate\" /WAIT \"", lines[0]);
                Assert.EndsWith("wyUpdate.exe\" /skipInfo", lines[0]);
                // The path given to Start appears quoted, exactly as passed, in the second START
                // line.
                Assert.Equal("START \"Jaltador-CmdWindowTitle\" \"C:\\Program Files\\App\\OBTENEX.Windows.Client.exe\"", lines[1]);
                Assert.Equal(":End", lines[2]);

                UpdateScript.DeleteScript();
                Assert.False(File.Exists(script));
            }
            finally
            {
                File.Delete(script);
            }
        }
    }
}

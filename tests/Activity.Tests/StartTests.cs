using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Example;
using Xunit;

namespace Activity.Tests
{
    /// <summary>
    /// The game's start as the README runs it (the host example): the first scene, the startup scene, the login step.
    /// </summary>
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void The_start_with_the_launcher_arguments_reaches_the_login_step()
        {
            var output = RunExample($"-portalurl=http://localhost:{FreePort()}/ -version=1.0.0");

            var loaded = output.Where(l => l.StartsWith("[host] Scene loaded: ")).Select(l => l.Substring(21)).ToArray();
            Assert.Equal(new[] { SceneList.EntryPoint, SceneList.StartupScene, SceneList.LoginScene }, loaded);
            Assert.Contains("[host] Stopped in scene: " + SceneList.LoginScene, output);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The game reads the process's own arguments, so the example runs as a program of its own, with its own
        // stand-in folder so that no saved user carries over.
        private static string[] RunExample(string arguments)
        {
            var root = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet", $"\"{typeof(GameStart).Assembly.Location}\" {arguments}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["UNITY_STANDIN_ROOT"] = root;
            try
            {
                using var process = Process.Start(start);
                process.ErrorDataReceived += (_, _) => { };
                process.BeginErrorReadLine();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), "the example did not end");
                return output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            }
            finally
            {
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }
    }
}

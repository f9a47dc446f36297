using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace GaldeRix.Tests
{
    /// <summary>
    /// Starts the server stand-in once for the run, on a free port of 127.0.0.1, and runs the app's
    /// head on the console device with a typed script, returning what the device printed.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
        static readonly string Root = FindRoot();

        readonly Process server;
        readonly StringBuilder serverLog = new StringBuilder();

        public string ServerUrl { get; }

        public AppHarness()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            ServerUrl = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("GALDERIX_SERVER", ServerUrl);

            server = Start(Path.Combine(Root, "stubs", "Server", "bin", Configuration, "net10.0", "GaldeRix.Server.dll"), "--urls " + ServerUrl);
            server.OutputDataReceived += (s, e) => { lock (serverLog) serverLog.AppendLine(e.Data); };
            server.BeginOutputReadLine();

            for (int i = 0; i < 300 && !ServerLog.Contains("START"); i++)
                Thread.Sleep(100);
            Assert.Contains("START", ServerLog);
        }

        public string ServerLog
        {
            get { lock (serverLog) return serverLog.ToString(); }
        }

        /// <summary>
        /// Runs one app session: starts the head, types the script's lines, quits, and returns the
        /// transcript of screens.
        /// </summary>
        public string Run(string script, string notificationId = null)
        {
            Process app = Start(Path.Combine(Root, "GaldeRix.Console", "bin", Configuration, "net10.0", "GaldeRix.Console.dll"), notificationId ?? string.Empty);
            app.StandardInput.Write(script.Replace("\r", "") + "\nquit\n");
            app.StandardInput.Close();
            var output = app.StandardOutput.ReadToEndAsync();
            if (!app.WaitForExit(300_000))
                app.Kill(true);
            return output.Result;
        }

        /// <summary>
        /// The screen printed after the last occurrence of a command in a transcript.
        /// </summary>
        public static string ScreenAfter(string transcript, string command)
        {
            int start = transcript.LastIndexOf("> " + command + "\n", StringComparison.Ordinal);
            Assert.True(start >= 0, "command not in transcript: " + command + "\n" + transcript);
            int end = transcript.IndexOf("== end ==", start, StringComparison.Ordinal);
            return transcript.Substring(start, (end < 0 ? transcript.Length : end) - start);
        }

        static Process Start(string dll, string arguments)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + arguments)
            {
                WorkingDirectory = Path.GetDirectoryName(dll),
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            info.Environment["GALDERIX_SERVER"] = Environment.GetEnvironmentVariable("GALDERIX_SERVER");
            return Process.Start(info);
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "GaldeRix.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            if (!server.HasExited)
                server.Kill(true);
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppHarness>
    {
    }
}

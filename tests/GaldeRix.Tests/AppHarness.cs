using System;
using System.Collections.Concurrent;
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

        /// <summary>
        /// Starts the head for typing one command at a time (steps that depend on what the screen
        /// shows, or on the server changing mid-session). env: NAME=VALUE pairs for the app, e.g.
        /// GALDERIX_SERVER=... or GALDERIX_STORE_VERSION=9.9.
        /// </summary>
        public Session Open(string notificationId = null, params string[] env)
            => new Session(Start(Path.Combine(Root, "GaldeRix.Console", "bin", Configuration, "net10.0", "GaldeRix.Console.dll"), notificationId ?? string.Empty, env));

        /// <summary>
        /// A server stand-in of a test's own at url (e.g. restarted mid-session with another seed),
        /// from the default seed changed by editSeed (null: unchanged); returns once it listens.
        /// </summary>
        public static Process StartServer(string url, Func<string, string> editSeed = null)
        {
            string dir = Path.Combine(Root, "stubs", "Server", "bin", Configuration, "net10.0");
            string seed = Path.Combine(dir, "seed.json");
            if (editSeed != null)
            {
                string edited = editSeed(File.ReadAllText(seed));
                File.WriteAllText(seed = Path.GetTempFileName(), edited);
            }
            var started = new ManualResetEventSlim();
            Process server = Start(Path.Combine(dir, "GaldeRix.Server.dll"), "--urls " + url, "GALDERIX_SEED=" + seed);
            server.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("START")) started.Set(); };
            server.BeginOutputReadLine();
            bool up = started.Wait(30_000);
            if (editSeed != null)
                File.Delete(seed);
            Assert.True(up, "server did not start at " + url);
            return server;
        }

        /// <summary>A free address on 127.0.0.1 for a server of a test's own.</summary>
        public static string FreeUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        /// <summary>An app run typed one command at a time; Do returns the screen the command led to.</summary>
        public sealed class Session : IDisposable
        {
            readonly Process app;
            readonly BlockingCollection<string> lines = new BlockingCollection<string>();

            internal Session(Process app)
            {
                this.app = app;
                app.OutputDataReceived += (s, e) => { if (e.Data == null) lines.CompleteAdding(); else lines.Add(e.Data); };
                app.BeginOutputReadLine();
                First = Screen();
            }

            /// <summary>The screen printed at launch.</summary>
            public string First { get; }

            public string Do(string command)
            {
                app.StandardInput.WriteLine(command);
                app.StandardInput.Flush();
                return Screen();
            }

            string Screen()
            {
                var text = new StringBuilder();
                while (lines.TryTake(out string line, 120_000))
                {
                    text.AppendLine(line);
                    if (line == "== end ==")
                        return text.ToString();
                }
                throw new TimeoutException("no screen from the app:\n" + text);
            }

            public void Dispose()
            {
                try
                {
                    app.StandardInput.WriteLine("quit");
                    app.StandardInput.Close();
                }
                catch (IOException)
                {
                }
                if (!app.WaitForExit(30_000))
                    app.Kill(true);
            }
        }

        static Process Start(string dll, string arguments, params string[] env)
        {
            var info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + arguments)
            {
                WorkingDirectory = Path.GetDirectoryName(dll),
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            info.Environment["GALDERIX_SERVER"] = Environment.GetEnvironmentVariable("GALDERIX_SERVER");
            foreach (string pair in env)
                info.Environment[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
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

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RenlaDor.Storage;
using Xunit;

namespace Porthole.Tests
{
    /// <summary>
    /// Starts the stand-in server (stubs/TelratoApi) on a free loopback port and points
    /// TELRATO_API_URL at it, for this process and the programs the tests start.
    /// </summary>
    public class StandIn : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Url;
        private readonly Process server;

        public StandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            Environment.SetEnvironmentVariable("TELRATO_API_URL", Url);
            server = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(Root, "stubs/TelratoApi/bin/Debug/net10.0/TelratoApi.dll") + "\" " + Url)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.Combine(Root, "stubs/TelratoApi")
            });
            server.OutputDataReceived += (sender, e) => { };
            server.BeginOutputReadLine();
            for (int i = 0; ; i++)
            {
                try
                {
                    new WebClient().DownloadString(Url);
                    break;
                }
                catch (WebException) when (i < 100)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            server.Kill();
        }

        /// <summary>
        /// Signs in with a token of the data file, or signs out when token is null, as the
        /// settings file holds it.
        /// </summary>
        public static void SignIn(string token)
        {
            SecureStorage.commitSettings(new DalmeTor.Messages.SettingsMessage { AuthToken = token });
        }

        /// <summary>
        /// Runs porthole.exe under Mono in a pseudo-terminal, with input typed at once, and returns
        /// its exit code (the low byte, as Linux keeps it) and what it printed.
        /// </summary>
        public static (int code, string output) Porthole(string input, params string[] args)
        {
            return Porthole(input, 0, args);
        }

        /// <summary>
        /// The same, with the input typed after delay milliseconds.
        /// </summary>
        public static (int code, string output) Porthole(string input, int delay, params string[] args)
        {
            string command = "mono porthole.exe " + string.Join(" ", args);
            var info = new ProcessStartInfo("script", "-qfec '" + command + "' /dev/null")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Bin
            };
            var process = Process.Start(info);
            if (input != null)
            {
                Thread.Sleep(delay);
                process.StandardInput.Write(input);
            }
            string output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(60000)) process.Kill();
            return (process.ExitCode, output);
        }
    }

    [CollectionDefinition("settings")]
    public class SettingsCollection : ICollectionFixture<StandIn>
    {
    }
}

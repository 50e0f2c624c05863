using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Pellabex.Outpost.Model.Admin;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>Runs the server stand-in (stubs/Server) on free ports of 127.0.0.1 for one test, and points the game's
    /// AdminModel asset at it.</summary>
    public sealed class ServerStandIn : IDisposable
    {
        private readonly Process process;
        /// <summary>
        /// OutputDataReceived runs off the test's thread, so lines go into a concurrent queue.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentQueue<string> output = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public int HttpPort { get; }
        public int TcpPort { get; }
        public int UdpPort { get; }
        public string BaseUri => "http://127.0.0.1:" + HttpPort;

        /// <summary>What the server has printed so far, a line each.</summary>
        public string Output => string.Join("\n", output);

        /// <param name="failures">--fail options, ROUTE=STATUS[xCOUNT].</param>
        public ServerStandIn(params string[] failures)
        {
            // The three ports are taken together, so that none is handed out twice.
            var listeners = new[] { new TcpListener(IPAddress.Loopback, 0), new TcpListener(IPAddress.Loopback, 0) };
            // Port 0 lets the system choose a free port. All three sockets are held open together
            // while their ports are read.
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            foreach (var listener in listeners)
            {
                listener.Start();
            }
            HttpPort = ((IPEndPoint)listeners[0].LocalEndpoint).Port;
            TcpPort = ((IPEndPoint)listeners[1].LocalEndpoint).Port;
            UdpPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            foreach (var listener in listeners)
            {
                // The sockets are released before the server starts so that it can bind the same
                // ports.
                listener.Stop();
            }
            udp.Close();
            var args = $"\"{ServerDll()}\" --http-port {HttpPort} --tcp-port {TcpPort} --udp-port {UdpPort}";
            foreach (var failure in failures)
            {
                args += $" --fail \"{failure}\"";
            }
            var info = new ProcessStartInfo("dotnet", args)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // Removes OUTPOST_SERVER_FAIL from the environment the server inherits, so a value set
            // for the test runner does not reach it.
            info.Environment.Remove("OUTPOST_SERVER_FAIL");
            process = Process.Start(info);
            var listening = new ManualResetEventSlim();
            // The handler is attached before BeginOutputReadLine, so no line arrives before it can
            // be seen.
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null && e.Data.Contains("listening"))
                {
                    listening.Set();
                }
                if (e.Data != null)
                {
                    output.Enqueue(e.Data);
                }
            };
            process.BeginOutputReadLine();
            // Stderr is read asynchronously as well, but no handler is attached, so its lines are
            // not kept.
            process.BeginErrorReadLine();
            if (!listening.Wait(TimeSpan.FromSeconds(30)))
            {
                Dispose();
                throw new InvalidOperationException("the server stand-in did not start");
            }
        }

        /// <summary>Points the AdminModel asset, as Resources hands it to the game, at this server.</summary>
        public void UseForGame()
        {
            // The URI is changed on the in-memory asset returned for this resource path.
            var admin = (AdminModel)Resources.Load("Data/Admin/AdminModel");
            admin.Environments[admin.CurrentEnvironmentIndex].Uri = BaseUri;
        }

        public void Dispose()
        {
            try
            {
                // Kill(true) also ends the process's child processes. An
                // InvalidOperationException, thrown when there is no process to kill, is ignored.
                process.Kill(true);
                process.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }

        private static string ServerDll()
        {
            // The parent of the test output folder names the build configuration, for example
            // Debug for .../Debug/net10.0. The server's build is then looked up under the same
            // configuration.
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            return EngineTest.RepoFile("stubs", "Server", "bin", configuration, "net10.0", "Server.dll");
        }
    }
}

// Stand-in for the game's web service and game server: starts both on 127.0.0.1 and waits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Pellabex.Server
{
    /// <summary>
    /// Command line: --http-port N, --tcp-port N, --udp-port N, --data DIR, and any number of
    /// --fail ROUTE=STATUS[xCOUNT] (also read from OUTPOST_SERVER_FAIL, comma separated). A failing
    /// route answers STATUS with a plain text body, COUNT times (every time when no count is given).
    /// </summary>
    public static class Program
    {
        public const string Host = "127.0.0.1";

        public static int Main(string[] args)
        {
            int httpPort = 5080;
            int tcpPort = 5090;
            int udpPort = 5091;
            string dataPath = Path.Combine(AppContext.BaseDirectory, "data");
            var failures = new List<string>();

            string env = Environment.GetEnvironmentVariable("OUTPOST_SERVER_FAIL");
            if (!string.IsNullOrEmpty(env))
            {
                failures.AddRange(env.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            }

            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--http-port": httpPort = int.Parse(args[i + 1]); break;
                    case "--tcp-port": tcpPort = int.Parse(args[i + 1]); break;
                    case "--udp-port": udpPort = int.Parse(args[i + 1]); break;
                    case "--data": dataPath = args[i + 1]; break;
                    case "--fail": failures.Add(args[i + 1]); break;
                    default:
                        Console.Error.WriteLine($"unknown option {args[i]}");
                        return 2;
                }
            }

            var model = new ModelData(Path.Combine(dataPath, "model.json"));
            var players = new PlayerStore(Path.Combine(dataPath, "player.json"), model);
            var gameServer = new GameServer(Host, tcpPort, udpPort, players, model);
            var webService = new WebService(Host, httpPort, dataPath, model, players, gameServer, failures);

            gameServer.Start();
            webService.Start();

            Console.WriteLine($"[Server] listening: web service {webService.BaseUri} (static {webService.BaseUri}/static), game server tcp {Host}:{tcpPort} udp {Host}:{udpPort}");

            var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => quit.Set();
            quit.Wait();
            return 0;
        }
    }
}

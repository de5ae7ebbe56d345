// Stand-in for the UC server: a console program holding users, calls and lists in memory (seeded from data.json)
// and serving them on loopback:
//   UCI (telephony, the stubs/Uci client library's line-delimited JSON protocol) on --uci-port (default 7222)
//   REST (HttpListener, written in Rest/) on --rest-port (default 7280)
//   SIP registrar of the soft phones (the stubs/UccSipPhone engine's line protocol, written in Sip/) on --sip-port (default 5060)
// Start: mono UccServer.exe [--uci-port N] [--rest-port N] [--sip-port N] [--data path/to/data.json]
//
// REST side: implement in Rest/ (same namespace UccServer)
//     static partial void StartRest(ServerState state, int restPort);
// in "partial class Program"; it is called once below after the state is loaded and must return (start its own
// listener thread). State rules: see ServerState.cs.
using System;
using System.IO;
using System.Threading;

namespace UccServer
{
    internal static partial class Program
    {
        static partial void StartRest(ServerState state, int restPort);

        private static int Main(string[] args)
        {
            int uciPort = 7222;
            int restPort = 7280;
            int sipPort = 5060;
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--uci-port": uciPort = int.Parse(args[i + 1]); break;
                    case "--rest-port": restPort = int.Parse(args[i + 1]); break;
                    case "--sip-port": sipPort = int.Parse(args[i + 1]); break;
                    case "--data": dataFile = args[i + 1]; break;
                    default: Console.Error.WriteLine("usage: UccServer.exe [--uci-port N] [--rest-port N] [--sip-port N] [--data file]"); return 2;
                }
            }

            ServerState state = new ServerState(dataFile, sipPort);
            UciServer uci = new UciServer(state, uciPort);
            uci.Start();
            Console.WriteLine("UCI on 127.0.0.1:{0}, {1} users from {2}", uciPort, state.Users.Count, dataFile);
            new SipRegistrar(state, sipPort).Start();
            Console.WriteLine("SIP registrar on 127.0.0.1:{0}", sipPort);

            // ---- REST side starts here (Rest/, issue 'REST client and REST side of the server stand-in') ----
            StartRest(state, restPort);

            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

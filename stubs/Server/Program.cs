// Stand-in for the game's servers: one small HTTP program on this machine that answers the time request, the coupon
// check and the payment validation in the formats the game parses, and prints the log server's error reports. Setting
// (environment variable):
//   GAME_SERVER  address to listen on, host:port (default 127.0.0.1:8642); the game's networking stand-in sends every
//                http/https request there (stubs/UnityEngine.Networking/ServerAddress.cs)
// Start: dotnet run --project stubs/Server
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var address = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (string.IsNullOrEmpty(address))
            {
                address = StandInServer.DefaultAddress;
            }

            using (var server = new StandInServer(address))
            {
                server.Start();
                Console.WriteLine("Game server stand-in listening on http://" + address + "/ (Ctrl+C to stop)");

                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
                stop.Wait();
            }
        }
    }
}

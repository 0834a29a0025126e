// Starts the stand-in server: StandInServer PORT FOLDER LOGIN PASSWORD. It serves until Ctrl+C.
using System;
using System.IO;
using System.Threading;

namespace StandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            Directory.CreateDirectory(args[1]);
            using (Server server = new Server(int.Parse(args[0]), args[1], args[2], args[3]))
            {
                Console.WriteLine("Stand-in server at " + server.BaseUrl + "; ca.cer, signer.pfx and tsa-client.pfx in " + args[1]);
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}

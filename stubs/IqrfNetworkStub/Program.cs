// Stand-in for the IQRF coordinator module and its nodes: serves the DPA protocol on a
// pseudo-terminal linked at the given path, for the network in the given file.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace IqrfNetworkStub
{
    class Program
    {
        static void Main(string[] args)
        {
            string linkPath = args.Length > 0 ? args[0] : "COM6";
            string networkPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "network.txt");

            var stop = new ManualResetEventSlim();
            using var onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });
            using var onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stop.Set(); });
            using var stub = new CoordinatorStub(linkPath, networkPath);
            Console.WriteLine("coordinator stand-in: {0} -> {1}, network {2}", linkPath, stub.SlavePath, networkPath);
            stop.Wait();
        }
    }
}

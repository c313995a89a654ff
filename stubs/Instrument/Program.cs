// Stand-in for an IEEE 488.2 instrument: listens on 127.0.0.1 at the port given as the argument
// (5025 when none) until it is stopped.
using System;
using System.Threading;

namespace Instrument {
    public static class Program {
        public static void Main(string[] args) {
            InstrumentServer server = new InstrumentServer(args.Length > 0 ? Int32.Parse(args[0]) : 5025);
            server.Start();
            Console.WriteLine("Instrument stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

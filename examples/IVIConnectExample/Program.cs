// Example of IVIConnectClassLib: talks to the instrument at a VISA resource name, for instance
// the stand-in of stubs/Instrument at TCPIP0::127.0.0.1::5025::SOCKET.
using System;
using IVIConnectClassLib;

namespace IVIConnectExample {
    public static class Program {
        public static int Main(string[] args) {
            if (args.Length < 2) {
                Console.WriteLine("usage: IVIConnectExample <VISA resource name> <file to send>");
                return 2;
            }
            // The block read back goes next to the sent file, for example wave.bin.read for
            // wave.bin.
            string readBack = args[1] + ".read";
            using (ConnectClass connect = new ConnectClass()) {
                // true opens the session; the same call with false closes it at the end.
                bool connected = connect.connectSession(args[0], true);
                Console.WriteLine("connectSession: " + connected);
                if (!connected) {
                    return 1;
                }
                // The literal ends in a backslash and an n, not a line end.
                Console.WriteLine("writeAction VOLT 1.5: " + connect.writeAction("VOLT 1.5\\n"));
                string resp;
                Int32 ret = connect.queryAction("VOLT?", out resp);
                // TrimEnd drops the line end the instrument appends to each answer.
                Console.WriteLine("queryAction VOLT?: " + ret + ", answer " + resp.TrimEnd());
                Console.WriteLine("writeData_fromFile WAVE: " + connect.writeData_fromFile("WAVE", args[1]));
                // WAVE? asks for the block just stored, which readData_toFile then reads into the
                // file.
                Console.WriteLine("writeAction WAVE?: " + connect.writeAction("WAVE?"));
                Console.WriteLine("readData_toFile " + readBack + ": " + connect.readData_toFile(readBack, true));
                Console.WriteLine("writeAction *OPC: " + connect.writeAction("*OPC"));
                Console.WriteLine("WaitSRQ: " + connect.WaitSRQ(5000));
                Console.WriteLine("GetSTB: " + connect.GetSTB());
                Console.WriteLine("connectSession close: " + connect.connectSession(args[0], false));
            }
            return 0;
        }
    }
}

// Stand-in for an IEEE 488.2 instrument, speaking the frames of the VISA stand-in (stubs/Visa).
// It keeps settings and blocks by name and answers their queries, *ESR? and *OPC, the status byte
// and service requests. It serves one connection at a time, one after another.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NationalInstruments.Visa;

namespace Instrument {
    public class InstrumentServer {
        private const byte EventStatusBit = 32;
        private const byte RequestServiceBit = 64;
        private readonly TcpListener listener;
        /// <summary>Kept values by name: the text of a setting, or a block with its header.</summary>
        private readonly Dictionary<string, byte[]> values = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        private byte eventStatus;
        private byte statusByte;

        /// <summary>
        /// Listens on 127.0.0.1 at port, or at a free port when port is 0.
        /// </summary>
        public InstrumentServer(int port) {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start() {
            listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop() {
            listener.Stop();
        }

        private void Serve() {
            while (true) {
                TcpClient client;
                try {
                    client = listener.AcceptTcpClient();
                } catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException) {
                    return;
                }
                using (client) {
                    try {
                        NetworkStream stream = client.GetStream();
                        byte kind;
                        byte[] payload;
                        while (Frame.Read(stream, out kind, out payload)) {
                            if (kind == Frame.Message) {
                                Handle(stream, payload);
                            } else if (kind == Frame.Status) {
                                Frame.Write(stream, Frame.Status, new byte[] { statusByte }, 0, 1);
                                statusByte &= unchecked((byte)~RequestServiceBit);
                            }
                        }
                    } catch (IOException) {
                    }
                }
            }
        }

        private void Handle(Stream stream, byte[] message) {
            int space = Array.IndexOf(message, (byte)' ');
            if (space > 0) {
                // "NAME value" or "NAME #<d><length><data>"
                string name = Encoding.ASCII.GetString(message, 0, space);
                int start = space + 1;
                int digits = start + 1 < message.Length ? message[start + 1] - '0' : 0;
                int length;
                if (digits >= 1 && digits <= 9 && message[start] == '#' && start + 2 + digits <= message.Length
                    && Int32.TryParse(Encoding.ASCII.GetString(message, start + 2, digits), out length)) {
                    byte[] block = new byte[Math.Min(2 + digits + length, message.Length - start)];
                    Buffer.BlockCopy(message, start, block, 0, block.Length);
                    values[name] = block;
                } else {
                    values[name] = Encoding.UTF8.GetBytes(DropTerminator(Encoding.UTF8.GetString(message, start, message.Length - start)));
                }
                return;
            }
            string command = DropTerminator(Encoding.UTF8.GetString(message));
            if (command.Equals("*ESR?", StringComparison.OrdinalIgnoreCase)) {
                Answer(stream, Encoding.ASCII.GetBytes(eventStatus.ToString()));
                eventStatus = 0;
                statusByte &= unchecked((byte)~EventStatusBit);
            } else if (command.Equals("*OPC", StringComparison.OrdinalIgnoreCase)) {
                // Here *OPC sets the operation-complete bit and requests service at once, with no
                // *ESE or *SRE enable masks. An IEEE 488.2 instrument raises a service request
                // only when both enable registers let the bit through.
                eventStatus |= 1;
                statusByte |= EventStatusBit | RequestServiceBit;
                Frame.Write(stream, Frame.ServiceRequest, new byte[0], 0, 0);
            } else if (command.EndsWith("?")) {
                byte[] value;
                values.TryGetValue(command.Substring(0, command.Length - 1), out value);
                Answer(stream, value ?? new byte[0]);
            }
        }

        private static string DropTerminator(string text) {
            if (text.EndsWith("\r\n")) {
                return text.Substring(0, text.Length - 2);
            }
            return text.EndsWith("\n") ? text.Substring(0, text.Length - 1) : text;
        }

        /// <summary>
        /// Sends value followed by "\n" as one message.
        /// </summary>
        private static void Answer(Stream stream, byte[] value) {
            byte[] answer = new byte[value.Length + 1];
            Buffer.BlockCopy(value, 0, answer, 0, value.Length);
            answer[value.Length] = (byte)'\n';
            Frame.Write(stream, Frame.Message, answer, 0, answer.Length);
        }
    }
}

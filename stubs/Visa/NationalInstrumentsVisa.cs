// Stand-in for the NationalInstruments.Visa assembly: only the members that IVIConnectClassLib
// uses. A session is one TCP connection to a TCPIP[board]::host::port::SOCKET resource, carrying
// the frames of Frame.cs.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Ivi.Visa;

namespace NationalInstruments.Visa {
    public class ResourceManager {
        private static readonly Regex SocketResource = new Regex(@"^TCPIP\d*::([^:]+)::(\d{1,5})::SOCKET$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Opens a session. Throws ArgumentException for a name that is not a socket resource, and
        /// VisaException when the connection cannot be made.
        /// </summary>
        public MessageBasedSession Open(string resourceName) {
            Match name = SocketResource.Match(resourceName ?? "");
            if (!name.Success) {
                throw new ArgumentException("Not a TCPIP socket resource name: " + resourceName, "resourceName");
            }
            return new MessageBasedSession(name.Groups[1].Value, Int32.Parse(name.Groups[2].Value));
        }
    }

    public class MessageBasedSession : IDisposable {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly Thread reader;
        private readonly SynchronizationContext context;
        private readonly BlockingCollection<byte[]> messages = new BlockingCollection<byte[]>();
        private readonly BlockingCollection<byte> statusBytes = new BlockingCollection<byte>();
        private readonly object writeLock = new object();
        /// <summary>The message being read, and how much of it was read already.</summary>
        private byte[] current;
        private int currentIndex;

        internal MessageBasedSession(string host, int port) {
            try {
                client = new TcpClient(host, port);
            } catch (SocketException ex) {
                throw new VisaException("Cannot connect to " + host + ":" + port, ex);
            }
            client.NoDelay = true;
            stream = client.GetStream();
            context = SynchronizationContext.Current;
            TimeoutMilliseconds = 2000;
            RawIO = new MessageBasedRawIO(this);
            reader = new Thread(ReadFrames);
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>How long a read or ReadStatusByte waits before it throws a VisaException.</summary>
        public int TimeoutMilliseconds { get; set; }

        /// <summary>
        /// When true, ServiceRequest is posted to the SynchronizationContext of the thread that
        /// opened the session, if it had one.
        /// </summary>
        public bool SynchronizeCallbacks { get; set; }

        public event EventHandler<VisaEventArgs> ServiceRequest;

        public MessageBasedRawIO RawIO { get; private set; }

        public StatusByteFlags ReadStatusByte() {
            Send(Frame.Status, new byte[0], 0, 0);
            return (StatusByteFlags)Take(statusBytes);
        }

        public void Dispose() {
            client.Close();
            if (Thread.CurrentThread != reader) {
                reader.Join();
            }
        }

        internal void Send(byte kind, byte[] data, int offset, int count) {
            try {
                lock (writeLock) {
                    Frame.Write(stream, kind, data, offset, count);
                }
            } catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException) {
                throw new VisaException("The connection is closed", ex);
            }
        }

        /// <summary>
        /// Returns at most count bytes, and no more than is left of the current message.
        /// </summary>
        internal byte[] Read(long count) {
            if (current == null || currentIndex == current.Length) {
                current = Take(messages);
                currentIndex = 0;
            }
            byte[] part = new byte[(int)Math.Min(count, current.Length - currentIndex)];
            Buffer.BlockCopy(current, currentIndex, part, 0, part.Length);
            currentIndex += part.Length;
            return part;
        }

        private T Take<T>(BlockingCollection<T> queue) {
            T item;
            if (!queue.TryTake(out item, TimeoutMilliseconds)) {
                throw new VisaException(queue.IsCompleted ? "The connection is closed" : "Timeout expired before the operation completed");
            }
            return item;
        }

        private void ReadFrames() {
            try {
                byte kind;
                byte[] payload;
                while (Frame.Read(stream, out kind, out payload)) {
                    if (kind == Frame.Message) {
                        messages.Add(payload);
                    } else if (kind == Frame.Status && payload.Length == 1) {
                        statusBytes.Add(payload[0]);
                    } else if (kind == Frame.ServiceRequest) {
                        RaiseServiceRequest();
                    }
                }
            } catch (IOException) {
            } catch (ObjectDisposedException) {
            } finally {
                messages.CompleteAdding();
                statusBytes.CompleteAdding();
            }
        }

        private void RaiseServiceRequest() {
            EventHandler<VisaEventArgs> handler = ServiceRequest;
            if (handler == null) {
                return;
            }
            if (SynchronizeCallbacks && context != null) {
                context.Post(state => handler(this, new VisaEventArgs()), null);
            } else {
                handler(this, new VisaEventArgs());
            }
        }
    }

    /// <summary>
    /// Raw reads and writes of a session. Each write is one whole message; strings are UTF-8.
    /// </summary>
    public class MessageBasedRawIO {
        private readonly MessageBasedSession session;

        internal MessageBasedRawIO(MessageBasedSession session) {
            this.session = session;
        }

        public void Write(string data) {
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            session.Send(Frame.Message, bytes, 0, bytes.Length);
        }

        public void Write(byte[] data, long index, long count) {
            session.Send(Frame.Message, data, (int)index, (int)count);
        }

        public string ReadString(long count) {
            return Encoding.UTF8.GetString(session.Read(count));
        }

        public byte[] Read(long count) {
            return session.Read(count);
        }
    }
}

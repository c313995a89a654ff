/*
 * Runs ConnectClass against an InstrumentServer that each test starts on its own free loopback
 * port. xUnit builds a fresh instance per test, so tests share no server or session. Dispose
 * closes ConnectClass before it stops the listener. The tests check that successful calls return
 * 0, that stored settings come back case-insensitively, that definite-length blocks make
 * byte-exact round trips, and that *OPC raises a service request.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Instrument;
using IVIConnectClassLib;
using Xunit;

namespace Tests {
    /// <summary>
    /// ConnectClass against the instrument stand-in, started on a free port for each test.
    /// </summary>
    public class ConnectClassTests : IDisposable {
        private readonly InstrumentServer instrument = new InstrumentServer(0);
        private readonly ConnectClass connect = new ConnectClass();
        private readonly string resource;

        public ConnectClassTests() {
            // Start comes before Port is read, because with port 0 the bound port is only known
            // once the listener has started.
            instrument.Start();
            resource = "TCPIP0::127.0.0.1::" + instrument.Port + "::SOCKET";
        }

        public void Dispose() {
            connect.Dispose();
            instrument.Stop();
        }

        [Fact]
        public void ConnectWriteQueryAndClose() {
            Assert.True(connect.connectSession(resource, true));
            // The literal holds a backslash and an n, not a line end. The answer below is "1.5\n"
            // only if ConnectClass turns those two characters into a line end, or drops them,
            // before sending.
            Assert.Equal(0, connect.writeAction("VOLT 1.5\\n"));
            string resp;
            // Lower-case volt? still finds VOLT because the server's table ignores case, and the
            // server appends the trailing line end.
            Assert.Equal(0, connect.queryAction("volt?", out resp));
            Assert.Equal("1.5\n", resp);
            Assert.True(connect.connectSession(resource, false));
            Assert.Throws<NullReferenceException>(() => connect.GetSTB());
        }

        [Fact]
        public void ConnectWithStatusByteCheck() {
            Assert.True(connect.connectSession(resource, true, false));
            Assert.Equal(0, connect.GetSTB());
        }

        [Fact]
        public void ConnectWithoutMessageFails() {
            Assert.False(connect.connectSession_noMessage("GPIB0::22::INSTR", true));
            instrument.Stop();
            Assert.False(connect.connectSession_noMessage(resource, true));
        }

        [Fact]
        public void FileSentAsBlockReadsBackTheSame() {
            string sent = Path.GetTempFileName();
            string received = Path.GetTempFileName();
            try {
                // The bytes include CR LF, a zero byte and 0xFF, which is never valid UTF-8, so
                // any text decoding or line-end trimming along the way would change the file.
                File.WriteAllBytes(sent, new byte[] { 0xEF, 0xBB, 0xBF, (byte)'a', 0xC2, 0xB5, 0x0D, 0x0A, 0xFF, 0x00 });
                Assert.True(connect.connectSession(resource, true));
                foreach (int size in new[] { 8, 9 }) {
                    connect.preambleSize = size;
                    Assert.Equal(0, connect.writeData_fromFile("WAVE", sent));
                    Assert.Equal(0, connect.writeAction("WAVE?"));
                    Assert.Equal(0, connect.readData_toFile(received, true));
                    Assert.Equal(File.ReadAllBytes(sent), File.ReadAllBytes(received));
                }
            } finally {
                File.Delete(sent);
                File.Delete(received);
            }
        }

        [Fact]
        public void BlockReadsAsBytesAndString() {
            byte[] data = { (byte)'a', 0x0A, 0x00, (byte)'b' };
            // The header #8 is followed by eight digits, 00000004, giving length 4. The server
            // stores 2 + 8 + 4 = 14 bytes, from # through the data, under DATA.
            byte[] message = Encoding.ASCII.GetBytes("DATA #800000004").Concat(data).ToArray();
            byte[] read;
            string text;
            Assert.True(connect.connectSession(resource, true));
            Assert.Equal(0, connect.writebytesAction(message));
            Assert.Equal(0, connect.writeAction("DATA?"));
            // With true, only the four data bytes are expected, without the header or the appended
            // line end.
            Assert.Equal(0, connect.readbyteDataAction(true, out read));
            Assert.Equal(data, read);
            Assert.Equal(0, connect.writeAction("DATA?"));
            Assert.Equal(0, connect.readStringDataAction(true, out text));
            Assert.Equal("a\n\0b\n", text);
            Assert.Equal(0, connect.writeAction("DATA?"));
            Assert.Equal(0, connect.readbyteDataAction(false, out read));
            // With false, the whole stored block comes back: the message minus its five bytes
            // "DATA ", plus the line end.
            Assert.Equal(message.Skip(5).Concat(new byte[] { 0x0A }), read);
        }

        [Fact]
        public void OperationCompleteRequestsService() {
            // Opened and waited on from a Windows Forms UI thread, as the library's callers do.
            SynchronizationContext previous = SynchronizationContext.Current;
            // This context is installed before connecting, so a session that posts its callbacks
            // would post them to this thread. WaitSRQ must still see the request while this thread
            // waits.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try {
                Assert.True(connect.connectSession(resource, true));
                Assert.Equal(0, connect.writeAction("*OPC"));
                Assert.True(connect.WaitSRQ(5000));
                Assert.Equal(96, connect.GetSTB() & 96);
                Assert.False(connect.WaitSRQ(200));
            } finally {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}

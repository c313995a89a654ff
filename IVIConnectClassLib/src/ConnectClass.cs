/*
 * Wraps a VISA message-based instrument session for a Windows Forms app. It opens and checks the
 * connection, writes commands, reads text or binary replies, moves IEEE 488.2 definite-length
 * blocks to and from files, and waits on service requests. The connectSession overloads all funnel
 * into connectSession_Sub, which opens through openSession and then probes the device, discarding
 * the session if the probe fails. The Session field is shared by every I/O method, so a successful
 * connect must come first. A service request sets acq_done_evt, WaitSRQ blocks on it, and GetSTB
 * resets it after reading the status byte.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using NationalInstruments.Visa;
using System.IO;
using System.Text;
using System.Linq;

namespace IVIConnectClassLib {
    public class ConnectClass : System.IDisposable {
        //---Definition of the constructor and destructor---
        public System.Threading.ManualResetEvent acq_done_evt;
        private NationalInstruments.Visa.MessageBasedSession Session;
        private bool disposed;
        /// <summary>
        /// Count of length digits in a definite-length block header; reads consume preambleSize + 2
        /// characters to cover the leading "#" and the digit-count character.
        /// </summary>
        public Int32 preambleSize = 8;
        /// <summary>
        /// Upper limit, in bytes or characters, for each single read call (1 MiB).
        /// </summary>
        private Int64 defaultBufferSize = 1048576;

        public ConnectClass() {
            disposed = false;
            acq_done_evt = new System.Threading.ManualResetEvent(false);
        }

        ~ConnectClass() {
            Dispose(false);
        }

        /// <summary>
        /// Managed objects are released only on the Dispose() path; the finalizer path just marks
        /// the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposed) {
                disposed = true;
                if (disposing) {
                    acq_done_evt.Close();
                    if (Session != null) {
                        Session.Dispose();
                        Session = null;
                    }
                }
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        //---use this for most of the equipment---
        public bool connectSession(string ResourceString, bool status) {
            // Assumes the device answers IEEE 488.2 common commands, so the link is probed with
            // *ESR?.
            return connectSession(ResourceString, status, true);
        }

        //---Use this when you need to access the device that has a special *OPC?
        public bool connectSession(string ResourceString, bool status, bool Is488Dot2Available) {
            return connectSession_Sub(ResourceString, status, Is488Dot2Available, true);
        }

        /// <summary>
        /// Same as connectSession with *ESR? probing, but openSession shows no error dialog.
        /// </summary>
        public bool connectSession_noMessage(string ResourceString, bool status) {
            return connectSession_Sub(ResourceString, status, true, false);
        }

        /// <summary>
        /// A true status connects and a false one closes; when closing, the result is always true.
        /// </summary>
        private bool connectSession_Sub(string ResourceString, bool status, bool Is488Dot2Available, bool msg_visible) {
            bool ret = true;
            string tmp = "";
            if (status) {
                ret = openSession(ResourceString, msg_visible);
                if (!ret) {
                    if (Session != null) {
                        Session.Dispose();
                        Session = null;
                    }
                } else {
                    if (Session != null) {
                        bool err = false;
                        if (Is488Dot2Available) {
                            // *ESR? both proves the link answers and reads the event status
                            // register; queryAction shows its own dialog on failure even when
                            // msg_visible is false.
                            err = queryAction("*ESR?", out tmp) < 0;
                        } else {
                            try {
                                // Devices without 488.2 commands are probed with a serial poll
                                // instead.
                                Session.ReadStatusByte();
                            } catch {
                                err = true;
                            }
                        }
                        //---Closes Session when the communication does not take---
                        if (err) {
                            Session.Dispose();
                            Session = null;
                            ret = false;
                        }
                    }
                }
            } else {
                if (Session != null) {
                    Session.Dispose();
                    Session = null;
                }
            }
            return ret;
        }

        private bool openSession(string ResourceString, bool msg_visible) {
            bool ret = false;
            Cursor.Current = Cursors.WaitCursor;
            string msg = "";
            try {
                Session = (MessageBasedSession)(new NationalInstruments.Visa.ResourceManager().Open(ResourceString));
                // This 120-second timeout applies to every later read and write on the session.
                Session.TimeoutMilliseconds = 120000;
                // ServiceRequest callbacks run on a VISA thread, not through the synchronization
                // context of the thread that opened the session, so WaitSRQ can block that thread.
                Session.SynchronizeCallbacks = false;
                Session.ServiceRequest += Session_ServiceRequest;
                ret = true;
            } catch (InvalidCastException) {
                msg = "Resource selected nust be a message-based session";
            } catch (ArgumentException) {
                msg = "Addres is illegal";
            } catch (DllNotFoundException) {
                msg = "Necessary DLL is not set";
            } catch (Ivi.Visa.VisaException) {
                msg = "Connect open error";
            } catch (System.Reflection.TargetInvocationException) {
                msg = "Connect target is not found";
            } finally {
                Cursor.Current = Cursors.Default;
                if (msg_visible && !string.IsNullOrEmpty(msg)) {
                    MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return ret;
        }

        private void Session_ServiceRequest(object sender, Ivi.Visa.VisaEventArgs e) {
            acq_done_evt.Set();
        }

        /// <summary>
        /// Returns false if no service request arrived within timeout_ms; a true result leaves the
        /// event set.
        /// </summary>
        public bool WaitSRQ(Int32 timeout_ms) {
            return acq_done_evt.WaitOne(timeout_ms);
        }

        /// <summary>
        /// Turns the two-character text \n or \r into real control characters, so a command typed
        /// as *IDN?\n is sent ending in a newline.
        /// </summary>
        private string ReplaceCommonEscapeSequences(string s) {
            return s.Replace("\\n", "\n").Replace("\\r", "\r");
        }

        /// <summary>
        /// Inverse mapping, turning control characters back into their two-character text form.
        /// </summary>
        private string InsertCommonEscapeSequences(string s) {
            return s.Replace("\n", "\\n").Replace("\r", "\\r");
        }

        public Int32 writeAction(string wrt) {
            Int32 ret = 0;
            try {
                Session.RawIO.Write(ReplaceCommonEscapeSequences(wrt));
            } catch (System.Exception ex) {
                ret = -1;
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ret;
        }

        /// <summary>
        /// A failed write has already shown its dialog and returned -1, so the read is skipped.
        /// </summary>
        public Int32 queryAction(string qry, out string resp) {
            resp = string.Empty;
            Int32 ret = 0;
            Cursor.Current = Cursors.WaitCursor;
            try {
                ret = writeAction(qry);
                if (ret >= 0) {
                    resp = Session.RawIO.ReadString(defaultBufferSize);
                }
            } catch (System.Exception ex) {
                ret = -1;
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ret;
        }

        public int writebytesAction(byte[] data) {
            int ret = 0;
            try {
                Session.RawIO.Write(data, 0, data.Length);
            } catch (Exception ex) {
                ret = -1;
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ret;
        }

        public int readbyteDataAction(bool preamble, out byte[] read_data) {
            int datasize = 0;
            return readbytesAction_Sub(preamble, out read_data, out datasize);
        }

        /// <summary>
        /// Returns 0 on success, 1 on a VISA error such as a timeout with no dialog, and -1 on
        /// other errors.
        /// </summary>
        public int readbytesAction_Sub(bool preamble, out byte[] read_data, out int read_preamble_size) {
            int ret = 0;
            read_data = null;
            read_preamble_size = 0;
            try {
                int datasize = 0;
                if (preamble) {
                    // With preambleSize 8, the header #800001234 is read as 10 characters, and
                    // Substring(2) leaves 00001234, parsed as 1234. The digit after # is not
                    // checked against preambleSize.
                    datasize = Int32.Parse(Session.RawIO.ReadString(preambleSize + 2).Substring(2));
                    read_preamble_size = datasize;
                }
                byte[] read_data_all = Session.RawIO.Read(defaultBufferSize);
                // Without a header, every received byte is kept. With one, the data is cut to the
                // declared length, dropping trailing bytes such as a terminator, or all bytes are
                // kept when fewer arrived.
                if (!preamble || (read_data_all.Length < datasize)) {
                    datasize = read_data_all.Length;
                }
                read_data = Enumerable.ToArray(Enumerable.Take(read_data_all, datasize));
            } catch (Ivi.Visa.VisaException) {
                ret = 1;
            } catch (Exception ex) {
                ret = -1;
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ret;
        }

        /// <summary>
        /// Returns 1 either for a VISA read error, when no file is written, or when the data is
        /// shorter than the declared length, when the short data is still written.
        /// </summary>
        public int readData_toFile(string filename, bool preamble) {
            int ret = 0;
            try {
                int datasize = 0;
                byte[] read_data = null;
                ret = readbytesAction_Sub(preamble, out read_data, out datasize);
                if (ret == 0) {
                    // read_data.Length can never exceed the declared length because of the Take in
                    // readbytesAction_Sub, so a mismatch means the data came up short.
                    if (preamble && datasize != read_data.Length) {
                        ret = 1;
                    }
                    File.WriteAllBytes(filename, read_data);
                }
            } catch (Exception ex) {
                ret = -1;
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ret;
        }

        public int readStringDataAction(bool preamble, out string read_data) {
            read_data = string.Empty;
            Int32 ret = 0;
            try {
                if (preamble) {
                    // The header is read and thrown away; its declared length is not enforced
                    // here.
                    Session.RawIO.ReadString(preambleSize + 2);
                }
                read_data = Session.RawIO.ReadString(defaultBufferSize);
            } catch (Ivi.Visa.VisaException) {
                ret = 1;
            } catch (System.Exception ex) {
                ret = -1;
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ret;
        }

        /// <summary>
        /// Sends the command, a block header and the raw file bytes in one write. For example,
        /// MMEM:DATA with a 1500-byte file and preambleSize 8 gives MMEM:DATA #800001500 followed
        /// by the bytes.
        /// </summary>
        public int writeData_fromFile(string command, string filename) {
            int ret = 0;
            FileInfo info = new FileInfo(filename);
            int datasize = (int)(info.Length);
            string wdat = command;
            // Only 9 selects a #9 header; any other preambleSize value produces #8 with eight
            // digits.
            if (preambleSize == 9) {
                wdat += " #9" + datasize.ToString("000000000");
            } else {
                wdat += " #8" + datasize.ToString("00000000");
            }
            try {
                // The file goes as raw bytes, so its length is the declared block length.
                byte[] data = Encoding.ASCII.GetBytes(wdat).Concat(File.ReadAllBytes(filename)).ToArray();
                Session.RawIO.Write(data, 0, data.Length);
            } catch (Exception ex) {
                ret = -1;
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return ret;
        }

        /// <summary>
        /// Reads the status byte by serial poll, then resets the event so the next WaitSRQ waits
        /// for a fresh service request. Nothing is caught here, so VISA errors reach the caller.
        /// </summary>
        public byte GetSTB() {
            Ivi.Visa.StatusByteFlags ret = Session.ReadStatusByte();
            acq_done_evt.Reset();
            return (byte)ret;
        }
    }
}

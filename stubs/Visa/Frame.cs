// Part of the VISA stand-in (stubs/Visa), also compiled into the instrument stand-in
// (stubs/Instrument): the frames of their TCP wire. A frame is one kind byte, a 4-byte big-endian
// payload length, then the payload.
using System;
using System.IO;

namespace NationalInstruments.Visa {
    internal static class Frame {
        /// <summary>One whole message, either way.</summary>
        public const byte Message = (byte)'M';
        /// <summary>From the host: a request for the status byte; from the device: the status byte.</summary>
        public const byte Status = (byte)'S';
        /// <summary>From the device: a service request.</summary>
        public const byte ServiceRequest = (byte)'R';

        public static void Write(Stream stream, byte kind, byte[] data, int offset, int count) {
            byte[] frame = new byte[5 + count];
            frame[0] = kind;
            frame[1] = (byte)(count >> 24);
            frame[2] = (byte)(count >> 16);
            frame[3] = (byte)(count >> 8);
            frame[4] = (byte)count;
            Buffer.BlockCopy(data, offset, frame, 5, count);
            stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Reads one frame. Returns false when the connection ends first.
        /// </summary>
        public static bool Read(Stream stream, out byte kind, out byte[] payload) {
            byte[] head = new byte[5];
            kind = 0;
            payload = null;
            if (!Fill(stream, head)) {
                return false;
            }
            kind = head[0];
            payload = new byte[(head[1] << 24) | (head[2] << 16) | (head[3] << 8) | head[4]];
            return Fill(stream, payload);
        }

        private static bool Fill(Stream stream, byte[] buffer) {
            int done = 0;
            while (done < buffer.Length) {
                int n = stream.Read(buffer, done, buffer.Length - done);
                if (n <= 0) {
                    return false;
                }
                done += n;
            }
            return true;
        }
    }
}

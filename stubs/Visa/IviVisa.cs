// Stand-in for the Ivi.Visa assembly: only the types that IVIConnectClassLib uses.
using System;

namespace Ivi.Visa {
    /// <summary>
    /// Error of a VISA session: no connection, a closed connection or a timeout.
    /// </summary>
    public class VisaException : Exception {
        public VisaException(string message) : base(message) {
        }

        public VisaException(string message, Exception inner) : base(message, inner) {
        }
    }

    /// <summary>
    /// Arguments of a session event such as a service request.
    /// </summary>
    public class VisaEventArgs : EventArgs {
    }

    /// <summary>
    /// Bits of an IEEE 488.2 status byte.
    /// </summary>
    [Flags]
    public enum StatusByteFlags : byte {
        /// <summary>Bit 5: a bit of the event status register is set.</summary>
        EventStatus = 32,
        /// <summary>Bit 6: the device requests service.</summary>
        RequestService = 64,
    }
}

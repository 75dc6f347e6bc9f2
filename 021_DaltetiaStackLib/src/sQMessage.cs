/*
 * Holds one message's raw bytes, frame type character, device IP address, failure flag and tag as
 * plain fields.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;

namespace Daltetia.StackLib
{
    [DebuggerDisplay("DevFailed:{bDevFailed}  FrameType:{FrameType,nq}  IP:{DeviceIpAddress}  Data: [{Data}]")]
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once IdentifierTypo
    internal sealed class sQMessage
    {
        //
        // Data members for the item
        // --------------------------------------------
        public byte[] abyData;
        public bool bDevFailed;
        public char FrameType;
        public IPAddress DeviceIpAddress;
        public string Tag { get; internal set; }

        /// <summary>
        /// Debugger-only hex view; bytes are not padded, so 0x0A shows as a.
        /// </summary>
        private string Data => string.Join(" ", abyData.Select(i => i.ToString("x")));
    }
}

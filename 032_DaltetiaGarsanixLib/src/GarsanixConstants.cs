/*
 * Numeric constants for message sizes, special handles and the bit layouts of method words and
 * method keys.
 */
using Daltetia.PodConst;

namespace Daltetia.GarsanixLib
{
    public sealed class GarsanixConstants
    {
        public const int ACM_ObjectNumber = 2;
        public const int Alarm_ObjectNumber = 5;
        public const uint ChangedDeviceHandleMax = 16711680;
        public const uint ChangedDeviceHandleMin = 8388608;
        public const uint DeviceHandleMax = 2130640896;
        public const int DOM_ObjectNumber = 1;
        public const int nMaxBlobSize = 32000;
        /// <summary>
        /// Equals nMaxBlobSize plus nGarsanixHeaderSize, 32000 + 14. The 14 header bytes are the
        /// 4-byte source, destination and method word plus the 2-byte parameter written by
        /// MsgToBytesProvider.
        /// </summary>
        public const int nMaxMessageSize = 32014;
        public const uint uBroadcastHandle = 2147418112;
        /// <summary>
        /// uPCHandle plus 1, that is, the PC handle with object number DOM_ObjectNumber.
        /// </summary>
        public const uint uDOM_PCHandle = 4278190081;
        public const int nGarsanixHeaderSize = 14; // sizeof( sMsg) - sizeof( puBlob)
        public const uint uPCHandle = 4278190080;
    }

    internal sealed class GarsanixInternalConstants
    {
        /// <summary>
        /// Method word layout used by the encoder and decoders: index in bits 0-10, voice or layer
        /// in bits 11-14, layer-present flag in bit 15, method code in bits 16-23 and data type in
        /// bits 24-29.
        /// </summary>
        public const int nLayerShift = 11;
        public const int nVoiceShift = 11;
        public const uint uDeviceAddressMask = 4294901760u;  // 0xFFFF0000;
        public const ushort uDeviceAddressShift = 16;
        /// <summary>
        /// Method keys use a different layout: index in bits 0-14, voice in bits 15-18 and layer in
        /// bits 19-22.
        /// </summary>
        public const uint uKeyMaskLayer = 15u; // 0x0000000F;
        public const uint uKeyMaskMindex = 32767u; // 0x00007FFF;
        public const uint uKeyMaskVoice = 15u; // 0x0000000F;
        public const int uKeyShiftLayer = 19;
        public const int uKeyShiftVoice = 15;
        public const ushort uLayerPresentMask = 32768; //0x8000;			// Layer present bit mask 
        public const ushort uMcodeShift = 16;
        public const ushort uMethodCodeMask = 255; // 0x00FF;
        public const uint uMethodIndexMask = 2047u; // 0x000007FF;			// Method index mask 
        public const uint uMethodLayerMask = 30720u; // 0x00007800;			// Layer mask 
        public const uint uMethodVoiceMask = 30720u; // 0x00007800;			// Voice mask 
        public const uint uTypeMask = 1056964608u;  // 0x3F000000;
        public const ushort uTypeShift = 24;
    }
}

/*
 * Base for the decoders, whose helpers unpack fields from a byte-swapped method word or size a
 * message's payload.
 */
namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// Shared bit extraction for the decoders, following the masks in GarsanixInternalConstants.
    /// </summary>
    public abstract class MessageDecoderProviderBase
    {
        /// <summary>
        /// Voice and layer share bits 11-14, and callers pick one by testing bit 15. For example,
        /// 0x05012805 gives mindex 5, method code 1 and data type 5, and voice 5 because bit 15 is
        /// clear.
        /// </summary>
        protected ushort GetVoice(uint fullmethod) => (ushort)((fullmethod & GarsanixInternalConstants.uMethodVoiceMask) >> GarsanixInternalConstants.nVoiceShift);


        protected ushort GetMindex(uint methodKey) => (ushort)(methodKey & GarsanixInternalConstants.uMethodIndexMask);


        protected int GetDataLength(sMsg msg)
        {
            // Non-Blob messages carry no payload. For Blob, Parameter is taken as the byte count
            // without any check, so a negative value passes through.
            return (msg.GarsanixType == DataTypes.Blob) ? msg.Parameter : 0;
        }


        protected eMethodCodes GetMethodCode(uint method) => (eMethodCodes)((method >> GarsanixInternalConstants.uMcodeShift) & GarsanixInternalConstants.uMethodCodeMask);


        protected DataTypes GetDataTypeFromMethod(uint uMethod) => (DataTypes)((uMethod & GarsanixInternalConstants.uTypeMask) >> GarsanixInternalConstants.uTypeShift);


        // & 0x8000 == present
        // & 0x7800 == layer
        protected ushort GetLayer(uint fullmethod) => (ushort)((fullmethod & GarsanixInternalConstants.uMethodLayerMask) >> GarsanixInternalConstants.nLayerShift);
    }
}

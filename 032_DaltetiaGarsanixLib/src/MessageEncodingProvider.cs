namespace Daltetia.GarsanixLib
{
    /// <summary>
    /// Builds the 32-bit method word sent on the wire.
    /// </summary>
    public sealed class MessageEncodingProvider
    {
        public uint GetMethodCodeShifted(eMethodCodes uMethodCode) => ((uint)uMethodCode << 16);


        public uint GetDataTypeShifted(DataTypes uDataType) => ((uint)uDataType << 24);


        /// <summary>
        /// Layout: index bits 0..10, voice or layer bits 11..14, layer flag bit 15, code bits
        /// 16..23, type bits 24 and up.
        /// </summary>
        public uint GetFullMethod(sMsg msg)
        {
            ushort uIndex = msg.Mindex;

            // FIRST CASE
            // the method code has a voice specification in it 
            // e.g MorphAny(ACM:1)
            //     if ACM:1 assignment were sourced by the PC:
            //     Source     Destination   Method
            //     PC         ACM:1         0xC8031

            //SECOND CASE
            // the method code has a layer specification in it 
            //e.g Control:MorphAny(ACM:1(5))
            //     if layer 5 of ACM:1 assignment were sourced by a PodWare app, then:
            //     Source     Destination   Method
            //     PC         ACM:1         (layer<<11) + 0x800 + (0x80)<<16 + dataType<<24

            uIndex |= (ushort)(msg.Voice << GarsanixInternalConstants.nVoiceShift);
            // A non-zero layer is ORed over the voice bits, so a message should set only one of
            // the two.
            if (msg.Layer != 0)
            {
                uIndex |= (ushort)(msg.Layer << GarsanixInternalConstants.nLayerShift);
                uIndex |= GarsanixInternalConstants.uLayerPresentMask;
            }
            uint fullmethod = uIndex;
            fullmethod |= this.GetMethodCodeShifted(msg.MethodCode);
            fullmethod |= this.GetDataTypeShifted(msg.DataType);
            return fullmethod;
        }
    }
}
